/*
 * Runs a group of nested components that always applies, then one of two further groups chosen by
 * whether the hand size is even or odd. Card play asks the encounter through IsHandEven, while Use
 * reads the hand count from the global game data's current encounter and throws if there is none.
 * Copying deep-copies all three groups. Damage-type reversal, linked effects, child listing and
 * component searches are forwarded to the Even and Odd groups. ModifyEffectDescription builds card
 * text from the groups' own descriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MINELIX.Tragic.Model.Events;

namespace MINELIX.Tragic.Model.Component {
    // *************************************************************************
    // SPEC
    //
    // Trigger: CardPlay
    // TriggerConditions: None
    // Run components in the specified groups depending on the health of the opponent.
    //
    // JSON
    // {
    //    "Type": "EvenOdd"
    // }
    // *************************************************************************

    // This component has no additional conditions
    //
    public class EvenOdd : IUseableComponent, ICardPlayable, IEffectDescriptionModifier, IDamageTypeReversable, ILinkedEffectComponent, IComponentParent {
        public ComponentTrigger Trigger { get; set; }
        public TargetType AppliesTo { get; set; }

        /// <summary>
        /// Setters are private, so contents change only through the returned lists, which the copy
        /// constructor fills from the source.
        /// </summary>
        public List<IComponent> Always { get; private set; }
        public List<IComponent> Even { get; private set; }
        public List<IComponent> Odd { get; private set; }

        public bool IsDamageTypeReversed { get; set; }
        /// <summary>
        /// True when any child in Even or Odd reports that it can be reversed.
        /// </summary>
        public bool IsDamageTypeReversable {
            get {
                return Even.OfType<IDamageTypeReversable>().Any(c => c.IsDamageTypeReversable) ||
                       Odd.OfType<IDamageTypeReversable>().Any(c => c.IsDamageTypeReversable);
            }
        }

        public EvenOdd() {
            Trigger = ComponentTrigger.CardPlay;
            AppliesTo = TargetType.Self;
            IsDamageTypeReversed = false;
            Always = new List<IComponent>();
            Even = new List<IComponent>();
            Odd = new List<IComponent>();
        }
        /// <summary>
        /// Chains to the default constructor so the three lists exist before the copies are added;
        /// each child is copied with MakeCopy.
        /// </summary>
        public EvenOdd(EvenOdd other) : this() {
            if (other == null) throw new ArgumentNullException("other");
            Trigger = other.Trigger;
            AppliesTo = other.AppliesTo;
            IsDamageTypeReversed = other.IsDamageTypeReversed;

            foreach (var comp in other.Always) Always.Add(comp.MakeCopy());
            foreach (var comp in other.Even) Even.Add(comp.MakeCopy());
            foreach (var comp in other.Odd) Odd.Add(comp.MakeCopy());
        }


        // ************************
        // INTERFACE IMPLEMENTATION
        // ************************

        // Implements ICardPlayable
        public void PlayCard(EnemyEncounter encounter, PlayerCard card, Character target, PlayCardResult result) {
            // Always runs before the hand is checked, so anything it does to the hand size affects
            // which group follows. With 4 cards Even runs; with 5 cards Odd runs.
            PlayCard(encounter, card, target, result, Always);

            // Conditionals
            if (encounter.IsHandEven()) PlayCard(encounter, card, target, result, Even);
            else PlayCard(encounter, card, target, result, Odd);
        }

        // Implements IUseableComponent
        public GameEventResult Use(EnemyEncounter encounter, Character target) {
            var result = new GameEventResult();
            // Group results are combined through MergeNarratives into one fresh GameEventResult;
            // as in PlayCard, Always runs before the hand count is read.
            result.MergeNarratives(Use(encounter, target, Always));

            if (GameData.GetInstance().CurrentEnemyEncounter == null ||
                GameData.GetInstance().CurrentEnemyEncounter.Hand == null) {
                throw new Exception("Tried to use an EvenOdd component when there was no Hand to evaluate");
            }

            // Conditionals
            if (GameData.GetInstance().CurrentEnemyEncounter.Hand.Count % 2 == 0) result.MergeNarratives(Use(encounter, target, Even));
            else result.MergeNarratives(Use(encounter, target, Odd));

            return result;
        }

        // Implements IEffectDescriptionModifier
        public string ModifyEffectDescription(string source) {
            // Text is generated only for an empty source; otherwise the source is returned
            // unchanged. If Always gives "Heal 3", Odd "Draw 1" and Even "Draw 2", the text is
            // "Heal 3. <b>ODD</b>: Draw 1. <b>EVEN</b>: Draw 2." Odd is listed first, and only the
            // Even section ends with a period.
            if (string.IsNullOrEmpty(source)) {

                StringBuilder sb = new StringBuilder();
                foreach (var comp in Always.OfType<IEffectDescriptionModifier>()) {
                    if (sb.Length > 0) sb.Append(", ");
                    sb.Append(comp.ModifyEffectDescription(null));
                }

                // Conditionals
                if (Odd.Count(c => c is IEffectDescriptionModifier) > 0) {
                    if (sb.Length > 0) sb.Append(". ");
                    sb.Append("<b>ODD</b>: ");
                    // A separate flag is needed because sb may already hold earlier sections, so
                    // its length cannot tell whether this is the group's first item.
                    bool first = true;
                    foreach (var comp in Odd.OfType<IEffectDescriptionModifier>()) {
                        if (first) first = false;
                        else sb.Append(", ");
                        sb.Append(comp.ModifyEffectDescription(null));
                    }
                }

                if (Even.Count(c => c is IEffectDescriptionModifier) > 0) {
                    if (sb.Length > 0) sb.Append(". ");
                    sb.Append("<b>EVEN</b>: ");
                    bool first = true;
                    foreach (var comp in Even.OfType<IEffectDescriptionModifier>()) {
                        if (first) first = false;
                        else sb.Append(", ");
                        sb.Append(comp.ModifyEffectDescription(null));
                    }
                    sb.Append('.');
                }

                return sb.ToString();
            }
            return source;
        }

        // Implements ILinkedEffectComponent
        public void AddLinkedEffects(List<Effect.CharacterEffectID> effectIDs) {
            // Conditionals
            foreach (var linkComponent in Even.OfType<ILinkedEffectComponent>()) {
                linkComponent.AddLinkedEffects(effectIDs);
            }
            foreach (var linkComponent in Odd.OfType<ILinkedEffectComponent>()) {
                linkComponent.AddLinkedEffects(effectIDs);
            }
        }

        /// <summary>
        /// Flips this component's flag, then asks each reversible child in Even and Odd to reverse
        /// itself.
        /// </summary>
        public void ReverseDamageType() {
            IsDamageTypeReversed = !IsDamageTypeReversed;
            // Conditionals
            foreach (var rev in Even.OfType<IDamageTypeReversable>()) {
                rev.ReverseDamageType();
            }
            foreach (var rev in Odd.OfType<IDamageTypeReversable>()) {
                rev.ReverseDamageType();
            }
        }

        public bool HasComponent<T>() where T : IComponent {
            return HasComponent<T>(false);
        }

        /// <summary>
        /// Checks direct children of Even and Odd first; with deepSearch it then recurses into
        /// children that are themselves parents.
        /// </summary>
        public bool HasComponent<T>(bool deepSearch) where T : IComponent {
            // Conditionals
            if (Even.Count(c => c is T) > 0) return true;
            if (Odd.Count(c => c is T) > 0) return true;

            if (deepSearch) {
                // Conditionals
                foreach (var comp in Even.OfType<IComponentParent>()) {
                    if (comp.HasComponent<T>(deepSearch)) return true;
                }
                foreach (var comp in Odd.OfType<IComponentParent>()) {
                    if (comp.HasComponent<T>(deepSearch)) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns a new list, so adding to it does not change the groups.
        /// </summary>
        public List<IComponent> GetChildren() {
            var list = new List<IComponent>();
            list.AddRange(Even);
            list.AddRange(Odd);
            return list;
        }

        // Helper method to run all ICardPlayable components in a group 
        //
        void PlayCard(EnemyEncounter encounter, PlayerCard card, Character target, PlayCardResult result, List<IComponent> group) {
            foreach (var comp in group.OfType<ICardPlayable>()) {
                comp.PlayCard(encounter, card, target, result);
            }
        }

        // Helper method to run all IUseableComponent components in a group 
        //
        GameEventResult Use(EnemyEncounter encounter, Character target, List<IComponent> group) {
            var result = new GameEventResult();
            foreach (var comp in group.OfType<IUseableComponent>()) {
                result.MergeNarratives(comp.Use(encounter, target));
            }
            return result;
        }

        public IComponent MakeCopy() {
            return new EvenOdd(this);
        }

    } // END class 

} // END namespace
