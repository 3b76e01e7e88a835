/*
 * A card the player owns, built on Card. It adds energy cost, rarity, class limits and links to
 * effects. Its component list rewrites the description, sets the damage type and supports
 * reversing it. The copy constructor copies every field and adds each component's MakeCopy result.
 * CreateFromTemplate uses it to make non-template cards, and the copied UniqueID lets an encounter
 * copy still be matched to its deck card.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MINELIX.Tragic.Model.Component;
using MINELIX.Tragic.Model.Effect;

namespace MINELIX.Tragic.Model
{
    /// <summary>
    /// A card the player can own and play.
    /// </summary>
    public class PlayerCard : Card
    {
        #region Properties
        /// <summary>
        /// Holds the raw text; the getter applies the modifiers again on every read.
        /// </summary>
        private string effectDescription;

        /// <summary>
        /// The card's text, passed through each component that fills in or writes its part of it.
        /// </summary>
        public string EffectDescription
        {
            get
            {
                string description = effectDescription;
                // Modifiers run in component order, each receiving the previous one's output. With
                // none, the raw text is returned.
                foreach (var modifier in Components.OfType<IEffectDescriptionModifier>())
                {
                    description = modifier.ModifyEffectDescription(description);
                }

                return description;
            }
            set
            {
                effectDescription = value;
            }
        }

        public string NarrativeDescription { get; set; }
        public int BaseEnergyCost { get; set; }
        public int EnergyCostDelta { get; set; }
        public bool IsEnergyDeltaCurrentTurnOnly { get; set; }
        /// <summary>
        /// The cost is clamped at zero: base 2 with delta -3 gives 0, and base 2 with delta +1
        /// gives 3.
        /// </summary>
        public int EnergyCost { get { return Math.Max(0, BaseEnergyCost + EnergyCostDelta); } }
        public bool IsTemplate { get; set; }
        public Rarity Rarity { get; set; }
        public TargetType Targets { get; set; }
        public CardGroup Group { get; set; }
        public CardType Classification { get; set; }
        public List<PlayerClass> ClassRestrictions { get; private set; }
        public List<CharacterEffectID> LinkedEffects { get; set; }
        public int StatModificationCount { get; set; }

        // Identifies a card of the player's deck, and the encounter copies made of it.
        public Guid UniqueID { get; set; }

        public bool IsDamageTypeReversed
        {
            // True when any reversable component reports reversed; false when there are none.
            get { return Components.OfType<IDamageTypeReversable>().Any(c => c.IsDamageTypeReversed); }
        }
        #endregion

        #region Constructors
        public PlayerCard()
        {
            ClassRestrictions = new List<PlayerClass>();
            LinkedEffects = new List<CharacterEffectID>();
        }

        public PlayerCard(PlayerCard other)
            : this()
        {
            ID = other.ID;
            Name = other.Name;
            // The backing field is copied rather than EffectDescription, so modifier output isn't
            // stored and then modified a second time.
            effectDescription = other.effectDescription;
            NarrativeDescription = other.NarrativeDescription;
            BaseEnergyCost = other.BaseEnergyCost;
            EnergyCostDelta = other.EnergyCostDelta;
            IsEnergyDeltaCurrentTurnOnly = other.IsEnergyDeltaCurrentTurnOnly;
            IsTemplate = other.IsTemplate;
            Rarity = other.Rarity;
            Targets = other.Targets;
            Group = other.Group;
            Classification = other.Classification;
            // AddRange fills the new lists made by this(), so the copy doesn't share lists with
            // the source.
            ClassRestrictions.AddRange(other.ClassRestrictions);
            LinkedEffects.AddRange(other.LinkedEffects);
            StatModificationCount = other.StatModificationCount;
            UniqueID = other.UniqueID;
            // Each component is copied through MakeCopy into this card's own list.
            foreach (var component in other.Components)
            {
                Components.Add(component.MakeCopy());
            }
        }
        #endregion

        #region Methods
        public static string GetRarityName(Rarity? rarity)
        {
            // A null rarity gives an empty string; otherwise the enum name is returned.
            return rarity == null ? string.Empty : rarity.ToString();
        }

        public static string GetClassificationName(CardType? classification)
        {
            return classification == null ? string.Empty : classification.ToString();
        }

        public string GetRarityName()
        {
            return GetRarityName(Rarity);
        }

        public string GetClassificationName()
        {
            return GetClassificationName(Classification);
        }

        public override Card CreateFromTemplate()
        {
            // The copy is identical except that it is no longer a template, and it keeps the same
            // UniqueID.
            return new PlayerCard(this) { IsTemplate = false };
        }

        public bool IsAllowedForClass(PlayerClass playerClass)
        {
            // An empty restriction list allows every class.
            return ClassRestrictions.Count == 0 || ClassRestrictions.Contains(playerClass);
        }

        public T GetComponent<T>() where T : IComponent
        {
            // Returns the first component of that type, or the default (null for reference types)
            // when there is none.
            return Components.OfType<T>().FirstOrDefault();
        }

        public IEnumerable<T> GetComponents<T>() where T : IComponent
        {
            return Components.OfType<T>();
        }

        /// <summary>
        /// Swaps physical and arcane damage on every component that can be reversed.
        /// </summary>
        public void ReverseDamageType()
        {
            // Calls ReverseDamageType on each reversable component; components of other kinds are
            // left alone.
            foreach (var reversable in Components.OfType<IDamageTypeReversable>())
            {
                reversable.ReverseDamageType();
            }
        }

        /// <summary>
        /// The card's damage type, from its damage components: Both when they mix physical and arcane.
        /// </summary>
        public DamageType GetDamageType()
        {
            // Trace: Physical, None, Arcane gives Physical, then None is skipped, then Arcane
            // meets Physical and returns Both. Physical, Physical stays Physical, and no damage
            // components give None.
            DamageType result = DamageType.None;
            foreach (var damageType in Components.OfType<IDamageTypeComponent>().Select(c => c.DamageType))
            {
                if (damageType == DamageType.Both
                    || (damageType == DamageType.Arcane && result == DamageType.Physical)
                    || (damageType == DamageType.Physical && result == DamageType.Arcane))
                {
                    return DamageType.Both;
                }

                // None never overwrites a type already found.
                if (damageType != DamageType.None)
                {
                    result = damageType;
                }
            }

            return result;
        }
        #endregion
    }
}
