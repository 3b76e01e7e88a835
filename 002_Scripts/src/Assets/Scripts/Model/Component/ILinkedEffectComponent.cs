/*
 * A component that accepts a list of character effect IDs through AddLinkedEffects.
 */
using System.Collections.Generic;
using MINELIX.Tragic.Model.Effect;

namespace MINELIX.Tragic.Model.Component
{
    internal interface ILinkedEffectComponent : IComponent
    {
        void AddLinkedEffects(List<CharacterEffectID> effectIDs);
    }
}
