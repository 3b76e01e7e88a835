/*
 * Drives a scripted tutorial encounter by walking the dialog sequence loaded as "Tutorial", with
 * every decision keyed on that sequence's CurrentEntryID. StartTutorial builds a fixed encounter
 * and enters Tutorial_01. After that, HandleContinue, the two card-play checks, the card-play
 * handlers and HandleEndTurn each look at the current step, and most of them move on through
 * MoveToNextTutorialStep. That method records the new step, reveals or refreshes the UI parts the
 * step introduces, and shows the step's text. CurrentDialogEntry stays null through the prologue,
 * so continuing throws and card actions stay blocked until the tutorial starts.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using MINELIX.Tragic.Model;
using MINELIX.Tragic.IO;
using MINELIX.Tragic.Model.Action;
using MINELIX.Tragic.Model.Component;
using MINELIX.Tragic.Model.Events;

namespace MINELIX.Tragic.Controller
{
    public class TutorialControllerScript : MonoBehaviour
    {
        public GameControllerScript gameController;
        public DialogControllerScript dialogController;
        public EncounterControllerScript encounterController;
        public Canvas tutorialCanvas;
        public RectTransform backgroundBlockingPanel;
        public RectTransform tutorialPanel;
        public TextMeshProUGUI tutorialBodyText;
        public TextMeshProUGUI tutorialContinueText;

        /// <summary>
        /// Assigned only by StartTutorial and null before that. The card and end-turn handlers read
        /// its CurrentEntryID without a check, so they depend on StartTutorial having run.
        /// </summary>
        private DialogSequence TutorialSequence { get; set; }
        /// <summary>
        /// Holds the current step as an entry object alongside TutorialSequence.CurrentEntryID.
        /// StartPrologue sets it to null, which makes HandleContinue throw and IsCardActionBlocked
        /// return true.
        /// </summary>
        private DialogEntry CurrentDialogEntry { get; set; }
        /// <summary>
        /// Reads the shared game state again on every access. The tutorial keeps its encounter,
        /// location and phase there, not in this class.
        /// </summary>
        private GameData Data { get { return GameData.GetInstance(); } }

        /// <summary>
        /// Advances a step that is left by continuing, not by a card play or an end turn. It needs
        /// at least one choice on the current entry and treats a choice key as the next entry ID,
        /// throwing if that ID is not in the sequence.
        /// </summary>
        public void HandleContinue()
        {
            if (CurrentDialogEntry == null)
                throw new Exception("It should not have been possible to advance the tutorial while in the prologue");

            if(CurrentDialogEntry.Choices.Count < 1)
                throw new Exception("Tried to advance to the tutorial without an known next step: " + CurrentDialogEntry.InternalID);

            // With several choices, the loop keeps whichever key is enumerated last. With a single
            // choice, such as the key "Tutorial_02", that key becomes the next step.
            string nextEntryID = string.Empty;
            foreach (var entryID in CurrentDialogEntry.Choices.Keys)
                nextEntryID = entryID;

            if (!TutorialSequence.Entries.ContainsKey(nextEntryID))
                throw new Exception("Tried to advance the tutorial to an unknown entry: " + nextEntryID);

            DialogEntry nextEntry = TutorialSequence.Entries[nextEntryID];

            MoveToNextTutorialStep(nextEntry);
        }

        /// <summary>
        /// Gives the prologue to the dialog controller and only clears the tutorial's own step;
        /// nothing is loaded into TutorialSequence here.
        /// </summary>
        public void StartPrologue()
        {
            dialogController.LoadDialogSequence("Prologue");
            dialogController.ShowInitialDialogEntry();
            CurrentDialogEntry = null;
        }

        /// <summary>
        /// The sequence is loaded and checked first because every later step reads it, including
        /// the final lookup of "Tutorial_01". The encounter is built and the tutorial canvas is
        /// shown before that first step is entered.
        /// </summary>
        public void StartTutorial()
        {
            TutorialSequence = DialogIO.ReadDialogSequence("Tutorial");

            if (TutorialSequence == null)
                throw new Exception("Unable to find Tutorial Dialog Sequence.");

            Data.GamePhase = MainGamePhase.InTutorial;

            encounterController.ShowEncounterUI();
            dialogController.ShowDialogEntry("TutorialStory_01");

            StartTutorialEncounter();
            ShowTutorialUI();

            MoveToNextTutorialStep(TutorialSequence.Entries["Tutorial_01"]);
        }

        /// <summary>
        /// Builds the encounter from the "TUTORIAL" template of the tutorial chapter's first
        /// section and starts it on the player's turn. It is customised and stored before the setup
        /// coroutine is launched, so Data already holds the finished encounter when that coroutine
        /// starts.
        /// </summary>
        private void StartTutorialEncounter()
        {
            Data.GamePhase = MainGamePhase.InTutorial;

            GameLocation location = new GameLocation() { Chapter = GameChapter.Tutorial, Section = DungeonSection.First };

            EnemyEncounter encounter = Data.GetEncounterGroup(location).EnemyEncounters["TUTORIAL"].CreateFromTemplate();

            encounter.CurrentPhase = EnemyEncounterPhase.PlayerTurn;

            Data.CurrentLocation = location;
            Data.CurrentEnemyEncounter = encounter;

            UpdateEncounterForTutorial(encounter);

            // The tutorial-specific hide comes before setup. Later steps then reveal parts of the
            // encounter UI one at a time.
            encounterController.HideEncounterUIForTutorial();
            StartCoroutine(encounterController.SetupNewEncounter());
        }

        /// <summary>
        /// Replaces the template's draw deck with four fixed cards, moves one card from the draw
        /// deck's top into the hand, and opens the encounter's history with a first turn.
        /// </summary>
        private void UpdateEncounterForTutorial(EnemyEncounter encounter)
        {
            string[] cardIDs =
            {
                "T_THUNDERBOLT",
                "T_SHIELD",
                "T_SHOCKWAVE",
                "T_SPEAR",
            };

            // Each card is a new PlayerCard built from its pool entry and added with AddBottom in
            // the listed order.
            Deck tutorialDeck = new Deck();

            foreach (string cardID in cardIDs)
            {
                PlayerCard card = new PlayerCard(Data.PlayerCardPool[cardID]);
                tutorialDeck.AddBottom(card);
            }

            encounter.DrawDeck = tutorialDeck.CreateFromTemplate();

            // Put one card from the deck into the player's hand.
            encounter.Hand.AddTop(encounter.DrawDeck.TakeTop());

            Data.CurrentEnemyEncounter = encounter;

            Data.History.AddNewEncounter(encounter);
            Data.History.CurrentEncounterHistory.CreateNextTurn();
        }

        /// <summary>
        /// Permits plays at only a few steps and ignores the target. Any card is allowed at
        /// Tutorial_07 and Tutorial_14. Only T_SHIELD is allowed at steps starting with
        /// "Tutorial_11", such as 11, 11A, 11B or 11C. Nothing is allowed anywhere else. For
        /// example, T_SPEAR at Tutorial_11A returns false, and so does any card at Tutorial_16.
        /// </summary>
        public bool IsCardPlayAllowed(PlayerCard card, Character targetCharacter)
        {
            if (TutorialSequence.CurrentEntryID == "Tutorial_07")
                return true;

            if (TutorialSequence.CurrentEntryID.StartsWith("Tutorial_11") && card.ID == "T_SHIELD")
                return true;

            if (TutorialSequence.CurrentEntryID == "Tutorial_14")
                return true;

            return false;
        }

        /// <summary>
        /// Moves on after an allowed play: Tutorial_07 goes to 08, any Tutorial_11 step goes to 12,
        /// and Tutorial_14 goes to 15. The StartsWith check means a shield played after one or more
        /// refusals still reaches Tutorial_12. At other steps the step stays the same.
        /// </summary>
        public void HandleCardPlayComplete()
        {
            if (TutorialSequence.CurrentEntryID == "Tutorial_07")
            {
                MoveToNextTutorialStep(TutorialSequence.Entries["Tutorial_08"]);
            }
            else if (TutorialSequence.CurrentEntryID.StartsWith("Tutorial_11"))
            {
                MoveToNextTutorialStep(TutorialSequence.Entries["Tutorial_12"]);
            }
            else if (TutorialSequence.CurrentEntryID == "Tutorial_14")
            {
                MoveToNextTutorialStep(TutorialSequence.Entries["Tutorial_15"]);
            }

        }

        /// <summary>
        /// Reacts to a refused play. At Tutorial_11, each refusal moves one step further: 11 to
        /// 11A, 11A to 11B, 11B to 11C. A refusal at 11C changes nothing here. At Tutorial_16,
        /// where IsCardPlayAllowed refuses every card, the attempt ends the tutorial instead.
        /// </summary>
        public void HandleCardPlayNotAllowed(PlayerCard card, Character targetCharacter)
        {
            if (TutorialSequence.CurrentEntryID == "Tutorial_11")
            {
                MoveToNextTutorialStep(TutorialSequence.Entries["Tutorial_11A"]);
            }
            else if (TutorialSequence.CurrentEntryID == "Tutorial_11A")
            {
                MoveToNextTutorialStep(TutorialSequence.Entries["Tutorial_11B"]);
            }
            else if (TutorialSequence.CurrentEntryID == "Tutorial_11B")
            {
                MoveToNextTutorialStep(TutorialSequence.Entries["Tutorial_11C"]);

                // On the third refusal, one card is taken from the bottom of the hand, and the
                // hand UI is rebuilt to match. The taken card is not placed anywhere else.
                Data.CurrentEnemyEncounter.Hand.TakeBottom();

                encounterController.ResetCardHandUI();
            }
            else if (TutorialSequence.CurrentEntryID == "Tutorial_16")
            {
                // The deck and discard displays are shown again before the encounter UI and
                // tutorial canvas are hidden and the encounter is cleared. Completion is persisted
                // only after that, and the closing story entry is shown last.
                encounterController.ShowUIComponent(EncounterUIComponent.DeckDisplay);
                encounterController.ShowUIComponent(EncounterUIComponent.DiscardDisplay);
                encounterController.HideEncounterUI();
                HideTutorialUI();

                encounterController.ClearEncounter();

                gameController.PersistTutorialHasBeenCompleted();

                gameController.dialogController.ShowDialogEntry("TutorialStory_02");
            }
        }

        /// <summary>
        /// Scripts each end of turn: it sets energy, hands out fixed cards, advances enemy actions
        /// and moves to the next step. Only Tutorial_09, steps starting with "Tutorial_12", and
        /// Tutorial_15 react. Ending the turn at any other step does nothing here.
        /// </summary>
        public void HandleEndTurn()
        {
            if (TutorialSequence.CurrentEntryID == "Tutorial_09")
            {
                // Energy is set to 3, not increased by 3. The two new cards go on top of the hand,
                // above whatever it already holds.
                Data.CurrentEnemyEncounter.CurrentEnergy = 3;
                Data.CurrentEnemyEncounter.Hand.AddTop(Data.PlayerCardPool["T_THUNDERBOLT"].CreateFromTemplate());
                Data.CurrentEnemyEncounter.Hand.AddTop(Data.PlayerCardPool["T_SHIELD"].CreateFromTemplate());
                
                // The first enemy advances before the UI refresh below, so the refreshed enemy UI
                // reflects its advanced action.
                Data.CurrentEnemyEncounter.Enemies[0].AdvanceActionSequence();

                MoveToNextTutorialStep(TutorialSequence.Entries["Tutorial_10"]);

                // The data UI is hidden, then the energy display is shown, then everything is
                // redrawn; the other two branches follow the same order.
                encounterController.HideDataUI();
                encounterController.ShowUIComponent(EncounterUIComponent.EnergyDisplay);
                encounterController.ResetCardHandUI();
                encounterController.UpdateDataUI();
                encounterController.UpdateEnemyCharactersUI();
                
            }
            else if (TutorialSequence.CurrentEntryID.StartsWith("Tutorial_12"))
            {
                // Unlike the Tutorial_09 branch, this one clears the hand first, so afterwards the
                // player holds exactly one card, T_SHOCKWAVE.
                Data.CurrentEnemyEncounter.CurrentEnergy = 3;
                Data.CurrentEnemyEncounter.Hand.Clear();
                Data.CurrentEnemyEncounter.Hand.AddTop(Data.PlayerCardPool["T_SHOCKWAVE"].CreateFromTemplate());

                Data.CurrentEnemyEncounter.Enemies[0].AdvanceActionSequence();

                // Spawn additional enemies
                for(int i = 0; i < 4; i++)
                {
                    // Each whelp is created from the pool template and advanced once before it
                    // joins, so the enemy list grows by four.
                    Enemy tmpEnemy = Data.EnemyPool["TUTORIAL_DRAGON_WHELP"].CreateFromTemplate();
                    tmpEnemy.AdvanceActionSequence();

                    Data.CurrentEnemyEncounter.Enemies.Add(tmpEnemy);
                }

                MoveToNextTutorialStep(TutorialSequence.Entries["Tutorial_13"]);

                // Player defenses are reset in this branch only. The enemy UI is then reset with
                // ResetEnemyCharacterUI, not updated with UpdateEnemyCharactersUI as at
                // Tutorial_09, once the enemy list has grown.
                Data.MainPlayer.ResetDefenses();

                encounterController.UpdatePlayerCharacterUI();
                encounterController.HideDataUI();
                encounterController.ShowUIComponent(EncounterUIComponent.EnergyDisplay);
                encounterController.ResetCardHandUI();
                encounterController.UpdateDataUI();
                encounterController.ResetEnemyCharacterUI();

                gameController.dialogController.ClearDialog();
                gameController.dialogController.AddSisterInGameDialog("A bellowing roar, roiling with anger, releases from the Dragon Queen. The cavern itself shakes from the force, sending massive stalactites falling on your position. You escape unharmed, protected by your arcane shield.");
                gameController.dialogController.AddSisterInGameDialog("In the chaos and thrum the Queen's brood awakens. Beside the Queen you now face four Dragon Whelps.");
            }
            else if (TutorialSequence.CurrentEntryID == "Tutorial_15")
            {
                // Energy goes back to the encounter's RoundStartEnergy instead of the fixed 3 used
                // in the earlier branches.
                Data.CurrentEnemyEncounter.CurrentEnergy = Data.CurrentEnemyEncounter.RoundStartEnergy;

                encounterController.HideDataUI();
                encounterController.ShowUIComponent(EncounterUIComponent.EnergyDisplay);

                // Execute the first enemy's direct damage attack
                DirectDamageAttack attackAction = (Data.CurrentEnemyEncounter.Enemies[0].CurrentAction as DirectDamageAttack);
                // The first enemy's current action must be a DirectDamageAttack; otherwise the as
                // cast yields null and reading Amount throws. Amount comes straight off HitPoints
                // with no other step in this method, so an Amount of 12 takes 40 hit points to 28.
                Data.MainPlayer.HitPoints -= attackAction.Amount;
                Data.CurrentEnemyEncounter.Enemies[0].AdvanceActionSequence();

                // T_SPEAR goes on top of the hand for Tutorial_16. There IsCardPlayAllowed refuses
                // every card, and HandleCardPlayNotAllowed ends the tutorial.
                Data.CurrentEnemyEncounter.Hand.AddTop(Data.PlayerCardPool["T_SPEAR"].CreateFromTemplate());

                MoveToNextTutorialStep(TutorialSequence.Entries["Tutorial_16"]);

                encounterController.ResetCardHandUI();
                encounterController.UpdateDataUI();
                encounterController.UpdateCharactersUI();

                gameController.dialogController.ClearDialog();
                gameController.dialogController.AddSisterInGameDialog("A spout of flames erupts from the dragon's mouth, engulfing you. While enough to kill nearly any mortal creature, you are able to withstand the onslaught, though you suffer some damage.");
            }
        }

        /// <summary>
        /// The step ID is recorded before anything else because every handler in this class
        /// branches on TutorialSequence.CurrentEntryID. Steps with a branch below reveal or refresh
        /// parts of the encounter UI. The rest, such as Tutorial_01, 08, 10, 13 and 16, only change
        /// the text, which is always shown last.
        /// </summary>
        public void MoveToNextTutorialStep(DialogEntry nextEntry)
        {
            CurrentDialogEntry = nextEntry;
            TutorialSequence.CurrentEntryID = nextEntry.InternalID;

            if (nextEntry.InternalID == "Tutorial_02")
            {
                encounterController.ShowPlayerCharacterUI();
                encounterController.HighlightPlayerCharacterUI(HighlightType.Buff);
            }
            else if (nextEntry.InternalID == "Tutorial_03")
            {
                encounterController.RemoveAllCharacterHighlights();
                encounterController.ShowCharactersUI();
                encounterController.HighlightEnemyCharacterUI(Data.CurrentEnemyEncounter.Enemies[0], HighlightType.Buff);
            }
            else if (nextEntry.InternalID == "Tutorial_04")
            {
                encounterController.RemoveAllCharacterHighlights();
                encounterController.ShowUIComponent(EncounterUIComponent.EnergyDisplay);
            }
            else if (nextEntry.InternalID == "Tutorial_05")
            {
                // From Tutorial_05 on, the blocking panel is hidden; no method in this class calls
                // ShowScreenBlockingPanel.
                HideScreenBlockingPanel();
            }
            else if (nextEntry.InternalID == "Tutorial_06")
            {
                encounterController.ShowCardActionsUI();
                encounterController.UpdateCardHandUI();
            }
            else if (nextEntry.InternalID == "Tutorial_07")
            {
                encounterController.UpdateCardHandUI();
            }
            else if (nextEntry.InternalID == "Tutorial_09")
            {
                encounterController.ShowUIComponent(EncounterUIComponent.EndTurnButton);
            }
            else if (nextEntry.InternalID == "Tutorial_11")
            {
                encounterController.UpdateCardHandUI();
            }
            else if (nextEntry.InternalID == "Tutorial_12")
            {
                encounterController.ShowUIComponent(EncounterUIComponent.EndTurnButton);
            }
            else if (nextEntry.InternalID == "Tutorial_14")
            {
                encounterController.UpdateCardHandUI();
            }
            else if (nextEntry.InternalID == "Tutorial_15")
            {
                encounterController.ShowUIComponent(EncounterUIComponent.EndTurnButton);
            }

            ShowTutorialText(nextEntry);
        }

        public void ShowTutorialUI()
        {
            this.tutorialCanvas.gameObject.SetActive(true);
        }

        public void HideTutorialUI()
        {
            this.tutorialCanvas.gameObject.SetActive(false);
        }

        public void HideScreenBlockingPanel()
        {
            this.backgroundBlockingPanel.gameObject.SetActive(false);
        }

        public void ShowScreenBlockingPanel()
        {
            this.backgroundBlockingPanel.gameObject.SetActive(true);
        }

        /// <summary>
        /// The continue prompt appears only when the entry has at least one choice, the same
        /// condition HandleContinue needs before it advances.
        /// </summary>
        public void ShowTutorialText(DialogEntry entry)
        {
            this.tutorialBodyText.text = entry.Text;
            this.tutorialContinueText.gameObject.SetActive((entry.Choices.Count > 0));
        }

        /// <summary>
        /// Separate from IsCardPlayAllowed: this lets a card action start at 07, 11, 11A, 11B, 11C,
        /// 14 and 16. At 11A to 11C only the shield is then allowed, and at 16 no card is. During
        /// the prologue, with no current entry, it returns true.
        /// </summary>
        public bool IsCardActionBlocked()
        {
            if (CurrentDialogEntry == null)
                return true;

            switch (CurrentDialogEntry.InternalID)
            {
                case "Tutorial_07":
                case "Tutorial_11":
                case "Tutorial_11A":
                case "Tutorial_11B":
                case "Tutorial_11C":
                case "Tutorial_14":
                case "Tutorial_16":
                    return false;
                default:
                    break;
            }

            return true;
        }

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
