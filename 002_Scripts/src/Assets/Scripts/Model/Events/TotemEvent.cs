/*
 * Runs a dialog event in which the player pays soul essence to remove curse cards from the deck,
 * at a fixed price per card. On the remove choice, HandleDialogChoiceMade checks for curses and
 * enough currency and picks the next entry. On the pick link it returns a card choice limited by
 * both the curse count and what the player can pay. HandleCardSelection then charges for and
 * removes the chosen cards and moves on to the removed entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MINELIX.Tragic.Model.Events
{
    public class TotemEvent : IDialogEvent, ICardSelectionEvent
    {
#region Properties
        /// <summary>
        /// The price per removed curse, set once in the static constructor.
        /// </summary>
        private static int RemovalCost { get; set; }

        #region IStoryEvent
        /// <summary>
        /// These identifiers are fixed; the setters ignore any value assigned.
        /// </summary>
        public string ID
        {
            get { return "TOTEM"; }
            set { /*  Not allowed */ }
        }
        public string Title
        {
            get { return "Totem"; }
            set { /* Not allowed */ }
        }
        public string DialogSequenceID
        {
            get { return "Event_Totem"; }
            set { /*  Not allowed */ }
        }
        public string InitialEntryID
        {
            get { return "TotemIntro"; }
            set { /*  Not allowed */ }
        }
        #endregion
#endregion

#region Constructors
        static TotemEvent()
        {
            RemovalCost = 15;
        }
#endregion
        
#region Methods
        public GameEventResult StartEvent()
        {
            return new GameEventResult();
        }

        public GameEventResult HandleCardSelection(string linkID, List<PlayerCard> selectedCards)
        {
            if(linkID != "TotemPickCards") throw new Exception("Card selection handler called for unexpected link: "+linkID);
            PlayerCharacter player= GameData.GetInstance().MainPlayer;
            // The limit is checked before anything changes, so a selection is charged all or
            // nothing. Example: with 40 essence, 3 cards cost 45 and throw, while 2 cards cost 30
            // and leave 10.
            if(selectedCards.Count*RemovalCost > player.Currency) throw new Exception("Too many cards selected in Totem event");
            
            foreach(var card in selectedCards)
            {
                player.RemoveFromDeck(card);
                player.Currency -= RemovalCost;
            }

            var result = new GameEventResult(false, null);
            result.EntryID = "TotemCursesRemoved";
            result.IsCharacterSheetUpdateRequired = true;
            return result;
        }

        public GameEventResult HandleDialogChoiceMade(string linkID, DialogEntry responseEntry)
        {
            if(linkID == "TotemCursesRemove")
            {
                PlayerCharacter player = GameData.GetInstance().MainPlayer;
                // The checks run in order: no curses first, then too little essence; otherwise the
                // dialog moves on to picking cards.
                if(player.PlayerDeck.Cards.OfType<PlayerCard>().Count(c => c.Classification == CardType.Curse)==0)
                    return new GameEventResult(false, null) { EntryID = "TotemCursesRemoveNoCurses"};
                if(player.Currency < RemovalCost)
                    return new GameEventResult(false, null) { EntryID = "TotemCursesRemoveNoEssence"};
                return new GameEventResult(false, null) { EntryID = "TotemCursesRemovePickCards"};
            }
            else if(linkID == "TotemPickCards")
            {
                List<PlayerCard> cursesInDeck = GameData.GetInstance().MainPlayer.PlayerDeck.Cards.OfType<PlayerCard>().Where(c => c.Classification == CardType.Curse).ToList();
                var result = new GameEventResult(false,responseEntry);
                result.IsCardChoiceRequired=true;
                // Integer division gives how many removals the player can afford. Example: 4
                // curses and 40 essence give min(4, 2) = 2.
                result.CardChoiceMax = Math.Min(cursesInDeck.Count, GameData.GetInstance().MainPlayer.Currency / RemovalCost);
                // A minimum of 0 lets the player confirm without choosing any card.
                result.CardChoiceMin = 0;
                result.CardChoices = cursesInDeck;
                if(cursesInDeck.Count == 1)
                    result.CardChoiceTitle = "Choose the curse if you want to remove it";
                else
                    result.CardChoiceTitle = "Choose up to "+result.CardChoiceMax+" curses to remove";
                return result;
            }
            // Any other link passes the response entry through unchanged.
            return new GameEventResult(false,responseEntry);
        }
#endregion
    }
}
