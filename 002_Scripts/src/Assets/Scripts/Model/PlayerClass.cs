/*
 * Lists the three player classes: berserker, rogue and mage.
 */
namespace MINELIX.Tragic.Model
{
    public enum PlayerClass
    {
        Berserker,
        Rogue,
        Mage
    }
}
