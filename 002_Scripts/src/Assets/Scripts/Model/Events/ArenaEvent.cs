/*
 * A dialog event with three arena fights in a row. Choosing one of the three fight links returns a
 * result that asks for an enemy encounter built from the matching pool template. Each win then
 * picks its follow-up entry from a per-instance count of wins handled, whichever fight link
 * started the encounter. The third win also gives the champion's belt.
 */
namespace MINELIX.Tragic.Model.Events
{
    public class ArenaEvent : IDialogEvent, IEventWithEncounters
    {
        
#region Properties
        /// <summary>
        /// Starts at 0. The values 0, 1 and 2 select the first, second and third win entries. Any
        /// later win keeps the entry the result was built with.
        /// </summary>
        private int EncounterIndex { get; set; }
        #region IStoryEvent
        public string ID
        {
            get { return "ARENA"; }
            // The assigned value is dropped, so the event's ID stays fixed.
            set { /*  Not allowed */ }
        }
        public string Title
        {
            get { return "Arena"; }
            set { /* Not allowed */ }
        }
        public string DialogSequenceID
        {
            get { return "Event_Arena"; }
            set { /*  Not allowed */ }
        }
        public string InitialEntryID
        {
            get { return "ArenaIntro"; }
            set { /*  Not allowed */ }
        }
        #endregion
#endregion

#region Methods
        
        public GameEventResult StartEvent()
        {
            return new GameEventResult();
        }

        public GameEventResult HandleEncounterWin()
        {
            var result = new GameEventResult(false, null);
            if(EncounterIndex==0)
            {
                result.EntryID = "Arena_FirstFightWin";
            }
            else if(EncounterIndex==1)
            {
                result.EntryID = "Arena_SecondFightWin";
            }
            else if(EncounterIndex==2)
            {
                // The champion's belt, a souvenir the Finale asks about
                GameData data = GameData.GetInstance();
                data.MainPlayer.AddToInventory(data.ItemPool["I_ARENA_BELT"], 1);
                result.EntryID = "Arena_ThirdFightWin";
            }
            // The count rises after the entry is chosen, so the first win reads 0.
            EncounterIndex +=1;
            return result;
        }

        public GameEventResult HandleDialogChoiceMade(string linkID, DialogEntry responseEntry)
        {
            // Fight links return no response entry and request an encounter instead.
            if(linkID == "Arena_FirstFight") return new GameEventResult(false, null) {IsEnemyEncounterRequired=true, EnemyEncounterTemplate = GameData.GetInstance().EncounterPool["ARENA_FIRST"]};
            if(linkID == "Arena_SecondFight") return new GameEventResult(false, null) {IsEnemyEncounterRequired=true, EnemyEncounterTemplate = GameData.GetInstance().EncounterPool["ARENA_SECOND"]};
            if(linkID == "Arena_ThirdFight") return new GameEventResult(false, null) {IsEnemyEncounterRequired=true, EnemyEncounterTemplate = GameData.GetInstance().EncounterPool["ARENA_THIRD"]};

            // Any other link shows the dialog's own response entry.
            return new GameEventResult(false, responseEntry);
        }
#endregion
    }
}
