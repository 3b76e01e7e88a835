using System.Collections.Generic;

namespace MINELIX.Tragic.Model
{
    /// <summary>
    /// What happened during one turn of an encounter.
    /// </summary>
    public class TurnHistory
    {
        // The trackers summed into each target's record.
        private readonly Dictionary<Character, List<AttackResultDamage>> trackers;

        public List<PlayerCard> CardsPlayed { get; private set; }
        public List<PlayerCard> CardsDiscarded { get; private set; }
        public List<PlayerCard> CardsDestroyed { get; private set; }
        public Dictionary<Character, AttackResultDamage> DamageRecord { get; private set; }

        public TurnHistory()
        {
            trackers = new Dictionary<Character, List<AttackResultDamage>>();
            CardsPlayed = new List<PlayerCard>();
            CardsDiscarded = new List<PlayerCard>();
            CardsDestroyed = new List<PlayerCard>();
            DamageRecord = new Dictionary<Character, AttackResultDamage>();
        }

        /// <summary>
        /// Records a damage tracker. A tracker is given again after each hit with its running totals,
        /// so each one is counted once, and the target's record is the sum of its trackers.
        /// </summary>
        public void AddDamage(AttackResultDamage damage)
        {
            if (!trackers.ContainsKey(damage.Target))
            {
                trackers[damage.Target] = new List<AttackResultDamage>();
            }

            // A tracker already in the list is not added again, so a later call with the same
            // tracker does not count its totals twice.
            if (!trackers[damage.Target].Contains(damage))
            {
                trackers[damage.Target].Add(damage);
            }

            // The total is rebuilt from every tracker on each call, so it shows each tracker's
            // latest running totals.
            var total = new AttackResultDamage(damage.Target);
            foreach (var tracker in trackers[damage.Target])
            {
                total.Add(tracker);
            }

            // This replaces the target's record; it does not add to it.
            DamageRecord[damage.Target] = total;
        }
    }
}
