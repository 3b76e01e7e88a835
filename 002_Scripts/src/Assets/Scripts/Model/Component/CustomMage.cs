using System;
using System.Linq;
using System.Collections.Generic;

using MINELIX.Tragic.Encounter;
using MINELIX.Tragic.Model.Component;
using MINELIX.Tragic.Model.Events;
using MINELIX.Tragic.Serialization;

namespace MINELIX.Tragic.Model.Component
{
	/*
		This is the source code for the Mage class, which is made up of a hodge podge of
		various system changes to support different things. The code starts with a set
		of static methods that hook into the initial card play, at the post-discard callback,
		at the post-card choice callback, and for stat modifications. This allows the
		effects to be applied where they need to in the system without having to constantly
		shoehorn the new ability into the older outdated code structures.
	*/
	public class CustomMage
	{
		/// <summary>
		/// One shared instance serves every static entry point. The instance methods read and write
		/// only their arguments and GameData, so nothing carries over between calls.
		/// </summary>
		static CustomMage instance = new CustomMage();

		#region Static Class Methods

		public static void UseCustomComponent(CustomComponent custom,
											  EnemyEncounter encounter,
											  PlayerCard card,
											  Character target,
											  PlayCardResult result)
		{
			switch(custom.ID) {
				case "ChooseDraw":
					instance.PlayChooseDraw(encounter, card, result);
					break;

				case "DiscardToHand":
					instance.PlayDiscardToHand(encounter, result);
					break;

				case "DoubleDefenses":
					instance.PlayDoubleDefenses(result);
					break;

				case "PermanentArcaneDefenseIncrease":
					instance.PlayPermanentArcaneDefenseIncrease(custom, card, result);
					break;

				case "RemoveArcaneDefense":
					instance.PlayRemoveArcaneDefense(target, result);
					break;

				case "StealArcaneDefense":
					instance.PlayStealArcaneDefense(target, result);
					break;

				case "SwapDefenses":
					instance.PlaySwapDefenses(result);
					break;

				case "SwapTargetDefenses":
					instance.PlaySwapTargetDefenses(target, result);
					break;

				default:
					throw new ArgumentException("Unknown custom component: " + custom.ID);
			}
		}

		public static void PostDiscardCallback(string ID, EnemyEncounter encounter,
											   PlayerCard card, Character target,
											   PlayCardResult result,
											   List<PlayerCard> discardedCards)
		{
		}

		public static void PostCardChoiceCallback(string ID, CustomComponent custom,
												  EnemyEncounter encounter,
												  PlayerCard card, PlayCardResult result,
												  List<PlayerCard> chosenCards)
		{
			// IDs without a card-choice step fall through and do nothing, unlike the other
			// dispatchers, which throw.
			switch(ID) {

				case "ChooseDraw":
					// This relies on PlayChooseDraw having requested exactly one card, so index 0
					// always exists.
					instance.CardChoiceChooseDraw(encounter, card, result, chosenCards[0]);
					break;
			}
		}

		public static void ReplayStatModification(CustomComponent custom, PlayerCard card)
		{
			switch(custom.ID) {
				case "PermanentArcaneDefenseIncrease":
					instance.ReplayPermanentArcaneDefenseIncrease(card, custom.Amount);
					break;

				default:
					// Only the permanent arcane increase supports replay; any other component ID
					// stops the replay with an exception.
					throw new Exception(string.Format("Component {0} does not support replaying stat modifications", custom.ID));
			}
		}

		#endregion

		#region Private Instance Methods

		/*
			Choose Draw - Choose a card from the draw pile and draw it. Note that if the hand is
			already full when this is played then the card will simply be discarded.
		*/
		void PlayChooseDraw(EnemyEncounter encounter, PlayerCard card, PlayCardResult result)
		{
			if(encounter.DrawDeck.Count == 0) {
				result.AddNarrative(string.Format("You play your {0} card, but it has no effect because your Draw pile is empty.", card.Name));
				return;
			}
			// With a single card there is nothing to choose, so it is drawn directly and no
			// selection is requested.
			if(encounter.DrawDeck.Count == 1) {
				CombatManager manager = new CombatManager(GameData.GetInstance());
				PlayerCard draw = encounter.DrawDeck.Cards[0] as PlayerCard;

				manager.DrawCard(encounter, draw, result.TriggeredEvents);
				result.AddNarrative(string.Format("You draw a {0} card.", draw.Name));
			} else {
				// With two or more cards the draw waits for the player's choice, which comes back
				// through PostCardChoiceCallback.
				result.IsCardSelectionRequested = true;
				// A minimum and maximum of 1 ensure the callback always gets exactly one chosen
				// card.
				result.MinimumCardsToChoose = 1;
				result.MaximumCardsToChoose = 1;
				result.CardSelectionTitle = "Choose a Card to Draw";
				// OfType skips any entry in the draw pile that is not a PlayerCard.
				result.CardsToChoose = encounter.DrawDeck.Cards.OfType<PlayerCard>().ToList();
			}
		}

		void CardChoiceChooseDraw(EnemyEncounter encounter, PlayerCard sourceCard,
								  PlayCardResult result, PlayerCard drawCard)
		{
			CombatManager manager = new CombatManager(GameData.GetInstance());
			manager.DrawCard(encounter, drawCard, result.TriggeredEvents);
			result.AddNarrative(string.Format("You draw a {0} card.", drawCard.Name));
		}

		/*
			Discard To Hand <attack> - Pull the top card from the discard pile and move
			it to the hand. Will do nothing if the discard pile is empty and won't move the
			card to the hand if it is full.
		*/
		void PlayDiscardToHand(EnemyEncounter encounter, PlayCardResult result)
		{
			if(encounter.DiscardDeck.Count == 0) {
				result.AddNarrative("Your attempt to pull in a card from the Discard pile failed as the pile was empty.");
			} else {
				Card pulledCard = encounter.DiscardDeck.MoveOne(encounter.Hand, true, true);
				result.AddNarrative(string.Format("You move the {0} card from the top of your Discard pile to your Hand.", pulledCard.Name));
			}
		}

		/*
			Double Defenses - Doubles the value of both your defenses. This DOES suffer from
			the issues of the retaining thought highlighted in the rogue's Swindle card if you
			hit the max defense value.
		*/
		void PlayDoubleDefenses(PlayCardResult result)
		{
			PlayerCharacter player = GameData.GetInstance().MainPlayer;

			player.ArcaneDefense = player.ArcaneDefense * 2;
			player.PhysicalDefense = player.PhysicalDefense * 2;
			result.AddNarrative("You double the value of both your physical and arcane defenses.");
		}

		/*
			Permanent Arcane Defense Increase - Permanently increases the value of a card's
			arcane defense component by the requested amount. This is useful for abilities that
			will permanently increase such values. Due to the wierd OO things I need to find
			the instance of the component to modify and update that while at the same time
			updating the passed in card instance so this gets "visible" immediately.

			Because the component is made up of a clone of the actual card composition we need
			to skip calculating card hash values on comparisons and instead do field by field
			matching and comparisons to determine if both cards are the same.
		*/
		void PlayPermanentArcaneDefenseIncrease(CustomComponent custom, PlayerCard card, PlayCardResult result)
		{
			// The lookup matches on the card's ID and its current defense amount, because the
			// played card is a clone of the deck card. It must run before either increment below,
			// or the amounts no longer match. First throws if no deck card matches.
			PlayerCard editCard = GameData.GetInstance().MainPlayer.PlayerDeck.Cards.OfType<PlayerCard>().First(c =>
								c.ID == card.ID && c.GetComponent<Defense>().Amount == card.GetComponent<Defense>().Amount);

			editCard.GetComponent<Defense>().Amount += custom.Amount;
			// The count records how many times this card was raised, so the replay can rebuild the
			// total. For example, three plays with an Amount of 2 leave a count of 3.
			editCard.StatModificationCount += 1;
			// The played copy is raised as well, so the new value shows at once without reading
			// the deck card back.
			card.GetComponent<Defense>().Amount += custom.Amount;
			result.AddNarrative(string.Format("You increase the defense value of {0} permanently by {1} to a new value of {2}.", card.Name, custom.Amount, card.GetComponent<Defense>().Amount));
		}

		/*
			Replay Permanent Arcane Defense Increase -  This allows for  modifying the
			card with the accumulated change amount itself just before any actual render
			will take place as we can't know how many times this will be played during deck
			edits. The card passed in is owned by the deck.
		*/
		void ReplayPermanentArcaneDefenseIncrease(PlayerCard card, int increaseAmount)
		{
			// The total is the count times the per-play amount, added to the current value. With a
			// count of 3 and an increase of 2, a defense of 5 becomes 11.
			card.GetComponent<Defense>().Amount += card.StatModificationCount * increaseAmount;
		}

		/*
			Play Steal Arcane Defense - Steals the arcane defense from the target and adds
			it to the player, leaving the target without any at all.
		*/
		void PlayStealArcaneDefense(Character target, PlayCardResult result)
		{
			GameData data = GameData.GetInstance();
			// The amount must be read before the target is set to 0, or nothing is transferred.
			int takeAmount = target.ArcaneDefense;

			target.ArcaneDefense = 0;
			// This runs even when the amount is 0; only the narrative changes.
			data.MainPlayer.AddDefense(takeAmount, DamageType.Arcane);
			if(takeAmount == 0)
				result.AddNarrative(string.Format("You attempt to remove the arcane defense of the {0}, but it did not have any to begin with.", target.Name));
			else
				result.AddNarrative(string.Format("You remove {0} arcane defense from the {1} and add it to your own defense.", takeAmount, target.Name));
		}

		/*
			Remove Arcane Defense - Same as above except the arcane defense is just thrown away.
		*/
		void PlayRemoveArcaneDefense(Character target, PlayCardResult result)
		{
			target.ArcaneDefense = 0;
			result.AddNarrative(string.Format("You remove all arcane defense from the {0}.", target.Name));
		}

		/*
			Swap Defenses - Swaps the player's two defense amounts.
		*/
		void PlaySwapDefenses(PlayCardResult result)
		{
			PlayerCharacter player = GameData.GetInstance().MainPlayer;
			// The arcane value is saved first because the next line overwrites it.
			int tempValue = player.ArcaneDefense;

			player.ArcaneDefense = player.PhysicalDefense;
			player.PhysicalDefense = tempValue;
			result.AddNarrative("You swap the values of your physical and arcane defenses.");
		}

		/*
			Swap Target Defenses - Swaps the target's two defense amounts.
		*/
		void PlaySwapTargetDefenses(Character target, PlayCardResult result)
		{
			int tempValue = target.ArcaneDefense;

			target.ArcaneDefense = target.PhysicalDefense;
			target.PhysicalDefense = tempValue;
			result.AddNarrative(string.Format("You swap the values of the physical and arcande defenses of the {0}.", target.Name));
		}

		#endregion
	}
}
