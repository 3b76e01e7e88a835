using System.Collections.Generic;
using System.Linq;

namespace MINELIX.Tragic.Model
{
    /// <summary>
    /// The damage a card (or an effect, without a card) did to each enemy.
    /// </summary>
    public class AttackResult
    {
        public PlayerCard Card { get; private set; }
        /// <summary>
        /// Keyed by Enemy instance, with one damage tracker per enemy hit.
        /// </summary>
        public Dictionary<Enemy, AttackResultDamage> DamageMap { get; private set; }

        // Damage that got through the defenses.
        public int DamageDone { get { return DamageMap.Values.Sum(d => d.TotalDamageTaken); } }

        // Damage dealt, blocked or not.
        public int TotalDamage { get { return DamageMap.Values.Sum(d => d.TotalDamage); } }

        public AttackResult(PlayerCard card)
        {
            Card = card;
            DamageMap = new Dictionary<Enemy, AttackResultDamage>();
        }

        public IEnumerable<string> GetNarratives()
        {
            // Lazily evaluated, following the dictionary's enumeration order.
            return DamageMap.Values.SelectMany(d => d.Narratives);
        }
    }
}
