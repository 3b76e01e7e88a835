/*
 * Lists the creature groups an enemy can belong to, ending with Other.
 */
namespace MINELIX.Tragic.Model
{
    public enum EnemyGroup
    {
        Beast,
        Bird,
        Demon,
        Dragon,
        Elemental,
        Human,
        Insect,
        Rodent,
        Snake,
        Totem,
        Undead,
        Other
    }
}
