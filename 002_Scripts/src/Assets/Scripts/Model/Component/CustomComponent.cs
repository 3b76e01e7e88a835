using System;
using System.Linq;
using System.Collections.Generic;

using MINELIX.Tragic.Encounter;
using MINELIX.Tragic.Model.Effect;
using MINELIX.Tragic.Model.Events;
using MINELIX.Tragic.Serialization;

namespace MINELIX.Tragic.Model.Component
{
	/// <summary>
	/// Card component whose behaviour is chosen by the ID string. Cards restricted to exactly one
	/// class go to CustomRogue, CustomBerserker or CustomMage first.
	/// </summary>
	public class CustomComponent : ICardPlayable, IUseableComponent,
									IComponent, IEffectDescriptionModifier, IAmountComponent,
									ILinkedEffectComponent
	{
		#region Constructors

		public CustomComponent()
		{
			Amount = 0;
			Trigger = ComponentTrigger.CardPlay;
			AppliesTo = TargetType.Self;
			LinkedEffects = new List<CharacterEffectID>();
		}

		/// <summary>
		/// LinkedEffects is copied into the fresh list created by this(), so the copy does not
		/// share the list with the original.
		/// </summary>
		public CustomComponent(CustomComponent other)
			: this()
		{
			if(other == null)
				throw new ArgumentNullException("other");
			Amount = other.Amount;
			ConditionalAmount = other.ConditionalAmount;
			ID = other.ID;
			Trigger = other.Trigger;
			AppliesTo = other.AppliesTo;

			foreach(var effect in other.LinkedEffects)
				LinkedEffects.Add(effect);
		}

		#endregion

		#region Public Code

		public ComponentTrigger Trigger { get; set; }
		public TargetType AppliesTo { get; set; }
		public int Amount { get; set; }
		public ConditionalValueMethod ConditionalAmount { get; set; }
		public string ID { get; set; }
		protected List<CharacterEffectID> LinkedEffects { get; set; }

		/// <summary>
		/// Only cards with exactly one class restriction are replayed. Any other card is left
		/// unchanged. The class handlers throw for IDs they cannot replay.
		/// </summary>
		public void ReplayStatModification(PlayerCard card)
		{
			if(card.ClassRestrictions.Count == 1) {
				PlayerClass restriction = card.ClassRestrictions[0];

				if(restriction == PlayerClass.Rogue)
					CustomRogue.ReplayStatModification(this, card);
				else if(restriction == PlayerClass.Berserker)
					CustomBerserker.ReplayStatModification(this, card);
				else if(restriction == PlayerClass.Mage)
					CustomMage.ReplayStatModification(this, card);
			}
			return;
		}

		/// <summary>
		/// Rogue returns after its handler, but Berserker and Mage continue into the generic switch
		/// below. An ID handled in both places would run twice. When Use calls this, card is null
		/// and only the generic switch runs.
		/// </summary>
		public void PlayCard(EnemyEncounter encounter, PlayerCard card, Character target, PlayCardResult result)
		{
			if(card != null && card.ClassRestrictions.Count == 1) {
				PlayerClass restriction = card.ClassRestrictions[0];

				if(restriction == PlayerClass.Rogue) {
					CustomRogue.UseCustomComponent(this, encounter, card, target, result);
					return;
				}
				if(restriction == PlayerClass.Berserker)
					CustomBerserker.UseCustomComponent(this, encounter, card, target, result);
				else if(restriction == PlayerClass.Mage)
					CustomMage.UseCustomComponent(this, encounter, card, target, result);
			}

			// IDs with no case here do nothing.
			switch(ID) {
				case "AddRandomAttacks":
					PlayAddRandomAttacks(encounter, target, result);
					break;

				case "AttackDrawToHand":
					PlayDrawToHand(encounter, card, result, CardType.Attack);
					break;

				case "EffectDrawToHand":
					PlayDrawToHand(encounter, card, result, CardType.Effect);
					break;

				case "EffectBurnToHand":
					PlayBurnToHand(encounter, card, result, CardType.Effect);
					break;

				case "DrawForCost":
					PlayDrawForCost(encounter, card, result);
					break;

				case "DuplicateAttack":
					PlayDuplicateAttack(encounter, card, result);
					break;

				case "NormalizeDefense":
					PlayNormalizeDefense(result);
					break;

				case "HandAllCost1":
					PlayHandAllCost1(encounter, card, result);
					break;

				case "HandRandomCost0":
					PlayHandRandomCost0(encounter, card, result);
					break;

				// This is to let the rogue Out But Never Gone enchant effect work, but also because
				// using the discard callback is awkward for result tracking. CardChoiceDestroyCard
				// is the equivalent function here.
				case "DestroyCard":
					PlayDestroyCard(encounter, card, result);
					break;
			}
		}

		/// <summary>
		/// Plays the component with no source card. Generic handlers that read card.Name need a
		/// card, so only IDs that do not touch card work through this path.
		/// </summary>
		public GameEventResult Use(EnemyEncounter encounter, Character target)
		{
			PlayCardResult result = new PlayCardResult(encounter, null, target);

			PlayCard(encounter, null, target, result);
			return new GameEventResult(result);
		}

		/*
			This is here t provide for cards that require specific responses to the actual discard
			event happening. This is called after the player has selected the appropriate cards
			they need from their hand.
		*/
		public void PostDiscardCallback(EnemyEncounter encounter, PlayerCard card, Character target, PlayCardResult result, List<PlayerCard> discardedCards)
		{
			// card must not be null, because its restrictions are read before anything else. Cards
			// restricted to one class never reach DiscardToDraw.
			if(card.ClassRestrictions.Count == 1) {
				PlayerClass restriction = card.ClassRestrictions[0];

				if(restriction == PlayerClass.Rogue) {
					CustomRogue.PostDiscardCallback(ID, encounter, card, target, result, discardedCards);
					return;
				}
				if(restriction == PlayerClass.Berserker) {
					CustomBerserker.PostDiscardCallback(ID, encounter, card, target, result, discardedCards);
					return;
				}
				if(restriction == PlayerClass.Mage) {
					CustomMage.PostDiscardCallback(ID, encounter, card, target, result, discardedCards);
					return;
				}
			}
			switch(ID) {
			case "DiscardToDraw":
				DiscardToDraw(encounter, result, discardedCards);
				break;
			}
		}

		/*
			This is here to provide for cards that require specific responses to the
			actual choice callback being made and to allow for cards to respond
			appropriately with narratives.
		*/
		public void PostCardChoiceCallback(EnemyEncounter encounter, PlayerCard card, PlayCardResult result, List<PlayerCard> chosenCards)
		{
			if(card.ClassRestrictions.Count == 1) {
				PlayerClass restriction = card.ClassRestrictions[0];

				if(restriction == PlayerClass.Rogue) {
					CustomRogue.PostCardChoiceCallback(ID, this, encounter, card, result, chosenCards);
					return;
				}
				if(restriction == PlayerClass.Berserker) {
					CustomBerserker.PostCardChoiceCallback(ID, this, encounter, card, result, chosenCards);
					return;
				}
				if(restriction == PlayerClass.Mage) {
					CustomMage.PostCardChoiceCallback(ID, this, encounter, card, result, chosenCards);
					return;
				}
			}
			// Every generic selection request asks for exactly one card, so only chosenCards[0] is
			// used.
			switch(ID) {
				case "AttackDrawToHand":
				case "EffectDrawToHand":
					CardChoiceDrawToHand(encounter, card, result, chosenCards[0]);
					break;

				case "EffectBurnToHand":
					CardChoiceBurnToHand(encounter, card, result, chosenCards[0]);
					break;

				case "DuplicateAttack":
					CardChoiceDuplicateAttack(encounter, card, result, chosenCards[0]);
					break;

				case "DestroyCard":
					CardChoiceDestroyCard(encounter, card, result, chosenCards[0]);
					break;
			}
		}

		#endregion

		#region ILinkedEffectComponent implementation

		/// <summary>
		/// Adds all the character effects linked to this component for processing.
		/// </summary>
		/// <param name="effectIDs">The list of effects that need processing.</param>
		public void AddLinkedEffects(List<CharacterEffectID> effectIDs)
		{
			// Appends to the caller's list without clearing it, so effects gathered from several
			// components build up together.
			effectIDs.AddRange(LinkedEffects);
		}

		#endregion

		#region IEffectDescriptionModifier Implementation

		// This is here to provide a dynamic way of changing and tweaking card descriptions to better
		// adapt to the ongoing progression of the game and can probably be made into its own class for
		// future work.
		public string ModifyEffectDescription(string source)
		{
			// A non-empty description is always kept. Text is generated only for a null or empty
			// source. Unknown IDs return that source unchanged.
			if(!string.IsNullOrEmpty(source))
				return source;
			switch(ID) {
				case "IncreaseMaxHitPoints":
					return string.Format("Increase Max HP by {0}. Permanently increase the amount by 1.", Amount);

				case "AttackPermanentIncrease":
					return string.Format("Permanently increase the damage amount by {0}", Amount);

				case "AttackCombatIncrease":
					return string.Format("Increase damage by {0} for this combat", Amount);

				case "AllCardsZeroCost":
					return "Reduce the cost of all cards in Hand to 0 this turn";

				case "ReduceEnergyCost":
					return string.Format("Reduce the cost of this card by {0}", Amount);

				case "RaiseMaxHitPointsIfFatal":
					return string.Format("If fatal, increase Max HP by {0}", Amount);

				case "PermanentArcaneDefenseIncrease":
					return string.Format("Permanently increase defense amount by {0}", Amount);

				default:
					return source;
			}
		}

		#endregion

		#region IComponent Implementation

		public IComponent MakeCopy()
		{
			return new CustomComponent(this);
		}

		#endregion

		#region Private Code

		/// <summary>
		/// This card draws cards from the player's Draw pile. The draw will stop if the player's hand hits its
		/// normal 6 card limit and perform no further operations.
		/// </summary>
		/// <param name="encounter">The current encounter.</param>
		/// <param name="card">The card being played.</param>
		/// <param name="result">The result object to write output text to.</param>
		private void PlayDrawForCost(EnemyEncounter encounter, PlayerCard card, PlayCardResult result)
		{
			// Draws as many cards as the player has energy, and no energy is spent here. Energy 3
			// means up to 3 draws. Only a card found in the Hand after the draw becomes free for
			// this turn. The narrative reports the energy count, not the number of cards that
			// reached the Hand.
			CombatManager manager = new CombatManager(GameData.GetInstance());
			int numberOfCards = encounter.CurrentEnergy;

			for(int i = 0; i < numberOfCards; ++i) {
				PlayerCard draw = manager.DrawCard(encounter) as PlayerCard;
				if(encounter.Hand.Cards.Contains(draw)) {
					// A delta of minus the base cost cancels it, so base 2 gives a delta of -2.
					draw.EnergyCostDelta = -1*draw.BaseEnergyCost;
					draw.IsEnergyDeltaCurrentTurnOnly = true;
				}
			}
			if(numberOfCards == 0)
				result.AddNarrative(string.Format("You play {0}, but at no cost there are no cards drawn.", card.Name));
			else if(numberOfCards == 1)
				result.AddNarrative(string.Format("You play {0} and draw 1 card.", card.Name));
			else
				result.AddNarrative(string.Format("You play {0} and draw {1} cards.", card.Name, numberOfCards));
		}

		/*
			Duplicate Attack - Choose an attack from your Hand and gain a free copy of it.
		*/
		private void PlayDuplicateAttack(EnemyEncounter encounter, PlayerCard card, PlayCardResult result)
		{
			// The copy is built from the chosen card and is free for the current turn only.
			var goodCards = encounter.Hand.Cards.OfType<PlayerCard>().Where(c => c.Classification == CardType.Attack).ToList();

			if(goodCards.Count == 0) {
				result.AddNarrative(string.Format("You play your {0} card, but there are no attack cards in your Hand.", card.Name));
			} else if(goodCards.Count == 1) {
				PlayerCard newCard = new PlayerCard(goodCards[0]);

				newCard.EnergyCostDelta = -1*newCard.BaseEnergyCost;
				newCard.IsEnergyDeltaCurrentTurnOnly = true;
				encounter.Hand.AddTop(newCard);
				result.AddNarrative(string.Format("You gain a copy of the only attack in your hand, {0}.", newCard.Name));
			} else {
				result.IsCardSelectionRequested = true;
				result.MinimumCardsToChoose = 1;
				result.MaximumCardsToChoose = 1;
				result.CardSelectionTitle = "Choose a Card to Duplicate";
				result.CardsToChoose = goodCards;
			}
		}

		private void CardChoiceDuplicateAttack(EnemyEncounter encounter, PlayerCard sourceCard,
												PlayCardResult result, PlayerCard cardToDuplicate)
		{
			PlayerCard newCard = new PlayerCard(cardToDuplicate);
			newCard.EnergyCostDelta = -1*newCard.BaseEnergyCost;
			newCard.IsEnergyDeltaCurrentTurnOnly = true;
			encounter.Hand.AddTop(newCard);
			result.AddNarrative(string.Format("You gain a copy of the only attack in your hand, {0}.", newCard.Name));
		}

		/// <summary>
		/// The card leaves both the Hand and the player's permanent deck.
		/// </summary>
		private void CardChoiceDestroyCard(EnemyEncounter encounter, PlayerCard sourceCard,
												PlayCardResult result, PlayerCard cardToDestroy)
		{
			GameData data = GameData.GetInstance();

			encounter.Hand.Remove(cardToDestroy);
			data.MainPlayer.RemoveFromDeck(cardToDestroy);
			result.AddNarrative(string.Format("Using {0}, you permanently remove a {1} from your Deck.", sourceCard.Name, cardToDestroy.Name));
		}

		/*
			Draw to Hand - This block of code handles a number of pulling abilities from the
			various piles into the hand at once, with the logic and specifics about what it pulls
			from and what it pulls determined by the cardType enumeration given.
		*/
		private void PlayDrawToHand(EnemyEncounter encounter, PlayerCard card, PlayCardResult result, CardType cardType)
		{
			// Only the Draw pile is searched, filtered by cardType. A single match is drawn
			// without a prompt. The card is removed from the Draw pile before DrawCard is given
			// it.
			var goodCards = encounter.DrawDeck.Cards.OfType<PlayerCard>().Where(c => c.Classification == cardType).ToList();

			if(goodCards.Count == 0) {
				result.AddNarrative(string.Format("You play your {0} card, but there are no cards available for you to choose from your Draw pile.", card.Name));
			} else if(goodCards.Count == 1) {
				CombatManager manager = new CombatManager(GameData.GetInstance());
				PlayerCard drawCard = goodCards[0];

				encounter.DrawDeck.Remove(drawCard);
				manager.DrawCard(encounter, drawCard, result.TriggeredEvents);
				result.AddNarrative(string.Format("You play your {0} card and draw the only available card, {1}, from your Draw pile.", card.Name, drawCard.Name));
			} else {
				result.IsCardSelectionRequested = true;
				result.MinimumCardsToChoose = 1;
				result.MaximumCardsToChoose = 1;
				result.CardSelectionTitle = "Choose a Card to Draw";
				result.CardsToChoose = goodCards;
			}
		}

		private void CardChoiceDrawToHand(EnemyEncounter encounter,
											PlayerCard sourceCard, PlayCardResult result, PlayerCard drawCard)
		{
			CombatManager manager = new CombatManager(GameData.GetInstance());

			encounter.DrawDeck.Remove(drawCard);
			manager.DrawCard(encounter, drawCard, result.TriggeredEvents);
			result.AddNarrative(string.Format("You draw a {0} from your Draw pile and place it in your Hand.", drawCard.Name));
		}

		/*
			Burn to Hand - This block of code handles a number of pulling abilities from the
			burn pile into the hand at once, with the logic and specifics about what it pulls
			from and what it pulls determined by the cardType enumeration given.
		*/
		private void PlayBurnToHand(EnemyEncounter encounter, PlayerCard card, PlayCardResult result, CardType cardType)
		{
			// Only the Burn pile is searched, filtered by cardType. A single match is moved to the
			// Hand without a prompt.
			var goodCards = encounter.DestroyedCards.Cards.OfType<PlayerCard>().Where(c => c.Classification == cardType).ToList();

			if(goodCards.Count == 0) {
				result.AddNarrative(string.Format("You play your {0} card, but there are no cards available for you to choose from your Burn pile.", card.Name));
			} else if(goodCards.Count == 1) {
				GameData data = GameData.GetInstance();
				PlayerCard restoreCard = goodCards[0];

				encounter.DestroyedCards.Remove(restoreCard);
				encounter.Hand.AddTop(restoreCard);
				result.AddNarrative(string.Format("You play your {0} card and restore the only available card, {1}, from your Burn pile.", card.Name, restoreCard.Name));
			} else {
				result.IsCardSelectionRequested = true;
				result.MinimumCardsToChoose = 1;
				result.MaximumCardsToChoose = 1;
				result.CardSelectionTitle = "Choose a Card to Restore";
				result.CardsToChoose = goodCards;
			}
		}

		private void CardChoiceBurnToHand(EnemyEncounter encounter,
											PlayerCard sourceCard, PlayCardResult result, PlayerCard restoreCard)
		{
			GameData data = GameData.GetInstance();

			encounter.DestroyedCards.Remove(restoreCard);
			encounter.Hand.AddTop(restoreCard);
			result.AddNarrative(string.Format("You restore a {0} card from your Burn pile and place it in your Hand.", restoreCard.Name));
		}

		/*
			This adds the random attack cards into the draw pile, each at no cost for
			the rest of the encounter.
		*/
		private void PlayAddRandomAttacks(EnemyEncounter encounter, Character target, PlayCardResult result)
		{
			// Amount is the count unless a conditional method is set, in which case the encounter
			// history decides it. The added cards stay free for the rest of the encounter, not
			// just this turn.
			GameData data = GameData.GetInstance();
			int numberOfCards = Amount;

			if(ConditionalAmount != ConditionalValueMethod.None)
				numberOfCards = data.History.CurrentEncounterHistory.ResolveConditionalValue(ConditionalAmount, target, result);
			var available = data.GetAvailableCardsForPlayer().FindAll(c => c.Classification == CardType.Attack);

			for(int i = 0; i < numberOfCards; ++i) {
				PlayerCard newCard = available[data.GameRandom.Next(available.Count)].CreateFromTemplate() as PlayerCard;
				newCard.EnergyCostDelta = -1*newCard.BaseEnergyCost;
				newCard.IsEnergyDeltaCurrentTurnOnly = false;
				encounter.DrawDeck.AddShuffled(newCard);
			}
			if(numberOfCards == 1)
				result.AddNarrative("A random Attack card is added to your Draw pile.");
			else
				result.AddNarrative(string.Format("{0} random Attack cards are added to your Draw pile.", numberOfCards));
		}

		/*
			This normalizes the player's defenses to whichever is highest.  This also bumps up the non highest one so they both
			match.
		*/
		private void PlayNormalizeDefense(PlayCardResult result)
		{
			Character player = GameData.GetInstance().MainPlayer;
			int arcaneDefense = player.ArcaneDefense;
			int physicalDefense = player.PhysicalDefense;
			// The original values are kept so the narrative can tell which defense was raised. For
			// example, arcane 2 and physical 5 both become 5.
			int higherDefense = Math.Max(arcaneDefense, physicalDefense);

			player.ArcaneDefense = higherDefense;
			player.PhysicalDefense = higherDefense;
			if(arcaneDefense == physicalDefense)
				result.AddNarrative("Your defense values are already the same. Normalizing them has no effect.");
			else if(arcaneDefense > physicalDefense)
				result.AddNarrative(string.Format("You increase your physical defense to {0} to match your arcane defense.", player.PhysicalDefense));
			else
				result.AddNarrative(string.Format("You increase your arcane defense to {0} to match your physical defense.", player.ArcaneDefense));
		}

		/*
			This reduces all other cards in the player's hand to a cost of 1 for the current turn.
		*/
		private void PlayHandAllCost1(EnemyEncounter encounter, PlayerCard card, PlayCardResult result)
		{
			// The played card and cards already costing 0 are skipped. A delta of 1 minus the base
			// leaves a cost of 1, so base 3 gives a delta of -2.
			int count = 0;

			foreach(var handCard in encounter.Hand.Cards.OfType<PlayerCard>().Where(c => c != card && c.EnergyCost > 0)) {
				handCard.EnergyCostDelta = -1*handCard.BaseEnergyCost + 1;
				handCard.IsEnergyDeltaCurrentTurnOnly = true;
				++count;
			}
			// A hand count of 1 with nothing changed covers a hand holding only the played card.
			if(encounter.Hand.Count == 1 && count == 0)
				result.AddNarrative("You reduce the cost of all the cards in an empty hand to zero. Pointless can be fun, I suppose.");
			else if(count == 0)
				result.AddNarrative("You reduce the cost of all the cards in your hand to 1, though nothing changed.");
			else
				result.AddNarrative("You reduce the cost of all the cards in your hand to 1.");
		}

		private void PlayHandRandomCost0(EnemyEncounter encounter, PlayerCard card, PlayCardResult result)
		{
			// The played card is excluded, and the pick uses GameRandom. The zero cost lasts for
			// the rest of the encounter.
			var goodCards = encounter.Hand.Cards.OfType<PlayerCard>().Where(c => c != card).ToList();

			if(goodCards.Count == 0) {
				result.AddNarrative("You attempt to reduce the cost of a card in hand only to find your hand is empty.");
			} else {
				Random rng = GameData.GetInstance().GameRandom;
				PlayerCard chosenCard = goodCards[rng.Next(goodCards.Count)];

				chosenCard.EnergyCostDelta = -1*chosenCard.BaseEnergyCost;
				chosenCard.IsEnergyDeltaCurrentTurnOnly = false;
				result.AddNarrative(string.Format("You reduce the cost of {0} to 0 for the rest of this encounter.", chosenCard.Name));
			}
		}

		/*
			This is a copy of the destroy component response that comes from the discard callback
			as there is no way to check the result of the callback at the time of writing.
		*/
		private void PlayDestroyCard(EnemyEncounter encounter,
										PlayerCard card, PlayCardResult result)
		{
			// Every card in the Hand can be chosen, and the played card is not filtered out.
			var goodCards = encounter.Hand.Cards.OfType<PlayerCard>().ToList();

			if(goodCards.Count == 0) {
				result.AddNarrative(string.Format("You play your {0} card, but there are no cards available for you to choose.", card.Name));
			} else if(goodCards.Count == 1) {
				GameData data = GameData.GetInstance();
				CombatManager manager = new CombatManager(data);
				PlayerCard cardToDestroy = goodCards[0];

				encounter.Hand.Remove(cardToDestroy);
				data.MainPlayer.RemoveFromDeck(cardToDestroy);
				result.AddNarrative(string.Format("Using {0}, you permanently remove from your Deck the only available card in your Hand, a {1}.", card.Name, cardToDestroy.Name));
			} else {
				result.IsCardSelectionRequested = true;
				result.MinimumCardsToChoose = 1;
				result.MaximumCardsToChoose = 1;
				result.CardSelectionTitle = "Choose a Card to Permanently Remove";
				result.CardsToChoose = goodCards;
			}
		}

		/*
			This pulls the card from the discard pile, shuffles it into the draw pile, and then
			rolls the draw cards.
		*/
		private void DiscardToDraw(EnemyEncounter encounter, PlayCardResult result,
									List<PlayerCard> discardedCards)
		{
			// Each discarded card moves from the Discard pile into the Draw pile at a shuffled
			// position. Afterwards exactly one card is drawn, however many were moved.
			foreach(var card in discardedCards) {
				encounter.DiscardDeck.Remove(card);
				encounter.DrawDeck.AddShuffled(card);
			}

			CombatManager manager = new CombatManager(GameData.GetInstance());
			manager.DrawCard(encounter);
			if(discardedCards.Count == 1)
				result.AddNarrative(string.Format("Your discarded {0} card is shuffled into your Draw pile.", discardedCards[0].Name));
			else 
				result.AddNarrative(string.Format("Your {0} discarded cards are shuffled into your Draw pile.", discardedCards.Count));
		}
		#endregion
	}
}
