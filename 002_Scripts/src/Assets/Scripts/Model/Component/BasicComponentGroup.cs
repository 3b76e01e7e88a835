/*
 * A list of components with typed lookups, used through IComponentGroup. Copies go through each
 * component's MakeCopy, so a copied group holds new component instances, and deep HasComponent
 * searches recurse into components that are themselves component parents.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MINELIX.Tragic.Model.Component
{
    /// <summary>
    /// A plain group of components, such as the hidden components added to a character.
    /// </summary>
    public class BasicComponentGroup : IComponentGroup
    {
#region Properties
        public List<IComponent> Components { get; private set; }
#endregion

#region Constructors
        public BasicComponentGroup()
        {
            Components = new List<IComponent>();
        }

        // Create a deep clone of "other"
        public BasicComponentGroup(BasicComponentGroup other) : this()
        {
            if(other==null)
            {
                 throw new ArgumentNullException("other");
            }
            foreach(var component in other.Components)
            {
                Components.Add(component.MakeCopy());
            }
        }
#endregion

#region IComponentGroup
        public T GetComponent<T>() where T : IComponent
        {
            // Returns the first match in list order, or default (null for classes) when none
            // matches.
            return Components.OfType<T>().FirstOrDefault();
        }

        public List<T> GetComponents<T>() where T : IComponent
        {
            return Components.OfType<T>().ToList();
        }

        public IComponentGroup CopyComponents()
        {
            return new BasicComponentGroup(this);
        }

        public bool HasComponent<T>() where T : IComponent
        {
            return HasComponent<T>(false);
        }

        public bool HasComponent<T>(bool deepSearch) where T : IComponent
        {
            if(Components.Any(c => c is T))
            {
                return true;
            }
            // A shallow search checks only this group's direct components.
            return deepSearch && Components.OfType<IComponentParent>().Any(c => c.HasComponent<T>(true));
        }

        public List<IComponent> GetChildren()
        {
            // A new list, so callers can change it without changing the group; the components in
            // it are the same instances.
            return new List<IComponent>(Components);
        }
#endregion
    }
}
