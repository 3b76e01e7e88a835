using Newtonsoft.Json;

namespace MINELIX.Tragic.Model.Events
{
    /// <summary>
    /// A set of one to three game events that can appear as a map icon.
    /// </summary>
    public class GameEventTriple
    {
        public string IconDescription { get; set; }

        public bool IsContainedInSingleEvent { get; set; }

        public IGameEvent EventOption1 { get; set; }

        public IGameEvent EventOption2 { get; set; }

        public IGameEvent EventOption3 { get; set; }

        /// <summary>
        /// All three event options start null; callers assign only the ones this icon offers.
        /// </summary>
        public GameEventTriple()
        {
            this.IconDescription = "??";
            this.IsContainedInSingleEvent = false;
        }

        /// <summary>
        /// Event options stay null here too; only icon text and flag are set.
        /// </summary>
        public GameEventTriple(string iconDescription, bool isSingleEvent)
        {
            this.IconDescription = iconDescription;
            this.IsContainedInSingleEvent = isSingleEvent;
        }
    }
}
