/*
 * A game event that handles a list of selected player cards for a link ID and returns a
 * GameEventResult.
 */
using System.Collections.Generic;

namespace MINELIX.Tragic.Model.Events
{
    public interface ICardSelectionEvent : IGameEvent
    {
        GameEventResult HandleCardSelection(string linkID, List<PlayerCard> selectedCards);
    }
}
