/*
 * Lists encounter phases: not started, player turn, enemy turn, and completed.
 */
namespace MINELIX.Tragic.Model
{
    public enum EnemyEncounterPhase
    {
        NotStarted,
        PlayerTurn,
        EnemyTurn,
        Completed
    }
}
