/*
 * Adds an ApplyEffectTarget to a character action, naming whom it applies to.
 */
using System;

namespace MINELIX.Tragic.Model.Action
{
    public interface ITargetableAction : ICharacterAction
    {
        ApplyEffectTarget Target { get; set; }

    }
}
