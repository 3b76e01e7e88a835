/*
 * Lists the four compass directions.
 */
namespace MINELIX.Tragic.Model.Events
{
    public enum CardinalDirection
    {
        North,
        South,
        East,
        West
    }
}
