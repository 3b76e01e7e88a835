/*
 * A component whose damage type may be reversible: the reversibility flag is read-only, while the
 * reversed flag and ReverseDamageType can change it.
 */
namespace MINELIX.Tragic.Model.Component
{
    internal interface IDamageTypeReversable : IComponent
    {
        bool IsDamageTypeReversable { get; }
        bool IsDamageTypeReversed { get; set; }
        void ReverseDamageType();
    }
}
