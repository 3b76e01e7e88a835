/*
 * Adds a settable damage type to a character action, alongside the GetDamageType query it
 * inherits.
 */
namespace MINELIX.Tragic.Model.Action
{
    public interface IDamageTypeAction : ICharacterAction
    {
        DamageType DamageType { get; set; }
    }
}
