/*
 * Runs a grindstone dialog in which the player grinds rocks, and some rocks yield a mineral that
 * goes into the inventory. HandleDialogChoiceMade dispatches on the chosen link. A new rock
 * advances a rock counter and resets a grind counter. Each grind advances the grind counter and
 * swaps in progress text, and the fifth grind swaps in a break entry from HandleRockBreak.
 * IsGoodRock decides from the rock counter alone whether a break pays out, so rewards follow a
 * fixed schedule and not chance. Both counters live on the instance, and StartEvent leaves them as
 * they are.
 */
using MINELIX.Tragic.Model.Events;
using System;
using System.Linq;

namespace MINELIX.Tragic.Model.Events
{
    /// <summary>
    /// A grindstone that yields minerals from some of the rocks the player grinds
    /// </summary>
    public class GrindEvent : IStoryEvent, IDialogEvent
    {
        public string ID { get { return "GRIND"; } set { } }
        public string Title { get { return "Grind"; } set { } }
        public string DialogSequenceID { get { return "Event_Grind"; } set { } }

        public string InitialEntryID { get { return "GrindIntro"; } set { } }

        /// <summary>
        /// Number of rocks picked up through the GrindNewRock link. It starts at 0 and is the only
        /// input to IsGoodRock.
        /// </summary>
        private int RockCount { get; set; }

        /// <summary>
        /// Grinds applied to the current rock. It is reset to 0 on each new rock, and the fifth
        /// grind breaks the rock.
        /// </summary>
        private int RockGrindCount { get; set; }

        public GameEventResult StartEvent()
        {
            return new GameEventResult();
        }
        public GameEventResult HandleDialogChoiceMade(string linkID, DialogEntry responseEntry)
        {
            GameEventResult result = new GameEventResult(false, responseEntry);

            // Both links grant one mineral directly, without any grinding.
            if (linkID == "GrindExamineMineral" || linkID == "GrindAskAboutMineral")
            {
                AddMineralToInventory();

                return result;
            }
            else if (linkID == "GrindNewRock")
            {
                this.RockCount++;
                this.RockGrindCount = 0;

                return result;
            }
            else if (linkID == "GrindGrind")
            {
                this.RockGrindCount++;
                // Progress text goes into a new entry built from the response, not into the
                // response entry itself. The variable is reassigned so that the lines below edit
                // the new entry.
                result.Entry = responseEntry = new DialogEntry(responseEntry);

                // A count of 1 keeps the response's own text, and counts 2 to 4 replace it with
                // text that describes the rock wearing down.
                if (this.RockGrindCount == 2)
                {
                    responseEntry.Text = "Pushing hard against the grindstone, the wheel continues to break away the unwanted debris.";
                }
                else if (this.RockGrindCount == 3)
                {
                    responseEntry.Text = "The rough wheel continues its turning as you pedal and push, hardly noticing now the passage of time.";
                }
                else if (this.RockGrindCount == 4)
                {
                    responseEntry.Text = "The rock in your hand grows smaller and smaller and should soon break apart.";
                }

                if (this.RockGrindCount == 5)
                {
                    // At the fifth grind the whole entry is replaced by the break entry.
                    result.Entry = HandleRockBreak();
                }

                return result;
            }

            return result;
        }

        private DialogEntry HandleRockBreak()
        {
            DialogEntry entry = new DialogEntry("Grind_HandleRockBreak")
            {
                ClearScreen = true,
                Speaker = DialogSpeaker.SisterInGame,
            };

            if (this.IsGoodRock(this.RockCount))
            {
                HandleRockBreakWithReward(entry);
            }
            else
            {
                HandleRockBreakWithoutReward(entry);
            }

            // The response's choices are dropped, so after a break the only options are another
            // rock or leaving.
            entry.Choices.Clear();
            entry.AddChoice("GrindNewRock", "Pick up a new rock");
            entry.AddChoice("[Action]Leave", "Stand up and continue your journey");

            return entry;
        }

        /// <summary>
        /// Fixed reward schedule by rock number: rocks 1 and 3, then every 5th up to 20, every 8th
        /// up to 80 (24, 32 … 80), every 10th up to 150 and every 20th after that. For example,
        /// rock 40 gives 40 % 8 == 0 and pays out, while rock 45 does not.
        /// </summary>
        private bool IsGoodRock(int i)
        {
            if (i == 1 || i == 3)
            {
                return true;
            }

            if (i <= 20)
            {
                return i % 5 == 0;
            }

            if (i <= 80)
            {
                return i % 8 == 0;
            }

            if (i <= 150)
            {
                return i % 10 == 0;
            }

            return i % 20 == 0;
        }

        private void HandleRockBreakWithReward(DialogEntry responseEntry)
        {
            responseEntry.Text = "\"Continuing to applying pressure on the rock against the grindstone, the dull, rough areas of the stone break apart, revealing a set of shiny minerals contained inside. As the rock breaks apart, its contents fall into a little bucket. The larger minerals collect in the bucket, while the rough particles slip through and are channeled through a chute to somewhere beneath the room.\"\n\"You select one of the minerals from the bucket as before and add it to your inventory, then push the button and watch as the others whisk away once again.\"";

            AddMineralToInventory();
        }

        private void HandleRockBreakWithoutReward(DialogEntry responseEntry)
        {
            responseEntry.Text = "\"Continuing to applying pressure on the rock against the grindstone, the dull, rough areas of the stone break apart. The rock appears to be a dud. There are no minerals to be found within it and all the fragments of the rock fall through the bottom of the bucket in front of you.\"";
        }

        private void AddMineralToInventory()
        {
            // Shared by the examine/ask links and by rewarded breaks. Each call adds one unit of
            // the pool item.
            GameData data = GameData.GetInstance();
            data.MainPlayer.AddToInventory(data.ItemPool["I_GRIND_MINERAL"], 1);
        }
    }
}
