/*
 * Runs the magician dialog, where the player spends essence to transform, remove or conjure one
 * card. Dialog choices and card selections alternate. HandleDialogChoiceMade answers a pick link
 * with a card-choice request. HandleCardSelection stores the picked card, charges the cost and
 * returns the next entry. A later dialog link applies the deck change and clears the stored cards.
 * StartEvent must run first so that the conjuration stock exists. ChosenCard and ReplacementCard
 * carry state between these calls and also fill the {ChosenCard} and {ReplacementCard}
 * placeholders in entry text.
 */
using MINELIX.Tragic.Controller;
using MINELIX.Tragic.Model.CardBattle;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MINELIX.Tragic.Model.Events
{
    /// <summary>
    /// A magician who transforms, removes or conjures cards for essence
    /// </summary>
    public class MagicianEvent : IStoryEvent, ICardSelectionEvent, IDialogEvent
    {
        public string ID { get { return "MAGICIAN"; } set { } }
        public string Title { get { return "Magician"; } set { } }
        public string DialogSequenceID { get { return "Event_Magician"; } set { } }

        public string InitialEntryID { get { return "MagicianIntro"; } set { } }

        /// <summary>
        /// Set by HandleCardSelection and used up by the completing link in HandleDialogChoiceMade.
        /// It is null between tricks.
        /// </summary>
        private PlayerCard ChosenCard { get; set; }
        /// <summary>
        /// The random card the chosen one turns into. It is drawn at selection time so that the
        /// dialog can name it before the swap happens.
        /// </summary>
        private PlayerCard ReplacementCard { get; set; }

        /// <summary>
        /// Conjuration stock fixed for the visit by InitAvailableCards: four normal, four epic and
        /// two legendary cards.
        /// </summary>
        private List<PlayerCard> AvailableCards { get; set; }

        public GameEventResult StartEvent()
        {
            this.InitAvailableCards();
            return new GameEventResult();
        }

        public GameEventResult HandleDialogChoiceMade(string linkID, DialogEntry responseEntry)
        {
            GameData data = GameData.GetInstance();
            PlayerCharacter player = data.MainPlayer;

            responseEntry = new DialogEntry(responseEntry); // the placeholders are filled in a copy, the sequence's entry stays as written
            // Placeholders are filled before any branch below clears the cards, so a completing
            // entry still names the cards involved.
            this.FormatResponse(responseEntry);

            // The intro trick is free and forces exactly one pick. The paid tricks below set the
            // minimum to 0 so the player can cancel.
            if (linkID == "MagicPickCardTransformationIntro")
            {
                return new GameEventResult(false, responseEntry)
                {
                    IsCardChoiceRequired = true,
                    CardChoiceMax = 1,
                    CardChoiceMin = 1,
                    CardChoices = player.PlayerDeck.Cards.OfType<PlayerCard>().ToList(),
                    CardChoiceTitle = "Choose a Card to Transform"
                };
            }
            else if (linkID == "MagicPickCardTransformation")
            {
                // With too little essence the card choice is skipped. The result carries no entry
                // and instead redirects to the entry by ID.
                if (player.Currency < MagicianEvent.costTransformation)
                {
                    return new GameEventResult(false, null)
                    {
                        EntryID = "MagicNotEnoughEssence",
                    };
                }

                return new GameEventResult(false, responseEntry)
                {
                    IsCardChoiceRequired = true,
                    CardChoiceMax = 1,
                    CardChoiceMin = 0,
                    CardChoices = player.PlayerDeck.Cards.OfType<PlayerCard>().ToList(),
                    CardChoiceTitle = "Choose a Card to Transform"
                };
            }
            else if (linkID == "MagicPickCardDisappearance")
            {
                if (player.Currency < MagicianEvent.costDisappearance)
                {
                    return new GameEventResult(false, null)
                    {
                        EntryID = "MagicNotEnoughEssence",
                    };
                }

                return new GameEventResult(false, responseEntry)
                {
                    IsCardChoiceRequired = true,
                    CardChoiceMax = 1,
                    CardChoiceMin = 0,
                    CardChoices = player.PlayerDeck.Cards.OfType<PlayerCard>().ToList(),
                    CardChoiceTitle = "Choose a Card to Disappear"
                };
            }
            else if (linkID == "MagicPickCardConjuration")
            {
                // The normal cost is the cheapest conjuration, so it gates the whole menu.
                if (player.Currency < MagicianEvent.costConjurationNormal)
                {
                    return new GameEventResult(false, null)
                    {
                        EntryID = "MagicNotEnoughEssence",
                    };
                }

                // Lists only cards the player can pay for. For example, with 40 essence, normals
                // (25) and epics (35) are listed and legendaries (50) are not. Cards of any other
                // rarity are never listed.
                List<PlayerCard> options = this.AvailableCards.Where(c => {
                    if (c.Rarity == Rarity.Epic && player.Currency < MagicianEvent.costConjurationEpic)
                    {
                        return false;
                    }

                    if (c.Rarity == Rarity.Legendary && player.Currency < MagicianEvent.costConjurationLegendary)
                    {
                        return false;
                    }

                    return c.Rarity == Rarity.Normal || c.Rarity == Rarity.Epic || c.Rarity == Rarity.Legendary;
                }).ToList();

                return new GameEventResult(false, responseEntry)
                {
                    IsCardChoiceRequired = true,
                    CardChoiceMax = 1,
                    CardChoiceMin = 0,
                    CardChoices = options,
                    CardChoiceTitle = "Choose a Card to Conjur"
                };
            }
            else if (linkID == "MagicTransformationOpenHands" || linkID == "MagicTransformation3")
            {
                // make the switch
                data.MainPlayer.RemoveFromDeck(this.ChosenCard);
                // The deck receives a new PlayerCard built from ReplacementCard, not the stored
                // instance. The essence was already taken in HandleCardSelection.
                data.MainPlayer.AddToDeck(new PlayerCard(ReplacementCard));

                // reset
                this.ChosenCard = null;
                this.ReplacementCard = null;
            }
            else if (linkID == "MagicDisappearance4")
            {
                data.MainPlayer.RemoveFromDeck(this.ChosenCard);

                this.ChosenCard = null;
            }
            else if (linkID == "MagicConjuration4")
            {
                // Conjuration likewise adds a new card built from the chosen stock card and
                // charges nothing at this point.
                data.MainPlayer.AddToDeck(new PlayerCard(this.ChosenCard));

                this.ChosenCard = null;
            }

            return new GameEventResult(false, responseEntry);
        }

        public GameEventResult HandleCardSelection(string linkID, List<PlayerCard> selectedCards)
        {
            GameData data = GameData.GetInstance();
            DialogControllerScript dialogController = GameControllerScript.GetInstance().dialogController;

            // An empty selection means the player cancelled, and ChosenCard becomes null.
            this.ChosenCard = selectedCards.Count > 0 ? selectedCards[0] : null;
            // The reply is the sequence entry whose ID matches the link, built into a new entry
            // and formatted.
            DialogEntry entry = new DialogEntry(dialogController.FindEntry(linkID));

            this.FormatResponse(entry);

            // This check must stay ahead of the MagicPickCardTransformation check, because that
            // prefix also matches links that start with the intro ID.
            if (linkID.StartsWith("MagicPickCardTransformationIntro"))
            {
                if (selectedCards.Count == 0)
                {
                    throw new Exception("Should not be able to cancel card choice on intro trick");
                }

                // The replacement is drawn uniformly from the player's available cards whose ID
                // differs from the chosen card. At least one such card must exist, because Next(0)
                // returns 0 and indexing an empty list throws.
                List<PlayerCard> availableCards = data.GetAvailableCardsForPlayer().Where(c => c.ID != this.ChosenCard.ID).ToList();
                this.ReplacementCard = availableCards[data.GameRandom.Next(availableCards.Count)];
                return new GameEventResult(false, entry);
            }
            else if (linkID.StartsWith("MagicPickCardTransformation"))
            {
                if (selectedCards.Count == 0)
                {
                    this.ChosenCard = null;
                    return new GameEventResult(false, null)
                    {
                        EntryID = "MagicCancelTransformation",
                    };
                }

                List<PlayerCard> availableCards = data.GetAvailableCardsForPlayer().Where(c => c.ID != this.ChosenCard.ID).ToList();
                this.ReplacementCard = availableCards[data.GameRandom.Next(availableCards.Count)];
                // The transformation is paid here, on selection, and not when the swap happens.
                data.MainPlayer.SubtractCurrency(MagicianEvent.costTransformation);
                return new GameEventResult(false, entry)
                {
                    IsCharacterSheetUpdateRequired = true
                };
            }
            else if (linkID == "MagicPickCardDisappearance")
            {
                if (selectedCards.Count == 0)
                {
                    this.ChosenCard = null;
                    return new GameEventResult(false, null)
                    {
                        EntryID = "MagicCancelDisappearance",
                    };
                }

                data.MainPlayer.SubtractCurrency(MagicianEvent.costDisappearance);
                return new GameEventResult(false, entry)
                {
                    IsCharacterSheetUpdateRequired = true
                };
            }
            else if (linkID == "MagicPickCardConjuration")
            {
                if (selectedCards.Count == 0)
                {
                    this.ChosenCard = null;
                    return new GameEventResult(false, null)
                    {
                        EntryID = "MagicCancelConjuration",
                    };
                }

                // The charge depends on the picked card's rarity: 25, 35 or 50.
                if (this.ChosenCard.Rarity == Rarity.Normal)
                {
                    data.MainPlayer.SubtractCurrency(MagicianEvent.costConjurationNormal);
                }
                else if (this.ChosenCard.Rarity == Rarity.Epic)
                {
                    data.MainPlayer.SubtractCurrency(MagicianEvent.costConjurationEpic);
                }
                else if (this.ChosenCard.Rarity == Rarity.Legendary)
                {
                    data.MainPlayer.SubtractCurrency(MagicianEvent.costConjurationLegendary);
                }
                return new GameEventResult(false, entry)
                {
                    IsCharacterSheetUpdateRequired = true
                };
            }

            // A link that matches no branch returns a result with no entry.
            return new GameEventResult(false, null);
        }

        /// <summary>
        /// A placeholder stays literal while its card is null.
        /// </summary>
        private void FormatResponse(DialogEntry entry)
        {
            if (this.ReplacementCard != null && entry.Text.Contains("{ReplacementCard}"))
            {
                entry.Text = entry.Text.Replace("{ReplacementCard}", this.ReplacementCard.Name);
            }

            if (this.ChosenCard != null && entry.Text.Contains("{ChosenCard}"))
            {
                entry.Text = entry.Text.Replace("{ChosenCard}", this.ChosenCard.Name);
            }
        }

        /// <summary>
        /// Draws without replacement within each rarity by removing each picked card from its
        /// working list. It needs at least four normals, four epics and two legendaries, because
        /// Next(0) returns 0 and indexing an empty list throws.
        /// </summary>
        private void InitAvailableCards()
        {
            GameData data = GameData.GetInstance();

            this.AvailableCards = new List<PlayerCard>();
            List<PlayerCard> available = data.GetAvailableCardsForPlayer();

            List<PlayerCard> normals = available.Where(c => c.Rarity == Rarity.Normal).ToList();
            List<PlayerCard> epics = available.Where(c => c.Rarity == Rarity.Epic).ToList();
            List<PlayerCard> legendaries = available.Where(c => c.Rarity == Rarity.Legendary).ToList();

            // add 4 normals
            for (int i = 0; i < 4; i++)
            {
                int index = data.GameRandom.Next(normals.Count);

                this.AvailableCards.Add(normals[index]);
                normals.RemoveAt(index);
            }

            // add 4 epics
            for (int i = 0; i < 4; i++)
            {
                int index = data.GameRandom.Next(epics.Count);

                this.AvailableCards.Add(epics[index]);
                epics.RemoveAt(index);
            }

            // add 2 legendaries
            for (int i = 0; i < 2; i++)
            {
                int index = data.GameRandom.Next(legendaries.Count);

                this.AvailableCards.Add(legendaries[index]);
                legendaries.RemoveAt(index);
            }
        }

        // costs
        private static int costDisappearance = 30;
        /// <summary>
        /// Essence costs. The intro transformation has no cost.
        /// </summary>
        private static int costTransformation = 35;
        private static int costConjurationNormal = 25;
        private static int costConjurationEpic = 35;
        private static int costConjurationLegendary = 50;
    }
}
