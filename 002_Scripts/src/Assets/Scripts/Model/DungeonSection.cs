/*
 * Lists dungeon sections, from None through three numbered sections to the final boss.
 */
namespace MINELIX.Tragic.Model
{
    public enum DungeonSection
    {
        None,
        First,
        Second,
        Third,
        FinalBoss
    }
}
