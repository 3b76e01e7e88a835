/*
 * A dialog event in which the song and story links each give a souvenir item at most once. The
 * inventory itself records whether it was given. The character sheet refresh is asked for only
 * when an item was actually added, and other links just show their response entry.
 */
namespace MINELIX.Tragic.Model.Events
{
    public class CampfireEvent : IDialogEvent
    {
#region Properties
        #region IStoryEvent
        public string ID
        {
            get { return "CAMPFIRE"; }
            set { /*  Not allowed */ }
        }
        public string Title
        {
            get { return "Campfire"; }
            set { /* Not allowed */ }
        }
        public string DialogSequenceID
        {
            get { return "Event_Campfire"; }
            set { /*  Not allowed */ }
        }
        public string InitialEntryID
        {
            get { return "CampfireIntro"; }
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
            var result = new GameEventResult(false, responseEntry);
            if(linkID == "CampfireSong")
            {
                // AddSouvenir returns false when the item is already owned, so no refresh is
                // requested then.
                result.IsCharacterSheetUpdateRequired = AddSouvenir("I_BANJOLA_STRING");
            }
            else if(linkID == "CampfireStory")
            {
                result.IsCharacterSheetUpdateRequired = AddSouvenir("I_WOLF_TOOTH");
            }
            return result;
        }

        // A song or a story gives its souvenir once
        private bool AddSouvenir(string itemID)
        {
            GameData data = GameData.GetInstance();
            Item item = data.ItemPool[itemID];
            // Only key presence is checked, so an item held with any count, even zero, blocks a
            // second gift.
            if(data.MainPlayer.Inventory.ContainsKey(item)) return false;

            data.MainPlayer.AddToInventory(item, 1);
            return true;
        }
#endregion
    }
}
