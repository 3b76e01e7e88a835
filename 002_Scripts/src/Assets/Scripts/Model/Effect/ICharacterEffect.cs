/*
 * Describes a character effect: its ID, name and description, when it is destroyed, and how many
 * times it has been applied. It also holds flags for stacking, hiding and being a template.
 */
using MINELIX.Tragic.Model.Action;
using MINELIX.Tragic.Model.Component;
using MINELIX.Tragic.Model.Events;

namespace MINELIX.Tragic.Model.Effect
{
    internal interface ICharacterEffect
    {
        CharacterEffectID ID { get; set; }
        string Name { get; set; }
        string Description { get; set; }
        EffectDestructionType DestructionType { get; set; }
        int ApplicationCount { get; set; }
        bool IsStackable { get; set; }
        bool IsHidden { get; set; }
        bool IsTemplate { get; set; }
    }
}
