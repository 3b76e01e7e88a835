using System;
using System.Collections.Generic;
using System.Linq;

namespace MINELIX.Tragic.Model.Component
{
    /// <summary>
    /// Container class for custom functionality for cards made for the Rogue class.
    /// </summary>
    public class CustomRogue
    {
        /// <summary>
        /// The class keeps no fields of its own, so one shared instance serves every call.
        /// </summary>
        private static CustomRogue instance = new CustomRogue();

        /// <summary>
        /// Executes the custom functionality by its ID.
        /// </summary>
        /// <param name="custom">The custom component whose functionality is being executed.</param>
        /// <param name="encounter">The encounter where the card was used.</param>
        /// <param name="card">The card containing the custom component.</param>
        /// <param name="target">The selected target, if applicable.</param>
        /// <param name="result">The result to record any narrative as a result of the custom logic.</param>
        public static void UseCustomComponent(CustomComponent custom, EnemyEncounter encounter, PlayerCard card, Character target, PlayCardResult result)
        {
            // Unknown IDs throw here, while PostDiscardCallback ignores them, so every ID must be
            // listed in this switch.
            switch (custom.ID)
            {
                // These three only ask for one discard here. Their effect runs later in
                // PostDiscardCallback with the card the player discarded.
                case "DiscardThenCopy1":
                case "DiscardThenCopy3":
                case "DiscardToDrawFree":
                    result.DiscardsRequested = 1;
                    return;

                case "AllCardsZeroCost":
                    instance.PlayAllCardsZeroCost(encounter, result);
                    return;

                case "ReduceEnergyCost":
                    instance.PlayReduceEnergyCost(card, custom.Amount, result);
                    return;

                case "RedrawDiscarded":
                    instance.PlayRedrawDiscarded(encounter, card, result);
                    return;

                case "EnergyForDrawPile":
                    instance.PlayEnergyForDrawPile(encounter, result);
                    return;

                case "CopyToDiscardPile":
                    instance.PlayCopyToDiscardPile(encounter, card, result);
                    return;

                default:
                    throw new ArgumentException($"Unknown custom component: {custom.ID}");
            }
        }

        /// <summary>
        /// Executes post-discard functionality for custom cards.
        /// </summary>
        /// <param name="ID">The ID of the custom functionality.</param>
        /// <param name="encounter">The encounter where the card was used</param>
        /// <param name="card">The card containing the custom component.</param>
        /// <param name="target">Optionally, the card's target.</param>
        /// <param name="result">The result to record any narrative as a result of the custom logic.</param>
        /// <param name="discardedCards">The cards discarded as part of the card's cost.</param>
        public static void PostDiscardCallback(string ID, EnemyEncounter encounter, PlayerCard card, Character target, PlayCardResult result, List<PlayerCard> discardedCards)
        {
            // For the three discard IDs, discardedCards must hold at least one card; only the
            // first is used.
            switch (ID)
            {
                case "DiscardThenCopy1":
                    instance.DiscardThenCopy1(encounter, discardedCards[0], result);
                    return;

                case "DiscardThenCopy3":
                    instance.DiscardThenCopy3(encounter, discardedCards[0], result);
                    return;

                case "DiscardToDrawFree":
                    instance.DiscardToDrawFree(encounter, discardedCards[0], result);
                    return;

                default:
                    return;
            }
        }

        /// <summary>
        /// Executes post-card-choice functionality for custom cards.
        /// </summary>
        /// <param name="ID">The ID of the custom functionality.</param>
        /// <param name="custom">The custom component whose functionality is being executed.</param>
        /// <param name="encounter">The encounter where the card was used.</param>
        /// <param name="card">The card containing the custom component.</param>
        /// <param name="result">The result to record any narrative as a result of the custom logic.</param>
        /// <param name="chosenCards">The cards the player chose.</param>
        public static void PostCardChoiceCallback(string ID, CustomComponent custom, EnemyEncounter encounter, PlayerCard card, PlayCardResult result, List<PlayerCard> chosenCards)
        {
        }


        /// <summary>
        /// Executes logic for replaying a card's stat modifications for a custom component.
        /// </summary>
        /// <param name="custom">The custom component whose functionality is being executed.</param>
        /// <param name="card">The card containing the custom component.</param>
        public static void ReplayStatModification(CustomComponent custom, PlayerCard card)
        {
            string id = custom.ID;

            // No ID is handled yet, so every call throws.
            switch (id)
            {
                default:
                    throw new Exception($"Component {id} does not support replaying stat modifications");
            }
        }

        private void PlayAllCardsZeroCost(EnemyEncounter encounter, PlayCardResult result)
        {
            foreach(var card in encounter.Hand.Cards.OfType<PlayerCard>())
            {
                // A delta equal to minus the base cost cancels it out: base 3 gives delta -3. Any
                // earlier delta is overwritten, not added to.
                card.EnergyCostDelta = -1 * card.BaseEnergyCost;
                card.IsEnergyDeltaCurrentTurnOnly = true;
            }

            result.AddNarrative($"The cost of all cards in your hand are reduced to 0 for this turn.");
        }

        private void PlayReduceEnergyCost(PlayerCard card, int decreaseAmount, PlayCardResult result)
        {
            // The cost is read before the change so that nothing is narrated for a card that
            // already cost 0.
            int oldCost = card.EnergyCost;
            card.EnergyCostDelta -= decreaseAmount;
            // The reduction is permanent and builds up: two plays of amount 1 move the delta from
            // 0 to -2.
            card.IsEnergyDeltaCurrentTurnOnly = false;

            if (oldCost != 0)
            {
                result.AddNarrative($"The energy cost of your {card.Name} card is reduced to {card.EnergyCost}");
            }
        }

        private void DiscardThenCopy1(EnemyEncounter encounter, PlayerCard discardedCard, PlayCardResult result)
        {
            var manager = new Encounter.CombatManager(GameData.GetInstance());
            var copy = new PlayerCard(discardedCard);

            manager.DiscardCard(encounter, copy, false);
            result.AddNarrative($"You discard a {discardedCard.Name} card and a copy is also added to the Discard pile.");
        }

        private void DiscardThenCopy3(EnemyEncounter encounter, PlayerCard discardedCard, PlayCardResult result)
        {
            // Each copy goes on top, so all three are the next draws.
            for(int i = 0; i < 3; i++)
            {
                var copy = new PlayerCard(discardedCard);

                encounter.DrawDeck.AddTop(copy);
            }

            result.AddNarrative($"You discard a {discardedCard.Name} card and three copies of that card are added to the top of your Draw pile.");
        }

        private void PlayRedrawDiscarded(EnemyEncounter encounter, PlayerCard card, PlayCardResult result)
        {
            if(encounter.Hand.Count == 0)
            {
                result.AddNarrative($"You play your {card.Name} with no result. Your hand was empty.");
                return;
            }

            var manager = new Encounter.CombatManager(GameData.GetInstance());
            // The hand size is taken before discarding, so the number drawn matches the original
            // hand.
            int cardCount = encounter.Hand.Count;

            result.AddNarrative($"You discard your entire hand of {cardCount} card{(cardCount == 1 ? String.Empty : "s")} and draw an equal number of new cards.");

            // The hand is copied to a list first so that discarding doesn't change the collection
            // being looped over. Only PlayerCard entries are discarded, though cardCount counts
            // every card.
            foreach(var cardInHand in encounter.Hand.Cards.OfType<PlayerCard>().ToList())
            {
                manager.DiscardCard(encounter, cardInHand, true, result.TriggeredEvents);
            }

            for(int i = 0; i < cardCount; i++)
            {
                manager.DrawCard(encounter, result.TriggeredEvents);
            }
        }

        private void PlayEnergyForDrawPile(EnemyEncounter encounter, PlayCardResult result)
        {
            // Integer division gives 1 energy per full 5 cards: 14 cards give 2, and fewer than 5
            // give 0. Nothing between here and the narrative changes the count, so the narrated
            // amount matches.
            encounter.CurrentEnergy = encounter.CurrentEnergy + (encounter.DrawDeck.Count / 5);
            result.AddNarrative($"You gain {encounter.DrawDeck.Count / 5} energy from the cards in your draw pile.");
        }

        private void PlayCopyToDiscardPile(EnemyEncounter encounter, PlayerCard card, PlayCardResult result)
        {
            var copy = new PlayerCard(card);

            encounter.DiscardDeck.AddTop(copy);

            result.AddNarrative($"You gain a copy of your {card.Name} card and place it in your Discard pile.");
        }

        private void DiscardToDrawFree(EnemyEncounter encounter, PlayerCard card, PlayCardResult result)
        {
            // The discarded card is taken back out of the Discard pile and placed on top of the
            // Draw pile. It costs 0 for this turn only.
            encounter.DiscardDeck.Remove(card);
            encounter.DrawDeck.AddTop(card);

            card.EnergyCostDelta = -1 * card.BaseEnergyCost;
            card.IsEnergyDeltaCurrentTurnOnly = true;

            result.AddNarrative($"You take a {card.Name} card from your hand and place it at the top of your Draw pile.");
        }
    }
}
