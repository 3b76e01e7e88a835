/*
 * Lets a card or item attack with whatever weapon the main player holds, replaying that weapon's
 * Use-triggered components a number of times. The count is Repeat or, when ConditionalRepeat is
 * set, a value resolved from the current encounter history. PlayCard drives the weapon's
 * ICardPlayable components, and Use drives its IUseableComponent ones. In both, an all-enemies
 * attack temporarily widens single-target weapon components and restores them afterwards. The
 * reported DamageType is computed from the weapon each time it is read rather than stored.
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
    /// Repeatedly execute the Weapon's CardPlay components
    /// </summary>
    public class WeaponUse : ICardPlayable, IUseableComponent, IComponent, IRepeatableComponent, IDamageTypeComponent, IEffectDescriptionModifier, ILinkedEffectComponent
    {
        #region Public Members
        public ComponentTrigger Trigger { get; set; }

        public TargetType AppliesTo { get; set; }

        // Number of times to use the Weapon.
        public int Repeat { get; set; }

        // How to get the Number of times to use the Weapon.
        public ConditionalValueMethod ConditionalRepeat { get; set; }
        #endregion

        /// <summary>
        /// Derived from the weapon's DirectDamage components. Any Both returns Both, a mix of
        /// Arcane and Physical returns Both, a single kind returns that kind, and none returns
        /// None. Example: Physical then Physical gives Physical, while Physical then Arcane returns
        /// Both at the second component.
        /// </summary>
        public DamageType DamageType
        {
            get
            {
                Item playerWeapon = GameData.GetInstance().MainPlayer.Items[ItemSlot.Weapon];
                DamageType result = DamageType.None;
                foreach (var directDamage in playerWeapon.Components.OfType<DirectDamage>())
                {
                    if (directDamage.DamageType == DamageType.Both)
                    {
                        return directDamage.DamageType;
                    }
                    else if (directDamage.DamageType == DamageType.Arcane)
                    {
                        if (result == DamageType.Physical)
                        {
                            return DamageType.Both;
                        }
                        result = DamageType.Arcane;
                    }
                    else if (directDamage.DamageType == DamageType.Physical)
                    {
                        if (result == DamageType.Arcane)
                        {
                            return DamageType.Both;
                        }
                        result = DamageType.Physical;
                    }
                }
                return result;
            }
            // Assignments are ignored; the value is always computed from the weapon.
            set { }
        }

        #region Constructor
        public WeaponUse()
        {
            // Callback default
            Repeat = 1;
            ConditionalRepeat = ConditionalValueMethod.None;
            Trigger = ComponentTrigger.CardPlay;
            AppliesTo = TargetType.SingleOpponent;
        }
        #endregion

        #region Copy Constructor
        // Create a deep clone of "other"
        public WeaponUse(WeaponUse other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            // Only the counts and targeting are copied; the component holds no other state.
            Repeat = other.Repeat;
            ConditionalRepeat = other.ConditionalRepeat;
            Trigger = other.Trigger;
            AppliesTo = other.AppliesTo;
        }
        #endregion

        #region Construct with arguments
        public WeaponUse(int repeat) : this()
        {
            // Runs after the default constructor, so only Repeat differs from the defaults.
            Repeat = repeat;
        }
        #endregion

        public void PlayCard(EnemyEncounter encounter, PlayerCard card, Character target, PlayCardResult result)
        {
            // Requires a Weapon slot entry on the main player. The weapon is read at play time, so
            // the components run are those of the weapon held now.
            Item playerWeapon = GameData.GetInstance().MainPlayer.Items[ItemSlot.Weapon];
            
            int finalRepeat = Repeat;
            if (ConditionalRepeat != ConditionalValueMethod.None)
            {
                finalRepeat = GameData.GetInstance().History.CurrentEncounterHistory.ResolveConditionalValue(ConditionalRepeat, target, result);
            }

            // target can be null
            string repeatText = finalRepeat == 1 ? string.Empty : $" {finalRepeat} times";
            // repeatText is empty for a count of 1 and " 3 times" for 3. Outside AllOpponents the
            // target's Name is read, so a target is needed there.
            if (AppliesTo == TargetType.AllOpponents)
            {
                result.AddNarrative($"You attack all enemies with your {playerWeapon.Name}{repeatText}.");                
            }
            else
            {
                result.AddNarrative($"You attack the {target.Name} with your {playerWeapon.Name}{repeatText}.");
            }
                                    
            // Example: Repeat 2 with a weapon holding Use components A and B runs A, B, A, B. A
            // count of 0 runs nothing, but the narrative still says "0 times".
            for (int r = 0; r < finalRepeat; r++)
            {
                foreach (var component in playerWeapon.Components.OfType<ICardPlayable>().Where(c => c.Trigger == ComponentTrigger.Use))
                {
                    if (AppliesTo == TargetType.AllOpponents && component.AppliesTo == TargetType.SingleOpponent)
                    {
                        // This changes the weapon's own component, so it is switched back right
                        // after the call to keep the weapon's targeting as it was.
                        component.AppliesTo = TargetType.AllOpponents;
                        component.PlayCard(encounter, card, target, result);
                        component.AppliesTo = TargetType.SingleOpponent;
                    }
                    else
                    {
                        component.PlayCard(encounter, card, target, result);
                    }
                }                
            }
        }

        public GameEventResult Use(EnemyEncounter encounter, Character target)
        {
            GameEventResult result = new GameEventResult();
            Item playerWeapon = GameData.GetInstance().MainPlayer.Items[ItemSlot.Weapon];
            
            int finalRepeat = Repeat;
            if (ConditionalRepeat != ConditionalValueMethod.None)
            {
                // Same resolution as in PlayCard, but no PlayCardResult exists here, so null is
                // passed.
                finalRepeat = GameData.GetInstance().History.CurrentEncounterHistory.ResolveConditionalValue(ConditionalRepeat, target, null);
            }

            string repeatText = finalRepeat == 1 ? string.Empty : $" {finalRepeat} times";
            if (AppliesTo == TargetType.AllOpponents)
            {
                result.AddNarrative($"You attack all enemies with your {playerWeapon.Name}{repeatText}.");
            }
            else
            {
                result.AddNarrative($"You attack the {target.Name} with your {playerWeapon.Name}{repeatText}.");
            }

            for (int r = 0; r < finalRepeat; r++)
            {                
                // Unlike PlayCard, this selects IUseableComponent and merges the narratives of
                // each returned result.
                foreach (var component in playerWeapon.Components.OfType<IUseableComponent>().Where(c => c.Trigger == ComponentTrigger.Use))
                {
                    if (AppliesTo == TargetType.AllOpponents && component.AppliesTo == TargetType.SingleOpponent)
                    {
                        component.AppliesTo = TargetType.AllOpponents;
                        result.MergeNarratives(component.Use(encounter, target));
                        component.AppliesTo = TargetType.SingleOpponent;
                    }
                    else
                    {
                        result.MergeNarratives(component.Use(encounter, target));
                    }
                }                
            }

            return result;
        }

        public string ModifyEffectDescription(string source)
        {
            if (string.IsNullOrEmpty(source))
            {
                StringBuilder result = new StringBuilder();

                // Example: AllOpponents with Repeat 2 gives "Attack all enemies with your Weapon 2
                // times", and a single target with Repeat 1 gives "Attack with your Weapon".
                // ConditionalRepeat is not reflected in this text.
                result.Append($"Attack { (AppliesTo == TargetType.AllOpponents ? "all enemies " : string.Empty)}with your Weapon{ (Repeat > 1 ? $" {Repeat} times" : string.Empty)}");

                return result.ToString();
            }

            // A supplied source is returned unchanged.
            return source;
        }

        public void AddLinkedEffects(List<CharacterEffectID> effectIDs)
        {
            // This is a special case - the real linked effects should be calculated when it is called, not precomputed.
        }

        public IComponent MakeCopy()
        {
            return new WeaponUse(this);
        }
    }
}
