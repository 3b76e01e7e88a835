/*
 * Runs the game's overall flow: it moves the player through chapters and dungeon sections, starts
 * dialog, enemy and pool events for the current spot, and saves or loads game state as JSON files.
 * All state lives in the GameData singleton, which every member reads through Data or
 * GameData.GetInstance(). Save files are named "{ID}_{postfix}.json": postfix X is the rolling
 * save written on every save, and C1 to C3 hold the state at the start of a chapter. Latest.txt
 * records the ID of the last save written. Start must fill the configuration pools and build the
 * event map before any event can begin.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using UnityEngine;

using Newtonsoft.Json;

using MINELIX.Tragic.IO;
using MINELIX.Tragic.IO.Save;
using MINELIX.Tragic.Model;
using MINELIX.Tragic.Model.Effect;
using MINELIX.Tragic.Model.Events;

namespace MINELIX.Tragic.Controller
{
    public class GameControllerScript : MonoBehaviour
    {
        public NewGameControllerScript newGameController;
        public DialogControllerScript dialogController;
        public TooltipControllerScript tooltipController;
        public TutorialControllerScript tutorialController;
        public DragControllerScript dragController;
        public EncounterControllerScript encounterController;
        public AnimationControllerScript animationController;
        public CharacterSheetControllerScript characterSheetController;
        public DeckDisplayControllerScript deckDisplayController;
        public PrismaticPoolControllerScript prismaticPoolController;
        public ItemChoiceControllerScript itemChoiceController;
        public DebugConsoleControllerScript debugConsoleController;
        public GameEndControllerScript gameEndController;
        public Transform gameCanvas;

        /// <summary>
        /// Returns the singleton on every access, so every member here and every other controller
        /// that uses GameData work on one shared object.
        /// </summary>
        public GameData Data
        {
            get { return GameData.GetInstance(); }
        }

        public bool IsAnimationBlocking
        {
            get { return this.animationController.IsAnimationBlocking; }
        }

        // Finds the controller instance in the scene
        public static GameControllerScript GetInstance()
        {
            // FindObjectOfType searches the loaded scene on every call and returns the first
            // active instance, or null if there is none.
            return FindObjectOfType<GameControllerScript>();
        }

        /// <summary>
        /// Loads and shows the Chapter1 dialog and sets the chapter, but nothing is saved here.
        /// </summary>
        public void StartChapter1()
        {
            dialogController.LoadDialogSequence("Chapter1");
            dialogController.ShowInitialDialogEntry();

            Data.GamePhase = MainGamePhase.InDialog;
            Data.CurrentLocation.Chapter = GameChapter.Chapter1;
        }

        /// <summary>
        /// Resets the location to Chapter1, section First, index 0. withStory true plays the
        /// sequence from its first entry, and false jumps to "Dungeon_Start". SaveGame(true) then
        /// writes both the C1 chapter save and the X save.
        /// </summary>
        public void StartDungeon1(bool withStory)
        {
            dialogController.LoadDialogSequence("Dungeon1");
            Data.GamePhase = MainGamePhase.InDialog;
            Data.CurrentLocation.Chapter = GameChapter.Chapter1;
            Data.CurrentLocation.Section = DungeonSection.First;
            Data.CurrentLocation.SectionIndex = 0;

            if (withStory)
            {
                dialogController.ShowInitialDialogEntry();
            }
            else
            {
                dialogController.ShowDialogEntry("Dungeon_Start");
            }

            SaveGame(true);
        }

        /// <summary>
        /// The chapter is set before SaveGame(true) because SaveGame picks the chapter file from
        /// CurrentLocation.Chapter. Setting it afterwards would write this state into the C1 file.
        /// GamePhase is not changed here.
        /// </summary>
        public void StartDungeon2()
        {
            dialogController.LoadDialogSequence("Chapter2");
            dialogController.ShowDialogEntry("Dungeon2_Entrance");
            Data.CurrentLocation.Chapter = GameChapter.Chapter2;
            Data.CurrentLocation.Section = DungeonSection.First;
            Data.CurrentLocation.SectionIndex = 0;
            SaveGame(true);
        }

        /// <summary>
        /// Same order as StartDungeon2: Chapter3 is set before saving, so the chapter-start state
        /// goes to the C3 file.
        /// </summary>
        public void StartDungeon3()
        {
            dialogController.LoadDialogSequence("Chapter3");
            dialogController.ShowDialogEntry("Dungeon3_Entrance");
            Data.CurrentLocation.Chapter = GameChapter.Chapter3;
            Data.CurrentLocation.Section = DungeonSection.First;
            Data.CurrentLocation.SectionIndex = 0;
            SaveGame(true);
        }

        /// <summary>
        /// Puts the location at Chapter1 with no section and hands control to character creation,
        /// with no save.
        /// </summary>
        public void StartRegistration()
        {
            Data.CurrentLocation.Chapter = GameChapter.Chapter1;
            Data.CurrentLocation.Section = DungeonSection.None;
            this.newGameController.StartCharacterCreation();
        }

        /// <summary>
        /// A section has four slots indexed 0 to 3. Indexes 0 to 2 run the three options of the
        /// chosen triple, and 3 runs the prismatic pool (see StartCurrentEvent). Advancing past
        /// index 3 moves to the next section and back to index 0. Advancing past FinalBoss moves to
        /// section First of the next chapter. The current event is cleared before any of this.
        /// </summary>
        public void AdvanceGameLocation()
        {
            this.ClearCurrentGameEvent();
            // With no location yet, the game starts at Chapter1, section First, and only the X
            // save is written.
            if (Data.CurrentLocation == null)
            {
                // go to starting location
                Data.CurrentLocation = new GameLocation(GameChapter.Chapter1,
                    DungeonSection.First);
                SaveGame(false);
                return;
            }

            // dungeon section advancement
            if (Data.CurrentLocation.Section != DungeonSection.FinalBoss)
            {
                // With no triple chosen, index 3 jumps to Chapter1's second section and saves. A
                // lower index only increments, with no save.
                if (Data.CurrentEventTriple == null)
                {
                    // we reach this section during start
                    // tutorial or AdvanceGameLocation was called without an existing
                    // triple
                    if (Data.CurrentLocation.SectionIndex == 4 - 1)
                    {
                        Data.CurrentLocation = new GameLocation(GameChapter.Chapter1,
                            DungeonSection.Second);
                        SaveGame(false);
                        return;
                    }
                    // tutorial
                    Data.CurrentLocation.SectionIndex++;
                    return;
                }
                
                // there is a current triple
                if (Data.CurrentEventTriple.IsContainedInSingleEvent
                    && Data.CurrentLocation.SectionIndex == 0)
                {
                    // short circuit on contained events
                    Data.CurrentLocation.SectionIndex = 4 - 1;
                    SaveGame(false);
                    return;
                }
            }
            // Example: Second at index 3 becomes Third at index 0. Chapter2 FinalBoss becomes
            // Chapter3 First. The triple is set to null so that StartCurrentEvent offers new
            // passage choices.
            if (Data.CurrentLocation.Section == DungeonSection.FinalBoss
                || Data.CurrentLocation.SectionIndex == 4 - 1)
            {
                Data.CurrentEventTriple = null;
                Data.CurrentLocation.SectionIndex = 0;
                if (Data.CurrentLocation.Section == DungeonSection.First)
                {
                    Data.CurrentLocation.Section = DungeonSection.Second;
                }
                else if (Data.CurrentLocation.Section == DungeonSection.Second)
                {
                    Data.CurrentLocation.Section = DungeonSection.Third;
                }
                else if (Data.CurrentLocation.Section == DungeonSection.Third)
                {
                    Data.CurrentLocation.Section = DungeonSection.FinalBoss;
                }
                else if (Data.CurrentLocation.Section == DungeonSection.FinalBoss)
                {
                    Data.CurrentLocation.Section = DungeonSection.First;
                    if (Data.CurrentLocation.Chapter == GameChapter.Chapter1)
                    {
                        Data.CurrentLocation.Chapter = GameChapter.Chapter2;
                    }
                    else if (Data.CurrentLocation.Chapter == GameChapter.Chapter2)
                    {
                        Data.CurrentLocation.Chapter = GameChapter.Chapter3;
                    }
                    else if (Data.CurrentLocation.Chapter == GameChapter.Chapter3)
                    {
                        Data.CurrentLocation.Chapter = GameChapter.Finale;
                    }
                    else
                    {
                        // Advancing from the FinalBoss of any chapter other than 1 to 3, such as
                        // Finale, throws.
                        throw new NotSupportedException(
                            "Unable to advance past chapter 3");
                    }
                }
                else
                {
                    throw new NotSupportedException(
                        "Unexpected Dungeon Section encountered during location" +
                        " advancement");
                }
                SaveGame(false);
                return;
            }
            // The normal step within a section, such as index 1 becoming 2, followed by a rolling
            // save.
            Data.CurrentLocation.SectionIndex++;
            SaveGame(false);
        }

        /// <summary>
        /// Checks on disk whether the tutorial has been completed
        /// </summary>
        public bool HasTutorialEverBeenCompleted()
        {
            // Only checks whether the marker file exists. Its contents are never read.
            FileInfo saveCheckFile = new FileInfo(
                string.Format("{0}TutorialComplete.txt",
                    GetFileBasePath())
            );
            return saveCheckFile.Exists;
        }

        public void PersistTutorialHasBeenCompleted()
        {
            // The early return keeps the first completion timestamp instead of overwriting it.
            if (HasTutorialEverBeenCompleted())
            {
                return;
            }

            using (FileStream s = new FileInfo(
                string.Format("{0}TutorialComplete.txt",
                    GetFileBasePath())
                ).Open(FileMode.Create, FileAccess.Write))
            using (StreamWriter writer = new StreamWriter(s))
            {
                // Writes the current UTC time. Only the file's existence matters to
                // HasTutorialEverBeenCompleted.
                writer.Write(DateTime.UtcNow.ToString());
            }
        }

        /// <summary>
        /// GameChapter.Special maps to postfix X, so this overload loads the rolling save.
        /// </summary>
        public IEnumerator LoadGame(bool withPerks)
        {
            yield return StartCoroutine(LoadGame(GameChapter.Special, withPerks));
        }

        /// <summary>
        /// The save ID comes from Latest.txt, and the chapter picks the file: Chapter1 to Chapter3
        /// give C1 to C3, and anything else gives X. OpenRead throws if that file is missing;
        /// HasSave(chapter) checks the same path.
        /// </summary>
        public IEnumerator LoadGame(GameChapter chapter, bool withPerks)
        {
            string lastSaveID = GetLatestSaveID();
            string postfix = "X";
            switch(chapter)
            {
                case GameChapter.Chapter1:
                    postfix = "C1";
                    break;
                case GameChapter.Chapter2:
                    postfix = "C2";
                    break;
                case GameChapter.Chapter3:
                    postfix = "C3";
                    break;
            }
            FileInfo file = new FileInfo(
                string.Format("{0}{1}_{2}.json",
                    this.GetFileBasePath(),
                    lastSaveID,
                    postfix)
            );
            using (FileStream s = file.OpenRead())
            using (StreamReader reader = new StreamReader(s))
            {
                GameDataSave gdSave
                    = JsonConvert.DeserializeObject<GameDataSave>(
                        reader.ReadToEnd()
                    );
                // Copies the deserialized save into the singleton, so from here on data.ID is the
                // loaded save's ID.
                gdSave.CreateFromSave(GameData.GetInstance());
            }
            GameData data = GameData.GetInstance();
            // Restarting from a chapter resets encounter uses for that chapter and every later
            // one. It also deletes the later chapter-start saves; ClearSave finds these by the ID
            // just loaded. Loading C2, for example, deletes the C3 file. Loading C3 deletes no
            // chapter save.
            if (chapter == GameChapter.Chapter1)
            {
                data.ClearEncounterUses(GameChapter.Chapter1);
                data.ClearEncounterUses(GameChapter.Chapter2);
                data.ClearEncounterUses(GameChapter.Chapter3);
                ClearSave(GameChapter.Chapter2);
                ClearSave(GameChapter.Chapter3);
            }
            else if (chapter == GameChapter.Chapter2)
            {
                data.ClearEncounterUses(GameChapter.Chapter2);
                data.ClearEncounterUses(GameChapter.Chapter3);
                ClearSave(GameChapter.Chapter3);
            }
            else if (chapter == GameChapter.Chapter3)
            {
                data.ClearEncounterUses(GameChapter.Chapter3);
            }

            // Example: MaxHitPoints 50 becomes 60 and the player is healed to 60. The X save is
            // rewritten. After a chapter load, SaveGame(true) also writes the chapter file chosen
            // from the loaded location, so a later retry keeps the bonus.
            if (withPerks)
            {
                data.AttemptCount += 1;

                // add 10 HP to player
                data.MainPlayer.MaxHitPoints += 10;
                data.MainPlayer.HitPoints = data.MainPlayer.MaxHitPoints;
                SaveGame(false);
                if (postfix.StartsWith("C"))
                {
                    SaveGame(true);
                }
            }
            else
            {
                // Without perks, a chapter load is copied into X so that it becomes the rolling
                // save. Loading X itself writes nothing.
                if (postfix.StartsWith("C"))
                {
                    SaveGame(false);
                }
            }

            // update character reference UI
            this.characterSheetController.UpdateClassInfoUI();
            this.characterSheetController.UpdateLoadoutUI();
            // The UI reset finishes before the dialog sequence is loaded and the event is
            // restarted.
            yield return StartCoroutine(this.encounterController.ResetUIForGameLoad());

            GameControllerScript
                .GetInstance()
                .dialogController
                .LoadDialogSequenceForCurrentLocation();

            // force StartEvent to recreate the encounter
            data.CurrentEnemyEncounter = null;
            StartCurrentEvent();
        }

        /// <summary>
        /// Opening with FileMode.Create truncates the file. GetLatestSaveID then reads null from
        /// the empty file, and HasSave returns false.
        /// </summary>
        public void ClearLatestSave()
        {
            using (FileStream s = new FileInfo(
                string.Format("{0}Latest.txt",
                    GetFileBasePath())
                ).Open(FileMode.Create, FileAccess.Write))
            using (StreamWriter writer = new StreamWriter(s))
            {
                writer.Write(string.Empty);
            }
        }

        /// <summary>
        /// Unlike HasSave and LoadGame, this uses the in-memory Data.ID, not Latest.txt. A chapter
        /// outside 1 to 3 throws, and a missing file is silently skipped.
        /// </summary>
        public void ClearSave(GameChapter chapter)
        {
            GameData data = GameData.GetInstance();
            string postfix;
            switch(chapter)
            {
                case GameChapter.Chapter1:
                    postfix = "C1";
                    break;
                case GameChapter.Chapter2:
                    postfix = "C2";
                    break;
                case GameChapter.Chapter3:
                    postfix = "C3";
                    break;
                default:
                    throw new Exception("Unsupported save chapter");
            }
            FileInfo saveFile = new FileInfo(
                string.Format("{0}{1}_{2}.json",
                    this.GetFileBasePath(),
                    data.ID,
                    postfix) 
            );
            if (!saveFile.Exists)
            {
                // do nothing
                return;
            }

            saveFile.Delete();
        }

        public bool HasSave()
        {
            return this.HasSave(GameChapter.Special);
        }
        
        /// <summary>
        /// Returns false when Latest.txt is missing or empty. Otherwise it checks the file for that
        /// ID and the postfix chosen by the same mapping LoadGame uses.
        /// </summary>
        public bool HasSave(GameChapter chapter)
        {
            string lastSaveID = this.GetLatestSaveID();
            if (!string.IsNullOrEmpty(lastSaveID))
            {
                string postfix = "X";
                switch(chapter)
                {
                    case GameChapter.Chapter1:
                        postfix = "C1";
                        break;
                    case GameChapter.Chapter2:
                        postfix = "C2";
                        break;
                    case GameChapter.Chapter3:
                        postfix = "C3";
                        break;
                }
                FileInfo saveFile = new FileInfo(
                    string.Format("{0}{1}_{2}.json",
                        this.GetFileBasePath(),
                        lastSaveID,
                        postfix) 
                );
                return saveFile.Exists;
            }
            return false;
        }

        /// <summary>
        /// Only the first line is read. The result is null if the file is missing or empty.
        /// </summary>
        public string GetLatestSaveID()
        {
            FileInfo latestIDFile = new FileInfo(
                string.Format("{0}Latest.txt",
                    this.GetFileBasePath())
            );
            if (!latestIDFile.Exists)
            {
                return null;
            }

            using (FileStream s = latestIDFile.OpenRead())
            using (StreamReader reader = new StreamReader(s))
            {
                return reader.ReadLine();
            }
        }

        /// <summary>
        /// The state is serialized once and written up to twice. A chapter-start save goes to C2 or
        /// C3 for those chapters, and to C1 for every other chapter, including Finale. The X save
        /// is always written.
        /// </summary>
        public void SaveGame(bool isChapterStartSave)
        {
            string json = JsonConvert.SerializeObject(
                new GameDataSave(Data),
                Formatting.Indented
            );
            if (isChapterStartSave)
            {
                string postfix = "C1";
                if (Data.CurrentLocation.Chapter == GameChapter.Chapter2)
                {
                    postfix = "C2";
                }
                else if (Data.CurrentLocation.Chapter == GameChapter.Chapter3)
                {
                    postfix = "C3";
                }
                SaveGame(json, postfix);
            }
            SaveGame(json, "X");
        }

        private void SaveGame(string json, string postfix)
        {
            // FileMode.Create overwrites any earlier save with the same ID and postfix.
            using (FileStream s = new FileInfo(
                string.Format("{0}{1}_{2}.json",
                    this.GetFileBasePath(),
                    Data.ID,
                    postfix)
                ).Open(FileMode.Create, FileAccess.Write))
            using (StreamWriter writer = new StreamWriter(s))
            {
                writer.Write(json);
            }
            // Latest.txt is rewritten after each file, so HasSave and LoadGame always look at the
            // most recently saved ID.
            WriteLatestSaveID(Data.ID);
        }

        public void WriteLatestSaveID(string id)
        {
            using (FileStream s = new FileInfo(
                string.Format("{0}Latest.txt",
                    this.GetFileBasePath())
                ).Open(FileMode.Create, FileAccess.Write))
            using (StreamWriter writer = new StreamWriter(s))
            {
                writer.Write(id);
            }
        }

        /// <summary>
        /// The trailing separator lets callers append a bare file name.
        /// </summary>
        public string GetFileBasePath()
        {
            return string.Format("{0}{1}",
                Application.persistentDataPath,
                Path.DirectorySeparatorChar);
        }

        public IEnumerator StartEncounterForCurrentLocation()
        {
            yield return StartCoroutine(StartEncounterForCurrentLocation(false));
        }

        /// <summary>
        /// In FinalBoss the chapter's fixed boss from the event map is used and isBoss is ignored.
        /// Elsewhere an unused encounter is picked from the current location's group.
        /// </summary>
        public IEnumerator StartEncounterForCurrentLocation(bool isBoss)
        {
            if (Data.CurrentLocation.Section == DungeonSection.FinalBoss)
            {
                yield return StartCoroutine(StartEnemyEncounter(
                    Data.EventMap.FinalBosses[Data.CurrentLocation.Chapter]));
                yield break;
            }

            EnemyEncounter encounter
                = this.ChooseUnusedEnemyEncounter(isBoss);
            
            yield return StartCoroutine(StartEnemyEncounter(encounter));
        }

        /// <summary>
        /// Marks the template used and sets it up, then shows its narrative introduction. Encounter
        /// setup must finish before the first turn starts.
        /// </summary>
        public IEnumerator StartEnemyEncounter(EnemyEncounter encounterTemplate)
        {
            encounterTemplate.IsUsed = true;
            encounterTemplate.SetupEncounter();
            this.dialogController.ClearDialog();
            this.dialogController.ShowDialog(encounterTemplate.NarrativeIntroduction,
                DialogSpeaker.SisterInGame, true);
            yield return StartCoroutine(this.encounterController.SetupNewEncounter());
            yield return StartCoroutine(this.encounterController.StartTurn());
        }

        public EnemyEncounter ChooseUnusedEnemyEncounter(bool isBoss)
        {
            EncounterGroup group = Data.GetEncounterGroup(Data.CurrentLocation);
            return group.SelectUnusedEncounter(isBoss);
        }

        /// <summary>
        /// Chooses what to run at the current location. Finale replays the initial dialog. With no
        /// triple outside a boss section, it shows the tutorial or the passage choices. FinalBoss
        /// shows the boss intro. Otherwise the section index picks the triple option or the pool.
        /// </summary>
        public void StartCurrentEvent()
        {
            if (Data.CurrentLocation.Chapter == GameChapter.Finale)
            {
                this.dialogController.ShowInitialDialogEntry();
                return;
            }
            // Chapter1, section First, with no triple is the tutorial, which runs from the
            // "Dungeon_Start" entry of Dungeon1.
            if (Data.CurrentEventTriple == null && 
                Data.CurrentLocation.Section != DungeonSection.FinalBoss)
            {
                // tutorial
                if (Data.CurrentLocation.Chapter == GameChapter.Chapter1 &&
                    Data.CurrentLocation.Section == DungeonSection.First)
                {
                    this.dialogController.LoadDialogSequence("Dungeon1");
                    this.dialogController.ShowDialogEntry("Dungeon_Start");
                    return;
                }

                // regular event
                if (!Data.EventMap.EventChoices.ContainsKey(Data.CurrentLocation))
                {
                    throw new Exception(
                        "Unable to retrieve game event map choices at current" +
                        " location: " + Data.CurrentLocation.ToString()
                    );
                }

                // The prompt indexes choices 0 to 2, so a list with fewer than three entries
                // throws ArgumentOutOfRangeException. Extra entries still get a choice button but
                // no mention in the text.
                List<GameEventTriple> choices =
                    Data.EventMap.EventChoices[Data.CurrentLocation];

                // create the dialog entry
                this.dialogController.ShowDialog(
                    string.Format(
                        "\"The cavern walls are broken only by " +
                        "three dark passageways. Next to each a symbol " +
                        "is carved into the wall. The first symbol is a " +
                        "{0}. The second symbol a {1}. The third symbol a " +
                        "{2}. There are no other exits available. You must " +
                        "choose your path.\"",
                        choices[0].IconDescription,
                        choices[1].IconDescription,
                        choices[2].IconDescription
                    ),
                    DialogSpeaker.SisterInGame,
                    true
                );

                // Each link ends with the IconDescription that SelectGameMapLocation compares
                // against to pick the triple.
                foreach (GameEventTriple c in choices)
                {
                    DialogChoice choice = new DialogChoice()
                    {
                        LinkID = "[Action]EnterGameMapLocation_" + c.IconDescription,
                        UserText = "Choose the " + c.IconDescription
                    };
                    this.dialogController.AddChoice(choice);
                }
                return;
            }

            if (Data.CurrentLocation.Section == DungeonSection.FinalBoss)
            {
                EnemyEncounter enc
                    = Data.EventMap.FinalBosses[Data.CurrentLocation.Chapter];
                DialogEntry entry = new DialogEntry(
                    "BOSS_INTRO",
                    DialogSpeaker.SisterInGame,
                    enc.PreviewText,
                    true);
                entry.AddChoice("[Action]EnterFinalBoss",
                    "Enter the final chamber");
                this.dialogController.ShowDialogEntry(entry);
                return;
            }

            // Index 3 is the pool slot. Any index outside 0 to 3 does nothing.
            switch (Data.CurrentLocation.SectionIndex)
            {
                case 0:
                    this.StartEvent(Data.CurrentEventTriple.EventOption1);
                    break;
                case 1:
                    this.StartEvent(Data.CurrentEventTriple.EventOption2);
                    break;
                case 2:
                    this.StartEvent(Data.CurrentEventTriple.EventOption3);
                    break;
                case 3:
                    this.StartPool();
                    break;
                default:
                    break;
            }
        }

        // Make sure to call the appropriate dialog controller function when the
        // event is complete.
        // Remember to set Data.CurrentEvent = null && Data.CurrentEventTriple = null
        public void StartEvent(IGameEvent gameEvent)
        {
            Data.CurrentEvent = gameEvent;
            if (gameEvent is EnemyEncounterEvent eeEvent)
            {
                if (eeEvent.Encounter != null)
                {
                    StartCoroutine(this.StartEnemyEncounter(eeEvent.Encounter));
                }
                else
                {
                    StartCoroutine(this.StartEncounterForCurrentLocation(eeEvent.IsBoss));
                }
                return;
            }

            // Started but not awaited, so the dialog setup below runs while the UI is still
            // collapsing.
            StartCoroutine(this.encounterController.CollapseEncounterUI());
            if (gameEvent is IDialogEvent dialogEvent)
            {
                this.dialogController.LoadGameEvent(gameEvent,
                    dialogEvent.DialogSequenceID);
                this.dialogController.ShowDialogEntry(dialogEvent.InitialEntryID);
            }
            else
            {
                this.dialogController.LoadGameEvent(gameEvent, null);
            }

            GameEventResult res = gameEvent.StartEvent();
            if (res.Entry != null)
            {
                this.dialogController.ShowDialogEntry(res.Entry);
            }
        }

        public void StartPool()
        {
            this.prismaticPoolController.StartEvent();
        }

        /// <summary>
        /// Clears only the event. CurrentEventTriple is left as it is, which AdvanceGameLocation
        /// relies on.
        /// </summary>
        public void ClearCurrentGameEvent()
        {
            Data.CurrentEvent = null;
            this.dialogController.ClearGameEvent();
        }

        /// <summary>
        /// First throws InvalidOperationException when no triple has this symbol. The location is
        /// not advanced here.
        /// </summary>
        public void SelectGameMapLocation(string symbol)
        {
            GameData data = GameData.GetInstance();
            if (!data.EventMap.EventChoices.ContainsKey(data.CurrentLocation))
            {
                throw new Exception(
                    "Unable to retrieve game event map choices at current" +
                    " location: " + data.CurrentLocation.ToString()
                );
            }

            GameEventTriple tuple =
                data.EventMap.EventChoices[data.CurrentLocation].First(t =>
                {
                    return t.IconDescription == symbol;
                });
            data.CurrentEventTriple = tuple;
        }

        public void HideAllUI()
        {
            this.newGameController.newGameCanvas.gameObject.SetActive(false);
            this.encounterController.HideEncounterUI();
            this.characterSheetController.characterSheetPanel.gameObject.SetActive(false);
            this.deckDisplayController.maskPanel.gameObject.SetActive(false);
            this.dialogController.speechBubbleNext.gameObject.SetActive(false);
        }

        // Read all configuration content here
        private void ReadConfigurationData()
        {
            Data.CharacterEffectPool.Clear();
            IEnumerable<CharacterEffect> effects = ConfigIO.ReadCharacterEffectsConfig();
            foreach (CharacterEffect e in effects)
            {
                Data.CharacterEffectPool[e.ID] = e;
            }

            Data.ItemPool.Clear();
            IEnumerable<Item> items = ConfigIO.ReadItemConfig();
            foreach (Item i in items)
            {
                Data.ItemPool[i.ID] = i;
            }

            Data.PlayerCardPool.Clear();
            // Cast throws InvalidCastException if any configured card is not a PlayerCard.
            IEnumerable<PlayerCard> cards = ConfigIO.ReadCardConfig().Cast<PlayerCard>();
            foreach (PlayerCard c in cards)
            {
                Data.PlayerCardPool[c.ID] = c;
            }

            Data.EnemyPool.Clear();
            IEnumerable<Enemy> enemies = ConfigIO.ReadEnemyConfig(Data);
            foreach (Enemy e in enemies)
            {
                Data.EnemyPool[e.ID] = e;
            }

            Data.EncounterPool.Clear();
            Data.EncounterGroups.Clear();
            IEnumerable<EncounterGroup> encounterGroups =
                ConfigIO.ReadEncountersConfig(Data);
            foreach (EncounterGroup eg in encounterGroups)
            {
                Data.EncounterGroups.Add(eg);
            }
        }

        // Use this for initialization
        void Start()
        {
            // Configuration is read before the event map is generated from the shared GameRandom.
            this.ReadConfigurationData();
            Data.EventMap = GameEventMap.GenerateEventMap(Data.GameRandom);
        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
