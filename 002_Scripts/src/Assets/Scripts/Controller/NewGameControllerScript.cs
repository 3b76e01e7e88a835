/*
 * Runs the new-game screen and the early steps of character creation. Start builds the mode
 * toggles and button handlers, then opens the screen with a freshly reset GameData whose mode
 * defaults to Story. From there the player either continues a saved game or starts a new one,
 * confirming first if a save exists; a new run clears the save, gets an ID and goes to the
 * prologue in Story mode or to registration otherwise. During the character-creation dialog, the
 * Handle and Preprocess methods write class, equipment, hit points, deck and name into the shared
 * GameData singleton, and SelectStartingGear yields on the item choice dialog to add one starting
 * accessory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

using MINELIX.Tragic.Model;
using MINELIX.Tragic.Scripts;

namespace MINELIX.Tragic.Controller {

    public class NewGameControllerScript : MonoBehaviour {

        public GameControllerScript gameController;

        public Canvas newGameCanvas;
        public Toggle storyModeToggle;
        public Toggle casualToggle;
        public Toggle rogueToggle;
        public Toggle hardModeToggle;
        public TextMeshProUGUI versionText;

        public RectTransform newGameDialogPanel;
        public RectTransform continueGameDialogPanel;
        public Button continueGameButton;

        public Button newGameButton;
        public Button yesButton;
        public Button noButton;

        /// <summary>
        /// Created in Start, so it stays null if the object is destroyed before Start runs.
        /// </summary>
        private Toggle[] allToggles;

        private DialogControllerScript dialogController;
        /// <summary>
        /// Looked up lazily from gameController on first access and cached.
        /// </summary>
        public DialogControllerScript Dialog
        {
            get
            {
                if (dialogController == null)
                {
                    dialogController = gameController.dialogController;
                }
                return dialogController;
            }
        }
        /// <summary>
        /// Filled on first use by ReadNamesData and kept for the rest of the object's life.
        /// </summary>
        private List<string> MaleNames { get; set; }
        private List<string> FemaleNames { get; set; }
        private List<string> Titles { get; set; }

        public NewGameControllerScript()
        {
        }

        /// <summary>
        /// The null check covers destruction before Start has built the toggle array.
        /// </summary>
        private void OnDestroy()
        {
            if (allToggles != null)
            {
                RemoveToggleListeners();
            }
            RemoveButtonListeners();
        }

        public void StartCharacterCreation()
        {
            Dialog.LoadDialogSequence("CharacterCreation");
            Dialog.ShowInitialDialogEntry();
        }

        public PlayerClass GetClassFromName(string className)
        {
            // Matching is case-insensitive, so "MAGE" and "mage" both give Mage; any other name
            // throws.
            switch (className.ToLowerInvariant())
            {
                case "berserker":
                    return PlayerClass.Berserker;
                case "mage":
                    return PlayerClass.Mage;
                case "rogue":
                    return PlayerClass.Rogue;
                default:
                    throw new Exception("Unknown player class: " + className);
            }
        }

        public string GetClassName(PlayerClass playerClass)
        {
            switch (playerClass)
            {
                case PlayerClass.Berserker:
                    return "Berserker";
                case PlayerClass.Mage:
                    return "Mage";
                case PlayerClass.Rogue:
                    return "Rogue";
                default:
                    // Unlike GetClassFromName, an unmatched value yields a placeholder rather than
                    // an exception.
                    return "??";
            }
        }

        public void StartNewGameUI()
        {
            // Replaces the shared game state before anything below reads it, so every later
            // GetInstance call sees the new data.
            GameData.ResetInstance();
            gameController.encounterController.CombatManager = null; // bound to the old game's data, made again on use
            GameData data = GameData.GetInstance();
            data.Mode = GameplayMode.Story;

            gameController.HideAllUI();
            
            UpdateToggleStates();
            UpdateButtonUI();
            continueGameDialogPanel.gameObject.SetActive(false);
            newGameDialogPanel.gameObject.SetActive(true);
            newGameCanvas.gameObject.SetActive(true);
            // May force Story mode and lock the other toggles, overriding the mode set above.
            UpdateUIForDialogShow();
        }

        /// <summary>
        /// Base armour is equipped for every class before the class weapon; hit points are then set
        /// to the class maximum (Berserker 80, Rogue 75, Mage 70) so the character starts at full
        /// health.
        /// </summary>
        public void HandleClassSelection(PlayerClass playerClass)
        {
            GameData data = GameData.GetInstance();
            data.MainPlayer.Equip(data.ItemPool["BASE_ARMOR"]);
            data.MainPlayer.Class = playerClass;
            switch (playerClass)
            {
                case PlayerClass.Berserker:
                    data.MainPlayer.Equip(data.ItemPool["B_WEAPON_1"]);
                    data.MainPlayer.MaxHitPoints = 80;
                    break;
                case PlayerClass.Rogue:
                    data.MainPlayer.Equip(data.ItemPool["R_WEAPON_1"]);
                    data.MainPlayer.MaxHitPoints = 75;
                    break;
                case PlayerClass.Mage:
                    data.MainPlayer.Equip(data.ItemPool["M_WEAPON_1"]);
                    data.MainPlayer.MaxHitPoints = 70;
                    break;
                default:
                    throw new Exception("Encountered an unknown player class.");
            }

            data.MainPlayer.HitPoints = data.MainPlayer.MaxHitPoints;
            // The deck is cleared and rebuilt, so selecting a class again does not stack extra
            // cards.
            CreateStartingDeck();
            gameController.characterSheetController.UpdateClassInfoUI();
            gameController.characterSheetController.UpdateLoadoutUI();
        }

        public void HandleNameSelection(string playerName)
        {
            GameData.GetInstance().MainPlayer.Name = playerName;
            Dialog.ShowDialogEntry("StartingGear");
            gameController.encounterController.UpdatePlayerCharacterUI();
        }

        public IEnumerator SelectStartingGear()
        {
            GameData data = GameData.GetInstance();
            // Keeps accessories whose first class restriction is the player's class, skipping
            // unrestricted and Legendary ones.
            List<Item> validItems = data.GetAvailableAccessoriesForPlayer().Where(i => i.ClassRestrictions.Count > 0 && i.ClassRestrictions[0] == data.MainPlayer.Class && i.Rarity != Rarity.Legendary).ToList();
            List<Item> startingItems = new List<Item>();

            // Each pick is removed from the pool, so the three offered items are distinct.
            for (int i = 0; i < 3; i++)
            {
                int next = data.GameRandom.Next(validItems.Count);
                startingItems.Add(validItems[next]);
                validItems.RemoveAt(next);
            }

            // Selection is required and the close button is hidden, so the dialog only ends with
            // an item chosen.
            yield return StartCoroutine(gameController.itemChoiceController.ShowDialog(startingItems, "Select a Piece of Starting Gear", "OK", true));

            Item chosen = gameController.itemChoiceController.SelectedItem;

            // The chosen item replaces whatever is in its slot directly, not through Equip.
            data.MainPlayer.Items[chosen.Slot] = chosen;

            Dialog.ShowDialogEntry("CharacterSheet");
            gameController.characterSheetController.UpdateLoadoutUI();
        }

        /// <summary>
        /// For entries whose ID ends in "Derrogan" a fixed name is set and the entry's choices are
        /// left as they are; any other entry has its choices replaced with five generated names
        /// plus a "more" option.
        /// </summary>
        public void PreprocessSelectANameDialog(DialogEntry entry)
        {
            if (entry.InternalID.EndsWith("Derrogan"))
            {
                GameData.GetInstance().MainPlayer.Name = "Derrogan the Bold";
                return;
            }

            bool male = GameData.GetInstance().MainPlayer.IsMale;
            entry.Choices.Clear();
            for (int i = 0; i < 5; i++)
            {
                DialogChoice nameChoice = new DialogChoice();
                nameChoice.UserText = GenerateName(male);
                nameChoice.LinkID = "[Action]NameSelected_" + nameChoice.UserText;
                // Choices are keyed by LinkID, which contains the name, so a name generated twice
                // overwrites its earlier choice and fewer than five names appear.
                entry.Choices[nameChoice.LinkID] = nameChoice;
            }
            DialogChoice moreChoice = new DialogChoice();
            moreChoice.UserText = "None of these. Do you have any others?";
            moreChoice.LinkID = "SelectAName_More";
            entry.Choices[moreChoice.LinkID] = moreChoice;
        }

        /// <summary>
        /// Builds a ten-card deck: five WEAPON cards and four ARMOR cards, each with a new
        /// UniqueID, then one POLARITY card at the bottom.
        /// </summary>
        public void CreateStartingDeck()
        {
            GameData data = GameData.GetInstance();
            if (data.MainPlayer.PlayerDeck == null)
            {
                data.MainPlayer.PlayerDeck = new Deck();
            }
            
            Deck deck = data.MainPlayer.PlayerDeck;
            deck.Clear();

            for (int i = 0; i < 5; i++)
            {
                PlayerCard card = new PlayerCard(data.PlayerCardPool["WEAPON"]);
                card.UniqueID = Guid.NewGuid();
                deck.AddBottom(card);
            }

            for (int i = 0; i < 4; i++)
            {
                PlayerCard card = new PlayerCard(data.PlayerCardPool["ARMOR"]);
                card.UniqueID = Guid.NewGuid();
                deck.AddBottom(card);
            }

            deck.AddBottom(new PlayerCard(data.PlayerCardPool["POLARITY"]));
        }

        /// <summary>
        /// Clearing the latest save comes first, so confirming a new game discards the previous
        /// run's save.
        /// </summary>
        private void StartNewGame()
        {
            gameController.ClearLatestSave();

            GameData data = GameData.GetInstance();
            // The ID is the local date as yyyyMMdd, an underscore and the first eight hex digits
            // of a new GUID.
            data.ID = GenerateRunID();
            newGameCanvas.gameObject.SetActive(false);
            newGameDialogPanel.gameObject.SetActive(true);
            continueGameDialogPanel.gameObject.SetActive(false);
            if (data.Mode == GameplayMode.Story)
            {
                gameController.tutorialController.StartPrologue();
            }
            else
            {
                GameControllerScript.GetInstance().StartRegistration();
            }
        }

        private string GenerateRunID()
        {
            Guid guid = Guid.NewGuid();
            return DateTime.Now.ToString("yyyyMMdd_") + guid.ToString().Substring(0, 8);
        }

        /// <summary>
        /// A title starting with "of" or "the" is joined with a space, any other with a comma:
        /// "Aren" and "the Grey" give "Aren the Grey", while "Aren" and "Slayer" give "Aren,
        /// Slayer".
        /// </summary>
        private string GenerateName(bool male)
        {
            if (MaleNames == null)
            {
                ReadNamesData();
            }

            System.Random random = gameController.Data.GameRandom;
            string prefix = male ? MaleNames[random.Next(MaleNames.Count)] : FemaleNames[random.Next(FemaleNames.Count)];
            string suffix = Titles[random.Next(Titles.Count)];
            if (suffix.StartsWith("of") || suffix.StartsWith("the"))
            {
                return prefix + " " + suffix;
            }
            else
            {
                return prefix + ", " + suffix;
            }
        }

        /// <summary>
        /// Reads the Data/Names text asset section by section: lines before "#Female Names" are
        /// male names, lines after it female names, and lines after "#Titles" titles. Blank lines
        /// and the "#Male Names" header are skipped.
        /// </summary>
        private void ReadNamesData()
        {
            MaleNames = new List<string>();
            FemaleNames = new List<string>();
            Titles = new List<string>();
            TextAsset asset = Resources.Load<TextAsset>("Data/Names");
            string allData = asset.text;
            StringReader reader = new StringReader(allData);
            string currentLine;
            bool readingFemales = false, readingTitles = false;
            while ((currentLine = reader.ReadLine()) != null)
            {
                if (string.IsNullOrEmpty(currentLine) || currentLine.StartsWith("#Male Names"))
                {
                    continue;
                }
                if (currentLine.StartsWith("#Female Names"))
                {
                    readingFemales = true;
                    continue;
                }
                if (currentLine.StartsWith("#Titles"))
                {
                    readingFemales = false;
                    readingTitles = true;
                    continue;
                }

                if (readingFemales)
                {
                    FemaleNames.Add(currentLine);
                }
                else if (readingTitles)
                {
                    Titles.Add(currentLine);
                }
                else
                {
                    MaleNames.Add(currentLine);
                }
            }
        }

        /// <summary>
        /// Until the tutorial has been completed once, the mode is forced to Story and the other
        /// three toggles are disabled; afterwards all four are enabled and the current mode is
        /// kept.
        /// </summary>
        private void UpdateUIForDialogShow()
        {
            if (!gameController.HasTutorialEverBeenCompleted())
            {
                gameController.Data.Mode = GameplayMode.Story;
                UpdateToggleStates();
                storyModeToggle.interactable = true;
                casualToggle.interactable = false;
                rogueToggle.interactable = false;
                hardModeToggle.interactable = false;
            }
            else
            {
                UpdateToggleStates();
                storyModeToggle.interactable = true;
                casualToggle.interactable = true;
                rogueToggle.interactable = true;
                hardModeToggle.interactable = true;
            }
        }

        /// <summary>
        /// Exactly one toggle ends up on, the one matching Data.Mode.
        /// </summary>
        private void UpdateToggleStates()
        {
            GameData data = gameController.Data;
            storyModeToggle.isOn = data.Mode == GameplayMode.Story;
            casualToggle.isOn = data.Mode == GameplayMode.Casual;
            rogueToggle.isOn = data.Mode == GameplayMode.Rogue;
            hardModeToggle.isOn = data.Mode == GameplayMode.Hard;
        }

        private void AddToggleListeners()
        {
            foreach (Toggle toggle in allToggles)
            {
                // The lambda captures the loop's toggle so the handler knows which one changed;
                // the bool is ignored because the handler reads isOn itself.
                toggle.onValueChanged.AddListener((bool ignored) => { ToggleValueChanged(toggle); });
            }
        }
        private void AddButtonListeners()
        {
            newGameButton.onClick.AddListener(() => { NewGameButtonClick(); });
            continueGameButton.onClick.AddListener(() => { ContinueGameButtonClick(); });
            yesButton.onClick.AddListener(() => { YesButtonClick(); });
            noButton.onClick.AddListener(() => { NoButtonClick(); });
        }

        private void RemoveToggleListeners()
        {
            foreach (Toggle toggle in allToggles)
            {
                toggle.onValueChanged.RemoveAllListeners();
            }
        }

        private void RemoveButtonListeners()
        {
            newGameButton.onClick.RemoveAllListeners();
            continueGameButton.onClick.RemoveAllListeners();
            yesButton.onClick.RemoveAllListeners();
            noButton.onClick.RemoveAllListeners();
        }

        /// <summary>
        /// With a save present, a confirmation panel is shown first; Yes starts the new game and No
        /// returns to this panel.
        /// </summary>
        private void NewGameButtonClick()
        {
            if (gameController.HasSave())
            {
                newGameDialogPanel.gameObject.SetActive(false);
                continueGameDialogPanel.gameObject.SetActive(true);
            }
            else
            {
                StartNewGame();
            }
        }

        private void ContinueGameButtonClick()
        {
            newGameCanvas.gameObject.SetActive(false);
            gameController.characterSheetController.ShowCharacterSheet();
            gameController.encounterController.ShowEncounterUI();
            // StartCoroutine returns once LoadGame first yields, so the UI refresh calls below run
            // at that point, not after the load completes.
            StartCoroutine(gameController.LoadGame(false));
            gameController.characterSheetController.UpdateClassInfoUI();
            gameController.characterSheetController.UpdateLoadoutUI();
            gameController.encounterController.UpdatePlayerCharacterUI();
        }

        private void YesButtonClick()
        {
            StartNewGame();
        }
        
        private void NoButtonClick()
        {
            continueGameDialogPanel.gameObject.SetActive(false);
            newGameDialogPanel.gameObject.SetActive(true);
        }

        /// <summary>
        /// Turning a toggle off just re-applies Data.Mode, which switches the current mode's toggle
        /// back on, so the player cannot leave every toggle off.
        /// </summary>
        private void ToggleValueChanged(Toggle toggle)
        {
            if (!toggle.isOn)
            {
                UpdateToggleStates();
            }
            else
            {
                // Story is the fallback, covering the story toggle itself.
                GameplayMode mode = GameplayMode.Story;
                if (toggle == casualToggle)
                {
                    mode = GameplayMode.Casual;
                }
                else if (toggle == rogueToggle)
                {
                    mode = GameplayMode.Rogue;
                }
                else if (toggle == hardModeToggle)
                {
                    mode = GameplayMode.Hard;
                }
                // Mode is stored before the toggles are refreshed; setting isOn raises this
                // handler again for toggles whose value changes, and those nested calls must see
                // the new mode so they change nothing further.
                gameController.Data.Mode = mode;
                UpdateToggleStates();
            }
        }

        private void UpdateButtonUI()
        {
            continueGameButton.interactable = gameController.HasSave();
        }

        /// <summary>
        /// The toggle array must exist before listeners are added; StartNewGameUI then resets the
        /// game data and opens the screen.
        /// </summary>
        private void Start()
        {
            allToggles = new Toggle[] { storyModeToggle, casualToggle, rogueToggle, hardModeToggle };
            UpdateToggleStates();
            AddToggleListeners();
            AddButtonListeners();
            versionText.text = "v" + Application.version;

            StartNewGameUI();
        }

        private void Update()
        {
        }
    }
}
