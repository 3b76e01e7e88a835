/*
 * Holds a character's stats, its effects keyed by ID and its hidden component groups, and keeps
 * hit points and defenses in range as they change. Copying rebuilds the effects and groups through
 * their copy constructors, so the copy gets its own instances rather than sharing the source's.
 * Adding and removing defense go through one private helper that applies a DamageType to physical,
 * arcane or both.
 */
using System;
using System.Collections.Generic;
using MINELIX.Tragic.Model.Component;
using MINELIX.Tragic.Model.Effect;
using MINELIX.Tragic.Model.Events;

namespace MINELIX.Tragic.Model
{
    /// <summary>
    /// A character taking part in the game: the player, an enemy or the dungeon master.
    /// </summary>
    public class Character
    {
        #region Properties
        public string ID { get; set; }
        public string Name { get; set; }
        public string NarrativeDescription { get; set; }
        public int HitPoints { get; set; }
        public int MaxHitPoints { get; set; }
        public int PhysicalDefense { get; set; }
        public int ArcaneDefense { get; set; }
        public bool IsTemplate { get; set; }
        public Dictionary<CharacterEffectID, CharacterEffect> Effects { get; private set; }

        // Component groups added by cards (AddHiddenComponents), triggered like item components.
        public List<BasicComponentGroup> HiddenComponents { get; private set; }
        #endregion

        #region Constructors
        public Character()
        {
            Effects = new Dictionary<CharacterEffectID, CharacterEffect>();
            HiddenComponents = new List<BasicComponentGroup>();
        }

        public Character(Character other)
            : this()
        {
            // The private copy is called, not the virtual CopyInto, so a subclass override does
            // not run during construction.
            other.CopyCharacterInto(this);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Copies this character's values into the target, effects and hidden components included.
        /// </summary>
        public virtual void CopyInto(Character target)
        {
            CopyCharacterInto(target);
        }

        private void CopyCharacterInto(Character target)
        {
            target.ID = ID;
            target.Name = Name;
            target.NarrativeDescription = NarrativeDescription;
            target.HitPoints = HitPoints;
            target.MaxHitPoints = MaxHitPoints;
            target.PhysicalDefense = PhysicalDefense;
            target.ArcaneDefense = ArcaneDefense;
            target.IsTemplate = IsTemplate;

            // The target's effects and groups are cleared first, so the copy replaces them rather
            // than merging into them.
            target.Effects.Clear();
            foreach (var effect in Effects.Values)
            {
                target.Effects[effect.ID] = new CharacterEffect(effect);
            }

            target.HiddenComponents.Clear();
            foreach (var group in HiddenComponents)
            {
                target.HiddenComponents.Add(new BasicComponentGroup(group));
            }
        }

        public void AddDefense(int amount, DamageType type)
        {
            // Hands a fresh, empty event collection to the virtual overload, so subclass overrides
            // still run.
            AddDefense(amount, type, new TriggeredEventCollection());
        }

        /// <summary>
        /// Adds (or, when negative, drains) defense of the given type.
        /// </summary>
        public virtual void AddDefense(int amount, DamageType type, TriggeredEventCollection events)
        {
            // The base version does not use the events.
            ChangeDefense(amount, type);
        }

        public void RemoveDefense(int amount, DamageType type)
        {
            // Negates the amount, so removing 5 from 3 defense clamps to 0.
            ChangeDefense(-amount, type);
        }

        // Defense never falls below 0.
        private void ChangeDefense(int amount, DamageType type)
        {
            // Both changes physical and arcane: ChangeDefense(-4, Both) on 6 physical and 2 arcane
            // gives 2 and 0.
            if (type == DamageType.Physical || type == DamageType.Both)
            {
                PhysicalDefense = Math.Max(0, PhysicalDefense + amount);
            }

            if (type == DamageType.Arcane || type == DamageType.Both)
            {
                ArcaneDefense = Math.Max(0, ArcaneDefense + amount);
            }
        }

        public void ResetDefenses()
        {
            PhysicalDefense = 0;
            ArcaneDefense = 0;
        }

        public void ReduceHitPoints(int amount)
        {
            // Clamped at 0: 10 damage on 7 HP leaves 0.
            HitPoints = Math.Max(0, HitPoints - amount);
        }

        public void IncreaseHitPoints(int amount)
        {
            // Capped at MaxHitPoints: 18 of 20 healed by 5 gives 20.
            HitPoints = Math.Min(MaxHitPoints, HitPoints + amount);
        }

        public void IncreaseMaxHitPoints(int amount)
        {
            MaxHitPoints += amount;
        }
        #endregion
    }
}
