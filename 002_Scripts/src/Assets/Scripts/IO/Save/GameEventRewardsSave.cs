using System.Collections.Generic;
using MINELIX.Tragic.Model;
using MINELIX.Tragic.Model.Events;

namespace MINELIX.Tragic.IO.Save
{
    /// <summary>
    /// Subset of the <see cref="Model.Events.GameEventRewards"/> used for saving
    /// </summary>
    public class GameEventRewardsSave
    {
        /// <summary>
        /// The amount of currency awarded for the successful completion of the event
        /// </summary>
        public int CurrencyAwarded { get; set; }

        /// <summary>
        /// The amount of currency actually received by the player (may be limited by the player limit)
        /// </summary>
        public int CurrencyReceived { get; set; }

        /// <summary>
        /// The item awarded by the event, if any
        /// </summary>
        public List<string> ItemsAwarded { get; set; }

        /// <summary>
        /// The card awarded by the event, if any
        /// </summary>
        public List<PlayerCardSave> CardsAwarded { get; set; }

        /// <summary>
        /// Default constructor for serialization
        /// </summary>
        public GameEventRewardsSave()
        {
            // Lists start empty so a reward with no items or cards serializes as empty lists
            // rather than null.
            ItemsAwarded = new List<string>();
            CardsAwarded = new List<PlayerCardSave>();
        }

        /// <summary>
        /// Create a savefile from the original object
        /// </summary>
        /// <param name="rewards">Existing event rewards</param>
        public GameEventRewardsSave(GameEventRewards rewards) : this()
        {
            CurrencyAwarded = rewards.CurrencyAwarded;
            CurrencyReceived = rewards.CurrencyReceived;
            // Items are stored by ID only and looked up again in the item pool on load.
            foreach (var item in rewards.ItemsAwarded)
            {
                ItemsAwarded.Add(item.ID);
            }

            foreach (var card in rewards.CardsAwarded)
            {
                CardsAwarded.Add(new PlayerCardSave(card));
            }
        }

        /// <summary>
        /// Create a new event rewards object from the save
        /// </summary>
        /// <param name="data">The original data object for parsing references</param>
        /// <returns>A valid copy of the event rewards</returns>
        public GameEventRewards CreateFromSave(GameData data)
        {
            var r = new GameEventRewards
            {
                CurrencyAwarded = CurrencyAwarded,
                CurrencyReceived = CurrencyReceived
            };
            foreach (var id in ItemsAwarded)
            {
                // Every saved ID must exist in data.ItemPool when loading.
                r.ItemsAwarded.Add(data.ItemPool[id]);
            }

            foreach (var card in CardsAwarded)
            {
                // Each card is rebuilt from the card pool with its saved changes reapplied.
                r.CardsAwarded.Add(card.CreateFromSave(data));
            }

            return r;
        }
    }
}
