/*
 * Lists what a component can apply to: one opponent, all opponents, self, or no target.
 */
namespace MINELIX.Tragic.Model
{
    public enum TargetType
    {
        SingleOpponent,
        AllOpponents,
        Self,
        NoTarget
    }
}
