/*
 * Collects what one played card did besides damage: blocked damage and healing sit in an
 * AttackResultDamage for the main player, and effect amounts sit per character and per effect ID.
 * The defense part can be turned into one narrative sentence.
 */
using System;
using System.Collections.Generic;
using MINELIX.Tragic.Model.Effect;

namespace MINELIX.Tragic.Model
{
    /// <summary>
    /// What a card did besides damage: defense gained, hit points healed and effects applied.
    /// </summary>
    public class EffectResult
    {
        public PlayerCard Card { get; private set; }

        // Defense gained (as the damage it will block) and hit points healed.
        public AttackResultDamage ResultAmount { get; private set; }
        public Dictionary<Character, Dictionary<CharacterEffectID, int>> EffectsApplied { get; private set; }
        public bool IsDrain { get; set; }

        public EffectResult(PlayerCard card)
        {
            Card = card;
            // The main player is read from the GameData singleton when the result is built.
            ResultAmount = new AttackResultDamage(GameData.GetInstance().MainPlayer);
            EffectsApplied = new Dictionary<Character, Dictionary<CharacterEffectID, int>>();
        }

        public string GenerateDefenseGainedNarrativeResponse()
        {
            var amounts = new List<string>();
            // Absolute values are printed and IsDrain picks the verb. For example, physical -3,
            // arcane 0 and IsDrain true give "You lose 3 physical defense."; physical 4 and arcane
            // 2 give "You gain 4 physical and 2 arcane defense."
            if (ResultAmount.PhysicalDamageBlocked != 0)
            {
                amounts.Add($"{Math.Abs(ResultAmount.PhysicalDamageBlocked)} physical");
            }

            if (ResultAmount.ArcaneDamageBlocked != 0)
            {
                amounts.Add($"{Math.Abs(ResultAmount.ArcaneDamageBlocked)} arcane");
            }

            string verb = IsDrain ? "lose" : "gain";
            return amounts.Count == 0
                ? $"You {verb} no defense."
                : $"You {verb} {string.Join(" and ", amounts)} defense.";
        }
    }
}
