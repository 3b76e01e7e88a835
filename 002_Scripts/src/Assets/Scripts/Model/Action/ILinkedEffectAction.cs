/*
 * Adds a read-only list of linked character effect IDs to a character action.
 */
using System.Collections.Generic;
using MINELIX.Tragic.Model.Effect;

namespace MINELIX.Tragic.Model.Action
{
    public interface ILinkedEffectAction : ICharacterAction
    {
        List<CharacterEffectID> LinkedEffects { get; }
    }
}
