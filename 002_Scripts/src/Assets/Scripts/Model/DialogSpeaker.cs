/*
 * Lists who speaks a dialog line: brother or sister, in or out of game, or the tutorial.
 */
namespace MINELIX.Tragic.Model
{
    public enum DialogSpeaker
    {
        BrotherInGame,
        SisterInGame,
        BrotherOutOfGame,
        SisterOutOfGame,
        Tutorial
    }
}
