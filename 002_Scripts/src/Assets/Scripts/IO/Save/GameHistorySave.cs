using System.Collections.Generic;
using MINELIX.Tragic.Model;

namespace MINELIX.Tragic.IO.Save
{
    /// <summary>
    /// Subset of the <see cref="Model.GameHistory"/> object used for game saving
    /// </summary>
    public class GameHistorySave
    {
        /// <summary>
        /// The Kevin decision for Chapter 2
        /// </summary>
        public Chapter2Choice Chapter2 { get; set; }

        /// <summary>
        /// List of encounter histories indexing by encounter
        /// </summary>
        public List<EncounterHistorySave> Encounters { get; set; }


        public GameHistorySave()
        {
            Encounters = new List<EncounterHistorySave>();
        }

        public GameHistorySave(GameHistory history)
            : this()
        {
            Chapter2 = history.Chapter2;
            // Only the values are saved. The dictionary key is rebuilt on load from each entry's
            // Encounter.
            foreach (var e in history.Encounters.Values)
            {
                Encounters.Add(new EncounterHistorySave(e));
            }
        }

        public GameHistory CreateFromSave(GameData data)
        {
            var history = new GameHistory
            {
                Chapter2 = Chapter2
            };
            foreach (var e in Encounters)
            {
                var eHistory = e.CreateFromSave(data);
                // If two saved entries resolve to the same encounter, the later one overwrites the
                // earlier.
                history.Encounters[eHistory.Encounter] = eHistory;
            }

            return history;
        }
    }
}
