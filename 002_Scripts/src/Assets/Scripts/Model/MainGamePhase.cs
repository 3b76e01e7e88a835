/*
 * Lists top-level game phases; the tutorial controller sets InTutorial while it runs.
 */
namespace MINELIX.Tragic.Model
{
    public enum MainGamePhase
    {
        NotStarted,
        InDialog,
        InTutorial,
        InEnemyEncounter
    }
}
