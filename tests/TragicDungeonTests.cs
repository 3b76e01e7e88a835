/*
 * Plays Tragic's dungeon through a "tragic" session and the TragicScreen helpers, and checks
 * GameData's location, the player's hit points, essence, deck and inventory. The constructor
 * presses Ctrl+Shift so that Console can type debug commands. These commands jump to a dungeon,
 * start an event or set values, and the tests then follow links by their ids. Dialog, Count and
 * Carries read the screen and the player. WinFight drops every enemy to 1 hit point, strikes each
 * once with an added WEAPON card, and closes any reward window. The last test starts a second
 * session over the same temp saves, so Continue resumes where the first session ended.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using MINELIX.Tragic.Controller;
using MINELIX.Tragic.Model;
using MINELIX.Tragic.Model.Events;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Tragic's dungeon: paths, events, the prismatic pool, bosses and chapters to the end of the game, through
    /// the scene the start builds and its input lines; the debug console (Ctrl+Shift) jumps to each place. The saves go
    /// to a temp folder.
    /// </summary>
    [Collection("World")]
    public class TragicDungeonTests : TragicScreen
    {
        public TragicDungeonTests()
        {
            session = Session.Start("tragic");
            Run("key LeftControl LeftShift");
        }

        static PlayerCharacter Player { get { return Data.MainPlayer; } }

        // The texts of the dialog lines on screen.
        string Dialog() { return string.Join("\n", session.Texts().Where(t => t.Key.StartsWith("Sister")).Select(t => t.Value)); }

        /// <summary>
        /// Counts only PlayerCard entries with this ID, so duplicates are counted one by one.
        /// </summary>
        int Count(string cardID) { return Player.PlayerDeck.Cards.OfType<PlayerCard>().Count(c => c.ID == cardID); }

        bool Carries(string itemID) { return Player.Inventory.Keys.Any(i => i.ID == itemID); }

        // Wins the fight on screen: every enemy down to 1 hit point, one strike each, no card reward, no accessory.
        void WinFight()
        {
            Console("EnemyHealth1");
            // The number of enemies is read once, at the start, so the loop strikes as many times
            // as there were enemies.
            for (int i = Data.CurrentEnemyEncounter.Enemies.Count; i > 0; i--)
            {
                Console("AddCard WEAPON hand");
                // Card6 is dragged onto Enemy1 each round, then 200 frames are waited.
                Run("drag Card6 Enemy1", "wait 200");
            }
            Run("wait 200");
            foreach (string close in new[] { "DeckClose", "ItemChoiceClose" })
            {
                // Each close button is clicked only when its label is on screen, so Run is never
                // asked to click a window that did not open.
                if (session.Texts().ContainsKey(close + "Label"))
                {
                    Run("click " + close, "wait 60");
                }
            }
        }

        [Fact]
        public void ChoosingAPathPlaysItsRoomsThenThePoolThenTheNextSectionsPaths()
        {
            Console("JumpTo Dungeon2");
            Run("link [Action]StartCurrentEvent");
            // The event map's choices for Chapter2's first section, in order, must match the
            // choice links on screen.
            List<GameEventTriple> triples = Data.EventMap.EventChoices[new GameLocation(GameChapter.Chapter2, DungeonSection.First)];
            Assert.Equal(triples.Select(t => "[Action]EnterGameMapLocation_" + t.IconDescription), Links());

            Console("SetHealth 30");
            Run("link [Action]EnterGameMapLocation_Eggs", "wait 40", "link EggsEat");
            // Eating heals a fifth of maximum hit points with integer division: with a maximum of
            // 62, 30 + 12 = 42.
            Assert.Equal(30 + Player.MaxHitPoints / 5, Player.HitPoints);
            Run("link EggsLeave");
            // Section index 3 is the pool.
            Assert.Equal(3, Data.CurrentLocation.SectionIndex);
            Assert.Equal(new[] { "[Pool]NextChapter" }, Links());

            Run("link [Pool]NextChapter");
            Assert.Equal(DungeonSection.Second, Data.CurrentLocation.Section);
            Assert.Contains("[Action]EnterGameMapLocation_Maze", Links());
        }

        [Fact]
        public void ThePoolTakesTheEssenceAndGivesEachKindOfReward()
        {
            PrismaticPoolControllerScript pool = GameControllerScript.GetInstance().prismaticPoolController;
            Console("JumpTo FirstPool");
            Run("link [Action]RecklessAndFill", "link [Pool]UsePrismaticPool");
            // The category is set directly on the controller, so the reward drawn is the one the
            // test checks.
            pool.CurrentCategory = PoolCatgeory.MaxHitPoints;
            Run("link [Pool]GetPoolReward", "link [Pool]Continue");
            Assert.Equal("Dungeon_FirstPoolUsed", GameControllerScript.GetInstance().dialogController.CurrentEntry.InternalID);
            Run("link [Pool]NextChapter");
            Assert.Equal(DungeonSection.Second, Data.CurrentLocation.Section);

            foreach (PoolCatgeory category in Enum.GetValues(typeof(PoolCatgeory)))
            {
                Console("JumpTo Dungeon2");
                Run("link [Action]StartCurrentEvent", "link [Action]EnterGameMapLocation_Eggs", "wait 40");
                Console("SetCurrency 100");
                Console("SetHealth 20");
                Run("link EggsLeave", "link [Pool]UsePrismaticPool");
                // All 100 essence goes into the pool, and with that much the quality must be
                // Great.
                Assert.Equal(0, Player.Currency);
                Assert.Equal(PoolQuality.Great, pool.CurrentQuality);
                int maxHitPoints = Player.MaxHitPoints, deck = Player.PlayerDeck.Count;
                pool.CurrentCategory = category;
                Run("link [Pool]GetPoolReward", "wait 5");
                if (category == PoolCatgeory.AttackCard || category == PoolCatgeory.EffectCard)
                {
                    Run("link [Pool]ChooseCard", "click DeckCard1", "click DeckClose", "wait 5");
                    Assert.Equal(deck + 1, Player.PlayerDeck.Count);
                }
                else if (category == PoolCatgeory.Item)
                {
                    Run("link [Pool]ChooseItem", "click Item1Choose", "wait 5");
                    // A pool item must be Legendary, and exactly one accessory slot is expected to
                    // hold an item.
                    Assert.Equal(Rarity.Legendary, Player.Items.Values.Single(i => Item.AccessorySlots.Contains(i.Slot)).Rarity);
                }
                else if (category == PoolCatgeory.Health)
                {
                    Assert.Equal(Player.MaxHitPoints, Player.HitPoints);
                    // After a full heal the test expects 20 / 2 = 10 essence, half of the 20 set
                    // before the pool.
                    Assert.Equal(20 / 2, Player.Currency);
                }
                else
                {
                    // The max hit points reward adds 15.
                    Assert.Equal(maxHitPoints + 15, Player.MaxHitPoints);
                }
                Run("link [Pool]Continue", "link [Pool]NextChapter");
                Assert.Equal(DungeonSection.Second, Data.CurrentLocation.Section);
            }
        }

        // Each event started from the debug console plays through its links to its end, paying or costing what its
        // code says, and then the dungeon moves on to the next room of its path (3: the pool).
        [Theory]
        [InlineData(3, "Dungeon2", "Scales", "SetCurrency 100|MarketBoothsLeft|MarketBoothHead|MarketOffersHead|click Item1Choose|MarketBoothsLeft|MarketBoothHead|MarketSellHead|MarketBoothsLeft|[Action]Leave", "")]
        [InlineData(3, "Dungeon2", "Cards", "MagicPickCardTransformationIntro|click DeckCard1|click DeckClose|MagicTransformationOpenHands|[Action]Leave", "")]
        [InlineData(1, "Dungeon2", "Grindstone", "GrindExamineMineral|GrindNewRock|GrindGrind|GrindGrind|GrindGrind|GrindGrind|GrindGrind|[Action]Leave", "I_GRIND_MINERAL")]
        [InlineData(1, "Dungeon2", "Cup", "SetCurrency 60|GambleFollow|GambleEssenceCheck|GambleLeaveCheck", "I_CRYSTAL_CUP")]
        [InlineData(1, "Dungeon3", "Bridge", "BridgePhilosophy|[Action]Leave", "I_OMEGA_CHARM")]
        [InlineData(3, "Dungeon2", "Campfire", "CampfireSong|CampfireStory|[Action]Leave", "I_WOLF_TOOTH")]
        [InlineData(2, "Dungeon2", "Totem", "AddCard C_WOUND|AddCard C_WOUND|SetCurrency 20|TotemCursesRemove|TotemPickCards|click DeckCard1|click DeckCard2|click DeckClose|[Action]Leave", "")]
        public void AnEventsLinksLeadToItsEndAndTheDungeonMovesOn(int next, string dungeon, string icon, string steps, string souvenir)
        {
            Console("JumpTo " + dungeon);
            Console("StartEvent " + icon);
            IGameEvent started = Data.CurrentEvent;
            Assert.True(started is IDialogEvent, icon);
            // Each step is a click, a debug command (an upper-case start and a space, such as
            // "SetCurrency 100") or a link id. A link id must be on screen before it is followed,
            // and ids such as "MarketBoothsLeft" or "[Action]Leave" have no space.
            foreach (string step in steps.Split('|'))
            {
                if (step.StartsWith("click"))
                {
                    Run(step, "wait 5");
                }
                else if (char.IsUpper(step[0]) && step.Contains(' '))
                {
                    Console(step);
                }
                else
                {
                    Assert.Contains(step, Links());
                    Run("link " + step, "wait 5");
                }
            }
            // Next is the section index the event should lead to. A non-empty souvenir is an item
            // the player must then carry.
            Assert.Equal(next, Data.CurrentLocation.SectionIndex);
            if (souvenir != "")
            {
                Assert.True(Carries(souvenir), souvenir);
            }
            if (icon == "Totem")
            {
                // 20 essence pays for one of the two curses; the totem takes it and the 15 essence.
                Assert.Equal(1, Count("C_WOUND"));
                Assert.Equal(5, Player.Currency);
            }
        }

        // The magician's second trick names the second card, not the first one's (its entries are filled in copies).
        [Fact]
        public void ASecondMagicTrickNamesItsOwnCard()
        {
            Console("JumpTo Dungeon2");
            Console("StartEvent Cards");
            Console("SetCurrency 100");
            foreach (string card in new[] { "DeckCard1", "DeckCard6" })
            {
                // The card name is read before the click, since the deck window closes afterwards.
                Run("link MagicOffers", "link MagicPickCardTransformation", "wait 30");
                string name = session.Texts()[card + "Name"];
                Run("click " + card, "click DeckClose", "wait 30", "link MagicTransformation3", "wait 30");
                Assert.Contains("where your " + name + " was", Dialog());
            }
        }

        [Theory]
        [InlineData("Cards", "MagicOffers|MagicPickCardTransformation", "Not enough essence")]
        [InlineData("Totem", "AddCard C_WOUND|TotemCursesRemove", "Your vial is too light")]
        [InlineData("Scales", "MarketBoothsLeft|MarketBoothHead|MarketOffersHead|click Item1Choose", "you do not have the")]
        public void PayingWithTooLittleEssenceIsRefusedWithTheEventsOwnMessage(string icon, string steps, string message)
        {
            Console("JumpTo Dungeon2");
            Console("StartEvent " + icon);
            Console("SetCurrency 10");
            int deck = Player.PlayerDeck.Count;
            foreach (string step in steps.Split('|'))
            {
                // Links get "link ", clicks go as they are, and an AddCard step is typed into the
                // debug console.
                Run(step.StartsWith("click") ? step : step.StartsWith("AddCard") ? "type ConsoleInput " + step : "link " + step, "wait 5");
            }
            Assert.Contains(message, Dialog());
            // A refusal keeps all 10 essence. Only the Totem row changes the deck, by the one
            // wound its AddCard step put there.
            Assert.Equal(10, Player.Currency);
            Assert.Equal(icon == "Totem" ? deck + 1 : deck, Player.PlayerDeck.Count);
        }

        [Fact]
        public void FightEventsGoOnAfterEachWonBoutAndTheArenaGivesItsBelt()
        {
            Console("JumpTo Dungeon3");
            Console("StartEvent Arena");
            Run("link Arena_FirstFight", "wait 60");
            WinFight();
            // After the first bout, the event offers the next fight and a way out.
            Assert.Equal(new[] { "Arena_SecondFight", "[Action]Leave" }, Links());
            Run("link Arena_SecondFight", "wait 60");
            WinFight();
            Run("link Arena_ThirdFight", "wait 60");
            WinFight();
            Assert.True(Carries("I_ARENA_BELT"));
            Run("link [Action]Leave", "wait 5");
            Assert.Equal(3, Data.CurrentLocation.SectionIndex);

            // Leaving the dice table in debt, refusing to pay, and winning the fight that follows.
            Console("JumpTo Dungeon2");
            Console("StartEvent Cup");
            Console("SetCurrency 0");
            // After the loan and a bet of 5, the test expects 20 essence.
            Run("link GambleFollow", "link GambleEssenceCheck", "link GambleEssenceLoanTake", "link GamblePlaceBet", "link GamblePlaceBet5");
            Assert.Equal(20, Player.Currency);
            Run("link GambleFirstCast");
            // Keeps casting as long as the link is offered.
            while (Links().Contains("GambleCast"))
            {
                Run("link GambleCast");
            }
            // Essence set to 0 so the player leaves in debt, which leads to the refuse-to-pay
            // choice.
            Console("SetCurrency 0");
            Run("link GambleLeaveCheck");
            Run("link GambleLeaveDebtWontPay", "link GambleLeaveFight", "wait 60");
            WinFight();
            Assert.Equal(new[] { "[Action]Leave" }, Links());
        }

        [Fact]
        public void TheMazeLeadsThroughItsPassagesToItsExitAndThePool()
        {
            Console("JumpTo Dungeon2");
            // The player carries every accessory the maze could give, so its accessory spot (put on the first step) is empty.
            Data.GetAvailableAccessoriesForPlayer().ForEach(i => Player.AddToInventory(i, 1));
            Console("StartEvent Maze");
            // Reads MazeEvents, a private instance field, through reflection; renaming that field
            // breaks this line.
            var spots = (Dictionary<Point, MazeEventType>)typeof(MazeEvent).GetField("MazeEvents", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Data.CurrentEvent);
            // Marks spot (2, 5) as the accessory spot.
            spots[new Point(2, 5)] = MazeEventType.Accessory;
            // The shortest way from the entry to the exit; no room of the maze holds anything on it.
            foreach (string dir in new[] { "West", "North", "East", "East", "North", "North", "North", "North", "East", "South", "South" })
            {
                Run("link MazeMove_" + dir);
            }
            // At the exit, only the exit link and the way back north are offered.
            Assert.Equal(new[] { "Maze_Exit", "MazeMove_North" }, Links());
            Run("link Maze_Exit");
            Assert.Equal(3, Data.CurrentLocation.SectionIndex);
        }

        [Fact]
        public void QuickStoriesApplyTheChoiceAndLeave()
        {
            Console("JumpTo Dungeon2");
            Run("link [Action]StartCurrentEvent", "link [Action]EnterGameMapLocation_Eggs", "wait 40");
            Console("SetCurrency 30");
            Console("StartQuickStory AMBUSH");
            Run("link [QuickStory]AMBUSH.PAY", "wait 40");
            // Paying the ambush takes all 30 essence.
            Assert.Equal(0, Player.Currency);
            Console("StartQuickStory EXHAUSTION");
            Run("link [QuickStory]EXHAUSTION.ADD_EXHAUSTION", "wait 40");
            // The exhaustion choice adds one C_LOSE_ENERGY card to the deck.
            Assert.Equal(1, Count("C_LOSE_ENERGY"));
            Run("link [Action]Leave");
            Assert.Equal(3, Data.CurrentLocation.SectionIndex);
        }

        [Fact]
        public void EachBossLeadsToTheNextChapterAndTheLastOneToTheFinaleWhichContinueShowsAgainTheEndAndTheTitle()
        {
            Console("JumpTo Dungeon1");
            Console("JumpTo 1 4 0");
            Run("link [Action]EnterFinalBoss", "wait 60");
            WinFight();
            Assert.Equal(GameChapter.Chapter2, Data.CurrentLocation.Chapter);
            Run("link Chapter2_Ali", "link [Action]StartDungeon2", "link [Action]StartCurrentEvent");
            // Choosing Chapter2_Ali is recorded in the history as TalkToAli.
            Assert.Equal(Chapter2Choice.TalkToAli, Data.History.Chapter2);
            Assert.Equal(3, Links().Count(l => l.StartsWith("[Action]EnterGameMapLocation_")));

            Console("JumpTo Dungeon3");
            Console("JumpTo 3 4 0");
            Console("AddItem I_OMEGA_CHARM");
            Run("link [Action]EnterFinalBoss", "wait 60");
            WinFight();
            Assert.Equal(GameChapter.Finale, Data.CurrentLocation.Chapter);
            // A new session over the same temp saves: Continue must resume in the Finale.
            session = Session.Start("tragic");
            Run("click ContinueButton", "wait 100");
            Assert.Equal(new[] { "Finale_OneMoreThing" }, Links());
            Run("link Finale_OneMoreThing");
            Assert.Equal(new[] { "Finale_End", "Finale_Philosophy" }, Links());
            Run("link Finale_Philosophy", "link Finale_OneMoreThing", "link Finale_End", "link [Action]EndGame", "wait 60");
            Run("click GameEndClose", "wait 30");
            // The game end leads back to the title, where the new game button is shown.
            Assert.True(session.Texts().ContainsKey("NewGameButtonLabel"));
        }
    }
}
