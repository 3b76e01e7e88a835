/*
 * Lists damage types: physical, arcane, both, or none.
 */
namespace MINELIX.Tragic.Model
{
    public enum DamageType
    {
        Physical,
        Arcane,
        Both,
        None,
    }
}
