/*
 * Drives a dialog event made up of three fights. Each dialog link starts a fight by returning a
 * result that asks for an enemy encounter built from a named template in the encounter pool.
 * HandleEncounterWin picks the dialog entry to continue with, based on how many fights have been
 * won so far.
 */
namespace MINELIX.Tragic.Model.Events
{
    public class WildEvent : IEventWithEncounters, IDialogEvent
    {
        
#region Properties
        /// <summary>
        /// The number of wins handled so far. It starts at 0 and lasts as long as this event object
        /// does.
        /// </summary>
        private int EncounterIndex { get; set; }
        #region IStoryEvent
        public string ID
        {
            get { return "WILD"; }
            set { /*  Not allowed */ }
        }
        public string Title
        {
            get { return "Wild"; }
            set { /* Not allowed */ }
        }
        public string DialogSequenceID
        {
            get { return "Event_Wild"; }
            set { /*  Not allowed */ }
        }
        public string InitialEntryID
        {
            get { return "WildIntro"; }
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
            // Indexes 0, 1 and 2 map to the first, second and third win entries; from the fourth
            // call on, no EntryID is set.
            if(EncounterIndex==0)
            {
                result.EntryID = "Wild_FirstFightWin";
            }
            else if(EncounterIndex==1)
            {
                result.EntryID = "Wild_SecondFightWin";
            }
            else if(EncounterIndex==2)
            {
                result.EntryID = "Wild_ThirdFightWin";
            }
            // Incremented after the entry is chosen, so the first win reads index 0.
            EncounterIndex +=1;
            return result;
        }

        public GameEventResult HandleDialogChoiceMade(string linkID, DialogEntry responseEntry)
        {
            // Each fight link looks up its encounter template in EncounterPool by a fixed key
            // through the indexer.
            if(linkID == "Wild_FirstFight") return new GameEventResult(false, null) {IsEnemyEncounterRequired=true, EnemyEncounterTemplate = GameData.GetInstance().EncounterPool["WILD_FIRST"]};
            if(linkID == "Wild_SecondFight") return new GameEventResult(false, null) {IsEnemyEncounterRequired=true, EnemyEncounterTemplate = GameData.GetInstance().EncounterPool["WILD_SECOND"]};
            if(linkID == "Wild_ThirdFight") return new GameEventResult(false, null) {IsEnemyEncounterRequired=true, EnemyEncounterTemplate = GameData.GetInstance().EncounterPool["WILD_THIRD"]};            

            // Any other link continues with the chosen response entry.
            return new GameEventResult(false, responseEntry);
        }
#endregion
    }
}
