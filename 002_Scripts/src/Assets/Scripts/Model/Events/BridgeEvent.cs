/*
 * A dialog event in which each of four topic links gives the player one charm item. The
 * link-to-item map is static, built once and shared by every instance. Choosing a topic adds one
 * charm to the inventory and asks for a character sheet refresh. Other links only show their
 * response entry.
 */
using System.Collections.Generic;

namespace MINELIX.Tragic.Model.Events
{
    public class BridgeEvent : IDialogEvent
    {
#region Properties
        // What the bridge keeper hands over for each topic talked about
        private static Dictionary<string, string> Charms { get; set; }

        #region IStoryEvent
        public string ID
        {
            get { return "BRIDGE"; }
            set { /*  Not allowed */ }
        }
        public string Title
        {
            get { return "Bridge"; }
            set { /* Not allowed */ }
        }
        public string DialogSequenceID
        {
            get { return "Event_Bridge"; }
            set { /*  Not allowed */ }
        }
        public string InitialEntryID
        {
            get { return "BridgeIntro"; }
            set { /*  Not allowed */ }
        }
        #endregion
#endregion

#region Constructors
        /// <summary>
        /// The static constructor runs before first use, so Charms is filled before any choice is
        /// handled.
        /// </summary>
        static BridgeEvent()
        {
            Charms = new Dictionary<string, string>
            {
                { "BridgeMath", "I_INFINITY_CHARM" },
                { "BridgePhilosophy", "I_OMEGA_CHARM" },
                { "BridgeLove", "I_HEART_CHARM" },
                { "BridgeGod", "I_ANKH_CHARM" }
            };
        }
#endregion

#region Methods
        public GameEventResult StartEvent()
        {
            return new GameEventResult();
        }

        public GameEventResult HandleDialogChoiceMade(string linkID, DialogEntry responseEntry)
        {
            var result = new GameEventResult(false, responseEntry);
            // The lookup guard keeps unknown links out of the indexers below.
            if(Charms.ContainsKey(linkID))
            {
                GameData data = GameData.GetInstance();
                // AddToInventory adds to any count already held, so choosing the same topic again
                // adds another charm.
                data.MainPlayer.AddToInventory(data.ItemPool[Charms[linkID]], 1);
                result.IsCharacterSheetUpdateRequired = true;
            }
            return result;
        }
#endregion
    }
}
