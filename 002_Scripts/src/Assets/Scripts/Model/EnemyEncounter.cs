/*
 * Holds one enemy encounter: its enemies, the four card piles, energy and hand limits, and its
 * phase. An encounter starts as a template. SetupEncounter marks the template used, builds a
 * playable instance through CreateFromTemplate, makes it GameData's current encounter in the
 * PlayerTurn phase, records it in the history, and fills its draw pile from a shuffled copy of the
 * main player's deck. The copy constructor carries all fields over, and CreateFromTemplate
 * replaces the enemies with fresh instances. The targeting helpers choose the acting enemy, the
 * main player, a given or random enemy, or no target.
 */
using MINELIX.Tragic.Model.Action;
using MINELIX.Tragic.Model.Component;
using MINELIX.Tragic.Model.Effect;
using MINELIX.Tragic.Model.Events;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MINELIX.Tragic.Model
{
    public class EnemyEncounter
    {
        #region Properties
        public string ID { get; set; }
        public EncounterBossType BossType { get; set; }
        public EnemyEncounterPhase CurrentPhase { get; set; }
        public List<Enemy> Enemies { get; set; }
        public Deck DrawDeck { get; set; }
        public Deck DiscardDeck { get; set; }
        public Deck Hand { get; set; }
        public Deck DestroyedCards { get; set; }
        public PlayerCard CardBeingPlayed { get; set; }
        public List<CharacterEffectID> PlayerStartingEffects { get; set; }
        public int MaxHandSize { get;  set; }
        public int MaxEnemies { get; set; }
        public int MaxEnergy { get; set; }
        public int StartingHandSize { get;  set; }
        public int RoundStartEnergy { get;  set; }
        public int CurrentEnergy { get; set; }
        public int TurnNumber { get; set; }
        public bool IsTemplate { get;  set; }
        public bool IsUsed { get; set; }
        public string NarrativeIntroduction { get; set; }
        public string PreviewText { get; set; }
        #endregion

        #region Constructors
        public EnemyEncounter()
        {
            // New encounters are templates in the NotStarted phase with no enemies.
            ID = "ENCOUNTER";
            BossType = EncounterBossType.Normal;
            CurrentPhase = EnemyEncounterPhase.NotStarted;
            Enemies = new List<Enemy>();
            PlayerStartingEffects = new List<CharacterEffectID>();
            IsTemplate = true;
            IsUsed = false;

            DrawDeck = new Deck();
            DiscardDeck = new Deck();
            Hand = new Deck() { IsTemplate = false };   // since not in a template, have to do this one a bit differently
            DestroyedCards = new Deck();

            // Default limits: 15 maximum energy, a hand of 8 cards, 5 starting cards, 5 enemies
            // and 3 energy at each round start, which is also the starting energy.
            MaxEnergy = 15;
            MaxHandSize = 8;
            StartingHandSize = 5;
            MaxEnemies = 5;
            RoundStartEnergy = 3;
            CurrentEnergy = RoundStartEnergy;
            TurnNumber = 0;

        }

        /// <summary>
        /// Calling this() first creates the lists and decks that the copies below are added to.
        /// </summary>
        public EnemyEncounter(EnemyEncounter other) : this()
        {
            ID = other.ID;
            BossType = other.BossType;
            IsTemplate = other.IsTemplate;
            IsUsed = other.IsUsed;
            CurrentPhase = other.CurrentPhase;
            TurnNumber = other.TurnNumber;
            PreviewText = other.PreviewText;
            NarrativeIntroduction = other.NarrativeIntroduction;

            foreach (var enemy in other.Enemies)
            {
                // Enemies are copied through CopyInto, so they keep the source's hit points and
                // template flag rather than rolling new values.
                Enemy newEnemy = new Enemy();
                enemy.CopyInto(newEnemy);
                this.Enemies.Add(newEnemy);
            }

            // Create copy of the playerStartingEffects
            this.PlayerStartingEffects.AddRange(other.PlayerStartingEffects);

            // Copy decks
            DrawDeck.CopyAll(other.DrawDeck, false);
            Hand.CopyAll(other.Hand, false);
            DiscardDeck.CopyAll(other.DiscardDeck, false);
            DestroyedCards.CopyAll(other.DestroyedCards, false);

            MaxEnemies = other.MaxEnemies;
            MaxEnergy = other.MaxEnergy;
            MaxHandSize = other.MaxHandSize;
            StartingHandSize = other.StartingHandSize;
            RoundStartEnergy = other.RoundStartEnergy;
            CurrentEnergy = other.CurrentEnergy;

        }
        #endregion

        #region Methods
        /// <summary>
        /// Creates an instance of a template, so it can be played
        /// </summary>
        public EnemyEncounter CreateFromTemplate()
        {
            // The copy constructor already copied the enemies, so they are cleared and replaced
            // below.
            EnemyEncounter instance = new EnemyEncounter(this);

            instance.IsTemplate = false;
            instance.IsUsed = false;
            instance.TurnNumber = 0;

            instance.Enemies.Clear();
            instance.NarrativeIntroduction = NarrativeIntroduction;
            instance.PreviewText = PreviewText;

            instance.DiscardDeck.IsTemplate = false;
            instance.DrawDeck.IsTemplate = false;
            instance.DestroyedCards.IsTemplate = false;
            instance.Hand.IsTemplate = false;
            instance.CurrentPhase = EnemyEncounterPhase.NotStarted;
            instance.DrawDeck.Clear();

            this.DrawDeck.CopyAll(instance.DrawDeck, true);

            foreach (var enemy in this.Enemies)
            {
                // Each enemy is created from its template, which rolls new hit points and throws
                // if that enemy is not a template.
                instance.Enemies.Add(enemy.CreateFromTemplate());
            }

            return instance;
        }


        /// <summary>
        /// Creates a new 'instance' of this enemy encounter based on the pattern that
        /// is the enemy encounter template
        /// </summary>
        public void SetupEncounter()
        {
            // Checks the template's own phase, which CreateFromTemplate never changes, so a
            // template can be set up again.
            if (CurrentPhase != EnemyEncounterPhase.NotStarted)
                throw new Exception("Tried to start an encounter while one was already in progress.");

            GameData gameData = GameData.GetInstance();

            // In the encounter selection screen, the encounter template that you selected
            // will be the one used to fetch and create an instance for the encounter.
            IsUsed = true;
            // The instance starts NotStarted and is switched to PlayerTurn only after it has been
            // created.
            EnemyEncounter instance = CreateFromTemplate();
            instance.CurrentPhase = EnemyEncounterPhase.PlayerTurn;

            // GameData and the history get the same instance object, so the draw deck assigned
            // below is seen by both.
            gameData.CurrentEnemyEncounter = instance;
            gameData.History.AddNewEncounter(instance);

            // Set the play to in the encounter game phase
            gameData.GamePhase = MainGamePhase.InEnemyEncounter;

            // Initialize the player decks (player the deck of the main player)
            instance.DrawDeck = gameData.MainPlayer.PlayerDeck.CreateFromTemplate();
            instance.DrawDeck.Shuffle();


        }

        /// <summary>
        /// Self targets the acting enemy, NoTarget gives null, and any other target type hits the
        /// main player.
        /// </summary>
        public Character DetermineTargetForEnemy(Enemy enemy, TargetType targetType)
        {
            if (targetType == TargetType.Self)
            {
                return enemy;
            }
            else if (targetType == TargetType.NoTarget)
            {
                return null;
            }
            else
            {
                return GameData.GetInstance().MainPlayer;
            }
        }

        public Character DetermineTargetForPlayer(TargetType targetType)
        {
            // A random enemy is drawn whenever enemies exist, even for Self or NoTarget, so those
            // calls still use up a random number.
            return DetermineTargetForPlayer(targetType, Enemies.Count == 0 ? null : Enemies[GameData.GetInstance().GameRandom.Next(Enemies.Count)]);
        }

        public Character DetermineTargetForPlayer(TargetType targetType, Enemy targetEnemy)
        {
            if (targetType == TargetType.Self)
            {
                return GameData.GetInstance().MainPlayer;
            }
            else if (targetType == TargetType.NoTarget)
            {
                return null;
            }
            else
            {
                // With no enemies left, enemy-directed targeting gives null even if an enemy was
                // passed in; otherwise the passed enemy, possibly null, is returned.
                if (Enemies.Count == 0)
                    return null;

                return targetEnemy;
            }
        }

        public Enemy GetFealtySource()
        {
            // Returns the one enemy without the Fealty effect, or null if all have it;
            // SingleOrDefault throws if more than one lacks it.
            return this.Enemies
                            .SingleOrDefault(e => !e.Effects.ContainsKey(CharacterEffectID.Fealty));
        }

        public bool IsHandEven()
        {
            // The card being played still counts as in the hand, so 4 cards in hand plus one being
            // played makes 5, which is odd.
            return ((Hand.Count + (CardBeingPlayed == null ? 0 : 1)) % 2) == 0;
        }
        #endregion
    }
}
