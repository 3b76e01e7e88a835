using System.Linq;
using MINELIX.Tragic.Model;
using MINELIX.Tragic.Model.Component;

namespace MINELIX.Tragic.IO.Save
{
    /// <summary>
    /// Stripped down version of a <see cref="Model.PlayerCard"/> with only the unique information
    /// for serializing a saved game
    /// </summary>
    public class PlayerCardSave
    {
        /// <summary>
        /// The unique ID of the card so we know how to recreate it from scratch/unmodified values
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// The amount this card differs from its original energy cost
        /// </summary>
        public int EnergyCostDelta { get; set; }

        /// <summary>
        /// Whether or not this card has had its damage reversed (important for order of operations)
        /// </summary>
        public bool IsDamageTypeReversed { get; set; }

        /// <summary>
        /// The number of modifications to this card's stats via the Evolve enchancement
        /// </summary>
        public int StatModificationCount { get; set; }

        /// <summary>
        /// Default constructor for serialization
        /// </summary>
        public PlayerCardSave()
        {
        }

        /// <summary>
        /// Generate a serialized card from the original card
        /// </summary>
        /// <param name="card">The original card</param>
        public PlayerCardSave(PlayerCard card)
        {
            // Only the ID and the permanent changes are kept. Everything else is rebuilt from the
            // card pool entry on load.
            ID = card.ID;
            EnergyCostDelta = card.EnergyCostDelta;
            IsDamageTypeReversed = card.IsDamageTypeReversed;
            StatModificationCount = card.StatModificationCount;
        }

        /// <summary>
        /// Create a playable card from a serialized one by implementing any permanent changes to stats
        /// and components
        /// </summary>
        /// <param name="data">The game data for reference</param>
        /// <returns>A serialized card</returns>
        public PlayerCard CreateFromSave(GameData data)
        {
            // Base stats come from the current card pool entry, so only the saved deltas are
            // applied on top.
            var card = new PlayerCard(data.PlayerCardPool[ID])
            {
                EnergyCostDelta = EnergyCostDelta
            };
            // Reversal runs before the stat replay below, so replayed modifications act on the
            // reversed components. Keep this order.
            if (IsDamageTypeReversed)
            {
                foreach (var reverse in card.Components.OfType<IDamageTypeReversable>())
                {
                    reverse.ReverseDamageType();
                }
            }

            // A count of zero or less skips the replay. The count is set on the card first, since
            // ReplayStatModification receives the card.
            if (StatModificationCount > 0)
            {
                card.StatModificationCount = StatModificationCount;
                foreach (var custom in card.Components.OfType<CustomComponent>())
                {
                    custom.ReplayStatModification(card);
                }
            }

            return card;
        }
    }
}
