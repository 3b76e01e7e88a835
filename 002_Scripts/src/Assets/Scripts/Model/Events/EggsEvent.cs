/*
 * A dialog event in which eating heals the player and asks for a health display update. Leaving
 * returns no entry and asks the game to advance. Every other link shows its response entry.
 */
namespace MINELIX.Tragic.Model.Events
{
    public class EggsEvent : IDialogEvent
    {
#region Properties
        #region IStoryEvent
        public string ID
        {
            get { return "EGGS"; }
            set { /*  Not allowed */ }
        }
        public string Title
        {
            get { return "Eggs"; }
            set { /* Not allowed */ }
        }
        public string DialogSequenceID
        {
            get { return "Event_Eggs"; }
            set { /*  Not allowed */ }
        }
        public string InitialEntryID
        {
            get { return "EggsIntro"; }
            set { /*  Not allowed */ }
        }
        #endregion
#endregion

#region Methods
        public GameEventResult StartEvent()
        {
            return new GameEventResult();
        }

        public GameEventResult HandleDialogChoiceMade(string linkID, DialogEntry responseEntry)
        {
            if(linkID == "EggsEat")
            {
                // A meal restores a fifth of the player's hit points
                PlayerCharacter player = GameData.GetInstance().MainPlayer;
                // Integer division rounds down: 47 max hit points heal 9, and a maximum below 5
                // heals 0.
                player.IncreaseHitPoints(player.MaxHitPoints / 5);
                return new GameEventResult(false, responseEntry) {IsCharacterHealthUpdateRequired = true};
            }
            // A null entry together with IsGameAdvance ends the dialog and moves the game on.
            if(linkID == "EggsLeave") return new GameEventResult(false, null) {IsGameAdvance = true};

            return new GameEventResult(false, responseEntry);
        }
#endregion
    }
}
