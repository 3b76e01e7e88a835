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
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            Trigger = other.Trigger;
            AppliesTo = other.AppliesTo;
            IsDamageTypeReversed = other.IsDamageTypeReversed;
            foreach (IComponent item in other.Left)
            {
                Left.Add(item.MakeCopy());
            }

            foreach (IComponent item2 in other.Right)
            {
                Right.Add(item2.MakeCopy());
            }
        }

        public void PlayCard(EnemyEncounter encounter, PlayerCard card, Character target, PlayCardResult result)
        {
            foreach (ICardPlayable item in Left.OfType<ICardPlayable>())
            {
                item.PlayCard(encounter, card, target, result);
            }

            foreach (ICardPlayable item2 in Right.OfType<ICardPlayable>())
            {
                item2.PlayCard(encounter, card, target, result);
            }
        }

        public GameEventResult Use(EnemyEncounter encounter, Character target)
        {
            GameEventResult gameEventResult = new GameEventResult();
            foreach (IUseableComponent item in Left.OfType<IUseableComponent>())
            {
                gameEventResult.MergeNarratives(item.Use(encounter, target));
            }

            foreach (IUseableComponent item2 in Right.OfType<IUseableComponent>())
            {
                gameEventResult.MergeNarratives(item2.Use(encounter, target));
            }

            return gameEventResult;
        }

        public void AddLinkedEffects(List<CharacterEffectID> effectIDs)
        {
            foreach (ILinkedEffectComponent item in Left.OfType<ILinkedEffectComponent>())
            {
                item.AddLinkedEffects(effectIDs);
            }

            foreach (ILinkedEffectComponent item2 in Right.OfType<ILinkedEffectComponent>())
            {
                item2.AddLinkedEffects(effectIDs);
            }
        }

        public void ReverseDamageType()
        {
            IsDamageTypeReversed = !IsDamageTypeReversed;
            foreach (IDamageTypeReversable item in Left.OfType<IDamageTypeReversable>())
            {
                item.ReverseDamageType();
            }

            foreach (IDamageTypeReversable item2 in Right.OfType<IDamageTypeReversable>())
            {
                item2.ReverseDamageType();
            }
        }

        public bool HasComponent<T>() where T : IComponent
        {
            return HasComponent<T>(deepSearch: false);
        }

        public bool HasComponent<T>(bool deepSearch) where T : IComponent
        {
            if (Enumerable.Count(Left, (IComponent c) => c is T) > 0)
            {
                return true;
            }

            if (Enumerable.Count(Right, (IComponent c) => c is T) > 0)
            {
                return true;
            }

            if (deepSearch)
            {
                foreach (IComponentParent item in Left.OfType<IComponentParent>())
                {
                    if (item.HasComponent<T>(deepSearch))
                    {
                        return true;
                    }
                }

                foreach (IComponentParent item2 in Right.OfType<IComponentParent>())
                {
                    if (item2.HasComponent<T>(deepSearch))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public List<IComponent> GetChildren()
        {
            List<IComponent> list = new List<IComponent>();
            list.AddRange(Left);
            list.AddRange(Right);
            return list;
        }

        private T GetComponent<T>(bool isLeft) where T : IComponent
        {
            foreach (IComponent item in (isLeft ? Left : Right))
            {
                if (item is T)
                {
                    return (T)item;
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
