/*
 * Carries what an event step asks for next: card or item choices, an enemy encounter, a game
 * advance, a sheet or health refresh, narrative lines, and the next dialog entry, given directly
 * or by EntryID. Each call builds a fresh result, and events set only the fields they need.
 */
using System.Collections.Generic;

namespace MINELIX.Tragic.Model.Events
{
    public class GameEventResult
    {
        #region Properties and Fields
        public bool IsCardChoiceRequired { get; set; }
        public string CardChoiceTitle { get; set; }
        public int CardChoiceMin { get; set; }
        public int CardChoiceMax { get; set; }
        public List<PlayerCard> CardChoices { get; set; }

        public bool IsItemChoiceRequired { get; set; }
        public string ItemChoiceTitle { get; set; }
        public string ItemChoiceDeclineText { get; set; }
        public bool ItemChoiceRequiresChoice { get; set; }
        public bool ItemChoiceIsPurchase { get; set; }
        public bool ItemChoiceIsTrade { get; set; }
        public List<Item> ItemChoices { get; set; }

        public bool IsEnemyEncounterRequired { get; set; }
        public EnemyEncounter EnemyEncounterTemplate { get; set; }

        public bool IsGameAdvance { get; set; }
        public bool IsCharacterSheetUpdateRequired { get; set; }
        public bool IsCharacterHealthUpdateRequired { get; set; }

        public List<string> Narrative { get; set; }

        public DialogEntry Entry { get; set; }
        /// <summary>
        /// Names an entry to jump to; GambleEvent sets it while leaving Entry null.
        /// </summary>
        public string EntryID { get; set; }

        public bool IsHandled { get; set; }
        #endregion

        /// <summary>
        /// Only Narrative is created here; CardChoices and ItemChoices stay null until assigned.
        /// </summary>
        public GameEventResult() : base()
        {
            this.IsCardChoiceRequired = false;
            this.IsEnemyEncounterRequired = false;
            this.Narrative = new List<string>();
        }

        public GameEventResult(PlayCardResult playCardResult) : this()
        {
            foreach(string s in playCardResult.Narratives)
            {
                this.AddNarrative(s);
            }
        }

        /// <summary>
        /// The usual form for dialog events: pass the entry to show next, or null.
        /// </summary>
        public GameEventResult(bool isHandled, DialogEntry entry) : this()
        {
            this.IsHandled = isHandled;
            this.Entry = entry;
        }

        #region Operation
        public void AddNarrative(string message)
        {
            this.Narrative.Add(message);
        }

        /// <summary>
        /// Appends the other result's lines after this one's, in their order.
        /// </summary>
        public void MergeNarratives(GameEventResult result)
        {
            foreach(string narrative in result.Narrative)
            {
                this.AddNarrative(narrative);
            }
        }
        #endregion
    }
}
