using System;
using System.Linq;
using MINELIX.Tragic.Encounter;
using MINELIX.Tragic.Model.Events;

namespace MINELIX.Tragic.Model.Component {
    // *************************************************************************
    // SPEC
    //
    // Trigger: CardPlay
    // TriggerConditions: None
    // Discard 1 random card.
    //
    // JSON
    // {
    //    "Type": "DiscardCard"
    // }
    // *************************************************************************

    // This component has no additional conditions
    //
    public class DiscardCard : IAmountComponent, ICardPlayable, IUseableComponent, IEffectDescriptionModifier {
        public ComponentTrigger Trigger { get; set; }
        public TargetType AppliesTo { get; set; }
        public int Amount { get; set; }
        public ConditionalValueMethod ConditionalAmount { get; set; }
        public bool IsRandomlySelected { get; set; }
        public string DiscardSet { get; set; }

        public DiscardCard() {
            Amount = 1;
            ConditionalAmount = ConditionalValueMethod.None;
            DiscardSet = null;

            Trigger = ComponentTrigger.CardPlay;
            AppliesTo = TargetType.Self;
            IsRandomlySelected = false;
        }
        public DiscardCard(int amount) : this() {
            Amount = amount;
        }
        /// <summary>
        /// This does not chain to the default constructor, so every field must be copied here.
        /// </summary>
        public DiscardCard(DiscardCard other) {
            if (other == null) throw new ArgumentNullException("other");
            Amount = other.Amount;
            ConditionalAmount = other.ConditionalAmount;
            DiscardSet = other.DiscardSet;

            Trigger = other.Trigger;
            AppliesTo = other.AppliesTo;
            IsRandomlySelected = other.IsRandomlySelected;
        }


        // ************************
        // INTERFACE IMPLEMENTATION
        // ************************

        // Implements ICardPlayable
        public void PlayCard(EnemyEncounter encounter, PlayerCard card, Character target, PlayCardResult result) {
            // "Attacks" and "Effects" are matched case-insensitively and select every matching
            // card in hand, ignoring Amount, ConditionalAmount and IsRandomlySelected. Any other
            // value, including null, falls through to the counted discard below.
            if (string.Equals(DiscardSet, "Attacks", StringComparison.OrdinalIgnoreCase)) {
                // handle special case of discard all attacks
                foreach (var cardToDiscard in encounter.Hand.Cards.OfType<PlayerCard>().Where(c => c.Classification == CardType.Attack)) {
                    result.DiscardsSelected.Add(cardToDiscard);
                }
                return;
            }
            else if (string.Equals(DiscardSet, "Effects", StringComparison.OrdinalIgnoreCase)) {
                // handle special case of discard all effects
                foreach (var cardToDiscard in encounter.Hand.Cards.OfType<PlayerCard>().Where(c => c.Classification == CardType.Effect)) {
                    result.DiscardsSelected.Add(cardToDiscard);
                }
                return;
            }

            // NOTE: How to calculate the actual amount is shared by all game events, so figure it out upfront
            int resolvedAmount = Amount;
            if (ConditionalAmount != ConditionalValueMethod.None) {
                // A conditional amount replaces Amount outright rather than adding to it.
                resolvedAmount = GameData.GetInstance().History.CurrentEncounterHistory.ResolveConditionalValue(ConditionalAmount, target, result);
            }

            // Use passes a null card, so use outside a card play always picks at random instead of
            // asking the UI to choose.
            if (IsRandomlySelected || card == null) {
                // NOTE: GameData holds a model level RNG so that we don't need to pass an encounterd all the way through
                //       Model code.
                // NOTE: Need a clone so we don't alter the actual encounter state while we're figuring things out
                var rand = GameData.GetInstance().GameRandom;
                // Picks come from a copy so the hand itself is not altered while choosing.
                // Removing each pick from the copy keeps one card from being chosen twice.
                var copiedHand = encounter.Hand.Cards.Where(c => true).ToList(); // ToList() is a cheap way to clone
                for (int i = 0; i < resolvedAmount; i++) {
                    // With more to discard than cards in hand, selection stops when the copy runs
                    // out. A zero or negative amount selects nothing.
                    if (copiedHand.Count <= 0) break;
                    var randomIndex = rand.Next(copiedHand.Count);
                    var randomCard = copiedHand[randomIndex];
                    copiedHand.RemoveAt(randomIndex);
                    result.DiscardsSelected.Add(randomCard);
                }
            }
            else {
                // we'll pause for the UI to identify which card to play
                result.DiscardsRequested += resolvedAmount;
            }
        }


        // Implements IUseableComponent
        public GameEventResult Use(EnemyEncounter encounter, Character target) {
            var result = new PlayCardResult(encounter, null, target);
            PlayCard(encounter, null, target, result);
            return new GameEventResult(result);
        }


        // Implements IEffectDescriptionModifier
        public string ModifyEffectDescription(string source) {
            if (string.Equals(DiscardSet, "Attacks", StringComparison.OrdinalIgnoreCase)) {
                return "Discard all Attacks";
            }
            else if (string.Equals(DiscardSet, "Effects", StringComparison.OrdinalIgnoreCase)) {
                return "Discard all Effects";
            }
            // Generated text uses the raw Amount, never the conditional one.
            if (string.IsNullOrEmpty(source)) return "Discard " + Amount + (IsRandomlySelected ? " at random" : string.Empty);
            // Only the {DiscardAmount} placeholder is filled. A "Discard all" set has already
            // returned above.
            return source.Replace("{DiscardAmount}", Amount.ToString());
        }

        public IComponent MakeCopy() {
            return new DiscardCard(this);
        }

    } // END class DiscardCard

} // END namespace
