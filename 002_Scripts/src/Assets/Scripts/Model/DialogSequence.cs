using System.Collections.Generic;

namespace MINELIX.Tragic.Model
{
    /// <summary>
    /// A set of dialog entries read from one dialog file; the first entry is the initial one.
    /// </summary>
    public class DialogSequence
    {
        public string InternalID { get; set; }
        /// <summary>
        /// No entry is added here. InitialEntryID and CurrentEntryID start null until set.
        /// </summary>
        public Dictionary<string, DialogEntry> Entries { get; private set; }
        public string InitialEntryID { get; set; }
        public string CurrentEntryID { get; set; }

        public DialogSequence()
        {
            Entries = new Dictionary<string, DialogEntry>();
        }
    }
}
