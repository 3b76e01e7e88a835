/*
 * Runs a bone-throwing gamble as a dialog event. The player bets 1 to 5 essence, and each Cast
 * sums two throws of 0 to 5; that sum either settles the round or sets a Point that later casts
 * must match. HandleDialogChoiceMade routes each chosen link ID to a branch that changes currency,
 * debt or credit, then returns the next entry, either built in code or named by EntryID. PlaceBet
 * sets the round state (BetAmount, CastIndex, Point) that Cast and its win, push and loss handlers
 * read, so a bet must be placed before casting. Winnings that overflow the purse pay off the house
 * loan first and then become house credit, which refills the purse after losses.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MINELIX.Tragic.Model.Events
{
    public class GambleEvent : IEventWithEncounters, IDialogEvent
    {
        #region Properties and Fields
        private GameData data;
        private PlayerCharacter player;
        /// <summary>
        /// ID, Title, DialogSequenceID and InitialEntryID return fixed strings, and their setters
        /// discard any assigned value.
        /// </summary>
        public string ID
        {
            get { return "GAMBLE"; }
            set { }
        }

        public string Title
        {
            get { return "Gamble"; }
            set { }
        }

        public string DialogSequenceID
        {
            get { return "Event_Gamble"; }
            set { }
        }
        public string InitialEntryID
        {
            get { return "GambleIntro"; }
            set { }
        }
        /// <summary>
        /// Outstanding debt to the house. Each loan raises it by 25, winnings beyond MaxCurrency
        /// lower it, and GambleLeaveCheck checks it before the player may leave freely.
        /// </summary>
        public int BorrowAmount { get; set; }

        /// <summary>
        /// House credit built from winnings beyond MaxCurrency; HandleLoss pays it back into the
        /// purse.
        /// </summary>
        public int CreditAmount { get; set; }
        /// <summary>
        /// Wager of the current round. PlaceBet has already taken it from the purse, so a loss
        /// subtracts nothing further.
        /// </summary>
        public int BetAmount { get; set; }
        /// <summary>
        /// 0 on the opening cast of a round; 1 to 3 count the on-point casts that follow, and a
        /// miss at 3 loses.
        /// </summary>
        public int CastIndex { get; set; }
        /// <summary>
        /// Set by an opening cast that neither wins, pushes nor loses, so only 2, 3, 4, 6, 7 or 8
        /// can become the Point.
        /// </summary>
        public int Point { get; set; }
        /// <summary>
        /// Sum of the last two throws, from 0 to 10.
        /// </summary>
        public int CastValue { get; set; }
        /// <summary>
        /// Running totals kept across all rounds played in this event instance.
        /// </summary>
        public int TotalBet { get; set; }
        public int TotalWon { get; set; }
        public int GamesCount { get; set; }
        public int CastCount { get; set; }

        public int BorrowCount { get; set; }

        /// <summary>
        /// Chosen at random by GambleTrade and given up by GambleTradeItem.
        /// </summary>
        public Item TradeItem { get; set; }

        /// <summary>
        /// Loads the shared GameData on first access and caches it in the field.
        /// </summary>
        private GameData Data
        {
            get
            {
                if (this.data == null)
                {
                    this.data = GameData.GetInstance();
                }

                return this.data;
            }
            set { this.data = value; }
        }

        /// <summary>
        /// Resolved through Data on first access, then cached.
        /// </summary>
        private PlayerCharacter Player
        {
            get
            {
                if (this.player == null)
                {
                    this.player = this.Data.MainPlayer;
                }

                return this.player;
            }
            set { this.player = value; }
        }
        #endregion

        #region Event Handling
        /// <summary>
        /// Starting needs no setup here, so an empty result is returned.
        /// </summary>
        public GameEventResult StartEvent()
        {
            return new GameEventResult();
        }

        /// <summary>
        /// After a won fight, the dialog is sent to the entry named GambleEncounterWin by ID rather
        /// than given an entry object.
        /// </summary>
        public GameEventResult HandleEncounterWin()
        {
            return new GameEventResult(false, null){EntryID = "GambleEncounterWin"};
        }
        
        public GameEventResult HandleDialogChoiceMade(string linkID, DialogEntry responseEntry)
        {
            // Default outcome keeps the response entry the dialog already chose; the branches
            // below either return it, alter it or replace it.
            GameEventResult result = new GameEventResult(false, responseEntry);
            if(linkID == "GambleFollow")
            {
                // Following the host grants one I_CRYSTAL_CUP from the item pool.
                Player.AddToInventory(data.ItemPool["I_CRYSTAL_CUP"], 1);
                return result;
            }
            else if(linkID == "GambleEssenceCheck")
            {
                // With 50 essence or less, the dialog is redirected to the loan offer instead of
                // the chosen response.
                if(Player.Currency <= 50)
                {
                    return new GameEventResult(false, null){EntryID = "GambleEssenceLoan"};
                }

                return result;
            }
            else if(linkID == "GambleEssenceLoanTake")
            {
                // Each loan adds 25 to both the purse and the debt. Loans stack, so taking two
                // leaves a debt of 50.
                BorrowCount++;
                BorrowAmount += 25;
                Player.AddCurrency(25);
                result.IsCharacterSheetUpdateRequired = true;
                return result;
            }
            else if(linkID == "GamblePlaceBet")
            {
                // An empty purse cannot bet, so the dialog goes to the no-essence entry.
                if(Player.Currency == 0)
                {
                    return new GameEventResult(false, null){EntryID = "GamblePlaceBetNoEssence"};
                }

                // Builds a fresh entry that reuses the response text and offers one choice per
                // affordable bet. With 3 essence, only Bet 1 to Bet 3 appear.
                DialogEntry e = new DialogEntry("Internal_PlaceBet", DialogSpeaker.SisterInGame, responseEntry.Text, true);
                for(int i = 1; i <= 5; i++)
                {
                    // The player field was filled by the Player access above.
                    if(player.Currency >= i)
                    {
                        e.AddChoice(string.Format("GamblePlaceBet{0}", i), string.Format("Bet {0} Essence", i));
                    }
                }
                return new GameEventResult(false, e);
            }
            else if(linkID.StartsWith("GamblePlaceBet") && linkID.Length == ("GamblePlaceBet".Length + 1))
            {
                int bet = int.Parse(linkID.Substring("GamblePlaceBet".Length));
                this.PlaceBet(bet);
                result.IsCharacterSheetUpdateRequired = true;
                return result;
            }
            else if(linkID.StartsWith("GambleCast") || linkID.StartsWith("GambleFirstCast"))
            {
                // First and later casts both go through Cast, which tells them apart by CastIndex.
                return new GameEventResult(false, this.Cast()){IsCharacterSheetUpdateRequired = true};
            }
            else if(linkID.StartsWith("GambleLeaveCheck"))
            {
                if(BorrowAmount > 0)
                {
                    result.Entry = null;
                    result.EntryID = "GambleLeaveDebtStart";
                    return result;
                }

                result.Entry = null;
                result.IsGameAdvance = true;
            }
            else if(linkID == "GambleLeaveDebtStart")
            {
                // Replaces the response entry's own choices with one repayment option that fits
                // the purse, followed in every case by a refusal.
                result.Entry.Choices.Clear();

                // Example: with a debt of 50, holding 60 offers repayment, holding 20 offers only
                // an apology for being short, and holding 0 offers the no-essence apology.
                if(Player.Currency >= BorrowAmount)
                {
                    result.Entry.AddChoice("GambleLeaveDebtPaid", string.Format("Repay the {0} soul essence", BorrowAmount));
                }
                else if(Player.Currency > 0)
                {
                    result.Entry.AddChoice("GambleLeaveDebtCantPayHaveEssence", string.Format("Appologize for being short the {0} soul essence", BorrowAmount));
                }
                else
                {
                    result.Entry.AddChoice("GambleLeaveDebtCantPayNoEssence", "Appologize for having no more soul essence");
                }

                result.Entry.AddChoice("GambleLeaveDebtWontPay", string.Format("Refuse to repay the {0} soul essence", BorrowAmount));

                return result;
            }
            else if(linkID == "GambleLeaveDebtPaid")
            {
                // Deducts the full debt from the purse in one step.
                Player.Currency -= BorrowAmount;
                result.IsCharacterSheetUpdateRequired = true;
                return result;
            }
            else if(linkID == "GambleTrade")
            {
                // Only items outside the Armor, Weapon and Inventory slots can be asked for. When
                // there are none, the chosen response stands unchanged.
                List<Item> tradable = Player.Items.Values.Where(i => i.Slot != ItemSlot.Armor && i.Slot != ItemSlot.Weapon && i.Slot != ItemSlot.Inventory).ToList();

                if(tradable.Count == 0)
                {
                    return result;
                }

                // Picks one candidate uniformly with the shared game random and keeps it for
                // GambleTradeItem.
                TradeItem = tradable[Data.GameRandom.Next(tradable.Count)];
                result.Entry = new DialogEntry("Internal_GambleTrade", DialogSpeaker.SisterInGame, string.Format("\"Your {0}. I'm sure it is nothing but a trifle to you, and a debt must be repaid you must agree. Yes, the generosity of Gondroff returns. Give me your {0} and you may consider the debt repaid.' Gondroff smiles on at you expectantly.\"", TradeItem.Name));
                result.Entry.AddChoice("GambleTradeItem", string.Format("Give Gondroff the {0}", TradeItem.Name));
                result.Entry.AddChoice("GambleLeaveDebtWontPay2", "Refuse the trade");

                result.IsCharacterSheetUpdateRequired = true;
                return result;
            }
            else if(linkID == "GambleTradeItem")
            {
                // The item is given away by unequipping its slot.
                Player.Unequip(this.TradeItem.Slot);
                result.IsCharacterSheetUpdateRequired = true;
                return result;
            }
            else if(linkID == "GambleLeaveFight")
            {
                // Starts the THREE_THEROC fight with IsHandled set. HandleEncounterWin supplies
                // the entry that follows a win.
                result.IsHandled = true;
                result.IsEnemyEncounterRequired = true;
                result.EnemyEncounterTemplate = Data.EncounterPool["THREE_THEROC"];
                return result;
            }

            return result;
        }

        /// <summary>
        /// Opens a new round. It resets CastIndex and Point so the next Cast counts as an opening
        /// cast, updates the counters, and takes the wager from the purse up front.
        /// </summary>
        private void PlaceBet(int betAmount)
        {
            this.GamesCount++;
            this.CastIndex = 0;
            this.Point = 0;
            this.BetAmount = betAmount;
            this.TotalBet += betAmount;
            GameData.GetInstance().MainPlayer.Currency -= betAmount;
        }
        /// <summary>
        /// Throws two values of 0 to 5, so CastValue spans 0 to 10, then checks win, push and loss
        /// in that order. Example: opening throws of 3 and 4 give 7, which is none of 9, 5, 0, 1 or
        /// 10, so Point becomes 7 and CastIndex becomes 1.
        /// </summary>
        private DialogEntry Cast()
        {
            DialogEntry entry = new DialogEntry("Internal_GambleFirstCast")
            {
                Text = "",
                ClearScreen = true,
                Speaker = DialogSpeaker.SisterInGame
            };
            int iBone1 = Data.GameRandom.Next(6);
            int iBone2 = Data.GameRandom.Next(6);

            this.CastValue = (iBone1 + iBone2);
            entry.Text = string.Format("\"You throw the bones. The first throw of your Cast comes up {0}. You collect the bones and throw again. The second throw of you cast comes up with {1} - giving you {2} for your Cast.\"\n", iBone1, iBone2, this.CastValue);
            
            if(this.IsWinningCast())
            {
                this.HandleWin(entry);
            }
            else if(this.IsPushCast())
            {
                this.HandlePush(entry);
            }
            else if(this.IsLosingCast())
            {
                this.HandleLoss(entry);
            }
            else
            {
                // Only the opening cast sets the Point; later casts that decide nothing just
                // advance the index.
                if(this.CastIndex == 0)
                {
                    this.Point = (iBone1 + iBone2);
                }
                this.CastCount++;
                this.CastIndex++;
                this.HandleNextCast(entry);
            }

            return entry;
        }

        /// <summary>
        /// Pays bet × (multiplier + 1), which is the bet plus its winnings. An opening 9 pays 2 ×
        /// bet. Meeting Point 8 on the first on-point cast pays 6 × bet, so a bet of 3 returns 18.
        /// </summary>
        private void HandleWin(DialogEntry entry)
        {
            if(this.CastIndex == 0)
            {
                entry.Text += string.Format("\"'The Ruby Eye is thrown,' the host declares. 'You win.' The host grants you the contents of both vials in the circle.\"");
            }

            int winMultiplier = this.GetReturnMultiplier();
            int winAmount = (this.BetAmount * (winMultiplier + 1));
            
            // Opening wins switch on 0, which matches no case, so only the Ruby Eye text above is
            // added.
            switch(this.CastIndex == 0 ? 0 : winMultiplier)
            {
                case 1:
                    entry.Text += string.Format("\"'The Point is met', the host declares. 'You win.' The host grants you the contents of both vials in the circle, a total of {0} essence.\"", winAmount);
                    break;
                case 2:
                    entry.Text += string.Format("\"'The Point is met', the host declares. 'You win.' The host doubles the contents of the house vial then grants you the contents of both vials in the circle, a total of {0} essence.\"", winAmount);
                    break;
                case 3:
                    entry.Text += string.Format("\"'The Point is met', the host declares. 'You win.' The host triples the contents of the house vial then grants you the contents of both vials in the circle, a total of {0} essence.\"", winAmount);
                    break;
                case 4:
                    entry.Text += string.Format("\"'The Point is met', the host declares. 'You win.' The host quadruples the contents of the house vial then grants you the contents of both vials in the circle, a total of {0} essence.\"", winAmount);
                    break;
                case 5:
                    entry.Text += string.Format("\"'The High Peak Point is met', the host declares. 'Congratulations on your win!' Ceremonially, the host arrays four new vials around the vial containing your bet, each one containing an equal amount of soul essence. The contents of each are handed to you, a total of {0} essence.\"", winAmount);
                    break;
            }
            
            // Winnings beyond MaxCurrency go to the debt first and then to credit. Example:
            // holding 90 of 100 and winning 18 gives an extra 8. With a debt of 5, the debt is
            // cleared and credit becomes 3; with a debt of 25, the debt drops to 17.
            if(Player.Currency + winAmount > Player.MaxCurrency)
            {
                int extra = (Player.Currency + winAmount) - Player.MaxCurrency;
                if(this.BorrowAmount > 0)
                {
                    if(extra <= this.BorrowAmount)
                    {
                        entry.Text += string.Format("\n\"'Your winnings appear to be more than you can hold. Not to worry, though. The excess {0} essence has been applied to your debt to the house, reducing that debt to {1}.'\"", extra, this.BorrowAmount - extra);
                    }
                    else
                    {
                        entry.Text += string.Format("\n\"'Your winnings appear to be more than you can hold. Some of the excess has been applied to your debt to the house, which you have now fully repaid. The remainder {0} has been applied as a house credit.'\"", extra - this.BorrowAmount);
                    }

                    this.BorrowAmount -= extra;

                    if(this.BorrowAmount < 0)
                    {
                        // A negative debt means the extra exceeded it, and that surplus becomes
                        // the credit.
                        this.CreditAmount = -1 * this.BorrowAmount;
                        this.BorrowAmount = 0;
                    }
                }
                else
                {
                    if(this.CreditAmount == 0)
                    {
                        entry.Text += string.Format("\n\"'Your winnings appear to be more than you can hold. Not to worry, though. The excess {0} essence has been added as a house credit in your name.'\"", extra);
                    }
                    else
                    {
                        entry.Text += string.Format("\n\"'Your winnings once again exceed your capacity to carry them. Your house credit has increased by {0} essence and now totals {1}'\"", extra, this.CreditAmount + extra);
                    }

                    this.CreditAmount += extra;
                }
            }

            // The full win is passed to AddCurrency after the debt and credit bookkeeping above.
            Player.AddCurrency(winAmount);
            this.AddPlaceBetChoice(entry);
            this.AddLeaveChoice(entry);
        }

        /// <summary>
        /// A push happens only on an opening 5, and it returns the wager that PlaceBet already
        /// took.
        /// </summary>
        private void HandlePush(DialogEntry entry)
        {
            entry.Text += String.Format("\"'The Weary Bones,' says the host. 'The first cast results in a push.' The host returns your bet of {0} to you.\"", this.BetAmount);
            Player.AddCurrency(this.BetAmount);
            this.AddPlaceBetChoice(entry);
            this.AddLeaveChoice(entry);
        }

        /// <summary>
        /// The wager was removed by PlaceBet, so a loss only reports it. Any house credit then
        /// refills the purse up to MaxCurrency.
        /// </summary>
        private void HandleLoss(DialogEntry entry)
        {
            // Opening losses are sums of 0, 1 or 10; later losses are a 5 or a third on-point cast
            // that misses.
            if(this.CastIndex == 0)
            {
                if(this.CastValue == 0)
                {
                    entry.Text += string.Format("'The Dead Sleep,' says the host. 'You lose this round.' He quickly collects the {0} essence from your wager.", this.BetAmount);
                }
                else if(this.CastValue == 1)
                {
                    entry.Text += string.Format("'The One in White,' says the host. 'You lose this round.' He quickly collects the {0} essence from your wager.", this.BetAmount);
                }
                else
                {
                    entry.Text += string.Format("'The Dead Rise,' says the host. 'You lose this round.' He quickly collects the {0} essence from your wager.", this.BetAmount);
                }
            }
            else if(this.CastValue == 5)
            {
                entry.Text += string.Format("'The Repear Appears,' says the host. 'You lose this round.' He quickly collects the {0} essence from your wager.", this.BetAmount);
            }
            else
            {
                entry.Text += string.Format("'Three Strikes,' says the host. 'You lose this round.' He quickly collects the {0} essence from your wager.", this.BetAmount);
            }

            if(this.CreditAmount > 0)
            {
                if(this.CreditAmount > Player.MaxCurrency - Player.Currency)
                {
                    entry.Text += string.Format("\n\"'Fortunately, you still have ample credit with the house. We have replenshed your personal holdings and you still have {0} credit with the house.'\"", this.CreditAmount - (Player.MaxCurrency - Player.Currency));
                }
                else
                {
                    entry.Text += string.Format("\n\"'Fortunately, you still have some credit with the house.' The host hands you a vial. 'This {0} essence is the last of your house credit.'\"", this.CreditAmount);
                }

                // The refill is the lesser of the credit and the free room. Example: with 30
                // credit and 80 of 100 held, 20 is refilled and 10 credit remains.
                int refill = Math.Min(this.CreditAmount, Player.MaxCurrency - Player.Currency);
                Player.AddCurrency(refill);

                this.CreditAmount -= refill;
            }

            this.AddPlaceBetChoice(entry);
            this.AddLeaveChoice(entry);
        }

        /// <summary>
        /// Describes the on-point cast about to be thrown and its multiplier, then offers that
        /// cast. CastIndex has already been advanced, so 1 reads as "first".
        /// </summary>
        public void HandleNextCast(DialogEntry entry)
        {
            string which = "first";

            if(this.CastIndex == 2)
            {
                which = "second";
            }
            else if(this.CastIndex == 3)
            {
                which = "third and final";
            }
            string returns = "even";
            // A multiplier of 1 keeps the "even" wording.
            int ret = this.GetReturnMultiplier();
            
            if(ret == 2)
            {
                returns = "doubled";
            }
            else if(ret == 3)
            {
                returns = "three-fold";
            }
            else if(ret == 4)
            {
                returns = "four-fold";
            }
            else if(ret == 5)
            {
                returns = "five-fold";
            }

            entry.Text += string.Format("\"'The {0} cast On Point. The Point is {1}. The return is {2}.'\"", which, this.Point, returns);

            this.AddCastChoice(entry);
        }

        private void AddPlaceBetChoice(DialogEntry entry)
        {
            entry.Text += "\n\"'Would you like to play again?'\"";
            entry.AddChoice("GamblePlaceBet", "Play again");
        }

        private void AddLeaveChoice(DialogEntry entry)
        {
            entry.AddChoice("GambleLeaveCheck", "Leave and continue on your journey");
        }

        private void AddCastChoice(DialogEntry entry)
        {
            entry.AddChoice("GambleCast", "Throw your next Cast");
        }

        /// <summary>
        /// Opening casts pay 1. Afterwards the multiplier falls with each on-point cast and is
        /// highest for Points 2 and 8, then 3 and 7, then 4 and 6. Only those six sums can become a
        /// Point, and CastIndex stays within 1 to 3, so Cast's flow never reaches the closing
        /// throw.
        /// </summary>
        private int GetReturnMultiplier()
        {
            if (this.CastIndex == 0)
            {
                return 1;
            }

            if(this.Point == 2 || this.Point == 8)
            {
                switch(this.CastIndex)
                {
                    case 1:
                        return 5;
                    case 2:
                        return 4;
                    case 3:
                        return 3;
                }
            }
            else if(this.Point == 3 || this.Point == 7)
            {
                switch(this.CastIndex)
                {
                    case 1:
                        return 4;
                    case 2:
                        return 3;
                    case 3:
                        return 2;
                }
            }
            else if(this.Point == 4 || this.Point == 6)
            {
                switch(this.CastIndex)
                {
                    case 1:
                        return 3;
                    case 2:
                        return 2;
                    case 3:
                        return 1;
                }
            }

            throw new Exception(string.Format("Should not have reached - CastIndex: {0}, Point: {1}", this.CastIndex, this.Point));
        }

        /// <summary>
        /// An opening cast wins on 9; later casts win by matching the Point.
        /// </summary>
        private bool IsWinningCast()
        {
            if(this.CastIndex == 0)
            {
                return this.CastValue == 9;
            }
            else
            {
                return this.CastValue == this.Point;
            }
        }

        /// <summary>
        /// Only an opening 5 pushes; a later 5 loses in IsLosingCast.
        /// </summary>
        private bool IsPushCast()
        {
            return this.CastIndex == 0 && this.CastValue == 5;
        }

        /// <summary>
        /// Runs after IsWinningCast, so a later cast that matches the Point never gets here. After
        /// the opening, a 5 loses at any index, and the third on-point cast loses on anything else.
        /// </summary>
        private bool IsLosingCast()
        {
            if(this.CastIndex == 0)
            {
                return this.CastValue == 0 || this.CastValue == 1 || this.CastValue == 10;
            }
            else if(this.CastValue == 5)
            {
                return true;
            }
            else if(this.CastIndex == 3 && this.CastValue != this.Point)
            {
                return true;
            }

            return false;
        }
        #endregion
    }
}
