/*
 * A game event that handles one selected item for a link ID.
 */
namespace MINELIX.Tragic.Model.Events
{
    public interface IItemSelectionEvent : IGameEvent
    {
        GameEventResult HandleItemSelection(string linkID, Item item);
    }
}
