/*
 * Plays the Use-triggered components of the player's equipped Armor, repeated a fixed or
 * conditionally resolved number of times, into the same PlayCardResult. A single narrative line
 * announces the use, and the Armor's own components add theirs. Its damage type is not stored but
 * derived each time from the Armor's Defense components. Its description and linked effects do not
 * depend on the Armor actually worn.
 */
using MINELIX.Tragic.Model.Effect;
using MINELIX.Tragic.Model.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MINELIX.Tragic.Model.Component
{
    /// <summary>
    /// Repeatedly execute the Armor's Use components
    /// </summary>
    public class ArmorUse : ICardPlayable, IUseableComponent, IComponent, IRepeatableComponent, IDamageTypeComponent, IEffectDescriptionModifier, ILinkedEffectComponent
    {
        #region Public Members
        public ComponentTrigger Trigger { get; set; }

        public TargetType AppliesTo { get; set; }

        // Number of times to use the Armor.
        public int Repeat { get; set; }

        // How to get the Number of times to use the Armor.
        public ConditionalValueMethod ConditionalRepeat { get; set; }
        #endregion

        /// <summary>
        /// Combines the Armor's Defense damage types: None if none has a type, that type if every
        /// typed one agrees, and Both if any is Both or two differ; e.g. None plus one typed
        /// Defense gives that type.
        /// </summary>
        public DamageType DamageType
        {
            get
            {
                Item playerArmor = GameData.GetInstance().MainPlayer.Items[ItemSlot.Armor];
                DamageType result = DamageType.None;
                foreach (var defense in playerArmor.Components.OfType<Defense>())
                {
                    if (defense.DamageType == DamageType.Both || (result != DamageType.None && defense.DamageType != DamageType.None && result != defense.DamageType))
                    {
                        return DamageType.Both;
                    }
                    else if (defense.DamageType != DamageType.None)
                    {
                        result = defense.DamageType;
                    }
                }
                return result;
            }
            // Assignments are ignored, since the value is always derived from the Armor.
            set { }
        }

        #region Constructor
        /// <summary>
        /// Defaults: one use on CardPlay, aimed at Self.
        /// </summary>
        public ArmorUse()
        {
            // Callback default
            Repeat = 1;
            ConditionalRepeat = ConditionalValueMethod.None;
            Trigger = ComponentTrigger.CardPlay;
            AppliesTo = TargetType.Self;
        }
        #endregion

        #region Copy Constructor
        // Create a deep clone of "other"
        public ArmorUse(ArmorUse other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            // Only value members exist, so copying them yields an independent clone.
            Repeat = other.Repeat;
            ConditionalRepeat = other.ConditionalRepeat;
            Trigger = other.Trigger;
            AppliesTo = other.AppliesTo;
        }
        #endregion

        public void PlayCard(EnemyEncounter encounter, PlayerCard card, Character target, PlayCardResult result)
        {
            Item playerArmor = GameData.GetInstance().MainPlayer.Items[ItemSlot.Armor];

            int finalRepeat = Repeat;
            if (ConditionalRepeat != ConditionalValueMethod.None)
            {
                // The target, which may be null, is what the conditional value is resolved
                // against.
                finalRepeat = GameData.GetInstance().History.CurrentEncounterHistory.ResolveConditionalValue(ConditionalRepeat, target, result);
            }

            // A count of 1 adds no suffix, and 3 gives " 3 times"; a count of 0 still announces
            // the use but plays nothing.
            string repeatText = finalRepeat == 1 ? string.Empty : $" {finalRepeat} times";
            result.AddNarrative($"You use your {playerArmor.Name}{repeatText}.");

            for (int r = 0; r < finalRepeat; r++)
            {
                // The Armor's components are queried again on each repetition, and all of them
                // share the card, target and result.
                foreach (var component in playerArmor.Components.OfType<ICardPlayable>().Where(c => c.Trigger == ComponentTrigger.Use))
                {
                    component.PlayCard(encounter, card, target, result);
                }
            }
        }

        public GameEventResult Use(EnemyEncounter encounter, Character target)
        {
            PlayCardResult result = new PlayCardResult(encounter, null, target);
            PlayCard(encounter, null, target, result);
            return new GameEventResult(result);
        }

        public string ModifyEffectDescription(string source)
        {
            if (string.IsNullOrEmpty(source))
            {
                // Uses Repeat even when ConditionalRepeat is set, e.g. Repeat 2 gives "Use your
                // Armor 2 times".
                return $"Use your Armor{ (Repeat > 1 ? $" {Repeat} times" : string.Empty)}";
            }

            return source;
        }

        /// <summary>
        /// Left empty because the Armor, and so its effects, is only known when the component runs.
        /// </summary>
        public void AddLinkedEffects(List<CharacterEffectID> effectIDs)
        {
            // As with the Weapon, the real linked effects are those of the Armor worn when it is called.
        }

        public IComponent MakeCopy()
        {
            return new ArmorUse(this);
        }
    }
}
