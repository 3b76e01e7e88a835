/*
 * Lists gameplay modes: story, casual, rogue and hard.
 */
namespace MINELIX.Tragic.Model
{
    public enum GameplayMode
    {
        Story,
        Casual,
        Rogue,
        Hard
    }
}
