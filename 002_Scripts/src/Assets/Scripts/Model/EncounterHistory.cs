/*
 * Records the turns of one enemy encounter and turns a ConditionalValueMethod into an integer for
 * card effects. The constructor stores the encounter and starts with no turns and empty rewards.
 * CreateNextTurn must append a TurnHistory before anything reads CurrentTurnHistory, which is
 * always the last turn added. ResolveConditionalValue draws its numbers from that current turn,
 * the card result passed in, the main player's deck and defenses in GameData, the stored
 * encounter's piles, and GameData's current encounter for energy and enemy count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MINELIX.Tragic.Model.Component;
using MINELIX.Tragic.Model.Events;
 
namespace MINELIX.Tragic.Model
{ 
	/// <summary>
	/// This contains the game events from an encounter
	/// and can be used to provide statistics and allow the player to
	/// see what happened.
	/// </summary>
	public class EncounterHistory
	{
		#region Properties
		public EnemyEncounter Encounter { get; private set; }
		public List<TurnHistory> Turns { get; private set; }

		/// <summary>
		/// Returns null until the first CreateNextTurn call; after that it is the most recently
		/// appended turn.
		/// </summary>
		public TurnHistory CurrentTurnHistory
		{
			get
			{
				if (Turns == null || Turns.Count == 0)
					return null;
				return Turns[Turns.Count - 1];
			}
		}

		public int TurnsTaken
		{
			get
			{
				// Counts every created turn, including the one in progress, so after three
				// CreateNextTurn calls it is 3.
				return Turns.Count;
			}
		}

		public GameEventRewards Rewards { get; set; }
		#endregion

		#region Constructors and Initialization
		public EncounterHistory(EnemyEncounter encounter)
		{
			Encounter = encounter;
			Turns = new List<TurnHistory>();
			Rewards = new GameEventRewards();
		}

		public void CreateNextTurn()
		{
			Turns.Add(new TurnHistory());
		}
		#endregion

		#region Methods
		public void RecordEncounterCompletion(EnemyEncounter encounter)
		{
		}

		/// <summary>
		/// Each enum case reads one live count or stat, so the same condition can give different
		/// numbers as the encounter moves on.
		/// </summary>
		public int ResolveConditionalValue(ConditionalValueMethod condition, Character target, PlayCardResult cardResult)
		{
			var gameData = GameData.GetInstance();
			var player = gameData.MainPlayer;

			switch (condition)
			{
				// The per-turn cases read CurrentTurnHistory, so at least one turn must have been
				// created first.
				case ConditionalValueMethod.AttacksPlayedThisTurn:
					return CurrentTurnHistory.CardsPlayed.Count(c => c.Classification == CardType.Attack);

				case ConditionalValueMethod.EffectsPlayedThisTurn:
					return CurrentTurnHistory.CardsPlayed.Count(c => c.Classification == CardType.Effect);

				case ConditionalValueMethod.DamageDone:
					// A null card result gives 0 for both damage cases rather than reading
					// AttackResult.
					if (cardResult != null)
						return cardResult.AttackResult.DamageDone;
					return 0;

				case ConditionalValueMethod.TotalDamage:
					if (cardResult != null)
						return cardResult.AttackResult.TotalDamage;
					return 0;

				case ConditionalValueMethod.DeckSize:
					return player.PlayerDeck.Count;

				case ConditionalValueMethod.HandSize:
					return Encounter.Hand.Count;

				case ConditionalValueMethod.DrawPileSize:
					return Encounter.DrawDeck.Count;

				case ConditionalValueMethod.DiscardPileSize:
					return Encounter.DiscardDeck.Count;

				case ConditionalValueMethod.DestroyedPileSize:
					return Encounter.DestroyedCards.Count;

				// OfType skips any deck entry that is not a PlayerCard, so only PlayerCard objects
				// are tested for their classification.
				case ConditionalValueMethod.AttacksInDeck:
					return player.PlayerDeck.Cards.OfType<PlayerCard>().Count(c => c.Classification == CardType.Attack);

				case ConditionalValueMethod.CursesInDeck:
					return player.PlayerDeck.Cards.OfType<PlayerCard>().Count(c => c.Classification == CardType.Curse);

				case ConditionalValueMethod.EffectsInDeck:
					return player.PlayerDeck.Cards.OfType<PlayerCard>().Count(c => c.Classification == CardType.Effect);

				case ConditionalValueMethod.AttacksInHand:
					return Encounter.Hand.Cards.OfType<PlayerCard>().Count(c => c.Classification == CardType.Attack);

				case ConditionalValueMethod.EffectsInHand:
					return Encounter.Hand.Cards.OfType<PlayerCard>().Count(c => c.Classification == CardType.Effect);

				case ConditionalValueMethod.CursesInHand:
					return Encounter.Hand.Cards.OfType<PlayerCard>().Count(c => c.Classification == CardType.Curse);

				// Weapon and armor counts test components on every card in the hand, not only
				// PlayerCard entries.
				case ConditionalValueMethod.WeaponsInHand:
					return Encounter.Hand.Cards.Count(c => c.HasComponent<WeaponUse>(true));

				case ConditionalValueMethod.ArmorInHand:
					return Encounter.Hand.Cards.Count(c => c.HasComponent<ArmorUse>(true));

				// The target-based cases need a non-null target, while the player-based ones
				// ignore it.
				case ConditionalValueMethod.HitPoints:
					return target.HitPoints;

				case ConditionalValueMethod.PlayerArcaneDefense:
					return player.ArcaneDefense;

				case ConditionalValueMethod.PlayerPhysicalDefense:
					return player.PhysicalDefense;

				case ConditionalValueMethod.ArcaneDefense:
					return target.ArcaneDefense;

				case ConditionalValueMethod.PhysicalDefense:
					return target.PhysicalDefense;

				// Energy and enemy count come from GameData's current encounter, not from the
				// Encounter stored in this history.
				case ConditionalValueMethod.Energy:
					return gameData.CurrentEnemyEncounter.CurrentEnergy;

				case ConditionalValueMethod.EnemyCount:
					return gameData.CurrentEnemyEncounter.Enemies.Count;

				// Any enum value not listed above ends in an exception instead of a default value.
				default:
					throw new Exception("Unknown Value Conditional: " + condition);
			}
		}
		#endregion
	}
}
