/*
 * A component parent that holds a list of components, fetches one or all of a given type, and
 * copies the whole group.
 */
using System.Collections.Generic;

namespace MINELIX.Tragic.Model.Component
{
    public interface IComponentGroup : IComponentParent
    {
        List<IComponent> Components { get; }

        T GetComponent<T>() where T : IComponent;
        List<T> GetComponents<T>() where T : IComponent;

        IComponentGroup CopyComponents();
    }
}
