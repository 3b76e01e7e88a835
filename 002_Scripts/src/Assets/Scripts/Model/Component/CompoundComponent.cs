/*
 * Groups components into two ordered lists and runs every operation over the left list first, then
 * the right. Card play, use, linked-effect gathering and damage-type reversal each pass the same
 * arguments to every child that implements the matching interface, and children that don't
 * implement it are skipped. Nested parents are reached through their own implementations, so a
 * tree of components is walked depth-first in list order. Copies are deep: each child is
 * duplicated through its own MakeCopy.
 */
using MINELIX.Tragic.Encounter;
using MINELIX.Tragic.Extensions.Linq;
using MINELIX.Tragic.Model.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using MINELIX.Tragic.Model.Effect;

namespace MINELIX.Tragic.Model.Component
{
    //
    // Summary:
    //     Component type that applies two separate lists of components, left first, then right
    public class CompoundComponent : ICardPlayable, IUseableComponent, IComponent, IDamageTypeReversable, ILinkedEffectComponent, IComponentParent
    {
        public ComponentTrigger Trigger { get; set; }

        public TargetType AppliesTo { get; set; }

        public List<IComponent> Left { get; private set; }

        public List<IComponent> Right { get; private set; }

        public bool IsDamageTypeReversed { get; set; }

        /// <summary>
        /// True when at least one child in either list reports itself reversable; the left list is
        /// checked first and the right list is only checked if no left child qualifies.
        /// </summary>
        public bool IsDamageTypeReversable
        {
            get
            {
                if (!Left.OfType<IDamageTypeReversable>().Any((IDamageTypeReversable c) => c.IsDamageTypeReversable))
                {
                    return Right.OfType<IDamageTypeReversable>().Any((IDamageTypeReversable c) => c.IsDamageTypeReversable);
                }

                return true;
            }
        }

        //
        // Summary:
        //     Default constructor.
        public CompoundComponent()
        {
            // A new compound fires on card play and targets the caster until a copy or caller
            // changes these.
            Trigger = ComponentTrigger.CardPlay;
            AppliesTo = TargetType.Self;
            Left = new List<IComponent>();
            Right = new List<IComponent>();
            IsDamageTypeReversed = false;
        }

        //
        // Summary:
        //     Copy constructor.
        //
        // Parameters:
        //   other:
        //     Another component
        public CompoundComponent(CompoundComponent other)
            : this()
        {
            // The chained this() has already created empty Left and Right lists, so the copies
            // below are appended to fresh lists rather than shared with the source.
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            Trigger = other.Trigger;
            AppliesTo = other.AppliesTo;
            IsDamageTypeReversed = other.IsDamageTypeReversed;
            foreach (IComponent component in other.Left)
            {
                Left.Add(component.MakeCopy());
            }

            foreach (IComponent component in other.Right)
            {
                Right.Add(component.MakeCopy());
            }
        }

        /// <summary>
        /// Every child receives the same PlayCardResult, so narratives and selection requests from
        /// left children are already on it when the right children run.
        /// </summary>
        public void PlayCard(EnemyEncounter encounter, PlayerCard card, Character target, PlayCardResult result)
        {
            foreach (ICardPlayable component in Left.OfType<ICardPlayable>())
            {
                component.PlayCard(encounter, card, target, result);
            }

            foreach (ICardPlayable component in Right.OfType<ICardPlayable>())
            {
                component.PlayCard(encounter, card, target, result);
            }
        }

        public GameEventResult Use(EnemyEncounter encounter, Character target)
        {
            // A fresh result collects the narratives of each useable child in left-then-right
            // order; with no useable children an empty result is returned.
            GameEventResult gameEventResult = new GameEventResult();
            foreach (IUseableComponent component in Left.OfType<IUseableComponent>())
            {
                gameEventResult.MergeNarratives(component.Use(encounter, target));
            }

            foreach (IUseableComponent component in Right.OfType<IUseableComponent>())
            {
                gameEventResult.MergeNarratives(component.Use(encounter, target));
            }

            return gameEventResult;
        }

        public void AddLinkedEffects(List<CharacterEffectID> effectIDs)
        {
            foreach (ILinkedEffectComponent component in Left.OfType<ILinkedEffectComponent>())
            {
                component.AddLinkedEffects(effectIDs);
            }

            foreach (ILinkedEffectComponent component in Right.OfType<ILinkedEffectComponent>())
            {
                component.AddLinkedEffects(effectIDs);
            }
        }

        /// <summary>
        /// Flips this component's flag and then every reversable child's flag, so calling it twice
        /// restores the original state throughout the tree.
        /// </summary>
        public void ReverseDamageType()
        {
            IsDamageTypeReversed = !IsDamageTypeReversed;
            foreach (IDamageTypeReversable component in Left.OfType<IDamageTypeReversable>())
            {
                component.ReverseDamageType();
            }

            foreach (IDamageTypeReversable component in Right.OfType<IDamageTypeReversable>())
            {
                component.ReverseDamageType();
            }
        }

        /// <summary>
        /// Shallow check: only the direct children of both lists are examined.
        /// </summary>
        public bool HasComponent<T>() where T : IComponent
        {
            return HasComponent<T>(deepSearch: false);
        }

        public bool HasComponent<T>(bool deepSearch) where T : IComponent
        {
            // Direct children of both lists are checked before any descent, so a shallow match on
            // the right wins over a deep match on the left.
            if (Enumerable.Count(Left, (IComponent c) => c is T) > 0)
            {
                return true;
            }

            if (Enumerable.Count(Right, (IComponent c) => c is T) > 0)
            {
                return true;
            }

            // Deep search only descends into children that are themselves component parents,
            // passing deepSearch on so the whole subtree is searched.
            if (deepSearch)
            {
                foreach (IComponentParent component in Left.OfType<IComponentParent>())
                {
                    if (component.HasComponent<T>(deepSearch))
                    {
                        return true;
                    }
                }

                foreach (IComponentParent component in Right.OfType<IComponentParent>())
                {
                    if (component.HasComponent<T>(deepSearch))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns a new list, Left entries then Right entries; adding to or removing from it
        /// leaves this component's lists unchanged.
        /// </summary>
        public List<IComponent> GetChildren()
        {
            List<IComponent> children = new List<IComponent>();
            children.AddRange(Left);
            children.AddRange(Right);
            return children;
        }

        private T GetComponent<T>(bool isLeft) where T : IComponent
        {
            foreach (IComponent component in (isLeft ? Left : Right))
            {
                if (component is T)
                {
                    return (T)component;
                }
            }

            return default(T);
        }

        public IComponent MakeCopy()
        {
            return new CompoundComponent(this);
        }
    }
}
