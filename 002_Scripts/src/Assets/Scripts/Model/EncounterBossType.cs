/*
 * Classifies an encounter as normal, boss or end boss.
 */
namespace MINELIX.Tragic.Model
{
    public enum EncounterBossType
    {
        Normal,
        Boss,
        EndBoss,
    }
}
