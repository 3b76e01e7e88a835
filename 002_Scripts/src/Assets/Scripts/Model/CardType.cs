/*
 * Lists the four card types: attack, effect, charm and curse.
 */
namespace MINELIX.Tragic.Model
{
    public enum CardType
    {
        Attack,
        Effect,
        Charm,
        Curse,
    }
}
