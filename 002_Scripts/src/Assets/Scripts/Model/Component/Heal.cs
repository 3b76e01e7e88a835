/*
 * Restores hit points to the main player from the global game data rather than to target. The
 * amount and repeat count can each come from the encounter history. Holding a particular item
 * raises the per-heal amount before the repeat multiplies it. The result records how much health
 * actually changed and gets one narrative line chosen from that change.
 */
using System;
using MINELIX.Tragic.Encounter;
using MINELIX.Tragic.Model.Events;

namespace MINELIX.Tragic.Model.Component {
    // *************************************************************************
    // SPEC
    //
    // Trigger: CardPlay
    // TriggerConditions: None
    // Heal the specified amount
    //
    // JSON
    // {
    //    "Type": "Heal"
    // }
    // *************************************************************************

    // This component has no additional conditions
    //
    public class Heal : ICardPlayable, IUseableComponent, IAmountComponent, IRepeatableComponent, IEffectDescriptionModifier {
        public ComponentTrigger Trigger { get; set; }
        public TargetType AppliesTo { get; set; } // Not used: healing always applies to the main player.

        public int Amount { get; set; }
        /// <summary>
        /// Number of times the amount is applied; the requested heal is amount times repeat.
        /// </summary>
        public int Repeat { get; set; }
        public ConditionalValueMethod ConditionalAmount { get; set; }
        public ConditionalValueMethod ConditionalRepeat { get; set; }

        public Heal() {
            Amount = 0;
            Repeat = 1;
            ConditionalAmount = ConditionalValueMethod.None;
            ConditionalRepeat = ConditionalValueMethod.None;

            Trigger = ComponentTrigger.CardPlay;
            AppliesTo = TargetType.Self;
        }
        /// <summary>
        /// Repeat is already 1 from the chained default constructor, so setting it again changes
        /// nothing.
        /// </summary>
        public Heal(int amount) : this() {
            Amount = amount;
            Repeat = 1;
        }
        public Heal(Heal other) {
            if (other == null) throw new ArgumentNullException("other");
            Amount = other.Amount;
            Repeat = other.Repeat;
            ConditionalAmount = other.ConditionalAmount;
            ConditionalRepeat = other.ConditionalRepeat;

            Trigger = other.Trigger;
            AppliesTo = other.AppliesTo;
        }

        // Implements ICardPlayable
        public void PlayCard(EnemyEncounter encounter, PlayerCard card, Character target, PlayCardResult result) {
            var game = GameData.GetInstance();
            var mainPlayer = game.MainPlayer;

            // NOTE: How to calculate the actual amount is shared by all game events, so figure it out upfront
            int resolvedRepeat = Repeat;
            if (ConditionalRepeat != ConditionalValueMethod.None) {
                resolvedRepeat = game.History.CurrentEncounterHistory.ResolveConditionalValue(ConditionalRepeat, target, result);
            }

            // NOTE: How to calculate the actual amount is shared by all game events, so figure it out upfront
            int resolvedAmount = Amount;
            if (ConditionalAmount != ConditionalValueMethod.None) {
                resolvedAmount = game.History.CurrentEncounterHistory.ResolveConditionalValue(ConditionalAmount, target, result);
            }

            // With this item the per-heal amount rises by half using integer division, before the
            // repeat is applied. Amount 5 becomes 7, and with Repeat 2 the request is 14.
            if (mainPlayer.HasItem(game.ItemPool["S_HEAL_BUFF"])) {
                resolvedAmount = resolvedAmount * 3 / 2;
            }

            int hpBefore = mainPlayer.HitPoints;
            mainPlayer.IncreaseHitPoints(resolvedAmount * resolvedRepeat);
            // Measured from hit points before and after, so it reflects what IncreaseHitPoints
            // actually applied rather than the requested amount.
            int healed = mainPlayer.HitPoints - hpBefore;
            result.IsEffectAppliedToPlayer = true;
            result.EffectResult.ResultAmount.TotalHealed = healed;

            // NARRATIVE
            if (healed == 0) {
                // A zero change gives this line. Otherwise, reaching MaxHitPoints picks the
                // full-health line, and any other gain reports the number.
                result.AddNarrative("As a fully healthy, strapping young " + (mainPlayer.IsMale ? "man" : "woman") + " your healing was not necessary.");
            }
            else if (mainPlayer.HitPoints == mainPlayer.MaxHitPoints) {
                result.AddNarrative("You heal yourself to full hit points.");
            }
            else {
                result.AddNarrative("You heal yourself " + healed + " hit points.");
            }
        }

        // Implements IUseableComponent
        public GameEventResult Use(EnemyEncounter encounter, Character target) {
            // Use has no card, so the result is built with a null card.
            var result = new PlayCardResult(encounter, null, target);
            PlayCard(encounter, null, target, result);
            return new GameEventResult(result);
        }

        // Implements IEffectDescriptionModifier
        public string ModifyEffectDescription(string source) {
            // Uses the unresolved Amount and Repeat and ignores the item bonus, e.g. "Heal 4x2" or
            // "Heal 4". Template text only has {HealAmount} replaced, without the repeat.
            if (string.IsNullOrEmpty(source)) {
                if (Repeat > 1) {
                    return string.Format("Heal {0}x{1}", Amount, Repeat);
                }
                return string.Format("Heal {0}", Amount);
            }
            return source.Replace("{HealAmount}", Amount.ToString());
        }

        public IComponent MakeCopy() {
            return new Heal(this);
        }

    } // END class 

} // END namespace
