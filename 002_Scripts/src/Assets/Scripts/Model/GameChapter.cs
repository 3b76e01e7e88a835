/*
 * Lists chapters from Test and Tutorial through three numbered chapters to Finale and Special.
 */
namespace MINELIX.Tragic.Model
{
    public enum GameChapter
    {
        Test,
        Tutorial,
        Chapter1,
        Chapter2,
        Chapter3,
        Finale,
        Special
    }
}
