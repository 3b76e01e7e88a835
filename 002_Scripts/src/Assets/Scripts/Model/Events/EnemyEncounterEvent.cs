/*
 * Represents one combat option in an event triple. IsBoss flags a boss fight, and Encounter holds
 * the fight itself, which stays null until a named encounter is attached.
 */
using System;

namespace MINELIX.Tragic.Model.Events
{
    public class EnemyEncounterEvent : IGameEvent
    {
        #region Properties
        public bool IsBoss { get; set; }
        
        public EnemyEncounter Encounter { get; set; }
        #endregion

        public EnemyEncounterEvent(bool isBoss)
        {
            this.IsBoss = isBoss;
            this.Encounter = null;
        }

        #region IGameEvent Implementation
        public GameEventResult StartEvent()
        {
            // Starting this event always throws, and the message names where encounter starts are
            // handled.
            throw new NotSupportedException("EnemyEncounterEvent starts are to be handled by the Game Controller");
        }

        public GameEventResult HandleDialogChoiceMade(string linkID, DialogEntry responseEntry)
        {
            return new GameEventResult(false, responseEntry);
        }
        #endregion
    }
}
