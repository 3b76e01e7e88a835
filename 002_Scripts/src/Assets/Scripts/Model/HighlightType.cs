/*
 * Lists highlight styles with None first; the tutorial uses Buff to mark characters.
 */
namespace MINELIX.Tragic.Model
{
    public enum HighlightType
    {
        None,
        Buff,
        Attack,
        Curse,
    }
}
