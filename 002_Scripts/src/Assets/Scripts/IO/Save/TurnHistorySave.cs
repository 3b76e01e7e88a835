/*
 * Saves one turn's history, which holds damage records and the cards played, discarded and
 * destroyed, and rebuilds it. Damage entries are stored as they are, while each card goes through
 * PlayerCardSave. On load, each damage entry's target is resolved from its TargetID. An ID found
 * in the enemy pool gets a new enemy at 0 hit points, any other ID is treated as the main player,
 * and the entry is then keyed by that target.
 */
using System.Collections.Generic;
using MINELIX.Tragic.Model;

namespace MINELIX.Tragic.IO.Save
{
    /// <summary>
    /// Subset of the <see cref="Model.TurnHistory"/> object used for game saving
    /// </summary>
    public class TurnHistorySave
    {
        /// <summary>
        /// The amount of damage recorded this turn per target
        /// </summary>
        public List<AttackResultDamage> DamageRecord { get; set; }

        /// <summary>
        /// List of cards played this turn
        /// </summary>
        public List<PlayerCardSave> CardsPlayed { get; set; }

        /// <summary>
        /// List of cards discarded this turn
        /// </summary>
        public List<PlayerCardSave> CardsDiscarded { get; set; }

        /// <summary>
        /// List of cards destroyed this turn
        /// </summary>
        public List<PlayerCardSave> CardsDestroyed { get; set; }


        public TurnHistorySave()
        {
            DamageRecord = new List<AttackResultDamage>();
            CardsPlayed = new List<PlayerCardSave>();
            CardsDiscarded = new List<PlayerCardSave>();
            CardsDestroyed = new List<PlayerCardSave>();
        }

        /// <summary>
        /// Only the damage record values are kept and the target keys are dropped, so loading
        /// depends on each entry's TargetID to find its target again.
        /// </summary>
        public TurnHistorySave(TurnHistory history) : this()
        {
            foreach (var d in history.DamageRecord.Values)
            {
                DamageRecord.Add(d);
            }

            foreach (var c in history.CardsPlayed)
            {
                CardsPlayed.Add(new PlayerCardSave(c));
            }

            foreach (var c in history.CardsDiscarded)
            {
                CardsDiscarded.Add(new PlayerCardSave(c));
            }

            foreach (var c in history.CardsDestroyed)
            {
                CardsDestroyed.Add(new PlayerCardSave(c));
            }
        }

        public TurnHistory CreateFromSave(GameData data)
        {
            var history = new TurnHistory();
            foreach (var d in DamageRecord)
            {
                // Any ID not in the enemy pool takes whatever data.MainPlayer holds when this
                // runs, so the player needs to be restored before this is called.
                if (data.EnemyPool.ContainsKey(d.TargetID))
                {
                    // The saved entry itself is changed here. Each enemy entry gets a separate new
                    // instance, so two entries with the same TargetID become two distinct keys.
                    d.Target = data.EnemyPool[d.TargetID].CreateFromTemplate();
                    d.Target.HitPoints = 0;
                }
                else
                {
                    d.Target = data.MainPlayer;
                }

                // Every player entry shares the same key, so a later player entry replaces an
                // earlier one.
                history.DamageRecord[d.Target] = d;
            }

            foreach (var c in CardsPlayed)
            {
                history.CardsPlayed.Add(c.CreateFromSave(data));
            }

            foreach (var c in CardsDiscarded)
            {
                history.CardsDiscarded.Add(c.CreateFromSave(data));
            }

            foreach (var c in CardsDestroyed)
            {
                history.CardsDestroyed.Add(c.CreateFromSave(data));
            }

            return history;
        }
    }
}
