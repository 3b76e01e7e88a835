using System;
using System.Collections.Generic;
using System.Linq;

namespace MINELIX.Tragic.Model
{
    /// <summary>
    /// The enemy encounters that can be met at one location of the dungeon.
    /// </summary>
    public class EncounterGroup
    {
        public GameLocation Location { get; set; }
        public Dictionary<string, EnemyEncounter> EnemyEncounters { get; private set; }

        public EncounterGroup()
        {
            Location = new GameLocation();
            EnemyEncounters = new Dictionary<string, EnemyEncounter>();
        }

        /// <summary>
        /// Picks at random an encounter not used yet, a boss encounter or a normal one.
        /// </summary>
        public EnemyEncounter SelectUnusedEncounter(bool isBoss)
        {
            var bossType = isBoss ? EncounterBossType.Boss : EncounterBossType.Normal;
            // Selecting does not set IsUsed, so the same encounter can be returned again until
            // something marks it used.
            var unused = EnemyEncounters.Values.Where(e => !e.IsUsed && e.BossType == bossType).ToList();
            if (unused.Count == 0)
            {
                // Throws rather than returning null when the matching pool is exhausted.
                throw new Exception($"No unused {bossType} encounter left at {Location}");
            }

            // A uniform pick: Next(n) returns 0 to n-1.
            return unused[GameData.GetInstance().GameRandom.Next(unused.Count)];
        }
    }
}
