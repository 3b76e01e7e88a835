using System.Collections.Generic;

namespace MINELIX.Tragic.IO {
    /// <summary>
    /// This is a crude temporary way to specify meta-data about encounter lists. If we want to have external editors
    /// for these encounters, we probably would want to create JSON for them anyway.
    /// </summary>
    public class EncounterGroupListJson {
        /// <summary>
        /// Top-level deserialization target. Each entry becomes one EncounterGroup.
        /// </summary>
        public List<EncounterGroupJson> Encounters;
    }


    
}
