/*
 * Sorts cards into starter, standard and restricted groups.
 */
namespace MINELIX.Tragic.Model
{
    public enum CardGroup
    {
        Starter,
        Standard,
        Restricted,
    }
}
