/*
 * Runs the market dialog, where the player sells, buys or trades accessories booth by booth.
 * StartEvent stocks three random items per accessory slot in ForSale, and these lists shrink as
 * items are bought during the visit. HandleDialogChoiceMade reads the slot from the suffix of
 * booth, sell and offers links. On a booth link it records the slot as CurrentBooth and offers a
 * sale. On an offers link it asks the caller for an item choice, and HandleItemSelection then
 * settles the purchase or trade. AddBoothChoices builds its links from CurrentBooth, so a booth
 * link must be handled before any entry that uses those links.
 */
using MINELIX.Tragic.Controller;
using MINELIX.Tragic.Model.CardBattle;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MINELIX.Tragic.Model.Events
{
    /// <summary>
    /// Handles the player visiting the market
    /// </summary>
    public class MarketEvent : IStoryEvent, IItemSelectionEvent, IDialogEvent
    {
        public string ID { get { return "MARKET"; } set { } }
        public string Title { get { return "Market"; } set { } }
        public string DialogSequenceID { get { return "Event_Market"; } set { } }

        public string InitialEntryID { get { return "MarketIntro"; } set { } }

        /// <summary>
        /// Slot of the booth entered last. AddBoothChoices builds its links from it.
        /// </summary>
        private ItemSlot CurrentBooth { get; set; }

        /// <summary>
        /// Items on sale per accessory slot. FindForSaleItems rebuilds them, and each purchase or
        /// trade removes one.
        /// </summary>
        private Dictionary<ItemSlot, List<Item>> ForSale { get; set; }

        public MarketEvent()
        {
            this.ForSale = new Dictionary<ItemSlot, List<Item>>();
        }

        public GameEventResult StartEvent()
        {
            this.FindForSaleItems();

            return new GameEventResult();
        }

        public GameEventResult HandleDialogChoiceMade(string linkID, DialogEntry responseEntry)
        {
            // they pucked a booth
            if (linkID.StartsWith("MarketBooth") && !linkID.StartsWith("MarketBooths"))
            {
                GameData data = GameData.GetInstance();
                // The rest of the link is the slot name, so MarketBoothHead gives Head.
                string slotName = linkID.Substring("MarketBooth".Length);
                ItemSlot slot = this.ResolveSlot(slotName);
                this.CurrentBooth = slot;
                if (data.MainPlayer.Items.ContainsKey(slot) && data.MainPlayer.Items[slot] != null)
                {
                    Item toSell = data.MainPlayer.Items[slot];
                    DialogEntry entry = new DialogEntry(responseEntry);
                    entry.ClearScreen = true;
                    entry.Text += $"\n\"The merchant takes a look {this.GetLookName(slot)}. 'I will buy your {toSell.Name} for {toSell.MarketSellPrice} essence, or you may trade for any of my wares and I will give you the essence as credit.'\"";

                    // The quoted sale amount is capped by the room left in the player's vial. For
                    // example, price 40, maximum 100 and current 80 give min(40, 20) = 20, which
                    // also triggers the warning below.
                    int essenceTransaction = Math.Min(toSell.MarketSellPrice, data.MainPlayer.MaxCurrency - data.MainPlayer.Currency);
                    if (toSell.MarketSellPrice > essenceTransaction)
                    {
                        entry.Text += "\n\"Glancing at your vial the merchant adds, 'Take some time to think about it. You may not be able to hold that much essence right now and all transactions are final.'\"";
                    }

                    entry.AddChoice($"MarketSell{slotName}", $"Sell your {toSell.Name} for {essenceTransaction} essence");
                    return new GameEventResult(false, entry);
                }

                // With nothing equipped in the slot, the sequence's own response is shown
                // unchanged.
                return new GameEventResult(false, responseEntry);
            }
            // they want to sell
            else if (linkID.StartsWith("MarketSell"))
            {
                GameData data = GameData.GetInstance();
                string slotName = linkID.Substring("MarketSell".Length);
                ItemSlot slot = this.ResolveSlot(slotName);

                // The slot must hold an item here. The item is read before unequipping so its
                // price stays available.
                Item toSell = data.MainPlayer.Items[slot];

                data.MainPlayer.Unequip(slot);
                int cashForSale = toSell.MarketSellPrice;
                // The full sale price is passed on, not the capped amount quoted in the choice
                // text.
                data.MainPlayer.AddCurrency(cashForSale);

                return new GameEventResult(false, responseEntry)
                {
                    IsCharacterSheetUpdateRequired = true,
                };
            }
            // they want to buy / trade
            else if (linkID.StartsWith("MarketOffers"))
            {
                GameData data = GameData.GetInstance();
                string slotName = linkID.Substring("MarketOffers".Length);
                ItemSlot slot = this.ResolveSlot(slotName);

                Item currentItem = data.MainPlayer.Items.ContainsKey(slot) ? data.MainPlayer.Items[slot] : null;

                // ForSale must already contain the slot. StartEvent adds every accessory slot.
                if (this.ForSale[slot].Count == 0)
                {
                    DialogEntry outOfStockEntry = new DialogEntry("MARKET_NO_ITEMS", DialogSpeaker.SisterInGame, "\"'Sorry,' says the Merchant. 'We are sold out. Please come back tomorrow.'\"")
                    {
                        ClearScreen = true,
                    };
                    this.AddBoothChoices(outOfStockEntry);
                    return new GameEventResult(false, outOfStockEntry);
                }
                else
                {
                    // The purchase and trade flags depend only on whether the slot is filled, and
                    // the player may decline the choice.
                    return new GameEventResult(false, responseEntry)
                    {
                        IsItemChoiceRequired = true,
                        ItemChoiceRequiresChoice = false,
                        ItemChoices = this.ForSale[slot],
                        ItemChoiceIsPurchase = currentItem == null,
                        ItemChoiceIsTrade = currentItem != null,
                        ItemChoiceTitle = currentItem == null ? "Purchase an Accessory" : "Trade for an Accessory",
                        ItemChoiceDeclineText = currentItem == null ? "Cancel Purchase" : "Cancel Trade",
                    };
                }
            }

            return new GameEventResult(false, responseEntry);
        }

        public GameEventResult HandleItemSelection(string linkID, Item item)
        {
            GameData data = GameData.GetInstance();
            // The text starts empty and is set by whichever branch follows.
            GameEventResult result = new GameEventResult(false, new DialogEntry("MARKET_HANDLE_ITEM_CHOICE", DialogSpeaker.SisterInGame, string.Empty));

            // decline
            if (item == null)
            {
                result.Entry.Text = "\"The merchant seems disappointed.\"";
                result.Entry.ClearScreen = true;

                this.AddBoothChoices(result.Entry);
            }
            // purchase / trade
            else
            {
                Item currentItem = data.MainPlayer.Items.ContainsKey(item.Slot) ? data.MainPlayer.Items[item.Slot] : null;
                // A trade credits the worn item's sell price. For example, a buy price of 60 with
                // a worn item selling at 25 costs 35.
                int price = item.MarketBuyPrice - (currentItem == null ? 0 : currentItem.MarketSellPrice);

                // A refusal leaves both the stock and the currency unchanged.
                if (price > data.MainPlayer.Currency)
                {
                    result.Entry.Text = $"\"Though you are intersted in the {item.Name}, the merchant is firm on the price and you do not have the {price} essence required.\"";
                    this.AddBoothChoices(result.Entry);
                }
                else
                {
                    if (currentItem == null)
                    {
                        result.Entry.Text = $"\"You point to the {item.Name} and exchance {price} essence with the merchant to complete the purchase. The merchant hands the {item.Name} to you and you immediately put it on.\"";
                    }
                    else
                    {
                        result.Entry.Text = $"\"You remove your {currentItem.Name} and point the merchant to the {item.Name}. The merchant brings the {item.Name} over and you make the trade, adding {price} essence to your side of the deal. With the transaction complete, you immediately don the {item.Name}.\"\n\"The merchant nods at you approvingly.\"";
                    }

                    // remove from market
                    this.ForSale[item.Slot].Remove(item);

                    result.Entry.ClearScreen = true;
                    result.IsCharacterSheetUpdateRequired = true;

                    // The bought item was removed from this booth's stock above, so it cannot be
                    // bought a second time during the visit.
                    data.MainPlayer.Equip(item);
                    data.MainPlayer.SubtractCurrency(price);

                    this.AddBoothChoices(result.Entry);
                }
            }

            return result;
        }

        private void AddBoothChoices(DialogEntry entry)
        {
            bool isLeftBooth = this.IsCurrentBoothLeft();
            // Head, Neck and Waist booths are on the left. Wrist, Finger and Foot fall to the
            // right.
            entry.AddChoice(isLeftBooth ? "MarketBoothsLeft" : "MarketBoothsRight", "Leave the booth");
            // ResolveSlot must accept the name Item.GetSlotName returns, or this link fails when
            // it is followed.
            entry.AddChoice($"MarketOffers{Item.GetSlotName(this.CurrentBooth)}", "View the merchant's offerings");
        }

        private bool IsCurrentBoothLeft()
        {
            return this.IsLeftBooth(this.CurrentBooth);
        }

        private bool IsLeftBooth(ItemSlot slot)
        {
            return slot == ItemSlot.Head || slot == ItemSlot.Neck || slot == ItemSlot.Waist;
        }

        /// <summary>
        /// Maps a link suffix to a slot. An unknown suffix throws.
        /// </summary>
        private ItemSlot ResolveSlot(string slotName)
        {
            switch (slotName)
            {
                case "Head": return ItemSlot.Head;
                case "Neck": return ItemSlot.Neck;
                case "Waist": return ItemSlot.Waist;
                case "Wrist": return ItemSlot.Wrist;
                case "Finger": return ItemSlot.Finger;
                case "Foot": return ItemSlot.Foot;
            }

            throw new Exception("Unknown item slot: " + slotName);
        }

        private string GetLookName(ItemSlot slot)
        {
            switch (slot)
            {
                case ItemSlot.Head: return "at your head";
                case ItemSlot.Neck: return "around your neck";
                case ItemSlot.Waist: return "around your waist";
                case ItemSlot.Wrist:
                // Wrist and Finger share the hands wording.
                case ItemSlot.Finger: return "at your hands";
                case ItemSlot.Foot: return "down at your feet";
            }

            throw new Exception("Unsupported slot");
        }

        /// <summary>
        /// Replaces each accessory slot's list, so any earlier stock is dropped.
        /// </summary>
        private void FindForSaleItems()
        {
            GameData data = GameData.GetInstance();
            PlayerCharacter player = data.MainPlayer;

            // add 3 un-equipped items in each accessory slot
            foreach (ItemSlot slot in Item.AccessorySlots)
            {
                List<Item> slotItems = new List<Item>();
                this.ForSale[slot] = slotItems;

                // Candidates are the pool items for this slot that IsAvailableForPlayer accepts
                // for the player.
                List<Item> availableItems = data.ItemPool.Values.Where(i => i.Slot == slot && i.IsAvailableForPlayer(player)).ToList();

                // Three picks without replacement. With fewer than three candidates, Next(0)
                // returns 0 and indexing the empty list throws.
                for (int i = 0; i < 3; i++)
                {
                    int index = data.GameRandom.Next(availableItems.Count);
                    slotItems.Add(availableItems[index]);
                    availableItems.RemoveAt(index);
                }
            }
        }
    }
}
