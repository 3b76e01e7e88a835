/*
 * Draws a resolved number of cards for the player through a combat manager. If a named condition
 * on the drawn cards holds, it then plays nested components against the same result, and it may
 * finally request discards. The draw count comes from Amount or, when ConditionalAmount is set,
 * from the encounter history. Everything is recorded on the shared PlayCardResult, so the nested
 * components and the discard step see the cards already drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MINELIX.Tragic.Encounter;
using MINELIX.Tragic.Model.SceneObject;
using MINELIX.Tragic.Model.Events;

namespace MINELIX.Tragic.Model.Component {
    // *************************************************************************
    // SPEC
    //
    // Trigger: CardPlay
    // TriggerConditions: None
    // Draw one card.
    //
    // JSON
    // {
    //    "Type": "DrawCard"
    // }
    // *************************************************************************

    // This component has no additional conditions
    //
    public class DrawCard : IAmountComponent, ICardPlayable, IUseableComponent, IEffectDescriptionModifier, ILinkedEffectComponent {
        public ComponentTrigger Trigger { get; set; }
        public TargetType AppliesTo { get; set; }

        public int Amount { get; set; }
        public ConditionalValueMethod ConditionalAmount { get; set; }

        /// <summary>
        /// Names the test CheckConditional applies; when null or empty, the ConditionalComponents
        /// never run.
        /// </summary>
        public string Condition { get; set; }
        public List<IComponent> ConditionalComponents { get; set; }
        /// <summary>
        /// Discards requested after drawing; zero skips the discard request entirely.
        /// </summary>
        public int DiscardAmount { get; set; }

        public DrawCard() {
            Amount = 1;
            ConditionalAmount = ConditionalValueMethod.None;
            DiscardAmount = 0;

            Condition = null;
            ConditionalComponents = new List<IComponent>();

            AppliesTo = TargetType.Self;
            Trigger = ComponentTrigger.CardPlay;
        }
        public DrawCard(int amount) : this() {
            Amount = amount;
        }
        /// <summary>
        /// The nested list is rebuilt from each component's MakeCopy, so the two DrawCard objects
        /// hold separate lists.
        /// </summary>
        public DrawCard(DrawCard other) {
            if (other == null) throw new ArgumentNullException("other");
            Amount = other.Amount;
            Condition = other.Condition;
            ConditionalAmount = other.ConditionalAmount;
            DiscardAmount = other.DiscardAmount;
            Trigger = other.Trigger;
            AppliesTo = other.AppliesTo;

            ConditionalComponents = new List<IComponent>();
            foreach (var comp in other.ConditionalComponents) ConditionalComponents.Add(comp.MakeCopy());
        }


        // Implements ICardPlayable
        public void PlayCard(EnemyEncounter encounter, PlayerCard card, Character target, PlayCardResult result) {
            // NOTE: How to calculate the actual amount is shared by all game events, so figure it out upfront
            int resolvedAmount = Amount;
            if (ConditionalAmount != ConditionalValueMethod.None) {
                resolvedAmount = GameData.GetInstance().History.CurrentEncounterHistory.ResolveConditionalValue(ConditionalAmount, target, result);
            }

            // A fresh CombatManager over the global game data does each draw, and whatever it
            // returns is appended to result.CardsDrawn. Three draws add three entries, and the
            // narratives below count only the non-null ones.
            var logic = new Encounter.CombatManager(GameData.GetInstance());
            for (int i = 0; i < resolvedAmount; i++) {
                result.CardsDrawn.Add(logic.DrawCard(encounter, result.TriggeredEvents));
            }

            // The check runs after the draws so it can inspect them. The nested components write
            // to the same result, so their narrative lines appear before this method's own draw
            // line.
            if (CheckConditional(encounter, card, target, result)) {
                RunConditional(encounter, card, target, result);
            }

            if (DiscardAmount > 0) {
                result.DiscardsRequested += DiscardAmount;
                // Marks the pending discards as coming from a draw; with 2 drawn and DiscardAmount
                // 1 the line reads "You draw 2 and discard 1."
                result.IsDiscardsRequestedFromDraw = true;
                result.AddNarrative(string.Format("You draw {0} and discard {1}.", result.CardsDrawn.Count(c => c != null), DiscardAmount));
            }
            else {
                result.AddNarrative(string.Format("You draw {0}.", result.CardsDrawn.Count(c => c != null)));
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
            // Only the fixed Amount is described, e.g. "Draw 2", or substituted for {DrawAmount};
            // a conditional amount is not reflected.
            if (string.IsNullOrEmpty(source)) return "Draw " + Amount;
            return source.Replace("{DrawAmount}", Amount.ToString());
        }


        // Implements ILinkedEffectComponent
        public void AddLinkedEffects(List<Effect.CharacterEffectID> effectIDs) {
            // Linked effects come only from nested components, and only when a condition is set
            // that could make them run.
            if (string.IsNullOrEmpty(Condition)) return;
            if (ConditionalComponents == null || ConditionalComponents.Count == 0) return;

            foreach (var linkComponent in ConditionalComponents.OfType<ILinkedEffectComponent>()) {
                linkComponent.AddLinkedEffects(effectIDs);
            }
        }


        public IComponent MakeCopy() {
            return new DrawCard(this);
        }


        // Returns true if the condition was met
        //
        private bool CheckConditional(EnemyEncounter encounter, PlayerCard card, Character target, PlayCardResult result) {
            // Each test inspects every PlayerCard in result.CardsDrawn, including any added to the
            // same result before this component ran; OfType drops nulls and other types. An
            // unrecognised Condition throws.
            if (string.IsNullOrEmpty(Condition)) return false;

            if (string.Equals(Condition, "Effect", StringComparison.OrdinalIgnoreCase)) {
                return result.CardsDrawn.OfType<PlayerCard>().Any(c => c.Classification == CardType.Effect);
            }
            else if (string.Equals(Condition, "AllEffects", StringComparison.OrdinalIgnoreCase)) {
                // Any() is required because All is true on an empty sequence, so drawing nothing
                // makes AllEffects fail instead of pass.
                return result.CardsDrawn.OfType<PlayerCard>().Any() && result.CardsDrawn.OfType<PlayerCard>().All(c => c.Classification == CardType.Effect);
            }
            else if (string.Equals(Condition, "Attack", StringComparison.OrdinalIgnoreCase)) {
                return result.CardsDrawn.OfType<PlayerCard>().Any(c => c.Classification == CardType.Attack);
            }
            else if (string.Equals(Condition, "AllAttacks", StringComparison.OrdinalIgnoreCase)) {
                return result.CardsDrawn.OfType<PlayerCard>().Any() && result.CardsDrawn.OfType<PlayerCard>().All(c => c.Classification == CardType.Attack);
            }
            else throw new Exception("Unknown DrawCard Condition: " + Condition);
        }

        // Runs through our ConditionalComponents
        //
        private void RunConditional(EnemyEncounter encounter, PlayerCard card, Character target, PlayCardResult result) {
            // Nested components that do not implement ICardPlayable are skipped.
            foreach (var conditional in ConditionalComponents.OfType<ICardPlayable>()) {
                conditional.PlayCard(encounter, card, target, result);
            }
        }

    } // END class 

} // END namespace
