/*
 * Lists item rarities: normal, epic and legendary.
 */
namespace MINELIX.Tragic.Model
{
    public enum Rarity
    {
        Normal,
        Epic,
        Legendary
    }
}
