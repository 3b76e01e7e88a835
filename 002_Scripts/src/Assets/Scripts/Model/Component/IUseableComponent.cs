/*
 * A component set off by a ComponentTrigger and aimed by a TargetType. It is used on an encounter
 * and a target character and returns a GameEventResult.
 */
using MINELIX.Tragic.Model.Events;

namespace MINELIX.Tragic.Model.Component
{
    public interface IUseableComponent : IComponent
    {
        ComponentTrigger Trigger { get; set; }
        TargetType AppliesTo { get; set; }

        GameEventResult Use(EnemyEncounter encounter, Character target);
    }
}
