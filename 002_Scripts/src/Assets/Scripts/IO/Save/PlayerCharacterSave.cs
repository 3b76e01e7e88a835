using System.Collections.Generic;
using System.Linq;
using MINELIX.Tragic.Model;

namespace MINELIX.Tragic.IO.Save
{
    /// <summary>
    /// Subset of the <see cref="Model.PlayerCharacter"/> object used for game saving
    /// </summary>
    public class PlayerCharacterSave : CharacterSave
    {
        /// <summary>
        /// An ability map based on the class of the player
        /// </summary>
        public PlayerClass Class { get; set; }

        /// <summary>
        /// The equipped or tempoarily usable items
        /// </summary>
        public List<string> Items { get; set; }

        /// <summary>
        /// A mapping of full inventory -- this maps the Item ID to the number of them we have available
        /// </summary>
        public List<string> Inventory { get; set; }

        /// <summary>
        /// The current amount of money
        /// </summary>
        public int Currency { get; set; }

        /// <summary>
        /// The player's current deck of cards
        /// </summary>
        public List<PlayerCardSave> PlayerDeck { get; set; }


        public PlayerCharacterSave()
        {
            Items = new List<string>();
            Inventory = new List<string>();
            PlayerDeck = new List<PlayerCardSave>();
        }

        public PlayerCharacterSave(PlayerCharacter player)
            : base(player)
        {
            // This constructor chains to the base rather than to this(), so the lists are created
            // here too.
            Items = new List<string>();
            Inventory = new List<string>();
            PlayerDeck = new List<PlayerCardSave>();
            Class = player.Class;
            Currency = player.Currency;
            foreach (var item in player.Items.Values)
            {
                Items.Add(item.ID);
            }

            // Amounts above 1 are written as "ID:amount", for example "X:3". Any other amount is
            // written as the bare ID and loads back as 1.
            foreach (var item in player.Inventory.Keys)
            {
                var amount = player.Inventory[item];
                if (amount > 1)
                {
                    Inventory.Add($"{item.ID}:{amount}");
                }
                else
                {
                    Inventory.Add(item.ID);
                }
            }

            // Only PlayerCard instances in the deck are saved. Other card types are dropped.
            foreach (var card in player.PlayerDeck.Cards.OfType<PlayerCard>())
            {
                PlayerDeck.Add(new PlayerCardSave(card));
            }
        }

        public override Character CreateFromSave(GameData data)
        {
            var player = new PlayerCharacter();
            CopyFieldsFromSave(player, data);
            player.Class = Class;
            player.Currency = Currency;
            player.MaxCurrency = 100; //magic constant from the player object
            player.MaxHitPoints = MaxHitPoints;

            foreach (var id in Items)
            {
                var item = data.ItemPool[id];
                // Items are keyed by their own Slot, so two saved items with the same slot leave
                // only the last one.
                player.Items[item.Slot] = item;
            }

            foreach (var id in Inventory)
            {
                if (id.Contains(":"))
                {
                    // The split is at the first colon, so item IDs must not contain ':'. int.Parse
                    // throws if the text after the colon is not an integer.
                    var amount = int.Parse(id.Substring(id.IndexOf(":") + 1));
                    var actualId = id.Substring(0, id.IndexOf(":"));
                    player.Inventory[data.ItemPool[actualId]] = amount;
                }
                else
                {
                    var item = data.ItemPool[id];
                    player.Inventory[item] = 1;
                }
            }

            // The deck is emptied first so it holds only the saved cards.
            player.PlayerDeck.Clear();
            foreach (var card in PlayerDeck)
            {
                // Cards are added to the top in saved order, so the last saved card ends up on
                // top.
                player.PlayerDeck.AddTop(card.CreateFromSave(data));
            }

            return player;
        }
    }
}
