/*
 * Records per-encounter history for the run and the Chapter 2 choice. CurrentEncounterHistory
 * looks up the shared game's current encounter, so AddNewEncounter has to be called for an
 * encounter before it becomes current.
 */
using System;
using System.Collections.Generic;

namespace MINELIX.Tragic.Model
{
    public class GameHistory
    {
        public Dictionary<EnemyEncounter, EncounterHistory> Encounters { get; private set; }

        public Chapter2Choice Chapter2 { get; set; }

        /// <summary>
        /// Returns null when no encounter is active and throws when the active encounter was never
        /// added, for example if CurrentEnemyEncounter is set without a matching AddNewEncounter
        /// call.
        /// </summary>
        public EncounterHistory CurrentEncounterHistory
        {
            get
            {
                var game = GameData.GetInstance();
                if (game.CurrentEnemyEncounter == null)
                {
                    return null;
                }

                if (!this.Encounters.ContainsKey(game.CurrentEnemyEncounter))
                {
                    throw new Exception("Encounter History does not include current encounter");
                }

                return this.Encounters[game.CurrentEnemyEncounter];
            }
        }

        public GameHistory()
        {
            this.Encounters = new Dictionary<EnemyEncounter, EncounterHistory>();
            this.Chapter2 = Chapter2Choice.Unselected;
        }

        /// <summary>
        /// Uses the dictionary indexer, so adding the same encounter again replaces its history
        /// with a fresh one and does not throw.
        /// </summary>
        public void AddNewEncounter(EnemyEncounter encounter)
        {
            var history = new EncounterHistory(encounter);
            this.Encounters[encounter] = history;
        }
    }
}
