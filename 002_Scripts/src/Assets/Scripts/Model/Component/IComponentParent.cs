/*
 * Lets callers test for a component type, with an optional deep search, and get the children as a
 * list.
 */
using System.Collections.Generic;

namespace MINELIX.Tragic.Model.Component
{
    public interface IComponentParent
    {
        bool HasComponent<T>() where T : IComponent;
        bool HasComponent<T>(bool deepSearch) where T : IComponent;
        List<IComponent> GetChildren();
    }
}
