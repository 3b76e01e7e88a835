/*
 * Runs the named custom card behaviours for the Berserker through static entry points that
 * dispatch on a string ID to one shared private instance. Most behaviours take effect immediately
 * and write narrative text into the PlayCardResult. The burn-for-energy, burn-to-draw and
 * burn-to-hand behaviours resolve on their own when the source pile holds zero or one card;
 * otherwise they set a one-card selection request on the result, and the chosen cards come back
 * later through PostCardChoiceCallback with the same ID. Permanent stat increases are stored on
 * the player's deck copy of a card and counted in StatModificationCount, and
 * ReplayStatModification reapplies that count.
 */
using MINELIX.Tragic.Encounter;
using MINELIX.Tragic.Extensions.Linq;
using MINELIX.Tragic.Model.Effect;
using MINELIX.Tragic.Model.Events;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MINELIX.Tragic.Model.Component
{
    public class CustomBerserker
    {
        /// <summary>
        /// Single shared instance through which the static entry points call the private behaviour
        /// methods; it holds no fields of its own.
        /// </summary>
        private static CustomBerserker instance = new CustomBerserker();

        /// <summary>
        /// Unknown IDs throw, so every ID a card can carry must appear in this switch.
        /// </summary>
        public static void UseCustomComponent(CustomComponent custom, EnemyEncounter encounter, PlayerCard card, Character target, PlayCardResult result)
        {
            switch (custom.ID)
            {
                case "AttackPermanentIncrease":
                    instance.PlayAttackPermanentIncrease(card, custom.Amount, result);
                    break;
                case "AttackCombatIncrease":
                    instance.PlayAttackCombatIncrease(card, custom.Amount, result);
                    break;
                case "BurnForEnergy":
                    instance.PlayBurnForEnergy(custom, encounter, card, result);
                    break;
                case "BurnNonAttackCards":
                    instance.PlayBurnNonAttackCards(custom, encounter, result, result.TriggeredEvents);
                    break;
                case "BurnToDraw":
                    instance.PlayBurnToDraw(custom, encounter, card, result);
                    break;
                case "BurnToHand":
                    instance.PlayBurnToHand(encounter, card, result);
                    break;
                case "IncreaseMaxHitPoints":
                    instance.PlayIncreaseMaxHitPoints(custom, card, result);
                    break;
                case "RaiseMaxHitPointsIfFatal":
                    instance.PlayIncreaseMaxHitPointsIfFatal(custom, target, result);
                    break;
                case "ReduceEnergyCost":
                    instance.PlayReduceEnergyCost(card, custom.Amount, result);
                    break;
                case "SwapBurnDraw":
                    instance.PlaySwapBurnDraw(encounter, result);
                    break;
                default:
                    throw new ArgumentException("Unknown custom component: " + custom.ID);
            }
        }

        /// <summary>
        /// Called with the cards picked after a selection request; each handler reads only the
        /// first chosen card, matching the one-card limits set in the Play methods. IDs without a
        /// case here are ignored.
        /// </summary>
        public static void PostCardChoiceCallback(string ID, CustomComponent custom, EnemyEncounter encounter, PlayerCard card, PlayCardResult result, List<PlayerCard> chosenCards)
        {
            switch (ID)
            {
                case "BurnForEnergy":
                    instance.CardChoiceBurnForEnergy(custom, encounter, card, result, chosenCards);
                    break;
                case "BurnToDraw":
                    instance.CardChoiceBurnToDraw(custom, encounter, card, result, chosenCards[0]);
                    break;
                case "BurnToHand":
                    instance.CardChoiceBurnToHand(encounter, card, result, chosenCards);
                    break;
            }
        }

        public static void PostDiscardCallback(string ID, EnemyEncounter encounter, PlayerCard card, Character target, PlayCardResult result, List<PlayerCard> discardedCards)
        {
        }

        /// <summary>
        /// Reapplies a stored permanent change to a card from its StatModificationCount; only the
        /// two IDs that record such changes are accepted, and any other throws.
        /// </summary>
        public static void ReplayStatModification(CustomComponent custom, PlayerCard card)
        {
            switch (custom.ID)
            {
                case "AttackPermanentIncrease":
                    instance.ReplayAttackPermanentIncrease(card, custom.Amount);
                    break;
                case "IncreaseMaxHitPoints":
                    instance.ReplayIncreaseMaxHitPoints(card);
                    break;
                default:
                    throw new Exception($"Component {custom.ID} does not support replaying stat modifications");
            }
        }

        /// <summary>
        /// Finds the deck copy by matching both ID and current DirectDamage amount, so with
        /// duplicates in the deck the copy whose damage equals the played card's is raised, and
        /// only the first match.
        /// </summary>
        private void PlayAttackPermanentIncrease(PlayerCard card, int increaseAmount, PlayCardResult result)
        {
            PlayerCard playerCard = GameData.GetInstance().MainPlayer.PlayerDeck.Cards.OfType<PlayerCard>().FirstOrDefault((PlayerCard c) => c.ID == card.ID && c.HasComponent<DirectDamage>() && c.GetComponent<DirectDamage>().Amount == card.GetComponent<DirectDamage>().Amount);
            if (playerCard != null)
            {
                playerCard.GetComponent<DirectDamage>().Amount += increaseAmount;
                playerCard.StatModificationCount++;
                result.AddNarrative($"The attack power of your {card.Name} card permanently increases to {playerCard.GetComponent<DirectDamage>().Amount}.");
            }

            // Also raises the in-combat card itself; the result is not passed on so only the
            // permanent narrative is written. Example: deck copy and played card both at 6 with an
            // increase of 2 end at 8 each.
            PlayAttackCombatIncrease(card, increaseAmount);
        }

        /// <summary>
        /// Example: increase 2 with a count of 3 adds 6 to the card's DirectDamage amount.
        /// </summary>
        private void ReplayAttackPermanentIncrease(PlayerCard card, int increaseAmount)
        {
            card.GetComponent<DirectDamage>().Amount += card.StatModificationCount * increaseAmount;
        }

        private void PlayAttackCombatIncrease(PlayerCard card, int increaseAmount, PlayCardResult result = null)
        {
            // Each combat increase also counts as a stat modification on this card.
            card.StatModificationCount++;
            DirectDamage component = card.GetComponent<DirectDamage>();
            component.Amount += increaseAmount;
            result?.AddNarrative($"The attack power of your {card.Name} card increases to {component.Amount}.");
        }

        private void PlayBurnNonAttackCards(CustomComponent custom, EnemyEncounter encounter, PlayCardResult result, TriggeredEventCollection events)
        {
            CombatManager combatManager = new CombatManager(GameData.GetInstance());
            // ToList snapshots the non-attack cards so the loop walks a fixed list instead of
            // encounter.Hand.Cards itself while cards are burned.
            List<PlayerCard> nonAttackCards = encounter.Hand.Cards.OfType<PlayerCard>().Where((PlayerCard c) => c.Classification != CardType.Attack)
                .ToList();
            foreach (PlayerCard nonAttackCard in nonAttackCards)
            {
                combatManager.BurnCard(encounter, nonAttackCard, events);
            }

            // Defense is granted only when Amount exceeds 1, at Amount per burned card: Amount 2
            // with three cards burned adds 6 arcane defense, and no cards burned adds 0.
            if (custom.Amount > 1)
            {
                GameData gameData = GameData.GetInstance();
                int defenseAmount = custom.Amount * nonAttackCards.Count;
                gameData.MainPlayer.AddDefense(defenseAmount, DamageType.Arcane);
                if (nonAttackCards.Count == 0)
                {
                    result.AddNarrative("You burn 0 cards and gain no additional defense.");
                }
                else if (nonAttackCards.Count == 1)
                {
                    result.AddNarrative($"You burn 1 card and gain {defenseAmount} arcane defense.");
                }
                else
                {
                    result.AddNarrative($"You burn {nonAttackCards.Count} cards and gain {defenseAmount} arcane defense.");
                }
            }
            else if (nonAttackCards.Count == 1)
            {
                result.AddNarrative($"You burn your {nonAttackCards[0].Name} card.");
            }
            else if (nonAttackCards.Count > 1)
            {
                result.AddNarrative($"You burn {nonAttackCards.Count} attack cards.");
            }
        }

        private void PlayBurnForEnergy(CustomComponent custom, EnemyEncounter encounter, PlayerCard card, PlayCardResult result)
        {
            if (encounter.Hand.Count == 0)
            {
                result.AddNarrative($"You play your {card.Name} card, but there is no effect as your Hand is empty.");
                return;
            }

            // A single card in hand is burned at once with no selection prompt.
            if (encounter.Hand.Count == 1)
            {
                GameData gameData = GameData.GetInstance();
                PlayerCard playerCard = encounter.Hand.Cards[0] as PlayerCard;
                encounter.Hand.Remove(playerCard);
                new CombatManager(gameData).BurnCard(encounter, playerCard, result.TriggeredEvents);
                // Amount 2 refunds the burned card's energy cost; any other Amount gives a flat 1.
                // Example: burning a 3-cost card gives 3 energy at Amount 2 and 1 otherwise.
                int energyGained = ((custom.Amount == 2) ? playerCard.EnergyCost : 1);
                encounter.CurrentEnergy += energyGained;
                result.AddNarrative($"You burn your {playerCard.Name} card and gain {energyGained} Energy.");
                return;
            }

            // With two or more cards the burn waits for the player to pick exactly one;
            // CardChoiceBurnForEnergy finishes it with the same energy rule.
            result.IsCardSelectionRequested = true;
            result.MinimumCardsToChoose = 1;
            result.MaximumCardsToChoose = 1;
            result.CardSelectionTitle = "Choose a Card to Burn";
            result.CardsToChoose = encounter.Hand.Cards.OfType<PlayerCard>().ToList();
        }

        /// <summary>
        /// Finishes a BurnForEnergy selection: removes the first chosen card from the hand, burns
        /// it, and grants energy exactly as the single-card branch does.
        /// </summary>
        private void CardChoiceBurnForEnergy(CustomComponent custom, EnemyEncounter encounter, PlayerCard sourceCard, PlayCardResult result, List<PlayerCard> chosenCards)
        {
            GameData gameData = GameData.GetInstance();
            PlayerCard playerCard = chosenCards[0];
            encounter.Hand.Remove(playerCard);
            new CombatManager(gameData).BurnCard(encounter, playerCard, result.TriggeredEvents);
            int energyGained = ((custom.Amount == 2) ? playerCard.EnergyCost : 1);
            encounter.CurrentEnergy += energyGained;
            result.AddNarrative($"You burn your {playerCard.Name} card and gain {energyGained} Energy.");
        }

        private void PlayBurnToDraw(CustomComponent custom, EnemyEncounter encounter, PlayerCard card, PlayCardResult result)
        {
            if (encounter.Hand.Count == 0)
            {
                result.AddNarrative($"You play your {card.Name} card, but there is no effect as your Hand is empty.");
                return;
            }

            if (encounter.Hand.Count == 1)
            {
                GameData gameData = GameData.GetInstance();
                PlayerCard playerCard = encounter.Hand.Cards[0] as PlayerCard;
                encounter.Hand.Remove(playerCard);
                CombatManager combatManager = new CombatManager(gameData);
                combatManager.BurnCard(encounter, playerCard, result.TriggeredEvents);
                // The card is burned before drawing, then Amount cards are drawn one by one; an
                // Amount of 0 draws nothing.
                for (int i = 0; i < custom.Amount; i++)
                {
                    combatManager.DrawCard(encounter);
                }

                result.AddNarrative($"You burn your {playerCard.Name} card and draw {custom.Amount}.");
                return;
            }

            result.IsCardSelectionRequested = true;
            result.MinimumCardsToChoose = 1;
            result.MaximumCardsToChoose = 1;
            result.CardSelectionTitle = "Choose a Card to Burn";
            result.CardsToChoose = encounter.Hand.Cards.OfType<PlayerCard>().ToList();
        }

        /// <summary>
        /// Finishes a BurnToDraw selection with the chosen card using the same burn-then-draw order
        /// as the single-card branch.
        /// </summary>
        private void CardChoiceBurnToDraw(CustomComponent custom, EnemyEncounter encounter, PlayerCard sourceCard, PlayCardResult result, PlayerCard burnCard)
        {
            GameData gameData = GameData.GetInstance();
            encounter.Hand.Remove(burnCard);
            CombatManager combatManager = new CombatManager(gameData);
            combatManager.BurnCard(encounter, burnCard, result.TriggeredEvents);
            for (int i = 0; i < custom.Amount; i++)
            {
                combatManager.DrawCard(encounter);
            }

            result.AddNarrative($"You burn your {burnCard.Name} card and draw {custom.Amount}.");
        }

        private void PlayBurnToHand(EnemyEncounter encounter, PlayerCard card, PlayCardResult result)
        {
            // DestroyedCards is the burn pile; when it is empty the card has no effect beyond its
            // narrative.
            if (encounter.DestroyedCards.Count == 0)
            {
                result.AddNarrative($"You play your {card.Name} card, but there is no effect as there were no cards in the Burn pile.");
                return;
            }

            if (encounter.DestroyedCards.Count == 1)
            {
                PlayerCard playerCard = encounter.DestroyedCards.Cards[0] as PlayerCard;
                encounter.DestroyedCards.Remove(playerCard);
                // The restored card is placed on top of the hand.
                encounter.Hand.AddTop(playerCard);
                result.AddNarrative($"You retrieve the only card present in your Burn pile, a {playerCard.Name}, and restore it to your Hand.");
                return;
            }

            result.IsCardSelectionRequested = true;
            result.MinimumCardsToChoose = 1;
            result.MaximumCardsToChoose = 1;
            result.CardSelectionTitle = "Choose a Card to Restore to Your Hand";
            result.CardsToChoose = encounter.DestroyedCards.Cards.OfType<PlayerCard>().ToList();
        }

        /// <summary>
        /// Finishes a BurnToHand selection by moving the first chosen card from the burn pile to
        /// the top of the hand.
        /// </summary>
        private void CardChoiceBurnToHand(EnemyEncounter encounter, PlayerCard card, PlayCardResult result, List<PlayerCard> chosenCards)
        {
            PlayerCard playerCard = chosenCards[0];
            encounter.DestroyedCards.Remove(playerCard);
            encounter.Hand.AddTop(playerCard);
            result.AddNarrative($"You retrieve the {playerCard.Name} card from your Burn pile and restore it to your Hand.");
        }

        private void PlayIncreaseMaxHitPoints(CustomComponent custom, PlayerCard card, PlayCardResult result)
        {
            GameData gameData = GameData.GetInstance();
            PlayerCharacter mainPlayer = gameData.MainPlayer;
            // Max HP and current HP both rise by Amount, so the gain also heals by the same
            // amount.
            mainPlayer.IncreaseMaxHitPoints(custom.Amount);
            mainPlayer.IncreaseHitPoints(custom.Amount);
            // First requires a deck card with the same ID and the same custom amount as the played
            // card and throws InvalidOperationException when none matches.
            PlayerCard playerCard = gameData.MainPlayer.PlayerDeck.Cards.OfType<PlayerCard>().First((PlayerCard c) => c.ID == card.ID && c.GetComponent<CustomComponent>().Amount == card.GetComponent<CustomComponent>().Amount);
            // Only the deck copy's amount grows by 1 per play; the played card keeps its amount,
            // which is why the narrative reports Amount + 1. Example: Amount 3 raises max HP by 3
            // and the deck copy to 4.
            playerCard.GetComponent<CustomComponent>().Amount++;
            playerCard.StatModificationCount++;
            result.AddNarrative($"Your Max HP increases by {custom.Amount} and the card HP increase amount permanently increases to {custom.Amount + 1}.");
        }

        private void ReplayIncreaseMaxHitPoints(PlayerCard card)
        {
            // Each recorded play added 1 to the amount, so the count is added directly with no
            // multiplier.
            card.GetComponent<CustomComponent>().Amount += card.StatModificationCount;
        }

        private void PlayIncreaseMaxHitPointsIfFatal(CustomComponent custom, Character target, PlayCardResult result)
        {
            // The target's hit points are read when this component runs, and 0 or below counts as
            // fatal.
            if (target.HitPoints < 1)
            {
                PlayerCharacter mainPlayer = GameData.GetInstance().MainPlayer;
                mainPlayer.IncreaseMaxHitPoints(custom.Amount);
                mainPlayer.IncreaseHitPoints(custom.Amount);
                result.AddNarrative($"The {target.Name} was fatally wounded and your Max Hit Points are raised by {custom.Amount}.");
            }
        }

        private void PlayReduceEnergyCost(PlayerCard card, int decreaseAmount, PlayCardResult result)
        {
            // The cost is read before the change so that a card that already cost 0 writes no
            // narrative.
            int energyCost = card.EnergyCost;
            card.EnergyCostDelta -= decreaseAmount;
            // Clearing the current-turn-only flag keeps the reduced cost beyond this turn.
            card.IsEnergyDeltaCurrentTurnOnly = false;
            if (energyCost != 0)
            {
                result.AddNarrative($"The energy cost of your {card.Name} card is reduced to {card.EnergyCost}");
            }
        }

        private void PlaySwapBurnDraw(EnemyEncounter encounter, PlayCardResult result)
        {
            // Both piles are copied into lists before clearing, since each pile is refilled from
            // the other's former contents; only PlayerCard entries are collected, and both piles
            // are fully cleared.
            List<PlayerCard> burnCards = encounter.DestroyedCards.Cards.OfType<PlayerCard>().ToList();
            List<PlayerCard> drawCards = encounter.DrawDeck.Cards.OfType<PlayerCard>().ToList();
            encounter.DestroyedCards.Cards.Clear();
            encounter.DrawDeck.Cards.Clear();
            // Former draw cards go onto the burn pile with AddTop, while former burn cards are
            // added to the draw pile with AddShuffled.
            foreach (PlayerCard card in drawCards)
            {
                encounter.DestroyedCards.AddTop(card);
            }

            foreach (PlayerCard card in burnCards)
            {
                encounter.DrawDeck.AddShuffled(card);
            }

            result.AddNarrative("You swap the cards in your burn pile and draw pile.");
        }
    }
}
