/*
 * A component that carries a settable DamageType.
 */
namespace MINELIX.Tragic.Model.Component
{
    internal interface IDamageTypeComponent : IComponent
    {
        DamageType DamageType { get; set; }
    }
}
