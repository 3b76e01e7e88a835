/*
 * The player's state on top of Character: class, soul essence clamped between 0 and MaxCurrency,
 * items equipped by slot, inventory counts and the deck. Adding a card to the deck and gaining
 * positive defense both run TriggerItems. TriggerItems uses each equipped item component whose
 * trigger matches the general or the specific trigger, and records the events that produced
 * narrative. A flag stops defense gained by those item uses from running the triggers again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MINELIX.Tragic.Model.Component;
using MINELIX.Tragic.Model.Events;

namespace MINELIX.Tragic.Model
{
    /// <summary>
    /// The player's character: class, equipment, inventory, soul essence and deck.
    /// </summary>
    public class PlayerCharacter : Character
    {
        #region Properties
        public PlayerClass Class { get; set; }
        public string ClassName { get { return Class.ToString(); } }
        public bool IsMale { get; set; }
        public int Currency { get; set; }
        public int MaxCurrency { get; set; }
        public Dictionary<ItemSlot, Item> Items { get; private set; }
        public Dictionary<Item, int> Inventory { get; private set; }
        public Deck PlayerDeck { get; set; }

        /// <summary>
        /// Set only while AddDefense runs its defense gain triggers.
        /// </summary>
        private bool InDefenseGainRecursion { get; set; }
        #endregion

        #region Constructors
        public PlayerCharacter()
        {
            ID = "PLAYER";   // damage records name their target by ID
            // Default cap on soul essence.
            MaxCurrency = 100;
            Items = new Dictionary<ItemSlot, Item>();
            Inventory = new Dictionary<Item, int>();
            PlayerDeck = new Deck();
        }

        public PlayerCharacter(PlayerClass playerClass)
            : this()
        {
            Class = playerClass;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Adds soul essence, keeping the total between 0 and MaxCurrency.
        /// </summary>
        /// <returns>The amount actually received.</returns>
        public int AddCurrency(int amount)
        {
            int before = Currency;
            // Example: 90 plus 25 with a cap of 100 stores 100 and returns 10; 5 plus -8 stores 0
            // and returns -5.
            Currency = Math.Max(0, Math.Min(MaxCurrency, Currency + amount));
            return Currency - before;
        }

        public void SubtractCurrency(int amount)
        {
            // Goes through the clamp, so essence never drops below 0; the amount actually taken is
            // discarded.
            AddCurrency(-amount);
        }

        public void AddToDeck(PlayerCard card)
        {
            // An existing UniqueID is kept, so a card that already has one keeps its link to its
            // copies.
            if (card.UniqueID == Guid.Empty)
            {
                card.UniqueID = Guid.NewGuid();
            }

            PlayerDeck.AddBottom(card);
            // Attack, Curse and Effect cards pass their own specific trigger. Other types pass
            // DeckAddition twice, so only general deck-addition components run. The event
            // collection is new and isn't kept.
            TriggerItems(GameData.GetInstance().CurrentEnemyEncounter, new TriggeredEventCollection(), ComponentTrigger.DeckAddition,
                card.Classification == CardType.Attack ? ComponentTrigger.DeckAdditionAttack
                : card.Classification == CardType.Curse ? ComponentTrigger.DeckAdditionCurse
                : card.Classification == CardType.Effect ? ComponentTrigger.DeckAdditionEffect
                : ComponentTrigger.DeckAddition);
        }

        /// <summary>
        /// Removes a card from the deck. The card may be the deck's own card or an encounter copy of it
        /// (same UniqueID, or same ID for cards without one).
        /// </summary>
        public void RemoveFromDeck(PlayerCard card)
        {
            var deckCards = PlayerDeck.Cards.OfType<PlayerCard>();
            // Tried in order: the same object, then the same UniqueID when the card has one, then
            // the same ID only when it has none. Only the first match is removed.
            var match = deckCards.FirstOrDefault(c => c == card)
                ?? deckCards.FirstOrDefault(c => card.UniqueID != Guid.Empty && c.UniqueID == card.UniqueID)
                ?? deckCards.FirstOrDefault(c => card.UniqueID == Guid.Empty && c.ID == card.ID);
            if (match != null)
            {
                PlayerDeck.Remove(match);
            }
        }

        public void AddToInventory(Item item, int amount)
        {
            // Counts add up, and a negative amount lowers the count without removing the key.
            Inventory[item] = (Inventory.ContainsKey(item) ? Inventory[item] : 0) + amount;
        }

        public void Equip(Item item)
        {
            // Replaces whatever item was in that slot.
            Items[item.Slot] = item;
        }

        public void Unequip(ItemSlot slot)
        {
            Items.Remove(slot);
        }

        public bool HasItem(Item item)
        {
            // Matches by item ID, over both the equipped items and the inventory.
            return Items.Values.Any(i => i.ID == item.ID) || Inventory.Keys.Any(i => i.ID == item.ID);
        }

        /// <summary>
        /// Adds defense and fires the equipped items' defense gain triggers.
        /// </summary>
        public override void AddDefense(int amount, DamageType type, TriggeredEventCollection events)
        {
            // The base call comes first, so defense is always added even when the triggers are
            // skipped. A zero or negative amount fires no triggers.
            base.AddDefense(amount, type, events);
            if (amount <= 0 || InDefenseGainRecursion)
            {
                return;
            }

            // If an item use gains defense, the nested AddDefense adds it but returns before
            // triggering items again.
            InDefenseGainRecursion = true;
            TriggerItems(GameData.GetInstance().CurrentEnemyEncounter, events, ComponentTrigger.DefenseGain,
                type == DamageType.Physical ? ComponentTrigger.DefenseGainPhysical : ComponentTrigger.DefenseGainArcane);
            InDefenseGainRecursion = false;
        }

        // Uses the equipped items' components with either trigger, recording the events that told something.
        private void TriggerItems(EnemyEncounter encounter, TriggeredEventCollection events, ComponentTrigger trigger, ComponentTrigger specificTrigger)
        {
            // The snapshot keeps a use that changes the equipped items from changing the
            // dictionary while it is being looped over.
            foreach (var item in Items.Values.ToList())
            {
                foreach (var use in item.Components.OfType<IUseableComponent>().Where(c => c.Trigger == trigger || c.Trigger == specificTrigger))
                {
                    var evt = new TriggeredEvent(trigger, item);
                    // With no current encounter, or a Self target, the player is the target;
                    // otherwise the encounter chooses.
                    Character target = use.AppliesTo == TargetType.Self || encounter == null
                        ? this
                        : encounter.DetermineTargetForPlayer(use.AppliesTo);
                    evt.EventResult.MergeNarratives(use.Use(encounter, target));
                    // Events with no narrative are dropped.
                    if (evt.EventResult.Narrative.Count > 0)
                    {
                        events.Add(evt);
                    }
                }
            }
        }
        #endregion
    }
}
