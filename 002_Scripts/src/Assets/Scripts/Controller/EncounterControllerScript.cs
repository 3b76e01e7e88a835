using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MINELIX.Tragic.Model;
using MINELIX.Tragic.Model.Action;
using MINELIX.Tragic.Model.Component;
using MINELIX.Tragic.Model.Events;
using MINELIX.Tragic.Encounter;
using MINELIX.Tragic.Scripts;
using Effect = MINELIX.Tragic.Model.Effect;

namespace MINELIX.Tragic.Controller
{
    /// <summary>
    /// This component is used to run most of the logic for an active encounter.
    /// It handles most of the end-user interaction specific to encounters and displays much of the UI needed for encounters.
    /// </summary>
    public class EncounterControllerScript
        : MonoBehaviour
    {
        #region Public fields for assigning in Inspector

        /// <summary>
        /// The instance of GameControllerScript representing the game.
        /// </summary>
        public GameControllerScript gameController;

        /// <summary>
        /// This UI panel contains all the UI elements associated with running an encounter.
        /// </summary>
        public RectTransform encounterPanel;

        /// <summary>
        /// This is the UI panel which will be populated with the panels for all the player's
        /// cards in their hand during a player turn in an encounter.
        /// </summary>
        public RectTransform cardActionsPanel;

        /// <summary>
        /// This is the UI panel which will be populated with the panels for all the encounter's enemies, positioned to the right of
        /// the panel for the main player.
        /// </summary>
        public RectTransform charactersPanel;

        /// <summary>
        /// This is the UI panel which will display the encounter's current and maximum energy.
        /// </summary>
        public RectTransform energyDisplayPanel;

        /// <summary>
        /// This is the UI panel which will display the encounter's current draw deck, and the count of cards in it.
        /// </summary>
        public RectTransform drawPanel;

        /// <summary>
        /// This is the UI panel which will display the encounter's current discard deck, and the count of cards in it.
        /// </summary>
        public RectTransform discardPanel;

        /// <summary>
        /// This is the UI panel which will display information about the main player during an encunter.
        /// </summary>
        public RectTransform playerCharacterPanel;

        /// <summary>
        /// This is the UI panel which will show who has more cards -- player or enemies.
        /// </summary>
        public RectTransform evenOddPanel;

        /// <summary>
        /// This is the prefab for panels which will display detail about cards in the player's hand.
        /// </summary>
        public RectTransform cardActionPanel;

        /// <summary>
        /// This is the prefab for panels which will display effects on characters in encounters.
        /// </summary>
        public RectTransform effectPanel;

        /// <summary>
        /// This is the UI button which allows the player to end their turn in an encounter.
        /// </summary>
        public Button endTurnButton;

        /// <summary>
        /// This is the UI element which will display the player's character name on their character panel.
        /// </summary>
        public TextMeshProUGUI playerNameText;

        /// <summary>
        /// This is the UI element which will display text for a victory.
        /// </summary>
        public TextMeshProUGUI victoryText;

        /// <summary>
        /// This is the UI element which will display text for a loss.
        /// </summary>
        public TextMeshProUGUI defeatText;

        /// <summary>
        /// The sprite shown for damage taken.
        /// </summary>
        public Sprite damageSplatSprite;

        /// <summary>
        /// The sprite containing a picture of a simple shield.
        /// </summary>
        public Sprite defenseSprite;

        /// <summary>
        /// The sprite containing a picture of a large shield breaking into bits.
        /// </summary>
        public Sprite defenseBreakSprite;

        /// <summary>
        /// The sprite containing a picture representing a healing effect.
        /// </summary>
        public Sprite healSprite;

        /// <summary>
        /// The sprite containing an image of a sun showing above the horizon.
        /// </summary>
        public Sprite evenSprite;

        /// <summary>
        /// The sprite containing an image of a sun going below the horizon at night.
        /// </summary>
        public Sprite oddSprite;

        /// <summary>
        /// Color to show for physical damage dealt.
        /// </summary>
        public Color physicalDamageColor;

        /// <summary>
        /// Color to show for arcane damage dealt.
        /// </summary>
        public Color arcaneDamageColor;

        /// <summary>
        /// Color to show for damage whose nature isn't known.
        /// </summary>
        public Color generalDamageColor;

        #endregion

        #region Private fields

        /// <summary>
        /// Map of UI panels created for each of the enemies currently in the encounter.
        /// </summary>
        private Dictionary<Enemy, Transform> enemyPanelMap;

        /// <summary>
        /// Map of UI panels created for cards currently in the player's hand.
        /// </summary>
        private Dictionary<PlayerCard, Transform> cardPanelMap;

        /// <summary>
        /// Backing field for the CombatManager property, which creates it on first read. Several
        /// methods read this field directly instead of the property. They depend on the property
        /// having been read earlier, as StartTurn does before it passes the field on.
        /// </summary>
        private CombatManager combatManager;

        #endregion

        #region Public properties

        /// <summary>
        /// Reference to the global GameData instance.
        /// </summary>
        private GameData Data => GameData.GetInstance();

        /// <summary>
        /// The EnemyEncounter which is currently being handled.
        /// </summary>
        private EnemyEncounter Encounter => Data.CurrentEnemyEncounter;

        /// <summary>
        /// Which UI is currently displayed
        /// </summary>
        private EncounterDisplayState DisplayState { get; set; }

        /// <summary>
        /// Sprites used to show character intentions.
        /// </summary>
        private Sprite[] CharacterActionSprites { get; set; }

        /// <summary>
        /// Sprites used to show character effects.
        /// </summary>
        private Sprite[] CharacterEffectSprites { get; set; }

        /// <summary>
        /// More sprites to show character effects.
        /// </summary>
        private Sprite[] CharacterEffectSprites2 { get; set; }

        /// <summary>
        /// More sprites to show character effects.
        /// </summary>
        private Sprite[] CharacterEffectSprites3 { get; set; }

        /// <summary>
        /// More sprites to show character effects.
        /// </summary>
        private Sprite[] CharacterEffectSprites4 { get; set; }

        /// <summary>
        /// Sprites used to show card backings.
        /// </summary>
        private Sprite[] CardBackSprites { get; set; }

        /// <summary>
        /// Service object which will be used to perform actions during an encounter.
        /// </summary>
        public CombatManager CombatManager 
        {
            // Creates the manager lazily from the current GameData the first time it is read. It
            // then keeps returning that same instance until the setter replaces it.
            get
            {
                if (combatManager == null)
                {
                    CombatManager = new CombatManager(Data);
                }

                return combatManager;
            }
            set
            {
                combatManager = value;
            }
        }

        #endregion

        /// <summary>
        /// Unity creates this component, so the maps are built here to exist before Start or any
        /// coroutine touches them. The encounter UI starts in the Hidden display state.
        /// </summary>
        public EncounterControllerScript()
        {
            enemyPanelMap = new Dictionary<Enemy, Transform>();
            cardPanelMap = new Dictionary<PlayerCard, Transform>();
            DisplayState = EncounterDisplayState.Hidden;
        }

        /// <summary>
        /// Every sprite lookup below uses a fixed array index. Each sheet must therefore hold at
        /// least as many sprites as the highest index used: 9 action icons, 16 in each of the first
        /// three effect sheets, 1 in the fourth, and 7 card backs. A shorter sheet throws
        /// IndexOutOfRangeException when that icon is first drawn.
        /// </summary>
        private void Start()
        {
            CharacterActionSprites = Resources.LoadAll<Sprite>("Images/EnemyActionIcons");
            CharacterEffectSprites = Resources.LoadAll<Sprite>("Images/EffectsIcons");
            CharacterEffectSprites2 = Resources.LoadAll<Sprite>("Images/EffectsIcons2");
            CharacterEffectSprites3 = Resources.LoadAll<Sprite>("Images/EffectsIcons3");
            CharacterEffectSprites4 = Resources.LoadAll<Sprite>("Images/EffectsIcons4");
            CardBackSprites = Resources.LoadAll<Sprite>("Images/CardBackIcons");

            // The listener is added once here and removed in OnDestroy, so the button never holds
            // more than one end-turn handler from this component.
            AddButtonListeners();
        }

        /// <summary>
        /// Target minimum height of the encounter panel's LayoutElement when fully expanded.
        /// </summary>
        private const float encounterPanelExpandedHeight = 310f;

        /// <summary>
        /// Target minimum height when collapsed to show only the player character.
        /// </summary>
        private const float encounterPanelCollapsedHeight = 100f;

        /// <summary>
        /// This method should be called to set up the UI for an encounter that has just been initially created.
        /// </summary>
        /// <returns>IEnumerator which may be used with StartCoroutine() to step through all the UI updates for setup of a new encounter.</returns>
        public IEnumerator SetupNewEncounter()
        {
            // The panel is expanded before it is filled. From Hidden this only activates it. From
            // Collapsed it waits for the 0.5 second resize.
            yield return StartCoroutine(ExpandEncounterUI());

            UpdatePlayerCharacterUI();
            // Enemy panels are rebuilt before the hand and data displays are filled.
            ResetEnemyCharacterUI();
            ResetCardHandUI();
            UpdateDataUI();
        }

        /// <summary>
        /// This method should be called to clear out the UI prior to an encounter being loaded - when showing the encounter scene for the first time,
        /// or if the player has ended an encounter but is still showing other UI elements.
        /// </summary>
        public void ClearEncounter()
        {
            // Panels are destroyed while the encounter is still set. The encounter is cleared
            // before UpdateDataUI so the data display falls back to "--" and zero counts.
            RemoveAllCardHandUI();
            RemoveAllEnemyCharacterUI();
            Data.CurrentEnemyEncounter = null;
            UpdateDataUI();
        }

        /// <summary>
        /// Method to call in order to actually start a round, based on the enemy in their encounter.
        /// Requires that all initial setup and display is complete.
        /// </summary>
        /// <returns>Enumerator allowing phases of the encounter start to be displayed in sequence.</returns>
        public IEnumerator StartTurn()
        {
            // A fresh event collection for this turn start. It is shown once for the turn-start
            // events and again after damage checks, which can add death-triggered events.
            TriggeredEventCollection events = new TriggeredEventCollection();
            CombatManager.TurnManager.StartTurn(Encounter, combatManager, events);
            gameController.dialogController.ShowDialogForTriggeredEvents(events);

            // Start-of-turn damage can kill the player or the last enemy. Either outcome ends the
            // encounter and sets it to null.
            yield return StartCoroutine(RunDamageChecks(events));
            gameController.dialogController.ShowDialogForTriggeredEvents(events);

            // Encounter will be null if the player died, or all enemies died, from start of turn damage.
            if (Encounter == null)
                yield break;

            // ResetCardHandUI and the other refreshes read Encounter, so they must follow the null
            // check.
            ResetCardHandUI();
            UpdateDataUI();
            UpdateCharactersUI();

            // Each enemy's preview text for its chosen action goes into the dialog before the
            // prompt to act.
            foreach (Enemy e in Encounter.Enemies)
            {
                if (!string.IsNullOrEmpty(e.CurrentAction.PreviewText))
                {
                    gameController.dialogController.AddSisterInGameDialog(e.CurrentAction.PreviewText);
                }
            }

            gameController.dialogController.AddSisterInGameDialog("It is your turn to act...");
            // Re-enabled only when the turn start completes with the encounter still running.
            endTurnButton.interactable = true;
        }

        /// <summary>
        /// Method to call in order to complete the current round, and move to enemy choices and attacks (and then end of round operations).
        /// </summary>
        /// <returns>Enumerator which provides pauses for updated UI.</returns>
        private IEnumerator EndTurn()
        {
            // Disabled first so the button cannot start a second EndTurn while this coroutine is
            // still running.
            endTurnButton.interactable = false;

            TriggeredEventCollection events = new TriggeredEventCollection();

            // Leaving the PlayerTurn phase also makes EndTurnButtonClick ignore further clicks.
            Encounter.CurrentPhase = EnemyEncounterPhase.EnemyTurn;
            TurnCompletion endTurn = combatManager.TurnManager;

            gameController.dialogController.ShowDialog("Your foes prepare to attack...", DialogSpeaker.SisterInGame, true);

            // Ensure all UI displayed during any resolution will be up to date from the player's actions in the round.
            float animationTime = 0.5f;

            // The player's pre-action phase can change the hand, energy and characters. The UI is
            // refreshed before its narrative is shown.
            string narrative = endTurn.EndTurnPlayerPreActionPhase(Encounter, events);
            ResetCardHandUI();
            UpdateDataUI();
            UpdateCharactersUI();

            if (!string.IsNullOrEmpty(narrative))
            {
                gameController.dialogController.ShowDialog(narrative, DialogSpeaker.SisterInGame, false);
            }

            gameController.dialogController.ShowDialogForTriggeredEvents(events);

            yield return StartCoroutine(RunDamageChecks(events));
            gameController.dialogController.ShowDialogForTriggeredEvents(events);

            if (Encounter == null)
                yield break;

            // Enemy pre-action effects write into the same event collection, which the damage
            // checks after it then process.
            string enemyPreActionNarrative = endTurn.EndTurnEnemyPreActionPhase(Encounter, events);
            if (!string.IsNullOrEmpty(enemyPreActionNarrative))
            {
                gameController.dialogController.ShowDialog(enemyPreActionNarrative, DialogSpeaker.SisterInGame, false);
            }

            yield return StartCoroutine(RunDamageChecks(events));
            gameController.dialogController.ShowDialogForTriggeredEvents(events);

            // Encounter can be won by reflect damage from a player character death.
            if (Encounter == null)
                yield break;

            // Animate each enemy's moves
            var enemiesThatAreNotRevivers = Encounter.Enemies.Where(e => !e.Effects.ContainsKey(Effect.CharacterEffectID.Revive)).ToList();
            foreach (var enemy in enemiesThatAreNotRevivers)
            {
                // Each enemy resolves one at a time, so a later enemy sees the state left by the
                // earlier ones.
                EnemyActionResult result = endTurn.EndTurnActionPhase(Encounter, enemy);

                // Removals run before additions. AddNewEnemy ignores any enemy past MaxEnemies, so
                // freeing slots first lets summons take them.
                foreach (Enemy enemyToRemove in result.EnemiesToRemove)
                {
                    RemoveEnemy(enemyToRemove);
                }

                foreach (Enemy enemyToAdd in result.EnemiesToAdd)
                {
                    AddNewEnemy(enemyToAdd);
                }
                // Some enemy actions change the player's loadout, which is shown on the character
                // sheet.
                if (result.IsCharacterSheetUpdateRequired)
                {
                    gameController.characterSheetController.UpdateLoadoutUI();
                }

                // Ensure all UI displayed during any resolution will be up to date from the player's actions in the round.
                ResetCardHandUI();
                UpdateDataUI();
                UpdateCharactersUI();

                if (!string.IsNullOrEmpty(result.NarrativeDescription))
                {
                    gameController.dialogController.ShowDialog(result.NarrativeDescription, DialogSpeaker.SisterInGame, false);
                }

                // Attacks or effects on the player pulse the acting enemy's character panel.
                // Effects on enemies only pulse its RectTransform, for 0.5 seconds.
                if (result.IsAttackOnPlayer || result.IsEffectAppliedToPlayer)
                {
                    yield return StartCoroutine(gameController.animationController.PulseCharacterPanel(enemyPanelMap[enemy].GetComponent<CharacterPanelScript>()));
                }
                else if (result.IsEffectAppliedToEnemy)
                {
                    yield return StartCoroutine(gameController.animationController.Pulse(enemyPanelMap[enemy].GetComponent<RectTransform>(), animationTime));
                }

                // Deaths are checked after every single enemy action, so a death effect resolves
                // before the next enemy acts.
                yield return StartCoroutine(RunDamageChecks(events));
                gameController.dialogController.ShowDialogForTriggeredEvents(events);

                // Encounter will be null if player dies from damage effects on their death.
                if (Encounter == null)
                    break;
            }

            // Encounter will be null if player dies from damage effects on their death,
            // or if all enemies are dead from a player effect.
            if (Encounter == null)
                yield break;

            // A fresh result with no acting enemy collects the enemies that the post-action phase
            // removes or adds.
            EnemyActionResult postActionsResult = new EnemyActionResult(null);
            string postActionNarrative = endTurn.EndTurnPostActionPhase(Encounter, postActionsResult, events);

            foreach (Enemy enemyToRemove in postActionsResult.EnemiesToRemove)
            {
                RemoveEnemy(enemyToRemove);
            }

            foreach (Enemy enemyToAdd in postActionsResult.EnemiesToAdd)
            {
                AddNewEnemy(enemyToAdd);
            }

            // Ensure all UI displayed during any resolution will be up to date from the player's actions in the round.
            ResetCardHandUI();
            UpdateDataUI();
            UpdateCharactersUI();

            if (!string.IsNullOrEmpty(postActionNarrative))
            {
                gameController.dialogController.ShowDialog(postActionNarrative, DialogSpeaker.SisterInGame, false);
            }

            gameController.dialogController.ShowDialogForTriggeredEvents(events);

            yield return StartCoroutine(RunDamageChecks(events));
            gameController.dialogController.ShowDialogForTriggeredEvents(events);

            if (Encounter == null)
                yield break;

            // Now setup for the next round.
            if (Encounter.Enemies.Count > 0)
            {
                yield return StartCoroutine(StartTurn());
            }

            endTurnButton.interactable = true;
        }

        /// <summary>
        /// Plays a card from the player's hand on the target character.  Handles any discards and card choices the card requires,
        /// repeats the play when the player has an effect doubling their next attack or effect, and then updates the UI
        /// and checks for deaths.
        /// </summary>
        /// <param name="card">PlayerCard to be played.</param>
        /// <param name="targetCharacter">Character targeted by the card.</param>
        /// <returns>IEnumerator for stepping through the card play and its animations.</returns>
        public IEnumerator PlayCardFromHand(PlayerCard card, Character targetCharacter)
        {
            // A null target is accepted only for cards whose Targets is NoTarget.
            if (card == null)
                throw new ArgumentNullException("card");
            if (targetCharacter == null && card.Targets != TargetType.NoTarget)
                throw new ArgumentNullException("targetCharacter");
            // The energy check comes before any state changes, so a card the player cannot afford
            // leaves the hand untouched.
            if (card.EnergyCost > Data.CurrentEnemyEncounter.CurrentEnergy)
                throw new Exception("Tried to play a card with energy cost higher than available energy");

            // The tutorial may refuse the play before anything changes. The card stays in hand and
            // nothing is spent.
            if (Data.GamePhase == MainGamePhase.InTutorial && !gameController.tutorialController.IsCardPlayAllowed(card, targetCharacter))
            {
                gameController.tutorialController.HandleCardPlayNotAllowed(card, targetCharacter);
                yield break;
            }

            // The card leaves the hand before it resolves, so hand-based effects and discard
            // choices do not see it. A card that is not in the hand is played without being
            // removed.
            if (Encounter.Hand.Cards.Contains(card))
            {
                Encounter.Hand.Remove(card);
            }

            // Marks the card as in play until FinishPlayOfCard completes, then cleared below.
            Encounter.CardBeingPlayed = card;
            PlayCardResult result = new PlayCardResult(Encounter, card, targetCharacter);
            CombatManager.PlayCard(Encounter, card, targetCharacter, result);

            // Only the first play is animated. Repeat plays from doubling effects add to the same
            // result but are not animated separately.
            yield return StartCoroutine(AnimateCardPlayResult(result));
            yield return StartCoroutine(DiscardRequest(Encounter, card, targetCharacter, result, result.TriggeredEvents));
            yield return StartCoroutine(CardChoiceRequest(Encounter, card, result, result.TriggeredEvents));

            // Attack cards are played a second time when the player's next attack is doubled.
            if (Data.MainPlayer.Effects.ContainsKey(Effect.CharacterEffectID.DoubleNextAttack) && card.Classification == CardType.Attack)
            {
                result.AddNarrative($"You play your {card.Name} attack card a second time.");
                CombatManager.PlayCard(Encounter, card, targetCharacter, result);
                yield return StartCoroutine(DiscardRequest(Encounter, card, targetCharacter, result, result.TriggeredEvents));
                yield return StartCoroutine(CardChoiceRequest(Encounter, card, result, result.TriggeredEvents));
                Data.MainPlayer.Effects.Remove(Effect.CharacterEffectID.DoubleNextAttack);
            }

            // Effect cards are played a second time when the player's next effect is doubled, unless the card is what applies the doubling.
            if (Data.MainPlayer.Effects.ContainsKey(Effect.CharacterEffectID.DoubleNextEffect) && card.Classification == CardType.Effect)
            {
                // A card that applies DoubleNextEffect already has that effect in place after its
                // first play. Without this check it would repeat itself and use up the doubling it
                // just granted. Playing such a card while already doubled neither repeats it nor
                // removes the effect.
                bool isDoublingCard = false;
                if (card.HasComponent<Model.Component.ApplyEffect>() && card.GetComponent<Model.Component.ApplyEffect>().Effect.ID == Effect.CharacterEffectID.DoubleNextEffect)
                {
                    isDoublingCard = true;
                }

                if (!isDoublingCard)
                {
                    result.AddNarrative($"You play your {card.Name} effect card a second time.");
                    CombatManager.PlayCard(Encounter, card, targetCharacter, result);
                    yield return StartCoroutine(DiscardRequest(Encounter, card, targetCharacter, result, result.TriggeredEvents));
                    yield return StartCoroutine(CardChoiceRequest(Encounter, card, result, result.TriggeredEvents));
                    Data.MainPlayer.Effects.Remove(Effect.CharacterEffectID.DoubleNextEffect);
                }
            }

            if (result.IsCharacterSheetUpdateRequired)
            {
                gameController.characterSheetController.UpdateLoadoutUI();
            }

            // The dialog is cleared before the narratives of this play are added, so only this
            // card's text is shown.
            gameController.dialogController.ClearDialog();
            // FinishPlayOfCard runs after every repeat play and every choice dialog, and before
            // CardBeingPlayed is cleared.
            CombatManager.FinishPlayOfCard(Encounter, card, result);
            Encounter.CardBeingPlayed = null;

            // A NarrativeResponse component replaces all narratives collected from the play,
            // including discard and repeat-play lines.
            if (card.HasComponent<NarrativeResponse>())
            {
                gameController.dialogController.AddSisterInGameDialog(card.GetComponent<NarrativeResponse>().Message);
            }
            else
            {
                foreach (string narrative in result.Narratives)
                {
                    gameController.dialogController.AddSisterInGameDialog(narrative);
                }
            }

            gameController.dialogController.ShowDialogForTriggeredEvents(result.TriggeredEvents);

            if (card.HasComponent<Burn>())
            {
                gameController.dialogController.ShowDialog($"Playing your {card.Name} card burns it, adding it to the Burn pile.", DialogSpeaker.SisterInGame, false);
            }

            // The UI is refreshed before the tutorial callback and the death checks, so both see
            // the hand and characters after the play.
            ResetCardHandUI();
            UpdateDataUI();
            UpdateCharactersUI();

            if (Data.GamePhase == MainGamePhase.InTutorial)
            {
                gameController.tutorialController.HandleCardPlayComplete();
            }

            // Death checks run last. The win or defeat handlers they may start expect every dialog
            // of the play to already be shown.
            yield return StartCoroutine(RunDamageChecks(result.TriggeredEvents));
            gameController.dialogController.ShowDialogForTriggeredEvents(result.TriggeredEvents);
        }

        /// <summary>
        /// This method collects the defense, healing, damage and effects resulting from a card play for each character,
        /// and animates them over the character panels.
        /// </summary>
        /// <param name="result">PlayCardResult of the card that was played.</param>
        /// <returns>IEnumerator for stepping through the animations.</returns>
        private IEnumerator AnimateCardPlayResult(PlayCardResult result)
        {
            // For each character, a list of (icon, tint, amount) to float over its panel. Only
            // characters with something to show get an entry, through the local GetAnimations
            // helper.
            var characterAnimations = new Dictionary<Character, List<Tuple<Sprite, Color, int>>>();

            List<Tuple<Sprite, Color, int>> GetAnimations(Character character)
            {
                if (!characterAnimations.ContainsKey(character))
                {
                    characterAnimations[character] = new List<Tuple<Sprite, Color, int>>();
                }

                return characterAnimations[character];
            }

            Character player = Data.MainPlayer;

            // The player's blocked physical and arcane damage show the plain shield icon, while
            // blocked damage on enemies shows the breaking shield.
            if (result.EffectResult.ResultAmount.PhysicalDamageBlocked > 0)
            {
                GetAnimations(player).Add(new Tuple<Sprite, Color, int>(defenseSprite, physicalDamageColor, result.EffectResult.ResultAmount.PhysicalDamageBlocked));
            }

            if (result.EffectResult.ResultAmount.ArcaneDamageBlocked > 0)
            {
                GetAnimations(player).Add(new Tuple<Sprite, Color, int>(defenseSprite, arcaneDamageColor, result.EffectResult.ResultAmount.ArcaneDamageBlocked));
            }

            if (result.EffectResult.ResultAmount.TotalHealed > 0)
            {
                GetAnimations(player).Add(new Tuple<Sprite, Color, int>(healSprite, Color.white, result.EffectResult.ResultAmount.TotalHealed));
            }

            // Each damaged enemy can get up to three entries: physical blocked, arcane blocked,
            // and total damage taken. Any amount of zero or below is skipped.
            foreach (Enemy enemy in result.AttackResult.DamageMap.Keys)
            {
                var animations = GetAnimations(enemy);
                var damage = result.AttackResult.DamageMap[enemy];

                if (damage.PhysicalDamageBlocked > 0)
                {
                    animations.Add(new Tuple<Sprite, Color, int>(defenseBreakSprite, physicalDamageColor, damage.PhysicalDamageBlocked));
                }

                if (damage.ArcaneDamageBlocked > 0)
                {
                    animations.Add(new Tuple<Sprite, Color, int>(defenseBreakSprite, arcaneDamageColor, damage.ArcaneDamageBlocked));
                }

                if (damage.TotalDamageTaken > 0)
                {
                    animations.Add(new Tuple<Sprite, Color, int>(damageSplatSprite, generalDamageColor, damage.TotalDamageTaken));
                }
            }

            // The player's applied effects are added first. The enemy loop below uses
            // OfType<Enemy>, which excludes the player, so no effect is listed twice.
            if (result.EffectResult.EffectsApplied.ContainsKey(player))
            {
                var animations = GetAnimations(player);
                var effectsApplied = result.EffectResult.EffectsApplied[player];
                foreach (Effect.CharacterEffectID id in effectsApplied.Keys)
                {
                    // A sprite is looked up for every applied effect, hidden ones included. Any
                    // effect a card can apply therefore needs a branch in
                    // GetCharacterEffectSprite, which throws otherwise.
                    animations.Add(new Tuple<Sprite, Color, int>(GetCharacterEffectSprite(id), Color.white, effectsApplied[id]));
                }
            }

            foreach (Enemy enemy in result.EffectResult.EffectsApplied.Keys.OfType<Enemy>())
            {
                var animations = GetAnimations(enemy);
                var effectsApplied = result.EffectResult.EffectsApplied[enemy];
                foreach (Effect.CharacterEffectID id in effectsApplied.Keys)
                {
                    animations.Add(new Tuple<Sprite, Color, int>(GetCharacterEffectSprite(id), Color.white, effectsApplied[id]));
                }
            }

            // Player and enemy panels are animated together, 0.3 seconds per step.
            yield return StartCoroutine(gameController.animationController.CharacterActionEffectsAnimation(
                playerCharacterPanel, enemyPanelMap, characterAnimations, 0.3f));
        }

        /// <summary>
        /// This method checks to see which enemies and the player must be removed (because they were killed in the encounter),
        /// resolves actions which must occur when they die, and animates removal of the enemies who were killed.
        /// </summary>
        /// <param name="events">Collection receiving events triggered by enemy deaths.</param>
        /// <returns>IEnumerator for stepping through the resolution and removal animations.</returns>
        private IEnumerator RunDamageChecks(TriggeredEventCollection events)
        {
            // First collect all enemies that have just died, handle any effects of their death, 
            // and animate their dissolution.
            yield return StartCoroutine(RunHealthBarAnimations());

            // Health bars run first so the zero value shows before panels shrink. Then deaths
            // resolve in waves. HandleEnemyDeath can damage or kill others, for example by reflect
            // damage, so the list is fetched again until a pass finds none.
            List<Enemy> enemiesToRemove;

            while ((enemiesToRemove = combatManager.GetEnemiesToRemove(Encounter)).Count > 0)
            {
                // Death animations must run before RemoveDeadEnemies, because they look up each
                // panel in enemyPanelMap and removal destroys those panels.
                yield return StartCoroutine(AnimateEnemyDeaths(enemiesToRemove));
                RemoveDeadEnemies();

                // These functions may raise new events due to effects (e.g. reflect damage).
                foreach (Enemy enemy in enemiesToRemove)
                {
                    // Death handlers run after the dead enemies are removed, so any enemy list
                    // they read no longer contains them.
                    foreach (string narrative in CombatManager.HandleEnemyDeath(Encounter, enemy, events))
                    {
                        gameController.dialogController.AddSisterInGameDialog(narrative);
                    }
                }
            }

            // In case any hand sizes have been changed
            ResetCardHandUI();
            UpdateCharactersUI();
            UpdateDataUI();

            // These checks may start new coroutines to display info to the user, so users will be able to see any remaining
            // enemies and card actions while the new UI is up.
            if (CheckPlayerDeath())
            {
                yield return StartCoroutine(HandlePlayerDeath());
                yield break;
            }

            if (CheckEncounterWin())
            {
                gameController.dialogController.ShowDialogForTriggeredEvents(events); // before the win dialog, whose choices a later dialog would clear
                yield return StartCoroutine(HandleEncounterWin());
                yield break;
            }
        }

        /// <summary>
        /// Zero or negative hit points count as dead. Player hit points are not clamped at zero in
        /// these checks.
        /// </summary>
        private bool CheckPlayerDeath()
        {
            return Data.MainPlayer.HitPoints <= 0;
        }

        /// <summary>
        /// Only valid while an encounter is set. Enemies.Count reads the current Encounter.
        /// </summary>
        private bool CheckEncounterWin()
        {
            return Encounter.Enemies.Count == 0;
        }

        /// <summary>
        /// This method animates the collapse and removal of enemy UI panels for the provided enemies.  This UI animation must be triggered before
        /// the enemies are removed, because method removes each enemy as it is completed.
        /// </summary>
        /// <param name="deadEnemiesToAnimate">List of Enemy which are to be removed display.</param>
        /// <returns>IEnumerator for performing sequential animations.</returns>
        private IEnumerator AnimateEnemyDeaths(List<Enemy> deadEnemiesToAnimate)
        {
            // All shrink animations start at once and are then awaited in turn. Any number of
            // deaths therefore takes about 0.5 seconds in total, not 0.5 seconds per enemy.
            List<Coroutine> running = new List<Coroutine>();

            foreach (var enemy in deadEnemiesToAnimate)
            {
                running.Add(StartCoroutine(gameController.animationController.ShrinkToNothing(
                    enemyPanelMap[enemy].GetComponent<RectTransform>(), 0.5f, false)));
            }

            foreach (Coroutine c in running)
            {
                yield return c;
            }
        }

        /// <summary>
        /// This method animates each enemy's health value updating, and then the player character's health value.
        /// </summary>
        /// <returns>IEnumerator allowing animation of these actions to unfold over time.</returns>
        public IEnumerator RunHealthBarAnimations()
        {
            // The player's bar animates first. The encounter may already have ended from a card
            // play, and then the enemy bars are skipped.
            yield return StartCoroutine(gameController.animationController.UpdateHealthBar(
                playerCharacterPanel.GetComponent<CharacterPanelScript>(), Data.MainPlayer, 0.5f));

            // Check to see if the encounter was ended by a card played, or some other means.
            if (Encounter == null)
                yield break;

            // Enemy hit points below zero are raised to 0 before the bars animate, so bars and
            // text never show negative values. Removal checks run after this and see the clamped
            // values.
            foreach (var enemy in Encounter.Enemies)
            {
                enemy.HitPoints = Math.Max(0, enemy.HitPoints);
            }

            yield return StartCoroutine(gameController.animationController.UpdateHealthBars(enemyPanelMap, 0.5f));
        }

        /// <summary>
        /// This method does all actions necessary when the player is found to have died during an encounter:
        /// Animates the player's death, updates UI accordingly, and sets the next dialog screen before returning to the player location.
        /// </summary>
        /// <returns>IEnumerator for stepping through animations.</returns>
        private IEnumerator HandlePlayerDeath()
        {
            // Cleanup
            Data.MainPlayer.Effects.Clear();
            Data.MainPlayer.HiddenComponents.Clear();
            UpdateCharactersUI();
            Data.CurrentEnemyEncounter.Hand.Clear();
            ResetCardHandUI();

            RectTransform rect = defeatText.GetComponent<RectTransform>();
            // The banner starts at scale zero, grows over 0.5 seconds, holds for 2 seconds and
            // shrinks over 0.5 seconds, about 3 seconds in all.
            rect.localScale = Vector3.zero;
            defeatText.gameObject.SetActive(true);
            yield return StartCoroutine(gameController.animationController.Rescale(rect, 0.5f, Vector3.one));
            yield return new WaitForSeconds(2.0f);
            yield return StartCoroutine(gameController.animationController.ShrinkToNothing(rect, 0.5f));
            defeatText.gameObject.SetActive(false);

            yield return StartCoroutine(CollapseEncounterUI());

            // The game phase changes to dialog before cleanup. The encounter is cleared after it,
            // so any coroutine that checks Encounter for null stops there.
            Data.GamePhase = MainGamePhase.InDialog;
            gameController.dialogController.ClearDialog();
            CleanupUIForCompletedEncounter();
            Data.CurrentEnemyEncounter = null;
            gameController.dialogController.LoadDialogSequence("Defeat");
            // Rogue and Hard modes always use the rogue-loss entry. Other modes pick the
            // first-loss entry while AttemptCount is at most 1.
            if (Data.Mode == GameplayMode.Rogue || Data.Mode == GameplayMode.Hard)
            {
                gameController.dialogController.ShowDialogEntry("Defeat_IntroRogueLoss");
            }
            else if (Data.AttemptCount <= 1)
            {
                gameController.dialogController.ShowDialogEntry("Defeat_IntroFirstLoss");
            }
            else
            {
                gameController.dialogController.ShowDialogEntry("Defeat_IntroAnotherLoss");
            }
        }

        /// <summary>
        /// This method does all actions necessary when the player is found to have beaten an encounter:
        /// Animates the player's victory, collects winnings, and then returns the player to the next game location.
        /// </summary>
        /// <returns>IEnumerator for stepping through animations and awards, and being able to pause and update
        /// user between steps.</returns>
        private IEnumerator HandleEncounterWin()
        {
            // Item components triggered at end of match run while the encounter is still in
            // progress, before it is marked Completed and recorded in history.
            foreach (Item item in Data.MainPlayer.Items.Values)
            {
                foreach (var component in item.Components.OfType<IUseableComponent>().Where(c => c.Trigger == ComponentTrigger.EndOfMatch))
                {
                    component.Use(Data.CurrentEnemyEncounter, Data.MainPlayer);
                }
            }

            // The Completed phase also makes UpdateDataUI show placeholders, even before the
            // encounter is cleared.
            Data.CurrentEnemyEncounter.CurrentPhase = EnemyEncounterPhase.Completed;
            Data.History.CurrentEncounterHistory.RecordEncounterCompletion(Data.CurrentEnemyEncounter);

            // Cleanup
            Data.MainPlayer.Effects.Clear();
            Data.MainPlayer.HiddenComponents.Clear();
            UpdateCharactersUI();
            Data.CurrentEnemyEncounter.Hand.Clear();
            ResetCardHandUI();

            // Animate a final "Victory!" UI element, then hide it.
            RectTransform rect = victoryText.GetComponent<RectTransform>();
            rect.localScale = Vector3.zero;
            victoryText.gameObject.SetActive(true);
            yield return StartCoroutine(gameController.animationController.Rescale(rect, 0.5f, Vector3.one));
            yield return new WaitForSeconds(2.0f);
            yield return StartCoroutine(gameController.animationController.ShrinkToNothing(rect, 0.5f));
            victoryText.gameObject.SetActive(false);

            // A card reward is offered after every win except the end boss of chapter 3.
            if (Encounter.BossType != EncounterBossType.EndBoss 
                || Data.CurrentLocation.Chapter != GameChapter.Chapter3)
            {
                // Offer player one more card to add to deck
                List<PlayerCard> cardsAvailable = Data.GetAvailableCardsForPlayer();
                List<PlayerCard> cardsToOffer = new List<PlayerCard>();
                // A boss guarantees one legendary card, which is removed from the pool so it
                // cannot show up twice. The other slots draw from the whole pool. With a
                // CardChoicesCount of 3, that is 1 legendary plus 2 drawn cards. For an end boss
                // the pool is only legendaries.
                if (Encounter.BossType == EncounterBossType.Boss)
                {
                    List<PlayerCard> legendaries = cardsAvailable.Where(c => c.Rarity == Rarity.Legendary).ToList();
                    int legendaryIndex = Data.GameRandom.Next(legendaries.Count);
                    cardsToOffer.Add(legendaries[legendaryIndex]);
                    cardsAvailable.Remove(cardsToOffer[0]);
                }
                else if (Encounter.BossType == EncounterBossType.EndBoss)
                {
                    cardsAvailable = cardsAvailable.Where(c => c.Rarity == Rarity.Legendary).ToList();
                }
                    
                int otherCardsToSelect = Data.CardChoicesCount - cardsToOffer.Count;
                // Cards are drawn without replacement because each pick is removed. The pool must
                // hold at least as many cards as slots to fill.
                for (int i = 0; i < otherCardsToSelect; i++)
                {
                    int index = Data.GameRandom.Next(cardsAvailable.Count);
                    cardsToOffer.Add(cardsAvailable[index]);
                    cardsAvailable.RemoveAt(index);
                }

                // A minimum of 0 and maximum of 1 lets the player decline the reward.
                yield return StartCoroutine(gameController.deckDisplayController.ShowDialog(
                    cardsToOffer, "Choose a Card as a Reward", 0, 1));
                if (gameController.deckDisplayController.SelectedCards.Count > 0)
                {
                    var selectedCard = gameController.deckDisplayController.SelectedCards.Dequeue();
                    // A new PlayerCard built from the selection goes into the deck. The history
                    // records the selected card itself.
                    Data.MainPlayer.AddToDeck(new PlayerCard(selectedCard));
                    Data.History.CurrentEncounterHistory.Rewards.CardsAwarded.Add(selectedCard);
                }
            }

            // A regular boss offers ItemChoicesCount accessories, drawn without replacement. An
            // end boss outside chapter 3 offers one armor and one weapon upgrade instead.
            if (Encounter.BossType == EncounterBossType.Boss)
            {
                // Offer player one more item to add to inventory
                List<Item> itemsAvailable = Data.GetAvailableAccessoriesForPlayer();
                List<Item> itemsToOffer = new List<Item>();
                for (int i = 0; i < Data.ItemChoicesCount; i++)
                {
                    int index = Data.GameRandom.Next(itemsAvailable.Count);
                    itemsToOffer.Add(itemsAvailable[index]);
                    itemsAvailable.RemoveAt(index);
                }

                yield return StartCoroutine(gameController.itemChoiceController.ShowDialog(itemsToOffer, 
                                                "Choose an Accessory as a Reward", "Take no reward", false));

                // SelectedItem stays null when the player takes no reward, and then nothing is
                // equipped.
                Item selectedItem = gameController.itemChoiceController.SelectedItem;
                if (selectedItem != null)
                {
                    Data.MainPlayer.Equip(selectedItem);
                    gameController.characterSheetController.UpdateLoadoutUI();
                }
            }
            else if (Encounter.BossType == EncounterBossType.EndBoss
                && Data.CurrentLocation.Chapter != GameChapter.Chapter3)
            {
                // Offer armor or weapon upgrade
                List<Item> itemsToOffer = new List<Item>();
                itemsToOffer.Add(Data.GetArmorUpgradeForPlayer());
                itemsToOffer.Add(Data.GetWeaponUpgradeForPlayer());

                yield return StartCoroutine(gameController.itemChoiceController.ShowDialog(itemsToOffer,
                                                "Choose an Upgrade as a Reward", "Take no reward", false));

                Item selectedItem = gameController.itemChoiceController.SelectedItem;
                if (selectedItem != null)
                {
                    Data.MainPlayer.Equip(selectedItem);
                    gameController.characterSheetController.UpdateLoadoutUI();
                }
            }

            // Collect winnings
            int currencyAwarded = Data.GameRandom.Next(9, 18);
            // Both the rolled amount and the value returned by AddCurrency go into the history.
            // The generic win dialog quotes the rolled amount.
            int currencyOverflow = Data.MainPlayer.AddCurrency(currencyAwarded);
            gameController.characterSheetController.UpdateLoadoutUI();
            Data.History.CurrentEncounterHistory.Rewards.CurrencyAwarded = currencyAwarded;
            Data.History.CurrentEncounterHistory.Rewards.CurrencyReceived = currencyOverflow;

            // Fully restore player hit points as reward for boss victory
            if (Encounter.BossType == EncounterBossType.EndBoss)
            {
                Data.MainPlayer.HitPoints = Data.MainPlayer.MaxHitPoints;
                UpdatePlayerCharacterUI();
            }

            // The order matters. Collapse, then switch to dialog, clear the old dialog, and
            // destroy encounter panels. The completion dialog is chosen next, and the encounter is
            // cleared last.
            yield return StartCoroutine(CollapseEncounterUI());

            Data.GamePhase = MainGamePhase.InDialog;
            gameController.dialogController.ClearDialog();
            CleanupUIForCompletedEncounter();

            ShowCompletionDialogForCurrentEnemyEncounter();

            Data.CurrentEnemyEncounter = null;
        }

        private void ShowCompletionDialogForCurrentEnemyEncounter()
        {
            // The first section of chapter 1 uses scripted entries for section indexes 0 to 2. Any
            // other index shows no entry, but the location still advances. Both this branch and
            // the final-boss branch return before the generic win dialog.
            if (Data.CurrentLocation.Chapter == GameChapter.Chapter1 && Data.CurrentLocation.Section == DungeonSection.First)
            {
                switch (Data.CurrentLocation.SectionIndex)
                {
                    case 0:
                        gameController.dialogController.ShowDialogEntry("Dungeon_FirstWin");
                        break;
                    case 1:
                        gameController.dialogController.ShowDialogEntry("Dungeon_SecondWin");
                        break;
                    case 2:
                        gameController.dialogController.ShowDialogEntry("Dungeon_ThirdWin");
                        break;
                }

                gameController.AdvanceGameLocation();
                return;
            }

            // After a final boss, chapters 1 and 2 open the next chapter's sequence. Story mode
            // shows its opening entry, other modes jump to the dungeon entrance. Chapter 3 always
            // plays the finale from its start.
            if (Data.CurrentLocation.Section == DungeonSection.FinalBoss)
            {
                // End of chapter: Start next chapter dialog.
                if (Data.CurrentLocation.Chapter == GameChapter.Chapter1)
                {
                    gameController.dialogController.LoadDialogSequence("Chapter2");
                    if (Data.Mode == GameplayMode.Story)
                    {
                        gameController.dialogController.ShowInitialDialogEntry();
                    }
                    else
                    {
                        gameController.dialogController.ShowDialogEntry("Dungeon2_Entrance");
                    }
                }
                else if (Data.CurrentLocation.Chapter == GameChapter.Chapter2)
                {
                    gameController.dialogController.LoadDialogSequence("Chapter3");
                    if (Data.Mode == GameplayMode.Story)
                    {
                        gameController.dialogController.ShowInitialDialogEntry();
                    }
                    else
                    {
                        gameController.dialogController.ShowDialogEntry("Dungeon3_Entrance");
                    }
                }
                else if (Data.CurrentLocation.Chapter == GameChapter.Chapter3)
                {
                    gameController.dialogController.LoadDialogSequence("Finale");
                    gameController.dialogController.ShowInitialDialogEntry();
                }

                gameController.AdvanceGameLocation();
                return;
            }

            // Let the current event decide what follows its encounter, if it wants to.
            if (Data.CurrentEvent is IEventWithEncounters eventWithEncounters)
            {
                GameEventResult eventResult = eventWithEncounters.HandleEncounterWin();
                if (eventResult != null)
                {
                    DialogControllerScript dialogController = gameController.dialogController;
                    if (eventResult.Entry != null)
                    {
                        dialogController.ShowDialogEntry(eventResult.Entry);
                        return;
                    }

                    if (!string.IsNullOrEmpty(eventResult.EntryID))
                    {
                        dialogController.ShowDialogEntry(eventResult.EntryID);
                        return;
                    }

                    if (eventResult.IsHandled)
                    {
                        return;
                    }
                }
            }

            // Reads CurrencyAwarded from the history, so HandleEncounterWin must record the reward
            // before calling this method.
            GameEventRewards rewards = Data.History.CurrentEncounterHistory.Rewards;
            DialogEntry entry = new DialogEntry("Encounter_Win")
            {
                ClearScreen = true,
                Speaker = DialogSpeaker.SisterInGame,
                Text = $"As you once again emerge victorious, your foes dissipate into a hazy smoke and {rewards.CurrencyAwarded} soul " +
                    $"essence is added to your vial."
            };

            entry.AddChoice("[Action]Advance", "Continue on your journey");

            gameController.dialogController.ShowDialogEntry(entry);
        }

        /// <summary>
        /// Offers the card choices set up by a card play. No choices does nothing. A single choice
        /// is taken automatically without a dialog, and in that case the CustomComponent callback
        /// is not run.
        /// </summary>
        private IEnumerator CardChoiceRequest(EnemyEncounter encounter, PlayerCard playedCard, PlayCardResult result, TriggeredEventCollection events)
        {
            if (encounter == null || result == null)
            {
                yield break;
            }

            if (result.CardsToChoose == null || result.CardsToChoose.Count == 0)
            {
                yield break;
            }

            if (result.CardsToChoose.Count == 1)
            {
                result.CardsChosen.Add(result.CardsToChoose[0]);
                yield break;
            }

            yield return StartCoroutine(gameController.deckDisplayController.ShowDialog(result.CardsToChoose, 
                result.CardSelectionTitle, result.MinimumCardsToChoose, result.MaximumCardsToChoose));

            // SelectedCards is a queue filled by the deck display dialog. Its contents are added
            // to the result in the order they come out.
            result.CardsChosen.AddRange(gameController.deckDisplayController.SelectedCards);

            if (playedCard.HasComponent<CustomComponent>())
            {
                // The card's custom logic runs after the player's choices are known and stored in
                // the result.
                playedCard.GetComponent<CustomComponent>().PostCardChoiceCallback(encounter, playedCard, result, result.CardsChosen);
            }
        }

        private IEnumerator DiscardRequest(EnemyEncounter encounter, PlayerCard playedCard, Character target, 
            PlayCardResult result, TriggeredEventCollection events)
        {
            // With no encounter or an empty hand this returns at once, before the pre-selected
            // discards are processed.
            if (encounter == null || encounter.Hand.Count == 0)
            {
                yield break;
            }

            // If some cards have come up in previous effects to discard, discard them before asking player to choose others.
            if (result.DiscardsSelected.Count > 0)
            {
                foreach (Card card in result.DiscardsSelected)
                {
                    combatManager.DiscardCard(Encounter, card, true, events);
                }

                if (result.DiscardsSelected.Count == 1)
                {
                    result.AddNarrative($"You discard your {result.DiscardsSelected[0].Name} card.");
                }
                else
                {
                    result.AddNarrative($"You discard {result.DiscardsSelected.Count} cards.");
                }
            }

            if (result.DiscardsRequested == 0)
            {
                yield break;
            }

            // Select cards from those drawn
            if (result.IsDiscardsRequestedFromDraw)
            {
                // Only choose from result.CardsDrawn that are in encounter.Hand.Cards.
                if (result.CardsDrawn.All(c => encounter.DiscardDeck.Cards.Contains(c)))
                {
                    // Ok, all of the cards drawn went right into the discard deck - don't bother giving user a choice.
                    yield break;
                }

                // The number of drawn cards to keep is limited by free hand space and by how many
                // drawn cards survive the discard. Example: MaxHandSize 10, hand of 8, 3 drawn and
                // 1 to discard gives min(2, 2) = 2. With a hand of 9 it is min(1, 2) = 1.
                int numCardsMustKeep = Math.Min(encounter.MaxHandSize - encounter.Hand.Count, result.CardsDrawn.Count - result.DiscardsRequested);
                string displayText = numCardsMustKeep == 1 ? "Select a card to keep in hand" : $"Select {numCardsMustKeep} cards to keep in hand";

                // The minimum and maximum are both numCardsMustKeep, so the player must pick
                // exactly that many.
                yield return StartCoroutine(gameController.deckDisplayController.ShowDialog(result.CardsDrawn.OfType<PlayerCard>().ToList(), 
                    displayText, numCardsMustKeep, numCardsMustKeep));

                // Drawn cards the player did not keep are discarded, but only if they are in hand
                // now. Drawn cards that already went elsewhere are left alone.
                List<Card> cardsNotToKeep = result.CardsDrawn.Where(c => !gameController.deckDisplayController.SelectedCards.Contains(c))
                    .Where(c => encounter.Hand.Cards.Contains(c)).ToList();
                foreach (Card card in cardsNotToKeep)
                {
                    combatManager.DiscardCard(encounter, card, true, events);
                }

                // Kept cards that are not in hand, for example ones that went straight to discard,
                // are drawn back into it.
                foreach (PlayerCard card in gameController.deckDisplayController.SelectedCards.Where(c => !encounter.Hand.Cards.Contains(c)))
                {
                    combatManager.DrawCard(encounter, card, events);
                }
            }
            // Select cards from those in hand
            else
            {
                // The played card is excluded even if it is still in hand, so it can never be
                // chosen as its own discard.
                List<PlayerCard> handMinusPlayedCard = encounter.Hand.Cards.OfType<PlayerCard>().Where(c => c != playedCard).ToList();

                // If there aren't enough cards in hand, discard the ones that are there
                if (result.DiscardsRequested >= handMinusPlayedCard.Count)
                {
                    foreach (Card card in handMinusPlayedCard)
                    {
                        combatManager.DiscardCard(Encounter, card, true, events);
                    }

                    if (playedCard.HasComponent<CustomComponent>())
                    {
                        playedCard.GetComponent<CustomComponent>().PostDiscardCallback(encounter, playedCard, target, result, handMinusPlayedCard);
                    }

                    yield break;
                }

                // Otherwise, make user select ones to discard.
                string displayText = result.DiscardsRequested == 1 ? "Select a card to discard" : $"Select {result.DiscardsRequested} cards to discard";

                // The minimum and maximum both equal DiscardsRequested, so the player must pick
                // exactly that many.
                yield return StartCoroutine(gameController.deckDisplayController.ShowDialog(handMinusPlayedCard, 
                    displayText, result.DiscardsRequested, result.DiscardsRequested));

                foreach (Card card in gameController.deckDisplayController.SelectedCards)
                {
                    combatManager.DiscardCard(Encounter, card, true, events);
                }

                if (gameController.deckDisplayController.SelectedCards.Count == 1)
                {
                    // Peek reads the single selected card without taking it out of the queue,
                    // which the callback below still reads.
                    result.AddNarrative($"You discard a {gameController.deckDisplayController.SelectedCards.Peek().Name} card.");
                }
                else
                {
                    result.AddNarrative($"You discard {gameController.deckDisplayController.SelectedCards.Count} cards.");
                }

                if (playedCard.HasComponent<CustomComponent>())
                {
                    playedCard.GetComponent<CustomComponent>().PostDiscardCallback(encounter, playedCard, target, result,
                        gameController.deckDisplayController.SelectedCards.ToList());
                }
            }
        }

        #region UI updates

        /// <summary>
        /// This method should be called after a new enemy will be added to the encounter - it will render the UI
        /// prior to the new enemy being actually added, so that its appearance can be properly animated by
        /// calling supporting methods in an enumerator coroutine.
        /// </summary>
        /// <param name="enemy">Enemy to be added to the encounter and whose UI representation should be displayed.</param>
        private void AddNewEnemy(Enemy enemy)
        {
            // The enemy is ignored when there is no encounter or the encounter is at MaxEnemies.
            // It is added to the data first, and panels are then created only for enemies that
            // lack one.
            if (enemy == null)
                throw new ArgumentNullException("enemy");
            if (Encounter == null)
                return;
            if (Encounter.MaxEnemies <= Encounter.Enemies.Count)
                return;

            Encounter.Enemies.Add(enemy);
            AddNewEnemyCharacterUI();
        }

        /// <summary>
        /// This method should be called to immediately remove a particular enemy from the encounter,
        /// with no action by the enemy.
        /// </summary>
        /// <param name="enemy">Enemy to remove from the encounter.</param>
        private void RemoveEnemy(Enemy enemy)
        {
            if (enemy == null)
                throw new ArgumentNullException("enemy");

            // The enemy is removed from the data even when it has no panel. Its map entry is
            // removed either way.
            Encounter.Enemies.Remove(enemy);

            if (enemyPanelMap.ContainsKey(enemy))
            {
                var enemyPanel = enemyPanelMap[enemy];
                // Unity destroys objects only at the end of the frame. Detaching first takes the
                // panel out of the parent's child list at once, so child counts and index-based
                // loops that run in this frame do not see it.
                enemyPanel.transform.SetParent(null);
                Destroy(enemyPanel.gameObject);
            }
            enemyPanelMap.Remove(enemy);
        }

        /// <summary>
        /// This method updates the UI to remove or prepare for removal all UI elements that would
        /// be displayed during an encounter.
        /// </summary>
        private void CleanupUIForCompletedEncounter()
        {
            // Card panels go first, then highlights are cleared while the enemy panels still
            // exist, then the enemy panels are destroyed.
            RemoveAllCardHandUI();
            RemoveAllCharacterHighlights();
            RemoveAllEnemyCharacterUI();
            UpdateDataUI();
        }

        /// <summary>
        /// Deletes and re-creates the UI for each enemy in the current encounter.
        /// </summary>
        public void ResetEnemyCharacterUI()
        {
            RemoveAllEnemyCharacterUI();
            AddNewEnemyCharacterUI();
        }
        
        /// <summary>
        /// This method removes any enemy character panel UI objects, and clears the stored map of Enemy to those panels.
        /// This should happen before the encounter or even the whole scene is switched to a new encounter.
        /// </summary>
        public void RemoveAllEnemyCharacterUI()
        {
            // Each panel is detached before Destroy for the same reason as in RemoveEnemy. The map
            // is cleared after the loop because the loop runs over its values.
            foreach (Transform enemyPanel in enemyPanelMap.Values)
            {
                enemyPanel.transform.SetParent(null);
                Destroy(enemyPanel.gameObject);
            }

            enemyPanelMap.Clear();
        }

        /// <summary>
        /// This method creates character panels for all enemies in the encounter (using the base enemy
        /// character panel placed in the encounter panel by the Unity editor), and should be called
        /// when setting up a game scene for a new encounter.
        /// </summary>
        public void AddNewEnemyCharacterUI()
        {
            // Enemy panels are clones of the player panel in the same parent. The characters panel
            // holds the player at index 0, a divider at index 1, enemies from 2 on, and one fixed
            // last child.
            foreach (Enemy enemy in Encounter.Enemies.Where(e => !enemyPanelMap.ContainsKey(e)))
            {
                Transform enemyPanel = Instantiate(playerCharacterPanel, playerCharacterPanel.parent, false);
                // Places the clone just before the fixed last child. Example: with 5 children the
                // clone is added at index 5 and moved to 4, keeping the last child at the end. The
                // highlight loops rely on this order.
                enemyPanel.SetSiblingIndex(playerCharacterPanel.parent.childCount - 2);
                enemyPanelMap[enemy] = enemyPanel;

                CharacterPanelScript characterPanel = enemyPanel.GetComponent<CharacterPanelScript>();
                characterPanel.Enemy = enemy;
            }

            UpdateEnemyCharactersUI();
        }

        /// <summary>
        /// This method should be called after an encounter is setup, or after card values are changed during an encounter (i.e. 
        /// for a round).  It will read from the GameData singleton cards currently in the player's hand, and construct the UI
        /// which displays all cards, their names, their combat values, and buttons to act on them.
        /// </summary>
        public void ResetCardHandUI()
        {
            // Every card panel is rebuilt from scratch, so it can be called after any change to
            // the hand. It needs a current encounter. Every card in the hand must be a PlayerCard,
            // because the typed foreach casts each one.
            RemoveAllCardHandUI();

            // Create a new UI panel for each card in the player's hand.
            foreach (PlayerCard card in Encounter.Hand.Cards)
            {
                // Instantiate a copy of the card action prefab, which will be
                // populated with all of the card's values.
                Transform cardPanel = Instantiate(cardActionPanel, cardActionsPanel, false);
                // Keeps the fixed last child of the card actions panel at the end, since
                // childCount already includes the new copy.
                cardPanel.SetSiblingIndex(cardActionsPanel.childCount - 2);
                // The copy is activated explicitly, because it is instantiated from the prefab
                // reference.
                cardPanel.gameObject.SetActive(true);
                cardPanelMap[card] = cardPanel;

                var cardActionPanelScript = cardPanel.GetComponent<CardActionPanelScript>();
                cardActionPanelScript.Card = card;
            }

            // Panels and their map entries must exist before UpdateCardHandUI looks each card up.
            UpdateCardHandUI();
        }

        /// <summary>
        /// This method should be called after an encounter is setup, or after the encounter state is changed during an encounter (i.e. 
        /// for a round).  It will read from the GameData singleton cards currently in the player's hand, and update the UI displaying all
        /// cards, their names, their combat values, and showing which card should be chosen by the player next.
        /// <remarks>
        /// This method assumes that ResetCardHandUI has already been called since some round initialization
        /// happened.
        /// </remarks>
        /// </summary>
        public void UpdateCardHandUI()
        {
            // Every card in the hand must have a panel in cardPanelMap, so ResetCardHandUI must
            // have run since the hand last changed. A missing entry throws KeyNotFoundException.
            foreach (PlayerCard card in Encounter.Hand.Cards)
            {
                Transform topPanel = cardPanelMap[card].GetChild(0);
                topPanel.GetComponent<Image>().color = gameController.deckDisplayController.GetRarityColor(card);
                TextMeshProUGUI energyText = topPanel.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>();

                // For explosive cards, display all current energy as the cost.
                int cardEnergyCost = card.HasComponent<Explosive>() ? Encounter.CurrentEnergy : card.EnergyCost;

                // Color indicators for a card that is special/different: 
                System.String costColorCode = "white";
                // 1) Explosive cards which can pump more energy.
                if (card.HasComponent<Explosive>())
                {
                    costColorCode = "#F7D099"; // White-yellow

                } // 2) Inert cards, which cost zero energy to play but can never be played at all in this encounter.
                else if (card.HasComponent<Inert>()) 
                {
                    costColorCode = "#999999"; // Gray
                }

                // 3) Cards that are more expensive to play than normal due to number of encounters, overloaded cards, etc.
                if (card.EnergyCost > card.BaseEnergyCost) 
                {
                    costColorCode =  "red";
                // 4) Cards that are cheaper to play than normal due to number of encounters, overloaded cards, etc.
                } else if (card.EnergyCost < card.BaseEnergyCost) 
                {
                    costColorCode =  "#00ff00";
                }

                // Inert cards show "-" instead of a number.
                energyText.text = $"<color={costColorCode}>{(card.HasComponent<Inert>() ? "-" : cardEnergyCost.ToString())}</color>";

                Transform infoPanel = topPanel.GetChild(1);
                TextMeshProUGUI cardNameText = infoPanel.GetChild(0).GetComponent<TextMeshProUGUI>();
                TextMeshProUGUI cardEffectText = infoPanel.GetChild(1).GetComponent<TextMeshProUGUI>();
                cardNameText.text = card.Name;
                cardEffectText.text = card.EffectDescription;

                var cardEffectTooltip = cardNameText.GetComponent<TooltipElementScript>();
                cardEffectTooltip.Message = gameController.deckDisplayController.GenerateTooltipMessage(card, true);
                cardEffectTooltip.Title = gameController.deckDisplayController.GenerateTooltipTitle(card);

                Transform buttonPanel = topPanel.GetChild(2);

                Image backImage = buttonPanel.GetComponent<Image>();
                // Back 0 is the default when the classification or damage type matches no case.
                // Charm cards and attacks with no damage type share back 4.
                backImage.sprite = CardBackSprites[0];
                switch(card.Classification)
                {
                    case CardType.Attack:
                        switch(card.GetDamageType())
                        {
                            case DamageType.Physical:
                                backImage.sprite = CardBackSprites[1];
                                break;
                            case DamageType.Arcane:
                                backImage.sprite = CardBackSprites[2];
                                break;
                            case DamageType.Both:
                                backImage.sprite = CardBackSprites[3];
                                break;
                            case DamageType.None:
                                backImage.sprite = CardBackSprites[4];
                                break;
                        }
                        break;
                    case CardType.Charm:
                        backImage.sprite = CardBackSprites[4];
                        break;
                    case CardType.Effect:
                        backImage.sprite = CardBackSprites[5];
                        break;
                    case CardType.Curse:
                        backImage.sprite = CardBackSprites[6];
                        break;
                }

                // The play button is hidden when the card is unaffordable, inert, or blocked by
                // the tutorial. The first condition that matches decides.
                if (card.EnergyCost > Encounter.CurrentEnergy)
                {
                    buttonPanel.gameObject.SetActive(false);
                }
                else if (card.HasComponent<Inert>())
                {
                    buttonPanel.gameObject.SetActive(false);
                }
                else if (Data.GamePhase == MainGamePhase.InTutorial && gameController.tutorialController.IsCardActionBlocked())
                {
                    buttonPanel.gameObject.SetActive(false);
                }
                else
                {
                    buttonPanel.gameObject.SetActive(true);
                }
            }

            // Show image showing whether player or enemies have more cards (for various card effects)
            UpdateEvenOddUI();
        }

        /// <summary>
        /// The sun or moon indicator is shown only when a card in hand or an equipped item has an
        /// EvenOdd component. It is hidden by scale, because the active flag is switched separately
        /// by UpdateDataUI and by collapse and expand.
        /// </summary>
        private void UpdateEvenOddUI()
        {
            GameData gameData = GameData.GetInstance();
            bool needToShowEvenOddPanel = false;

            if (Encounter.Hand.Cards.OfType<PlayerCard>().Count(c => c.HasComponent<EvenOdd>(true)) > 0)
            {
                needToShowEvenOddPanel = true;
            }

            if (gameData.MainPlayer.Items.Values.Count(i => i.HasComponent<EvenOdd>(true)) > 0)
            {
                needToShowEvenOddPanel = true;
            }

            if (needToShowEvenOddPanel)
            {
                evenOddPanel.localScale = Vector3.one;
                evenOddPanel.GetComponent<Image>().sprite = Encounter.IsHandEven() ? evenSprite : oddSprite;
            }
            else
            {
                evenOddPanel.localScale = Vector3.zero;
            }
        }

        /// <summary>
        /// This method removes any card hand UI objects, and clears the stored map of Card to those panels.
        /// This should happen before the encounter or even the whole scene is switched to a new encounter.
        /// </summary>
        public void RemoveAllCardHandUI()
        {
            // Panels are detached before Destroy so the card panel's child count drops at once.
            // ResetCardHandUI calls this method before placing new panels by that count.
            foreach (Transform cardPanel in cardPanelMap.Values)
            {
                cardPanel.transform.SetParent(null);
                Destroy(cardPanel.gameObject);
            }

            cardPanelMap.Clear();
        }

        /// <summary>
        /// This method is responsibile for refreshing all of the UI which displays encounter's energy, draw deck size, and discard deck size.
        /// </summary>
        public void UpdateDataUI()
        {
            // The first child of each of these panels must hold the text component.
            TextMeshProUGUI energyText = energyDisplayPanel.GetChild(0).GetComponent<TextMeshProUGUI>();
            TextMeshProUGUI discardText = discardPanel.GetChild(0).GetComponent<TextMeshProUGUI>();
            TextMeshProUGUI drawText = drawPanel.GetChild(0).GetComponent<TextMeshProUGUI>();

            var drawTooltip = drawPanel.GetComponent<TooltipElementScript>();
            var discardTooltip = discardPanel.GetComponent<TooltipElementScript>();

            drawTooltip.Title = "<style=TooltipHeader>Draw Pile</style>";
            discardTooltip.Title = "<style=TooltipHeader>Discard Pile</style>";

            // A missing or completed encounter shows "--" energy, zero counts and empty-pile
            // tooltips, and the even or odd indicator is deactivated.
            if (Encounter == null || Encounter.CurrentPhase == EnemyEncounterPhase.Completed)
            {
                energyText.text = "--";
                discardText.text = "0";
                drawText.text = "0";
                evenOddPanel.gameObject.SetActive(false);

                drawTooltip.Message = "No cards in the Draw Pile";
                discardTooltip.Message = "No cards in the Discard Pile";
            }
            else
            {
                // Energy is shown as current over the round's starting energy, for example "2/3".
                energyText.text = $"{Encounter.CurrentEnergy}/{Encounter.RoundStartEnergy}";
                discardText.text = Encounter.DiscardDeck.Count.ToString();
                drawText.text = Encounter.DrawDeck.Count.ToString();

                if (Encounter.DrawDeck.Count == 0)
                {
                    drawTooltip.Message = "No cards in the Draw Pile";
                }
                else if (Encounter.DrawDeck.Count == 1)
                {
                    drawTooltip.Message = "1 card in the Draw Pile";
                }
                else
                {
                    drawTooltip.Message = $"{Encounter.DrawDeck.Count} cards in the Draw Pile";
                }

                if (Encounter.DiscardDeck.Count == 0)
                {
                    discardTooltip.Message = "No cards in the Discard Pile";
                }
                else if (Encounter.DiscardDeck.Count == 1)
                {
                    discardTooltip.Message = "1 card in the Discard Pile";
                }
                else
                {
                    discardTooltip.Message = $"{Encounter.DiscardDeck.Count} cards in the Discard Pile";
                }

                if (Encounter.DestroyedCards.Count > 0)
                {
                    // The burn pile count is added to the discard tooltip only when there are
                    // burned cards. It reads "1 card" or "N cards".
                    discardTooltip.Message +=  $"\n{Encounter.DestroyedCards.Count} card{(Encounter.DestroyedCards.Count == 1 ? String.Empty : "s")} in the Burn Pile";
                }
            }
        }

        /// <summary>
        /// This method displays the entire encounter UI.
        /// </summary>
        public void ShowEncounterUI()
        {
            // From Hidden the panel is only activated. From Collapsed the expansion is started
            // without waiting for it. StartCoroutine runs the coroutine up to its first yield at
            // once, so ExpandEncounterUI still sees Collapsed before the state is set to Full
            // below.
            if (DisplayState == EncounterDisplayState.Hidden)
            {
                encounterPanel.gameObject.SetActive(true);
            }

            if (DisplayState == EncounterDisplayState.Collapsed)
            {
                StartCoroutine(ExpandEncounterUI());
            }

            DisplayState = EncounterDisplayState.Full;
        }

        /// <summary>
        /// This method hides all of the encounter UI.
        /// </summary>
        public void HideEncounterUI()
        {
            encounterPanel.gameObject.SetActive(false);
            DisplayState = EncounterDisplayState.Hidden;
            gameController.tooltipController.HideTooltip();
        }

        /// <summary>
        /// This method restores the complete encounter UI from hidden or collapsed to fully rendered.
        /// </summary>
        /// <returns>IEnumerator which may be called with StartCoroutine to allow asynchronous UI updates.</returns>
        public IEnumerator ExpandEncounterUI()
        {
            if (DisplayState == EncounterDisplayState.Full)
            {
                yield break;
            }

            // Coming from Hidden, the panel is shown without animation. ShowEncounterUI sees
            // Hidden and does not start a second expansion.
            if (DisplayState == EncounterDisplayState.Hidden)
            {
                ShowEncounterUI();
                DisplayState = EncounterDisplayState.Full;
                yield break;
            }

            // The panel grows to 310 over 0.5 seconds before the deck, discard and end-turn
            // controls reappear.
            yield return StartCoroutine(gameController.animationController.ResizeMinHeight(encounterPanel.GetComponent<LayoutElement>(), encounterPanelExpandedHeight, 0.5f));
            ShowUIComponent(EncounterUIComponent.DeckDisplay);
            ShowUIComponent(EncounterUIComponent.DiscardDisplay);
            ShowUIComponent(EncounterUIComponent.EndTurnButton);
            evenOddPanel.gameObject.SetActive(true);
            DisplayState = EncounterDisplayState.Full;
        }

        /// <summary>
        /// This method collapses the UI provided for an encounter, so that only the player character UI is shown.
        /// </summary>
        /// <returns>IEnumerator which may be called with StartCoroutine to allow asynchronous UI updates.</returns>
        public IEnumerator CollapseEncounterUI()
        {
            // The controls are hidden before the panel shrinks to 100, so they are never visible
            // at the smaller height.
            if (DisplayState == EncounterDisplayState.Hidden || DisplayState == EncounterDisplayState.Collapsed)
            {
                yield break;
            }

            drawPanel.gameObject.SetActive(false);
            discardPanel.gameObject.SetActive(false);
            endTurnButton.gameObject.SetActive(false);
            evenOddPanel.gameObject.SetActive(false);

            yield return StartCoroutine(gameController.animationController.ResizeMinHeight(encounterPanel.GetComponent<LayoutElement>(), encounterPanelCollapsedHeight, 0.5f));
            DisplayState = EncounterDisplayState.Collapsed;
            gameController.tooltipController.HideTooltip();
        }

        /// <summary>
        /// The tutorial hides the hand, the characters except the last child, and the data
        /// controls. The data controls are only scaled to zero.
        /// </summary>
        public void HideEncounterUIForTutorial()
        {
            HideCardActionsUI();
            HideCharactersUI();
            HideDataUI();
        }

        /// <summary>
        /// This method displays the UI which shows actions the player may take with their hand of cards.
        /// </summary>
        public void ShowCardActionsUI()
        {
            foreach (Transform c in cardPanelMap.Values)
            {
                c.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// This method hides the UI which shows actions the player may take with their hand of cards.
        /// </summary>
        public void HideCardActionsUI()
        {
            foreach (Transform c in cardPanelMap.Values)
            {
                c.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// This method displays the UI showing the PlayerCharacter object's details.
        /// </summary>
        public void ShowPlayerCharacterUI()
        {
            playerCharacterPanel.gameObject.SetActive(true);
        }

        /// <summary>
        /// This method displays the UI showing all characters currently in the encounter, i.e. the PlayerCharacter and all
        /// Enemy objects still alive.
        /// </summary>
        public void ShowCharactersUI()
        {
            // Activates every child of the characters panel, including the divider and the fixed
            // last child.
            var charactersPanel = playerCharacterPanel.parent;
            for (int i = 0; i < charactersPanel.childCount; i++)
            {
                var panel = charactersPanel.GetChild(i);
                panel.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// This method displays only a component specified in the provided enum value
        /// </summary>
        /// <param name="component">Which component to display</param>
        public void ShowUIComponent(EncounterUIComponent component)
        {
            switch (component)
            {
                case EncounterUIComponent.EnergyDisplay:
                    energyDisplayPanel.gameObject.SetActive(true);
                    energyDisplayPanel.transform.localScale = Vector3.one;
                    break;
                case EncounterUIComponent.DeckDisplay:
                    drawPanel.gameObject.SetActive(true);
                    drawPanel.transform.localScale = Vector3.one;
                    break;
                case EncounterUIComponent.DiscardDisplay:
                    discardPanel.gameObject.SetActive(true);
                    discardPanel.transform.localScale = Vector3.one;
                    break;
                case EncounterUIComponent.EndTurnButton:
                    endTurnButton.gameObject.SetActive(true);
                    endTurnButton.transform.localScale = Vector3.one;
                    break;
            }
        }

        /// <summary>
        /// Hides only a component specified in the provided enum value
        /// </summary>
        /// <param name="component">Which component to hide</param>
        public void HideUIComponent(EncounterUIComponent component)
        {
            switch (component)
            {
                // Hiding sets the scale to zero and leaves the object active. ShowUIComponent sets
                // both active and scale, so it undoes either way of hiding.
                case EncounterUIComponent.EnergyDisplay:
                    energyDisplayPanel.transform.localScale = Vector3.zero;
                    break;
                case EncounterUIComponent.DeckDisplay:
                    drawPanel.transform.localScale = Vector3.zero;
                    break;
                case EncounterUIComponent.DiscardDisplay:
                    discardPanel.transform.localScale = Vector3.zero;
                    break;
                case EncounterUIComponent.EndTurnButton:
                    endTurnButton.transform.localScale = Vector3.zero;
                    break;
            }
        }

        /// <summary>
        /// This method hides the UI showing all characters in the encounter, except for the last element of the characters panel.
        /// </summary>
        public void HideCharactersUI()
        {
            var charactersPanel = playerCharacterPanel.parent;
            // The last child of the characters panel stays visible.
            for (int i = 0; i < charactersPanel.childCount - 1; i++)
            {
                var panel = charactersPanel.GetChild(i);
                panel.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// This method hides UI which displays the draw deck, the discard deck, the energy icon, and the "End Turn" button.
        /// </summary>
        public void HideDataUI()
        {
            energyDisplayPanel.transform.localScale = Vector3.zero;
            drawPanel.transform.localScale = Vector3.zero;
            discardPanel.transform.localScale = Vector3.zero;
            endTurnButton.transform.localScale = Vector3.zero;
        }

        /// <summary>
        /// This method highlights the main player character UI to show that it is the current target of an action. 
        /// <remarks>
        /// Usable by supporting controllers.
        /// </remarks>
        /// </summary>
        /// <param name="highlight">HighlightType whether weakness, resistance, neutral, or removing existing highlight</param>
        public void HighlightPlayerCharacterUI(HighlightType highlight)
        {
            playerCharacterPanel.GetComponent<CharacterPanelScript>().SetHighlight(highlight);
        }

        /// <summary>
        /// This method highlights an enemy character UI to show that it is the current target of an action.
        /// <remarks>
        /// Usable by supporting controllers.
        /// </remarks>
        /// </summary>
        /// <param name="enemy">Enemy character whose UI panel should be highlighted.</param>
        /// <param name="highlight">HighlightType whether weakness, resistance, neutral, or removing existing highlight</param>
        public void HighlightEnemyCharacterUI(Enemy enemy, HighlightType highlight)
        {
            if (enemy == null)
                throw new ArgumentNullException("enemy");

            if (!enemyPanelMap.ContainsKey(enemy))
                throw new ArgumentException("No known UI for the provided enemy: " + enemy.ID);

            enemyPanelMap[enemy].GetComponent<CharacterPanelScript>().SetHighlight(highlight);
        }

        /// <summary>
        /// This method removes any highlight UI on any enemy or player character displayed during an encounter.
        /// </summary>
        public void RemoveAllCharacterHighlights()
        {
            var charactersPanel = playerCharacterPanel.parent;
            // The player at index 0 and enemies from index 2 are cleared. The divider at index 1
            // and the fixed last child are skipped because they have no highlight.
            for (int i = 0; i < charactersPanel.childCount - 1; i++)
            {
                if (i != 1) // bypass the element between player and enemy - a seam or divider
                {
                    var panel = charactersPanel.GetChild(i);
                    panel.GetComponent<CharacterPanelScript>().RemoveHighlight();
                }
            }
        }

        /// <summary>
        /// This method highlights all enemy character UI to show that they are the targets of an action.
        /// <remarks>
        /// Usable by supporting controllers.
        /// </remarks>
        /// </summary>
        /// <param name="highlightType">HighlightType whether weakness, resistance, or neutral</param>
        public void HighlightAllEnemyCharacterUI(HighlightType highlightType)
        {
            var charactersPanel = playerCharacterPanel.parent;
            // Only enemy panels: index 2 up to, but not including, the last child.
            for (int i = 2; i < charactersPanel.childCount - 1; i++)
            {
                Transform enemyPanel = charactersPanel.GetChild(i);
                enemyPanel.GetComponent<CharacterPanelScript>().SetHighlight(highlightType);
            }
        }

        /// <summary>
        /// Removes the enemies that have 0 or less hp and are required to be removed, along with their UI panels.
        /// </summary>
        /// <returns>List of enemies removed from the encounter data</returns>
        private List<Enemy> RemoveDeadEnemies()
        {
            // Fetches the dead list again and removes those enemies from the data and the map
            // before destroying each panel. It must run after the death animations, which need the
            // panels.
            List<Enemy> toRemove = combatManager.GetEnemiesToRemove(Encounter);

            foreach (Enemy enemy in toRemove)
            {
                Encounter.Enemies.Remove(enemy);

                if (enemyPanelMap.ContainsKey(enemy))
                {
                    Transform panel = enemyPanelMap[enemy];
                    enemyPanelMap.Remove(enemy);
                    panel.SetParent(null);
                    Destroy(panel.gameObject);
                }
            }

            return toRemove;
        }

        /// <summary>
        /// This method updates UI for all characters (player and enemies if any) that will be shown in an encounter.
        /// </summary>
        public void UpdateCharactersUI()
        {
            // The player panel reference is checked before use, and the enemy panels are updated
            // regardless.
            if (playerCharacterPanel != null)
                UpdateCharacterUI(playerCharacterPanel, Data.MainPlayer, null);
            UpdateEnemyCharactersUI();
        }

        /// <summary>
        /// This method updates UI for the player for an encounter.
        /// </summary>
        public void UpdatePlayerCharacterUI()
        {
            UpdateCharacterUI(playerCharacterPanel, Data.MainPlayer, null);
        }

        /// <summary>
        /// Called when a saved game with an encounter is loaded, and when user clicks button to new game from title scene.
        /// </summary>
        public IEnumerator ResetUIForGameLoad()
        {
            UpdatePlayerCharacterUI();
            UpdateDataUI();

            // With no encounter loaded the panel collapses to player-only display. With an
            // encounter the current layout is kept.
            if (Encounter == null)
            {
                yield return StartCoroutine(CollapseEncounterUI());
            }
        }

        /// <summary>
        /// This method updates the display of the character panels for all Enemies, and should be called after
        /// any change affecting and Enemy object's status.
        /// </summary>
        public void UpdateEnemyCharactersUI()
        {
            // Only enemies that have a panel in the map are updated.
            if (Data.CurrentEnemyEncounter == null)
            {
                return;
            }

            if (enemyPanelMap != null)
            {
                foreach (Enemy enemy in enemyPanelMap.Keys)
                {
                    Transform panel = enemyPanelMap[enemy];
                    UpdateCharacterUI(panel, enemy, enemy.CurrentAction);
                }
            }
        }

        /// <summary>
        /// The player's tooltip is the plain description. Enemies get their group name in bold on a
        /// line above it.
        /// </summary>
        public string GenerateTooltipMessage(Character character)
        {
            if (character == Data.MainPlayer)
            {
                return character.NarrativeDescription;
            }
            
            if (character is Enemy enemy)
            {
                var builder = new StringBuilder();

                builder.Append("<style=EnemyGroup><b>");
                builder.Append(enemy.GetGroupName());
                builder.AppendLine("</b></style>");
                builder.Append(enemy.NarrativeDescription);

                return builder.ToString();
            }

            return character.NarrativeDescription;
        }

        public string GenerateTooltipMessage(ICharacterAction action)
        {
            GameData data = GameData.GetInstance();

            StringBuilder builder = new StringBuilder();
            // Names of linked effects in the action's tooltip are wrapped in the effect style.
            // Hidden effects are not wrapped, but the detail list below still includes them.
            if (action is ILinkedEffectAction linkedAction)
            {
                String tooltip = action.Tooltip;

                foreach (Effect.CharacterEffectID linkedEffectEnum in linkedAction.LinkedEffects)
                {
                    Effect.ICharacterEffect linkedEffect = data.CharacterEffectPool[linkedEffectEnum];
                    if (linkedEffect.IsHidden)
                    {
                        continue;
                    }
                    tooltip = tooltip.Replace(linkedEffect.Name, $"<style=CharacterEffect>{linkedEffect.Name}</style>");
                }

                builder.Append(tooltip);

                List<Effect.CharacterEffectID> linkedEffects = linkedAction.LinkedEffects;
                if (linkedEffects.Count > 0)
                {
                    builder.AppendLine("<style=LineBreak>");
                    builder.Append("</style><style=TooltipSmall>");
                    foreach (Effect.CharacterEffectID id in linkedEffects)
                    {
                        Effect.CharacterEffect effect = data.CharacterEffectPool[id];

                        builder.AppendLine();
                        builder.Append("<style=CharacterEffectTitle>");
                        builder.Append(effect.Name);
                        builder.Append("</style>: ");
                        builder.Append(effect.Description);
                    }

                    builder.Append("</style>");
                }
            }
            else
            {
                builder.Append(action.Tooltip);
            }

            return builder.ToString();
        }

        public Sprite GetTooltipIcon(Effect.CharacterEffect effect)
        {
            return GetCharacterEffectSprite(effect);
        }

        public string GenerateTooltipTitle(Effect.CharacterEffect effect)
        {
            StringBuilder builder = new StringBuilder();

            builder.Append("<style=TooltipHeader>");
            builder.Append(effect.Name);

            // An application count is shown as " x N" only when it is above 1.
            if (effect.ApplicationCount > 1)
            {
                builder.Append($" x {effect.ApplicationCount}");
            }

            builder.AppendLine("</style>");

            GameData data = GameData.GetInstance();
            string tooltip = effect.Description;

            foreach (Effect.CharacterEffectID linkedEffectEnum in effect.LinkedEffects)
            {
                Effect.ICharacterEffect linkedEffect = data.CharacterEffectPool[linkedEffectEnum];
                tooltip = tooltip.Replace(linkedEffect.Name, $"<style=CharacterEffect>{linkedEffect.Name}</style>");
            }

            builder.Append(tooltip);

            // The decay note appears only for stackable effects destroyed at end of turn.
            if (effect.IsStackable && effect.DestructionType == Effect.EffectDestructionType.EndOfTurn)
            {
                builder.AppendLine();
                builder.Append("<style=TooltipSmall>Decays at turn end</style>");
            }

            return builder.ToString();
        }

        public string GenerateTooltipMessage(Effect.CharacterEffect effect)
        {
            StringBuilder builder = new StringBuilder();

            List<Effect.CharacterEffectID> linkedEffects = effect.LinkedEffects;
            // No linked effects gives an empty message. Otherwise each linked effect starts on its
            // own line with its name and description.
            if (linkedEffects.Count == 0)
            {
                return string.Empty;
            }

            GameData data = GameData.GetInstance();
            foreach (Effect.CharacterEffectID id in linkedEffects)
            {
                Effect.CharacterEffect linkedEffect = data.CharacterEffectPool[id];

                builder.AppendLine();
                builder.Append("<style=CharacterEffectTitle>");
                builder.Append(linkedEffect.Name);
                builder.Append("</style>: ");
                builder.Append(linkedEffect.Description);
            }

            return builder.ToString();
        }

        /// <summary>
        /// This method updates UI for a Character and displays their intention based on an ICharacterAction object.
        /// </summary>
        /// <param name="characterPanel">UI panel displaying the character</param>
        /// <param name="character">Character to update</param>
        /// <param name="action">ICharacterAction which has been submitted in current encounter for this character.</param>
        private void UpdateCharacterUI(Transform characterPanel, Character character, ICharacterAction action)
        {
            // Health fill is hit points over maximum. Example: 15/40 gives a fill of 0.375.
            string displayHitPoints = $"{character.HitPoints}/{character.MaxHitPoints}";
            float displayHitPointsFillAmount = (float)character.HitPoints / (float)character.MaxHitPoints;
            // displayValue is null only when action is null. Intention is then Empty, and the
            // branch that reads displayValue is never reached.
            EncounterCharacterIntention intention = action == null ? EncounterCharacterIntention.Empty : GetIntention(character, action);
            Tuple<int, int> displayValue = action == null ? null : action.GetDisplayValue();

            // The panel layout is fixed by child index: status icons with the name and effect
            // list, bars with health and the defense icons, and the intent panel. A prefab change
            // must keep these positions.
            Transform statusIcons = characterPanel.GetChild(0);
            Transform effectPanel = statusIcons.GetChild(1);
            Transform barsPanel = characterPanel.GetChild(1);
            Transform intentPanel = characterPanel.GetChild(2);
            Transform bar = barsPanel.GetChild(0);
            Transform effectIcons = barsPanel.GetChild(1);
            Image healthFill = bar.GetChild(0).GetComponent<Image>();
            Image actionImage = intentPanel.GetComponent<Image>();
            var nameText = statusIcons.GetChild(0).GetComponent<TextMeshProUGUI>();
            TextMeshProUGUI hitPointsText = bar.GetChild(1).GetComponent<TextMeshProUGUI>();
            TextMeshProUGUI physicalDefenseText = effectIcons.GetChild(1).GetComponent<TextMeshProUGUI>();
            TextMeshProUGUI arcaneDefenseText = effectIcons.GetChild(3).GetComponent<TextMeshProUGUI>();
            TextMeshProUGUI actionText = intentPanel.GetChild(0).GetComponent<TextMeshProUGUI>();

            var nameTooltip = nameText.GetComponent<TooltipElementScript>();
            var intentTooltip = intentPanel.GetComponent<TooltipElementScript>();
            var physicalIconTooltip = effectIcons.GetChild(0).GetComponent<TooltipElementScript>();
            var arcaneIconTooltip = effectIcons.GetChild(2).GetComponent<TooltipElementScript>();

            nameText.text = character.Name;
            nameTooltip.Title = $"<style=TooltipHeader>{character.Name}</style>";
            nameTooltip.Message = GenerateTooltipMessage(character);

            healthFill.fillAmount = displayHitPointsFillAmount;
            if (!hitPointsText.text.Equals(character.HitPoints))
            {
                hitPointsText.text = displayHitPoints;
            }

            physicalDefenseText.text = character.PhysicalDefense.ToString();
            arcaneDefenseText.text = character.ArcaneDefense.ToString();
            physicalIconTooltip.Title = "<style=TooltipHeader>Physical Defense</style>";
            arcaneIconTooltip.Title = "<style=TooltipHeader>Arcane Defense</style>";
            physicalIconTooltip.Message = character.PhysicalDefense == 0 ? "No current physical defense" :
                $"Will defend against the next {character.PhysicalDefense} physical damage";
            arcaneIconTooltip.Message = character.ArcaneDefense ==0 ? "No current arcane defense" :
                $"Will defend against the next {character.ArcaneDefense} arcane damage";

            // Old effect icons are removed first so the list can be rebuilt from the character's
            // current effects.
            ClearEffects(effectPanel);

            foreach (Effect.CharacterEffect effect in character.Effects.Values.Where(e => !e.IsHidden))
            {
                // this.effectPanel is the prefab field, while the local effectPanel is the
                // container in this panel. Each icon goes before the container's last child.
                Transform currentEffectPanelTransform = Instantiate(this.effectPanel, effectPanel);
                currentEffectPanelTransform.SetSiblingIndex(effectPanel.childCount - 2);
                currentEffectPanelTransform.gameObject.SetActive(true);

                Image icon = currentEffectPanelTransform.GetChild(0).GetComponent<Image>();
                Text stack = currentEffectPanelTransform.GetChild(1).GetComponent<Text>();

                icon.sprite = GetCharacterEffectSprite(effect);
                // The stack count appears only for more than one application.
                if (effect.ApplicationCount > 1)
                {
                    stack.text = effect.ApplicationCount.ToString();
                    stack.gameObject.SetActive(true);
                }
                else
                {
                    stack.gameObject.SetActive(false);
                }

                var currentEffectIconTooltip = currentEffectPanelTransform.GetComponent<TooltipElementScript>();
                currentEffectIconTooltip.Title = GenerateTooltipTitle(effect);
                currentEffectIconTooltip.Message = GenerateTooltipMessage(effect);
                currentEffectIconTooltip.Icon = GetTooltipIcon(effect);
            }

            // Hard mode always hides enemy intentions, whatever the action.
            if (intention == EncounterCharacterIntention.Empty || Data.Mode == GameplayMode.Hard)
            {
                actionText.text = String.Empty;
                actionImage.sprite = GetCharacterIntentionSprite(intention);
                actionImage.color = Color.white;
                intentTooltip.Title = String.Empty;
                intentTooltip.Message = String.Empty;
                intentPanel.gameObject.SetActive(false);
            }
            else if (intention == EncounterCharacterIntention.Reviving ||
                     intention == EncounterCharacterIntention.Reviving)
            {
                actionText.text = string.Empty;
                intentTooltip.Title = "Rest of the Undead";
                intentTooltip.Message = "No action this turn, but may revive unless its companions are killed";
                actionImage.sprite = GetCharacterIntentionSprite(intention);
                actionImage.color = Color.white;
                intentPanel.gameObject.SetActive(true);
            }
            else
            {
                // A value of (5, 3) shows "5x3", a value of (5, 1) shows "5", and a first value of
                // zero or less shows nothing.
                actionText.text = displayValue.Item1 <= 0 ? String.Empty : 
                    displayValue.Item2 > 1 ? $"{displayValue.Item1}x{displayValue.Item2}" : $"{displayValue.Item1}";

                intentTooltip.Title = $"<style=TooltipHeader>{action.Title}</style>";
                intentTooltip.Message = GenerateTooltipMessage(action);
                actionImage.sprite = GetCharacterIntentionSprite(intention);
                // Block intentions share one icon, so the tint tells arcane, physical and both
                // apart.
                if (intention == EncounterCharacterIntention.ArcaneBlock)
                {
                    actionImage.color = Color.magenta;
                }
                else if (intention == EncounterCharacterIntention.PhysicalBlock)
                {
                    actionImage.color = Color.red;
                }
                else if (intention == EncounterCharacterIntention.BothBlock)
                {
                    actionImage.color = Color.blue;
                }
                else
                {
                    actionImage.color = Color.white;
                }
                intentPanel.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// The container's first and last children are fixed. Only the children between them are
        /// removed. They are collected first because detaching each one changes the child indices.
        /// </summary>
        private void ClearEffects(Transform effectsPanel)
        {
            List<Transform> effectsToDestroy = new List<Transform>();
            for (int i = 1; i < effectsPanel.childCount - 1; i++)
            {
                var effect = effectsPanel.GetChild(i);
                effectsToDestroy.Add(effect);
            }

            foreach (Transform effect in effectsToDestroy)
            {
                effect.SetParent(null);
                Destroy(effect.gameObject);
            }
        }

        private EncounterCharacterIntention GetIntention(Character character, ICharacterAction action)
        {
            // Revive overrides whatever action the character has chosen.
            if (character.Effects.ContainsKey(Effect.CharacterEffectID.Revive))
            {
                return EncounterCharacterIntention.Reviving;
            }

            // Checks run in order: attack and effect together, attack, block, Sleep, then effect
            // alone. An action that is both attack and block is shown as an attack.
            if (action.GetIsAttack() && action.GetIsEffect())
            {
                var damageType = action.GetDamageType();
                switch(damageType)
                {
                    case DamageType.Physical:
                        return EncounterCharacterIntention.PhysicalAttackAndEffect;
                    case DamageType.Arcane:
                        return EncounterCharacterIntention.ArcaneAttackAndEffect;
                }
            }
            else if (action.GetIsAttack())
            {
                var damageType = action.GetDamageType();
                switch (damageType)
                {
                    case DamageType.Arcane:
                        return EncounterCharacterIntention.ArcaneAttack;
                    case DamageType.Physical:
                        return EncounterCharacterIntention.PhysicalAttack;
                    case DamageType.Both:
                        return EncounterCharacterIntention.BothAttack;
                }
            }
            else if (action.GetIsBlock())
            {
                var damageType = action.GetDamageType();
                switch (damageType)
                {
                    case DamageType.Arcane:
                        return EncounterCharacterIntention.ArcaneBlock;
                    case DamageType.Physical:
                        return EncounterCharacterIntention.PhysicalBlock;
                    case DamageType.Both:
                        return EncounterCharacterIntention.BothBlock;
                }
            }
            else if (action is Sleep)
            {
                return EncounterCharacterIntention.Sleep;
            }
            else if (action.GetIsEffect())
            {
                return EncounterCharacterIntention.Effect;
            }

            return EncounterCharacterIntention.Empty;
        }

        /// <summary>
        /// Each intention maps to a fixed index in the action icon sheet. The three block
        /// intentions share index 2, and any intention not listed falls back to index 2 as well.
        /// </summary>
        private Sprite GetCharacterIntentionSprite(EncounterCharacterIntention intention)
        {
            switch (intention)
            {
                case EncounterCharacterIntention.PhysicalAttack:
                    return CharacterActionSprites[0];
                case EncounterCharacterIntention.ArcaneAttack:
                    return CharacterActionSprites[1];
                case EncounterCharacterIntention.PhysicalBlock:
                    return CharacterActionSprites[2];
                case EncounterCharacterIntention.Sleep:
                    return CharacterActionSprites[3];
                case EncounterCharacterIntention.BothAttack:
                    return CharacterActionSprites[4];
                case EncounterCharacterIntention.Effect:
                    return CharacterActionSprites[5];
                case EncounterCharacterIntention.PhysicalAttackAndEffect:
                    return CharacterActionSprites[6];
                case EncounterCharacterIntention.ArcaneAttackAndEffect:
                    return CharacterActionSprites[7];
                case EncounterCharacterIntention.ArcaneBlock:
                    return CharacterActionSprites[2];
                case EncounterCharacterIntention.BothBlock:
                    return CharacterActionSprites[2];
                case EncounterCharacterIntention.Reviving:
                    return CharacterActionSprites[8];
            }

            return CharacterActionSprites[2];
        }

        private Sprite GetCharacterEffectSprite(Effect.CharacterEffect effect)
        {
            return GetCharacterEffectSprite(effect.ID);
        }

        /// <summary>
        /// Each effect ID maps to a fixed index in one of four sprite sheets. Any ID not listed
        /// throws, so every new effect that can be shown needs a branch here.
        /// </summary>
        private Sprite GetCharacterEffectSprite(Effect.CharacterEffectID ID)
        {
            if (ID == Effect.CharacterEffectID.Sleep)
            {
                return CharacterEffectSprites[0];
            }
            else if (ID == Effect.CharacterEffectID.Phase)
            {
                return CharacterEffectSprites[1];
            }
            else if (ID == Effect.CharacterEffectID.Invulnerable)
            {
                return CharacterEffectSprites[2];
            }
            else if (ID == Effect.CharacterEffectID.Adaptive)
            {
                return CharacterEffectSprites[3];
            }
            else if (ID == Effect.CharacterEffectID.ReduceArcaneDealt)
            {
                return CharacterEffectSprites[4];
            }
            else if (ID == Effect.CharacterEffectID.ReducePhysicalDealt)
            {
                return CharacterEffectSprites[5];
            }
            else if (ID == Effect.CharacterEffectID.CounterPhysical)
            {
                return CharacterEffectSprites[6];
            }
            else if (ID == Effect.CharacterEffectID.CounterArcane)
            {
                return CharacterEffectSprites[7];
            }
            else if (ID == Effect.CharacterEffectID.CounterAttack)
            {
                return CharacterEffectSprites[8];
            }
            else if (ID == Effect.CharacterEffectID.Reflection)
            {
                return CharacterEffectSprites[9];
            }
            else if (ID == Effect.CharacterEffectID.CounterEffect)
            {
                return CharacterEffectSprites[10];
            }
            else if (ID == Effect.CharacterEffectID.IncreaseArcaneDealt)
            {
                return CharacterEffectSprites[11];
            }
            else if (ID == Effect.CharacterEffectID.IncreasePhysicalDealt)
            {
                return CharacterEffectSprites[12];
            }
            else if (ID == Effect.CharacterEffectID.IncreaseArcaneTaken)
            {
                return CharacterEffectSprites[13];
            }
            else if (ID == Effect.CharacterEffectID.IncreasePhysicalTaken)
            {
                return CharacterEffectSprites[14];
            }
            else if (ID == Effect.CharacterEffectID.ReversePolarity)
            {
                return CharacterEffectSprites[15];
            }
            else if (ID == Effect.CharacterEffectID.ArcaneDamageOverTime)
            {
                return CharacterEffectSprites2[0];
            }
            else if (ID == Effect.CharacterEffectID.PhysicalDamageOverTime)
            {
                return CharacterEffectSprites2[1];
            }
            else if (ID == Effect.CharacterEffectID.PersistentDefense)
            {
                return CharacterEffectSprites2[2];
            }
            else if (ID == Effect.CharacterEffectID.LingeringDefense)
            {
                return CharacterEffectSprites2[3];
            }
            else if (ID == Effect.CharacterEffectID.ReduceArcaneTaken)
            {
                return CharacterEffectSprites2[4];
            }
            else if (ID == Effect.CharacterEffectID.ReducePhysicalTaken)
            {
                return CharacterEffectSprites2[5];
            }
            else if (ID == Effect.CharacterEffectID.InvulnerablePhysical)
            {
                return CharacterEffectSprites2[6];
            }
            else if (ID == Effect.CharacterEffectID.InvulnerableArcane)
            {
                return CharacterEffectSprites2[7];
            }
            else if (ID == Effect.CharacterEffectID.Mirror)
            {
                return CharacterEffectSprites2[8];
            }
            else if (ID == Effect.CharacterEffectID.DoublePhysicalDealt)
            {
                return CharacterEffectSprites2[9];
            }
            else if (ID == Effect.CharacterEffectID.NoCardDraw)
            {
                return CharacterEffectSprites2[10];
            }
            else if (ID == Effect.CharacterEffectID.DamageOnDeath)
            {
                return CharacterEffectSprites2[11];
            }
            else if (ID == Effect.CharacterEffectID.Protector)
            {
                return CharacterEffectSprites2[12];
            }
            else if (ID == Effect.CharacterEffectID.Protected)
            {
                return CharacterEffectSprites2[13];
            }
            else if (ID == Effect.CharacterEffectID.SoulDrain)
            {
                return CharacterEffectSprites2[14];
            }
            else if (ID == Effect.CharacterEffectID.IncreaseArcaneDealtEachTurn)
            {
                return CharacterEffectSprites2[15];
            }
            else if (ID == Effect.CharacterEffectID.NoAttacks)
            {
                return CharacterEffectSprites3[0];
            }
            else if (ID == Effect.CharacterEffectID.Protective)
            {
                return CharacterEffectSprites3[1];
            }
            else if (ID == Effect.CharacterEffectID.ReduceDefenseGained)
            {
                return CharacterEffectSprites3[2];
            }
            else if (ID == Effect.CharacterEffectID.TimeBomb)
            {
                return CharacterEffectSprites3[3];
            }
            else if (ID == Effect.CharacterEffectID.Fealty)
            {
                return CharacterEffectSprites3[4];
            }
            else if (ID == Effect.CharacterEffectID.TotemWard)
            {
                return CharacterEffectSprites3[5];
            }
            else if (ID == Effect.CharacterEffectID.Berserker)
            {
                return CharacterEffectSprites3[6];
            }
            else if (ID == Effect.CharacterEffectID.IncreasePhysicalDefense)
            {
                return CharacterEffectSprites3[7];
            }
            else if (ID == Effect.CharacterEffectID.IncreaseArcaneDefense)
            {
                return CharacterEffectSprites3[8];
            }
            else if (ID == Effect.CharacterEffectID.LingeringEnergy)
            {
                return CharacterEffectSprites3[9];
            }
            else if (ID == Effect.CharacterEffectID.PersistentEnergy)
            {
                return CharacterEffectSprites3[10];
            }
            else if (ID == Effect.CharacterEffectID.Undead)
            {
                return CharacterEffectSprites3[11];
            }
            else if (ID == Effect.CharacterEffectID.Revive)
            {
                return CharacterEffectSprites3[12];
            }
            else if (ID == Effect.CharacterEffectID.DecreaseDefenseOnDeath)
            {
                return CharacterEffectSprites3[13];
            }
            else if (ID == Effect.CharacterEffectID.AdaptiveDefense)
            {
                return CharacterEffectSprites3[14];
            }
            else if (ID == Effect.CharacterEffectID.Chaotic)
            {
                return CharacterEffectSprites3[15];
            }
            else if (ID == Effect.CharacterEffectID.GainArcaneDefense)
            {
                return CharacterEffectSprites4[0];
            }

            throw new Exception($"No sprite is defined for effect: {ID}");
        }

        #endregion

        #region UI event handlers

        /// <summary>
        /// This method is called when the user clicks the "End Turn" button during an encounter.
        /// </summary>
        private void EndTurnButtonClick()
        {
            // In the tutorial, the tutorial controller decides what ending the turn does.
            // Otherwise EndTurn starts only during the player's turn of an active encounter, which
            // also blocks a second start while one is running.
            if (Data.GamePhase == MainGamePhase.InTutorial)
            {
                gameController.tutorialController.HandleEndTurn();
            }
            else if (Data.GamePhase == MainGamePhase.InEnemyEncounter && 
                     Data.CurrentEnemyEncounter.CurrentPhase == EnemyEncounterPhase.PlayerTurn)
            {
                StartCoroutine(EndTurn());
            }
        }

        private void AddButtonListeners()
        {
            endTurnButton.onClick.AddListener(() => { EndTurnButtonClick(); });
        }

        private void RemoveButtonListeners()
        {
            // Removes every listener on the button, not only the one this component added.
            endTurnButton.onClick.RemoveAllListeners();
        }

        /// <summary>
        /// Cleanup when the object is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            RemoveButtonListeners();
        }

        #endregion
    }
}
