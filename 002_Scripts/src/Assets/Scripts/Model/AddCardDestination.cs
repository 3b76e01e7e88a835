/*
 * Lists where an added card can go: the hand, the discard pile or the draw pile.
 */
namespace MINELIX.Tragic.Model
{
    public enum AddCardDestination
    {
        Hand,
        Discard,
        Draw,
    }
}
