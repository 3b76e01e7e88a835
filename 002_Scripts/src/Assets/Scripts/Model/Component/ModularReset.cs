/*
 * Names three reset points: never, start of match and start of round.
 */
namespace MINELIX.Tragic.Model.Component
{
    public enum ModularReset
    {
        Never,
        StartOfMatch,
        StartOfRound
    }
}
