/*
 * The base game event: it can be started and can answer a dialog choice, and both return a
 * GameEventResult.
 */
namespace MINELIX.Tragic.Model.Events
{
    public interface IGameEvent
    {
        GameEventResult StartEvent();

        GameEventResult HandleDialogChoiceMade(string linkID, DialogEntry responseEntry);
    }
}
