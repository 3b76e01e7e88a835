/*
 * Lists when an effect is destroyed: by custom handling, at end of match, or at end of turn.
 */
namespace MINELIX.Tragic.Model.Effect
{
    public enum EffectDestructionType
    {
        Custom,
        EndOfMatch,
        EndOfTurn
    }
}
