/*
 * Drives the game's scene through the session's input lines and its debug console, then checks
 * screen texts, offered links, the live game data and the JSON files in the saves folder. Every
 * test begins with Start, which opens a fresh session and presses Ctrl+Shift so console commands
 * can run. A second Start within a test opens a new session over the same saves folder, which is
 * how Continue is checked. Snapshot serializes the live data as a save would, so equal snapshots
 * mean equal game states. Logged captures the console's printed messages by redirecting the
 * standard error stream while its commands run.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using MINELIX.Tragic.IO.Save;
using MINELIX.Tragic.Model;
using MINELIX.Tragic.Model.Events;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Tragic's saves, Continue, the restores after a defeat and the debug console, through the scene the
    /// start builds and its input lines; the console is open (Ctrl+Shift). The saves go to a temp folder.
    /// </summary>
    [Collection("World")]
    public class TragicSaveTests : TragicScreen
    {
        void Start()
        {
            // Each call replaces the session, so texts and links read earlier belong to the
            // previous one; the files already in the saves folder are left in place.
            session = Session.Start("tragic");
            // Ctrl and Shift pressed together open the console, which every later Console(...)
            // call in these tests needs.
            Run("key LeftControl LeftShift");
        }

        /// <summary>
        /// Save names seen in these tests are the run ID plus a suffix, for example TEST_X.json for
        /// the run's latest save and TEST_C2.json for its chapter 2 start.
        /// </summary>
        string SaveFile(string name) { return Path.Combine(saves, name); }

        // What a save of the game as it is now would hold.
        static string Snapshot() { return JsonConvert.SerializeObject(new GameDataSave(Data)); }

        // The console's own messages (Debug.Log) while the commands run.
        string Logged(params string[] commands)
        {
            // The messages land in this writer only while the commands run, so earlier output
            // never mixes into the result.
            var log = new StringWriter();
            TextWriter error = System.Console.Error;
            // Quiet is lifted only inside this window; outside Logged the tests run with messages
            // suppressed.
            Debug.Quiet = false;
            System.Console.SetError(log);
            try
            {
                Console(commands);
            }
            finally
            {
                // Restored in finally so that a throwing command still hands back the real stream
                // and quiet mode to the tests that follow.
                System.Console.SetError(error);
                Debug.Quiet = true;
            }
            // The text usually ends in a newline, which is why callers Trim it or match trailing
            // whitespace.
            return log.ToString();
        }

        [Fact]
        public void ContinueRestoresTheRunWhereItWasAndShowsItsEvent()
        {
            Start();
            // Items, a card and currency give the save content that differs from a new run, so an
            // equal snapshot later means they were all carried over.
            Console("JumpTo Dungeon2", "AddItem A_COPPER_RING", "AddItem I_GRUE_REPELLENT 3", "AddCard SH_METEOR", "SetCurrency 30");
            // Playing the Eggs event writes the latest save, which the next assertion reads back.
            Run("link [Action]StartCurrentEvent", "link [Action]EnterGameMapLocation_Eggs", "wait 40", "link EggsEat", "link EggsLeave");
            string run = Snapshot();
            List<string> links = Links();
            // The file is deserialized and serialized again, so its JSON must round-trip to
            // exactly the in-memory state.
            Assert.Equal(run, JsonConvert.SerializeObject(JsonConvert.DeserializeObject<GameDataSave>(File.ReadAllText(SaveFile("TEST_X.json")))));

            // A new session starts from the title; Continue must rebuild the same data, the same
            // offered links and the event's sheet name.
            Start();
            Run("click ContinueButton", "wait 100");
            Assert.Equal(run, Snapshot());
            Assert.Equal(links, Links());
            Assert.Equal("Sample The Debugger", Text("SheetName"));
        }

        // Past chapter 1 the defeat dialog offers each chapter's start; one reads that chapter's save, and the later
        // chapter's start save goes.
        [Fact]
        public void RestoringAChapterStartAfterADefeatGoesBackThere()
        {
            Start();
            // Health 1 means the goblin's turn after End Turn defeats the player, and jumping
            // through both dungeons makes two chapter starts available.
            Console("JumpTo Dungeon1", "JumpTo Dungeon2", "StartEncounter LONE_GOBLIN", "SetHealth 1");
            Run("click EndTurnButton", "wait 600", "link Defeat_RestoreGame");
            Assert.Contains("[Action]RestoreChapter2", Links());

            // Choosing chapter 1 must put the run at its first section and delete the chapter 2
            // start save.
            Run("link [Action]RestoreChapter1", "wait 60");
            Assert.Equal(new GameLocation(GameChapter.Chapter1, DungeonSection.First), Data.CurrentLocation);
            Assert.False(File.Exists(SaveFile("TEST_C2.json")));
        }

        [Theory]
        [InlineData("StartOfGame", "New Game")]
        [InlineData("Tutorial", "<link=Continue>")]
        [InlineData("TutorialEpilogue", "<link=[Action]Start_Chapter1>")]
        [InlineData("Chapter1", "<link=[Action]Start_Registration>")]
        [InlineData("CharacterCreation", "<link=[Action]SelectClass_Mage>")]
        [InlineData("Encounter", "It is your turn to act...")]
        [InlineData("Finale", "<link=Finale_OneMoreThing>")]
        [InlineData("3 3 3", "<link=[Pool]NextChapter>")]
        public void JumpToStartsEachPlaceFromTheTitle(string place, string shown)
        {
            // Each place runs in a fresh session from the title, and some screen text must contain
            // the expected fragment; the numbered place is passed to JumpTo as it stands.
            Start();
            Console("JumpTo " + place);
            Assert.Contains(session.Texts().Values, t => t.Contains(shown));
        }

        [Fact]
        public void FightCommandsChangeTheFightOnScreen()
        {
            Start();
            // The draw pile shows 6 and the discard pile 1, and the burned card is the only
            // destroyed one.
            Console("JumpTo Encounter", "AddCard WEAPON draw", "AddCard ARMOR discard", "AddCard POLARITY burn");
            EnemyEncounter fight = Data.CurrentEnemyEncounter;
            Assert.Equal("6", Text("DrawCount"));
            Assert.Equal("1", Text("DiscardCount"));
            Assert.Single(fight.DestroyedCards.Cards);

            // The card is added as POLARITY but burned as Polarity; the expected destroyed count
            // of 2 relies on that name still matching.
            Console("AddCard ARMOR hand", "AddCard POLARITY hand", "Discard ARMOR", "Burn Polarity", "SetEnergy 9");
            Assert.Equal("2", Text("DiscardCount"));
            Assert.Equal(2, fight.DestroyedCards.Count);
            // Energy reads as the set value over a maximum that stays at 3.
            Assert.Equal("9/3", Text("Energy"));

            Console("AddEnemy", "SetDefense 5 arcane", "ApplyEffect BERSERKER 3 player");
            // The last enemy label is indexed by the enemy count, so the added enemy's label must
            // show the first enemy's name.
            Assert.Equal(fight.Enemies[0].Name, Text($"Enemy{fight.Enemies.Count}Name"));
            // Defense set as arcane must appear only under PlayerArcane, with physical staying 0.
            Assert.Equal("5", Text("PlayerArcane"));
            Assert.Equal("0", Text("PlayerPhysical"));
            Assert.Equal(3, Data.MainPlayer.Effects.Values.Single().ApplicationCount);

            // AnimationTest 1 removes the draw count text, and AnimationTest 2 brings it back at
            // the same 6.
            Console("AnimationTest 1");
            Assert.Null(Text("DrawCount"));
            Console("AnimationTest 2");
            Assert.Equal("6", Text("DrawCount"));
            // MouseRayCheck must log only a number.
            Assert.Matches(@"^\d+\s*$", Logged("MouseRayCheck"));
        }

        [Fact]
        public void ItemAndEssenceCommandsChangeTheSheetAndTheDeckOutsideAFight()
        {
            Start();
            // SetCurrency asks for 500, yet the test expects Currency to read 100.
            Console("JumpTo Dungeon1", "AddItem A_COPPER_RING", "AddItem I_GRUE_REPELLENT 3", "SetCurrency 500");
            Assert.Contains("Finger A_COPPER_RING", Text("gear"));
            Assert.Equal(3, Data.MainPlayer.Inventory.Single().Value);
            Assert.Equal(100, Data.MainPlayer.Currency);

            // ClearItem takes a slot name here and an item ID two lines later.
            Console("ClearItem finger");
            Assert.Contains("Finger none", Text("gear"));
            Console("ClearItem I_GRUE_REPELLENT");
            Assert.Empty(Data.MainPlayer.Inventory);

            int deck = Data.MainPlayer.PlayerDeck.Count;
            // Outside a fight AddCard prints this message and grows the player deck by exactly
            // one.
            Assert.Contains("only added to the player deck", Logged("AddCard SH_METEOR"));
            Assert.Equal(deck + 1, Data.MainPlayer.PlayerDeck.Count);
        }

        [Fact]
        public void SaveGameAndLoadGameTakeTheRunsID()
        {
            Start();
            // Each SaveGame stores the run under the given ID, and Latest.txt names whichever was
            // saved last.
            Console("JumpTo Dungeon2", "SetHealth 20", "SaveGame ALPHA", "SetHealth 50", "SaveGame BETA");
            Assert.Equal("BETA", File.ReadAllText(SaveFile("Latest.txt")));

            Console("LoadGame ALPHA");
            // Loading ALPHA brings back its health of 20 and makes ALPHA the latest save again.
            Assert.Equal("20/70", Text("PlayerHitPoints"));
            Assert.Equal("ALPHA", File.ReadAllText(SaveFile("Latest.txt")));
            Assert.Contains("[Action]EnterGameMapLocation_Eggs", Links());

            // An unknown ID must leave Latest.txt unchanged.
            Console("LoadGame NOPE");
            Assert.Equal("ALPHA", File.ReadAllText(SaveFile("Latest.txt")));
        }

        // A mistake the console checks for prints its message and leaves the game and the screen as they were.
        [Fact]
        public void AMistakenCommandPrintsTheConsolesMessageAndChangesNothing()
        {
            Start();
            Console("JumpTo Encounter", "SetDefense 3", "SetEnemyDefense 2");
            // Each command maps to the exact message the console must print for it, compared after
            // trimming.
            var mistakes = new Dictionary<string, string>
            {
                { "Frobnicate 3", "Unknown debug command: Frobnicate" },
                { "JumpTo", "Debug Command 'JumpTo' failed - no location provided" },
                { "JumpTo Narnia", "Debug Command 'JumpTo' failed - unknown location: Narnia" },
                { "AddCard NOPE", "Debug Command 'AddCard' failed. Unknown Card ID: NOPE" },
                { "AddItem NOPE", "No item of the specified ID found: NOPE" },
                { "SetHealth many", "Debug Command SetHealth needs to provide a hit points parameter" },
                { "SetDefense", "Debug Command SetDefense needs to provide a defense amount parameter" },
                { "SetEnemyDefense x physical", "Debug Command SetEnemyDefense needs to provide a defense amount parameter" },
                { "AddEnemy NOPE", "Unable to find enemy to add: NOPE" },
                { "Discard NOPE", "Unable to find the card 'NOPE' in the current hand" },
                { "StartEncounter NOPE", "StartEncounter was unable to find the encounter with ID: NOPE" },
                { "ViewDeck hand", "ViewDeck requires a deck parameter: Draw, Discard, Burn, or Player" },
            };
            foreach (var mistake in mistakes)
            {
                // The data and a copy of the screen texts are taken before each command and
                // compared whole after it.
                string game = Snapshot();
                var screen = new Dictionary<string, string>(session.Texts());
                Assert.Equal(mistake.Value, Logged(mistake.Key).Trim());
                Assert.Equal(game, Snapshot());
                Assert.Equal(screen, session.Texts());
            }

            // Hidden, the console opens again with Ctrl held down before Shift is pressed.
            Run("click ConsoleHide");
            Assert.Null(Text("ConsoleHideLabel"));
            // Control is held across frames, and one frame passes before Shift so the keys arrive
            // in that order.
            Input.SetKey(KeyCode.LeftControl, true);
            Run("wait 1", "key LeftShift");
            Assert.Equal("Hide", Text("ConsoleHideLabel"));
        }

        // Every field a save holds comes back from its JSON, the map's paths under their "chapter section" keys.
        [Fact]
        public void ASaveReadBackHoldsEverySavedField()
        {
            Start();
            // Every part of the save gets non-default content: a deck card, an effect, stacked and
            // single items, gear, currency and the EnemyHealth1 command.
            Console("JumpTo Encounter", "AddCard SH_METEOR", "ApplyEffect BERSERKER 2 player", "AddItem I_GRUE_REPELLENT 3",
                "AddItem I_CRYSTAL_CUP", "AddItem A_COPPER_RING", "SetCurrency 42", "EnemyHealth1");
            // Playing a card on the enemy records a turn with damage in the encounter history,
            // which the read-back checks.
            Run("drag Card6 Enemy1", "wait 200");
            Data.AttemptCount = 3;
            Data.Mode = GameplayMode.Hard;
            Data.CardChoicesCount = 2;
            Data.ItemChoicesCount = 5;
            Data.History.Chapter2 = Chapter2Choice.TalkToAli;
            var section = new GameLocation(GameChapter.Chapter2, DungeonSection.Second);
            // The current location carries SectionIndex 2, while section, without it, is the event
            // map's key.
            Data.CurrentLocation = new GameLocation(GameChapter.Chapter2, DungeonSection.Second) { SectionIndex = 2 };
            Data.CurrentEventTriple = Data.EventMap.EventChoices[section][1];
            var save = new GameDataSave(Data);
            // These card fields are changed on the save object after it is built, so their
            // read-back values can only come from the JSON.
            PlayerCardSave meteor = save.MainPlayer.PlayerDeck.Single(c => c.ID == "SH_METEOR");
            meteor.EnergyCostDelta = -1;
            meteor.StatModificationCount = 2;
            meteor.IsDamageTypeReversed = true;
            string json = JsonConvert.SerializeObject(save);

            save = JsonConvert.DeserializeObject<GameDataSave>(json);
            Assert.NotEmpty(save.History.Encounters.Single().Turns.Single().DamageRecord);
            // The event map's keys come back as the strings shown, eight of them.
            Assert.Equal(new[] { "12", "13", "21", "22", "23", "31", "32", "33" }, save.EventMap.EventChoices.Keys.OrderBy(k => k));
            GameEventTriple triple = Data.CurrentEventTriple;
            // The live data is dropped so CreateFromSave fills a fresh instance; the snapshot that
            // follows must then equal the JSON.
            GameData.ResetInstance();
            GameData read = save.CreateFromSave(GameData.GetInstance());
            Assert.Equal(json, Snapshot());
            Assert.Equal(triple.IconDescription, read.CurrentEventTriple.IconDescription);
            // The current event must be the very object stored in the read map, not an equal copy.
            Assert.Same(read.EventMap.EventChoices[section][1], read.CurrentEventTriple);
            Assert.Equal(2, read.CurrentLocation.SectionIndex);
            var readMeteor = (PlayerCard)read.MainPlayer.PlayerDeck.Cards.Single(c => c.ID == "SH_METEOR");
            Assert.True(readMeteor.IsDamageTypeReversed);
            // With EnergyCostDelta set to -1, the meteor must read back at an energy cost of 2.
            Assert.Equal(2, readMeteor.EnergyCost);
            // An enemy saved as a template comes back a template, a stamped one as a stamped one.
            Assert.True(new EnemySave(read.EnemyPool["GOBLIN"]).CreateFromSave(read).IsTemplate);
            Assert.False(new EnemySave(read.EnemyPool["GOBLIN"].CreateFromTemplate()).CreateFromSave(read).IsTemplate);
        }
    }
}
