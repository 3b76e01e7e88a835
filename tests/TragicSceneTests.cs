/*
 * Plays the game's opening in fresh sessions: the title screen's mode locks and Continue, the
 * scripted tutorial, character creation, entering the first dungeon and its fight, and the
 * new-game confirmation. Saved seeds the saves folder before Start, so the title screen finds a
 * finished tutorial or an existing run; these tests rely on which files exist and on the run ID in
 * Latest.txt. Tutorial lists the tutorial's input lines in order, and the tutorial test runs
 * slices of it to check intermediate steps. CreateCharacter and EnterFirstFight are shared setup,
 * used in that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using MINELIX.Tragic.IO;
using MINELIX.Tragic.IO.Save;
using MINELIX.Tragic.Model;
using MINELIX.Tragic.Model.Events;
using Newtonsoft.Json;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Tragic's new game, from the title screen to the first fight, through the scene the start builds and
    /// its input lines. The saves go to a temp folder.
    /// </summary>
    [Collection("World")]
    public class TragicSceneTests : TragicScreen
    {
        /// <summary>
        /// Unlike the save tests, no console key is pressed here, so the console stays closed.
        /// </summary>
        void Start() { session = Session.Start("tragic"); }

        /// <summary>
        /// Writes straight into the saves folder, replacing any file of that name.
        /// </summary>
        void Saved(string file, string text) { File.WriteAllText(Path.Combine(saves, file), text); }

        /// <summary>
        /// The tutorial test splits this list at entries 10 and 12, so adding or removing lines
        /// shifts what those checks see.
        /// </summary>
        static readonly string[] Tutorial =
        {
            "click NewGameButton", "link Prologue_Yes", "link [Action]Start_Tutorial", "wait 60",
            "link Continue", "link Continue", "link Continue", "link Continue", "link Continue", "link Continue",
            "drag Card1 Enemy1", "wait 120", "link Continue", "click EndTurnButton", "wait 60",
            "link Continue", "drag Card2 Player", "wait 120", "click EndTurnButton", "wait 60",
            "link Continue", "drag Card1 Enemy1", "wait 120", "click EndTurnButton", "wait 60",
            "drag Card1 Enemy1", "wait 120",
        };

        // Class, a name from the offered ones, the first offered piece of gear: up to the character sheet.
        void CreateCharacter(string playerClass)
        {
            // An empty completion file is enough to unlock the other modes, as the title screen
            // test shows.
            Saved("TutorialComplete.txt", "");
            Start();
            Run("click CasualToggle", "click NewGameButton", "link [Action]SelectClass_" + playerClass, "link SelectAName");
            // The first offered name is picked from the links that SelectAName just showed.
            Run("link " + Links()[0], "link [Action]SelectStartingGear", "click Item1Choose", "wait 2");
        }

        [Fact]
        public void TheTitleScreenLocksTheModesUntilTheTutorialIsDoneAndContinueUntilThereIsASave()
        {
            Start();
            // Before the tutorial is done, only story mode is on and the other three modes are
            // locked.
            Assert.Equal("StoryToggle on | CasualToggle locked | RogueToggle locked | HardToggle locked", Text("modes"));
            Assert.Equal("locked", Text("continue"));
            Assert.Equal("New Game", Text("NewGameButtonLabel"));

            // With these three files the modes unlock and Continue becomes available, even though
            // the run file holds only an empty object.
            Saved("TutorialComplete.txt", "");
            Saved("Latest.txt", "RUN");
            Saved("RUN_X.json", "{}");
            Start();
            Assert.Equal("StoryToggle on | CasualToggle | RogueToggle | HardToggle", Text("modes"));
            Assert.Equal("can continue", Text("continue"));
        }

        [Fact]
        public void TheTutorialIsPlayedStepByStepWonAndLeadsToChapter1()
        {
            // Expected texts come from the tutorial dialog itself, so changes to its wording do
            // not break the test.
            DialogSequence steps = DialogIO.ReadDialogSequence("Tutorial");
            Start();
            // After the first ten lines the tutorial shows step 07 with Card1 playable.
            Run(Tutorial.Take(10).ToArray());
            Assert.Equal(steps.Entries["Tutorial_07"].Text, Text("TutorialText"));
            Assert.Equal("Card1 playable", Text("hand"));
            // Two more lines reach step 08, and the completion file must not be written yet.
            Run(Tutorial.Skip(10).Take(2).ToArray());
            Assert.Equal(steps.Entries["Tutorial_08"].Text, Text("TutorialText"));
            Assert.False(File.Exists(Path.Combine(saves, "TutorialComplete.txt")));

            // Only the full run writes the completion file, clears the tutorial text and leaves
            // the single Start_Chapter1 link.
            Run(Tutorial.Skip(12).ToArray());
            Assert.True(File.Exists(Path.Combine(saves, "TutorialComplete.txt")));
            Assert.Null(Text("TutorialText"));
            Assert.Equal(new[] { "[Action]Start_Chapter1" }, Links());

            Run("link [Action]Start_Chapter1");
            Assert.Contains("<link=[Action]Start_Registration>", Text("SpeechNext"));
        }

        [Fact]
        public void NewGameInAnotherModeGoesStraightToCharacterCreation()
        {
            Saved("TutorialComplete.txt", "");
            Start();
            // Rogue mode skips the tutorial and prologue and offers exactly the three class links.
            Run("click RogueToggle", "click NewGameButton");
            Assert.Equal(GameplayMode.Rogue, Data.Mode);
            Assert.Equal(new[] { "[Action]SelectClass_Berserker", "[Action]SelectClass_Mage", "[Action]SelectClass_Rogue" }, Links());
        }

        [Fact]
        public void CharacterCreationGivesClassNameGearSheetAndStartingDeck()
        {
            Saved("TutorialComplete.txt", "");
            Start();
            Run("click CasualToggle", "click NewGameButton", "link [Action]SelectClass_Rogue");
            // Picking the class already sets 75 max hit points and the R_WEAPON_1 weapon before
            // any name is chosen.
            Assert.Equal(75, Data.MainPlayer.MaxHitPoints);
            Assert.Equal("R_WEAPON_1", Data.MainPlayer.Items[ItemSlot.Weapon].ID);

            Run("link SelectAName");
            List<string> names = Links(); // five names (fewer if two come out the same), then "more"
            Assert.All(names.SkipLast(1), l => Assert.StartsWith("[Action]NameSelected_", l));
            Assert.Equal("SelectAName_More", names.Last());
            Run("link SelectAName_More");
            // After More, the list still ends with the More link.
            Assert.Equal("SelectAName_More", Links().Last());

            // The chosen name is the link ID minus its NameSelected prefix.
            string name = Links()[0].Substring("[Action]NameSelected_".Length);
            Run("link " + Links()[0], "link [Action]SelectStartingGear");
            Assert.Equal("Select a Piece of Starting Gear", Text("ItemChoiceHeader"));
            // The third offered item's name is read before choosing, so it can be found among the
            // equipped items afterwards.
            string gear = Text("Item3Name");
            Run("click Item3Choose", "wait 2");
            Assert.Contains(Data.MainPlayer.Items.Values, i => i != null && i.Name == gear);
            Assert.Equal(name, Text("SheetName"));
            Assert.Equal("Rogue", Text("SheetClass"));
            // StartsWith checks only the fixed armor and weapon slots that begin the gear text.
            Assert.StartsWith("Armor BASE_ARMOR | Weapon R_WEAPON_1", Text("gear"));

            Run("link [Action]ViewDeck");
            Assert.Equal("Starting Deck", Text("DeckHeader"));
            // Card10 present and Card11 absent means the starting deck shows exactly ten cards.
            Assert.NotNull(Text("DeckCard10Name"));
            Assert.Null(Text("DeckCard11Name"));
            Run("click DeckClose");
            Assert.Null(Text("DeckHeader"));
        }

        // Entering a dungeon saves the run under its ID, as the chapter's start and as the latest save.
        [Fact]
        public void EnteringTheFirstDungeonSavesTheRunAndStartsTheFirstFight()
        {
            CreateCharacter("Rogue");
            EnterFirstFight();
            // Latest.txt names the run, and both the chapter 1 start save and the latest save must
            // hold its name, class and starting location.
            Assert.Equal(Data.ID, File.ReadAllText(Path.Combine(saves, "Latest.txt")));
            foreach (string save in new[] { "_C1.json", "_X.json" })
            {
                var saved = JsonConvert.DeserializeObject<GameDataSave>(File.ReadAllText(Path.Combine(saves, Data.ID + save)));
                Assert.Equal(Data.MainPlayer.Name, saved.MainPlayer.Name);
                Assert.Equal(PlayerClass.Rogue, saved.MainPlayer.Class);
                Assert.Equal(new GameLocation(GameChapter.Chapter1, DungeonSection.First), saved.CurrentLocation);
            }
            Assert.Equal(MainGamePhase.InEnemyEncounter, Data.GamePhase);
            Assert.Equal(Data.CurrentEnemyEncounter.Enemies[0].Name, Text("Enemy1Name"));
            Assert.NotNull(Text("Card5Name"));
            Assert.Equal("3/3", Text("Energy"));
        }

        void EnterFirstFight()
        {
            // The waits leave time for each transition before the next link is clicked.
            Run("link [Action]StartFirstDungeon", "wait 30", "link Dungeon_Start", "wait 30", "link [Action]StartEncounter", "wait 200");
        }

        // Given up after a defeat, back on the title screen: the next new game fights on its own data and screen.
        [Fact]
        public void ANewGameAfterGivingUpPlaysItsFight()
        {
            CreateCharacter("Mage");
            // The console is opened, the commands typed into its input field and then closed with
            // the same keys before End Turn; EndGame followed by GameEndClose returns to the title
            // without a new Start.
            Run("key LeftControl LeftShift", "type ConsoleInput JumpTo Dungeon1", "wait 30", "type ConsoleInput StartEncounter LONE_GOBLIN", "wait 60",
                "type ConsoleInput SetHealth 1", "key LeftControl LeftShift", "click EndTurnButton", "wait 600",
                "link Defeat_RestoreGame", "link [Action]EndGame", "wait 60", "click GameEndClose");
            // The new game is made in the same session rather than through CreateCharacter, which
            // would start a fresh one.
            Run("click CasualToggle", "click NewGameButton", "link [Action]SelectClass_Rogue", "link SelectAName");
            Run("link " + Links()[0], "link [Action]SelectStartingGear", "click Item1Choose", "wait 2");
            EnterFirstFight();
            Run("key LeftControl LeftShift", "type ConsoleInput AddCard WEAPON hand", "key LeftControl LeftShift");
            // The card index equals the hand count, so the card dragged is the last one in hand,
            // the WEAPON just added.
            Run("drag Card" + Data.CurrentEnemyEncounter.Hand.Count + " Enemy1", "wait 120");
            // Energy drops from 3/3 to 2/3, showing the play took effect on the new run's screen.
            Assert.Equal("2/3", Text("Energy"));
        }

        // Back on the title screen the next run starts with no encounter used and no quick story placed.
        [Fact]
        public void TheTitleScreenForgetsTheLastRunsEncountersAndStories()
        {
            Start();
            // Both pools are changed directly; AllQuickStories is read through its type, so it
            // outlives a session unless the title screen resets it.
            Data.EncounterPool.Values.ToList().ForEach(e => e.IsUsed = true);
            QuickStoryEvent.AllQuickStories.Values.ToList().ForEach(s => s.IsPlaced = true);
            Start();
            // Only the first section's group of chapter 1 is checked for used encounters, while
            // every quick story is checked.
            Assert.DoesNotContain(Data.GetEncounterGroup(new GameLocation(GameChapter.Chapter1, DungeonSection.First)).EnemyEncounters.Values, e => e.IsUsed);
            Assert.DoesNotContain(QuickStoryEvent.AllQuickStories.Values, s => s.IsPlaced);
        }

        [Fact]
        public void NewGameWithASaveAsksToConfirmAndNoKeepsTheSave()
        {
            Saved("TutorialComplete.txt", "");
            Saved("Latest.txt", "RUN");
            Saved("RUN_X.json", "{}");
            Start();
            // With a save present, New Game shows a confirmation in place of its button.
            Run("click NewGameButton");
            Assert.NotNull(Text("ConfirmText"));
            Assert.Null(Text("NewGameButtonLabel"));

            // No keeps Latest.txt pointing at the old run and brings the button back.
            Run("click NoButton");
            Assert.Equal("RUN", File.ReadAllText(Path.Combine(saves, "Latest.txt")));
            Assert.Equal("New Game", Text("NewGameButtonLabel"));
            Assert.Null(Text("ConfirmText"));
        }
    }
}
