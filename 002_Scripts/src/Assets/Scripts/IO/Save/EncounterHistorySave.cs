/*
 * Saves an EncounterHistory as its encounter, its per-turn records and its rewards, each through
 * its own save type. Restoring rebuilds the encounter first and passes it to the EncounterHistory
 * constructor, then refills the turns and the rewards.
 */
using System.Collections.Generic;
using MINELIX.Tragic.Model;

namespace MINELIX.Tragic.IO.Save
{
    /// <summary>
    /// For serializing an EncounterHistory
    /// </summary>
    public class EncounterHistorySave
    {
        public EncounterHistorySave() 
        { 
            // The list starts empty so that the copying constructor can append turns after
            // chaining here.
            Turns = new List<TurnHistorySave>();
        }

        public EncounterHistorySave(EncounterHistory history) : this() 
        {
            Encounter = new EnemyEncounterSave(history.Encounter);
            foreach (TurnHistory turn in history.Turns) 
            {
                Turns.Add(new TurnHistorySave(turn));
            }
            Rewards = new GameEventRewardsSave(history.Rewards);
        }

        public EncounterHistory CreateFromSave(GameData data) 
        {
            // The encounter is restored from data.EncounterPool, so the pool must already hold
            // this ID.
            EncounterHistory retval = new EncounterHistory(Encounter.CreateFromSave(data));

            foreach (TurnHistorySave turn in Turns) 
            {
                retval.Turns.Add(turn.CreateFromSave(data));
            }

            retval.Rewards = this.Rewards.CreateFromSave(data);

            return retval;
        }

        // For serialization
        public EnemyEncounterSave Encounter { get; set; }
        public List<TurnHistorySave> Turns { get; set; }
        public GameEventRewardsSave Rewards { get; set; }
    }
}
