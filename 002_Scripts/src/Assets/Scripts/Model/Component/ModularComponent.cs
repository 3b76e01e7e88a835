/*
 * Counts its own uses and runs its nested components on every Modulo-th use, or only on the
 * Modulo-th use when OnlyOnce is set. Count lives on the instance and is carried over by the copy
 * constructor, so a copy continues from the source's count. ResetCount sets it back to zero.
 * Damage-type reversal and linked effects are forwarded to the nested components.
 */
using MINELIX.Tragic.Model.Effect;
using MINELIX.Tragic.Model.Events;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MINELIX.Tragic.Model.Component {
    // *************************************************************************
    // SPEC
    //
    // Trigger: CardPlay
    // TriggerConditions: None
    // Does X every modulo times the card has been played. 
    //
    // JSON
    // {
    //    "Type": "Modular"
    //    "Modulo": 3,
    //    "Reset": "StartOfEncounter",
    //    "Conditional": [
    //        {
    //            "Type": "ChangeEffect",
    //            "EffectID": "TerminalMisc1"
    //        }
    //    ]
    // }
    // *************************************************************************

    // This component has no additional conditions
    //
    public class ModularComponent : IUseableComponent, IDamageTypeReversable, ILinkedEffectComponent {
        public ComponentTrigger Trigger { get; set; }
        public TargetType AppliesTo { get; set; }

        public int Modulo { get; set; }
        /// <summary>
        /// Uses so far; it is incremented before the test, so the first use sees 1.
        /// </summary>
        public int Count { get; set; }
        public ModularReset Reset { get; set; }
        public bool OnlyOnce { get; set; }
        public List<IComponent> ConditionalComponents { get; private set; }

        public bool IsDamageTypeReversed { get; set; }
        public bool IsDamageTypeReversable {
            get {
                return ConditionalComponents.OfType<IDamageTypeReversable>().Any(c => c.IsDamageTypeReversable);
            }
        }

        public ModularComponent() {
            Reset = ModularReset.StartOfMatch;
            Modulo = 1;
            Count = 0;
            OnlyOnce = false;
            ConditionalComponents = new List<IComponent>();
            Trigger = ComponentTrigger.CardPlay;
            AppliesTo = TargetType.SingleOpponent;
            IsDamageTypeReversed = false;
        }

        public ModularComponent(ModularComponent other) : this() {
            if (other == null) throw new ArgumentNullException("other");
            Reset = other.Reset;
            Modulo = other.Modulo;
            Count = other.Count;
            OnlyOnce = other.OnlyOnce;
            Trigger = other.Trigger;
            AppliesTo = other.AppliesTo;
            IsDamageTypeReversed = other.IsDamageTypeReversed;

            foreach (var comp in other.ConditionalComponents) ConditionalComponents.Add(comp.MakeCopy());
        }

        // Implements IUseableComponent
        public GameEventResult Use(EnemyEncounter encounter, Character target) {
            Count++;
            var result = new GameEventResult();
            bool triggerConditional = false;

            // With Modulo 3, repeating mode fires on uses 3, 6 and 9, while OnlyOnce fires on use
            // 3 only because Count keeps rising past Modulo. Repeating mode needs a non-zero
            // Modulo, since % by zero throws DivideByZeroException.
            if (OnlyOnce && Count == Modulo) triggerConditional = true;
            else if (!OnlyOnce && Count % Modulo == 0) triggerConditional = true;

            if (triggerConditional) {
                // Only nested IUseableComponent entries run, and their narratives are merged into
                // the fresh result. When nothing fires, that result is returned as created.
                foreach (var comp in ConditionalComponents.OfType<IUseableComponent>()) {
                    result.MergeNarratives(comp.Use(encounter, target));
                }
            }
            return result;
        }

        /// <summary>
        /// Starts the cycle over, so the next use counts as 1.
        /// </summary>
        public void ResetCount() {
            Count = 0;
        }

        public void AddLinkedEffects(List<CharacterEffectID> effectIDs) {
            foreach (var linkComponent in ConditionalComponents.OfType<ILinkedEffectComponent>()) {
                linkComponent.AddLinkedEffects(effectIDs);
            }
        }

        /// <summary>
        /// Flips this flag and forwards the reversal to each reversible nested component.
        /// </summary>
        public void ReverseDamageType() {
            IsDamageTypeReversed = !IsDamageTypeReversed;

            foreach (var rev in ConditionalComponents.OfType<IDamageTypeReversable>()) {
                rev.ReverseDamageType();
            }
        }

        public IComponent MakeCopy() {
            return new ModularComponent(this);
        }

    } // END class 

} // END namespace
