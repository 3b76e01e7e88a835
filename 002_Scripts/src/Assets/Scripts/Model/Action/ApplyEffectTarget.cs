/*
 * Lists whom an action's effect can apply to: self, opponent, one ally or all allies.
 */
namespace MINELIX.Tragic.Model.Action
{
    public enum ApplyEffectTarget
    {
        Self,
        Opponent,
        Ally,
        AllAllies,
    }

}
