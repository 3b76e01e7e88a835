/*
 * Puts newly built copies of one player card into the encounter's discard pile during an enemy's
 * action, and narrates it. The wording changes to a curse when the card is classified Curse. A
 * template instance rolls a concrete Amount in CreateFromTemplate. ApplyAction then looks the card
 * up in GameData's PlayerCardPool and fails before anything changes if the ID is absent.
 */
using System;
using System.Linq;

namespace MINELIX.Tragic.Model.Action
{
    /// <summary>
    /// Adds copies of the PlayerCardID card to the Opponent's Discard pile.
    /// </summary>
    public class AddPlayerCard : IAmountAction, ICharacterAction
    {
        #region Public Members
        public string ID { get; set; }

        public bool IsOnlyOnce { get; set; }

        public int UseCount { get; set; }

        public int ChanceWeight { get; set; }

        // Not Localized - come from fixed data
        public string Title { get; set; }

        // Not Localized - comes from fixed data
        public string PreviewText { get; set; }

        // Empty is ok if the EnemyName system is being used.
        public string Tooltip
        {
            get
            {
                // An override wins. Otherwise the text is built from the pool card's name: Amount
                // 1 gives "Add 1 '<name>' card to the Discard pile", and Amount 3 gives the same
                // with "3" and "cards".
                if (!string.IsNullOrEmpty(TooltipOverride))
                {
                    return TooltipOverride;
                }
                var playerCard = GameData.GetInstance().PlayerCardPool[PlayerCardID];
                return $"Add {Amount} '{playerCard.Name}' card{(Amount == 1 ? string.Empty : "s")} to the Discard pile";
            }
        }

        // Optional tooltip override, useful for Special Case counters.
        // Not Localized - comes from fixed data.
        public string TooltipOverride { get; set; }

        public bool IsTemplate { get; set; }

        public string PlayerCardID { get; set; }

        public int Amount { get; set; }

        public int MaxAmount { get; set; }

        public int MinAmount { get; set; }
        #endregion

        #region Constructor
        public AddPlayerCard()
        {
            ChanceWeight = 1;
        }
        #endregion

        #region Copy Constructor
        // Create a deep clone of "other"
        public AddPlayerCard(AddPlayerCard other)
        {
            // IsTemplate is not copied, so every copy, including the one MakeCopy returns, starts
            // with IsTemplate false.
            ID = other.ID;
            IsOnlyOnce = other.IsOnlyOnce;
            UseCount = other.UseCount;
            Title = other.Title;
            TooltipOverride = other.TooltipOverride;
            PreviewText = other.PreviewText;
            Amount = other.Amount;
            MaxAmount = other.MaxAmount;
            MinAmount = other.MinAmount;
            PlayerCardID = other.PlayerCardID;
            ChanceWeight = other.ChanceWeight;
        }
        #endregion

        public bool GetIsAttack()
        {
            return false;
        }

        public bool GetIsBlock()
        {
            return false;
        }

        public bool GetIsEffect()
        {
            return true;
        }

        public DamageType GetDamageType()
        {
            return DamageType.None;
        }

        public Tuple<int, int> GetDisplayValue()
        {
            return displayValue;
        }
        /// <summary>
        /// Every call, on every instance, returns this one shared immutable Tuple.
        /// </summary>
        private static Tuple<int, int> displayValue = new Tuple<int, int>(-1, 1);

        public ICharacterAction CreateFromTemplate()
        {
            // Random.Next excludes its upper bound, so adding 1 makes MaxAmount reachable:
            // MinAmount 1 and MaxAmount 3 yield 1, 2 or 3.
            return new AddPlayerCard(this) { Amount = GameData.GetInstance().GameRandom.Next(MinAmount, MaxAmount + 1), IsTemplate = false };
        }

        public ICharacterAction MakeCopy()
        {
            return new AddPlayerCard(this);
        }

        public void ApplyAction(EnemyEncounter encounter, Enemy enemy, EnemyActionResult result)
        {
            GameData gameData = GameData.GetInstance();
            // The lookup check comes first, so a missing ID throws before any card reaches the
            // discard pile.
            if (!gameData.PlayerCardPool.ContainsKey(PlayerCardID))
            {
                // This means we forgot to class up our JSON file!
                throw new Exception("Could not find card to add: " + PlayerCardID);
            }

            PlayerCard playerCard = gameData.PlayerCardPool[PlayerCardID];
            bool isCurse = (playerCard.Classification == CardType.Curse);
            string cardName = playerCard.Name;

            // Each pass builds a separate instance from the pool template, and AddShuffled places
            // it among the existing discards. An Amount of zero or less adds nothing but still
            // produces the counted (plural) narrative below.
            for (int i = 0; i < Amount; i++)
            {
                encounter.DiscardDeck.AddShuffled(playerCard.CreateFromTemplate());
            }

            // Curse cards get curse wording. Amount 1 picks the singular sentence and any other
            // value picks the counted one.
            if (isCurse)
            {
                if (Amount == 1)
                {
                    result.AddNarrative($"The {enemy.Name} curses you with a new {cardName} card.");
                }
                else
                {
                    result.AddNarrative($"The {enemy.Name} curses you by placing {Amount} {cardName} cards in your Discard pile.");
                }
            }
            else
            {
                if (Amount == 1)
                {
                    result.AddNarrative($"The {enemy.Name} adds a new {cardName} card to your Discard pile.");
                }
                else
                {
                    result.AddNarrative($"The {enemy.Name} places {Amount} {cardName} cards in your Discard pile.");
                }
            }
        }
    }
}
