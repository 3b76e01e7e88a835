/*
 * Plays Tragic fights through the host's screen and checks both the panels' texts and the game
 * data behind them. Each test gets its own session from the constructor, then calls Fight, which
 * opens the debug console with a key chord, jumps to Dungeon1, starts the named encounter and
 * waits for the panels to be built. Hand and Last put a card into the hand through the console and
 * find its panel name and object, and the test then drags, clicks or hovers with Run and reads the
 * result with Text or the session's texts. Encounter is read from Data on every use, so it is null
 * once a fight has ended.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Host;
using MINELIX.Tragic.Controller;
using MINELIX.Tragic.Encounter;
using MINELIX.Tragic.IO;
using MINELIX.Tragic.Model;
using MINELIX.Tragic.Model.Effect;
using MINELIX.Tragic.Model.Events;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Tragic's fights, played from the screen the start builds: the debug console (Ctrl+Shift) makes the
    /// debug Mage (70 hit points, 3 physical and arcane defense from a Guard) and starts a chosen encounter in the
    /// first dungeon; cards are dragged from the hand onto the character panels. The saves go to a temp folder.
    /// </summary>
    [Collection("World")]
    public class TragicFightTests : TragicScreen
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test starts its own "tragic" session
        /// and no screen state carries over between tests.
        /// </summary>
        public TragicFightTests()
        {
            session = Session.Start("tragic");
        }

        /// <summary>
        /// Read on every access rather than stored, so it follows whichever encounter is current
        /// and is null once the fight is won or lost.
        /// </summary>
        static EnemyEncounter Encounter { get { return Data.CurrentEnemyEncounter; } }

        /// <summary>
        /// Every fight test starts here, and the order matters: the console must be open before its
        /// commands run, and the wait lets the encounter's panels exist before any drag or hover
        /// names them.
        /// </summary>
        void Fight(string encounterID)
        {
            Run("key LeftControl LeftShift");
            Console("JumpTo Dungeon1", "StartEncounter " + encounterID);
            Run("wait 60");
        }

        // Puts a new card of the ID into the hand and gives the name of its panel.
        string Hand(string cardID)
        {
            Console("AddCard " + cardID + " hand");
            // The panel name comes from the hand's size after the add, so it relies on the new
            // card landing last: with five cards dealt, the added card makes six and its panel is
            // "Card6".
            return "Card" + Encounter.Hand.Cards.Count;
        }

        /// <summary>
        /// Takes the last card with the ID, because the dealt hand may already hold an earlier
        /// copy; the cast throws if the card is not a PlayerCard.
        /// </summary>
        PlayerCard Last(string cardID) { return (PlayerCard)Encounter.Hand.Cards.Last(c => c.ID == cardID); }

        [Fact]
        public void AnAttackCardDraggedOntoAnEnemyBreaksItsDefenseThenHurtsIt()
        {
            Fight("LONE_GOBLIN");
            Enemy goblin = Encounter.Enemies[0];
            // With the goblin's physical defense set to 4, the stab's blocked and taken parts can
            // be checked separately.
            Console("SetEnemyDefense 4 physical");
            string name = Hand("SH_QUICK_STAB");
            PlayerCard stab = Last("SH_QUICK_STAB");

            // Trace: 4 of the stab's damage is absorbed by the defense, which drops to 0, and the
            // remaining 2 come off the hit points; the card costs 1 of the 3 energy, so the energy
            // reads "2/3".
            Run("drag " + name + " Enemy1", "wait 120");
            Assert.Equal(0, goblin.PhysicalDefense);
            Assert.Equal(goblin.MaxHitPoints - 2, goblin.HitPoints);
            Assert.Equal($"{goblin.HitPoints}/{goblin.MaxHitPoints}", Text("Enemy1HitPoints"));
            Assert.Equal("2/3", Text("Energy"));
            Assert.Contains(stab, Encounter.DiscardDeck.Cards);
            Assert.DoesNotContain(stab, Encounter.Hand.Cards);
            // The narrative of the play appears on the Sister1 panel.
            Assert.Equal("You deal 2 damage to the Goblin, its defense blocking 4.", Text("Sister1"));
        }

        // The other panel takes a killed enemy's place: the host prints it under its new name and the last name as hidden.
        [Fact]
        public void WhenAnEnemyDiesTheScreenReportHidesTheNameTheOtherPanelLeaves()
        {
            Fight("RATS");
            Console("EnemyHealth1");
            string stab = Hand("SH_QUICK_STAB");
            // The drag's report and the wait's report are joined so that lines printed while the
            // kill settles are caught as well as those from the drag itself.
            List<string> report = session.Feed("drag " + stab + " Enemy1").Concat(session.Feed("wait 120")).ToList();
            Assert.Contains("Enemy2Name (hidden)", report);
            // The surviving enemy is now the only one and shows under the Enemy1 panel with 1 hit
            // point.
            Assert.Contains($"Enemy1HitPoints: 1/{Encounter.Enemies.Single().MaxHitPoints}", report);
        }

        // A Vengeful skeleton that lies dead awaiting its revival does not see its ally die.
        [Fact]
        public void OnlyALivingVengefulEnemyGrowsStrongerWhenAnAllyDies()
        {
            Fight("RATS");
            Console("AddEnemy RISEN_SKELETON", "ApplyEffect MOB_PROTECTIVE 2 RISEN_SKELETON", "EnemyHealth1");
            // Index 2 because the added skeleton comes after the encounter's two rats, which is
            // also why its panel is Enemy3.
            Enemy skeleton = Encounter.Enemies[2];
            // The skeleton is killed first so that it lies dead, still in the enemy list, when the
            // rat on Enemy1 dies next.
            Run("drag " + Hand("SH_QUICK_STAB") + " Enemy3", "wait 120");
            Run("drag " + Hand("SH_QUICK_STAB") + " Enemy1", "wait 120");
            Assert.Equal(0, skeleton.HitPoints);
            Assert.False(skeleton.Effects.ContainsKey(CharacterEffectID.IncreasePhysicalDealt));
        }

        // The event an item's damage-taken trigger raises names who dealt the arcane damage and who took it.
        [Fact]
        public void AnArcaneHitOnThePlayerSetsOffTheirItemWithTheAttackerAsSource()
        {
            Fight("LONE_GOBLIN");
            Console("AddItem BA_RAGE_BAND");
            Enemy goblin = Encounter.Enemies[0];
            var events = new TriggeredEventCollection();
            // Calls the damage code directly, with the goblin as attacker and the player as
            // target, so the single event raised by the Rage Band can be inspected for its source
            // and target.
            new Attacks(Data).ApplyArcaneDamage(10, Data.MainPlayer, new AttackResultDamage(Data.MainPlayer), goblin, events);
            Assert.Same(goblin, events.Events.Single().CharacterSource);
            Assert.Same(Data.MainPlayer, events.Events.Single().CharacterTarget);

            // A wound's damage has no attacker: at the end of the turn the dialog names none.
            Console("ApplyEffect PHYSICAL_DOT 3 player");
            // The wound deals its damage when the turn ends; any Sister panel may hold the line,
            // so all texts are searched.
            Run("click EndTurnButton", "wait 100");
            Assert.Contains(session.Texts(), t => t.Key.StartsWith("Sister") && t.Value.StartsWith("The damage to you triggers an effect on your Rage Band."));
        }

        [Fact]
        public void SelfAndNoTargetCardsPlayWithoutAnEnemyAndBurnCardsGoToTheBurnPile()
        {
            Fight("LONE_GOBLIN");
            // A Self card is played by dropping it on the Player panel; the armor shows 3 physical
            // defense and the card costs 1 energy.
            Run("drag " + Hand("ARMOR") + " Player", "wait 120");
            Assert.Equal("3", Text("PlayerPhysical"));
            Assert.Equal("2/3", Text("Energy"));

            // The coin is looked up in the pool only for its ID; it is dropped on the
            // EncounterPanel because it needs no target.
            PlayerCard coin = (PlayerCard)Data.PlayerCardPool["SH_LUCKY_COIN"];
            Run("drag " + Hand(coin.ID) + " EncounterPanel", "wait 120");
            Assert.Equal(3, Data.MainPlayer.Currency);
            Assert.Equal(coin.ID, Encounter.DestroyedCards.Cards.Single().ID);
            // The coin burns into the destroyed pile, so the discard holds only the armor card
            // played before it.
            Assert.Equal(1, Encounter.DiscardDeck.Count);
        }

        [Fact]
        public void EndingTheTurnRunsEachEnemysShownActionTicksEffectsAndDealsANewHand()
        {
            // Two kobold shamans (attack, block all, add a curse card) and a snake charmer (attack, strengthen all, summon).
            Fight("KOBOLD_PAIR");
            Console("AddEnemy SNAKE_CHARMER", "ApplyEffect PHYSICAL_DOT 3 player");
            // The snake charmer's shown intent is an attack of 5.
            Assert.Equal("5", Text("Enemy3IntentValue"));

            Run("click EndTurnButton", "wait 400");
            // Trace: the two shamans and the charmer each hit for 5 and the wound ticks for 3,
            // giving 70 - 15 - 3 = 52.
            Assert.Equal(70 - 5 - 5 - 5 - 3, Data.MainPlayer.HitPoints);
            // The wound's count drops from 3 to 2 after it ticks.
            Assert.Equal(2, Data.MainPlayer.Effects[CharacterEffectID.PhysicalDamageOverTime].ApplicationCount);
            // The next turn deals a fresh hand of five and refills the energy to 3.
            Assert.Equal(5, Encounter.Hand.Count);
            Assert.Equal("3/3", Text("Energy"));
            Assert.Equal("4", Text("Enemy1IntentValue"));

            Run("click EndTurnButton", "wait 400");
            // On the second turn every enemy ends up with 4 arcane defense.
            Assert.All(Encounter.Enemies, e => Assert.Equal(4, e.ArcaneDefense));
            Assert.Contains(session.Texts(), t => t.Key.StartsWith("Sister") && t.Value.Contains("The Snake Charmer gains 1 Strength."));

            Run("click EndTurnButton", "wait 400");
            // On the third turn the shamans add one Off Guard curse each, and these land in the
            // discard pile.
            Assert.Equal(2, Encounter.DiscardDeck.Cards.Count(c => c.ID == "C_OFF_GUARD"));
            Assert.Equal("Snake", Text("Enemy4Name"));
            Assert.Equal(4, Encounter.Enemies.Count);
            // Over three turns the wound ticks 3, 2 and 1, and only the first turn's three attacks
            // of 5 land: 70 - 15 - 3 - 2 - 1 = 49.
            Assert.Equal(70 - 15 - 3 - 2 - 1, Data.MainPlayer.HitPoints);
        }

        [Fact]
        public void WinningABossFightGivesACardRewardAnAccessoryAndEssence()
        {
            Fight("BROODMOTHER");
            int deck = Data.MainPlayer.PlayerDeck.Count;
            Console("EnemyHealth1");
            Run("drag " + Hand("SH_METEOR") + " Enemy1", "wait 400");
            Assert.Equal("Choose a Card as a Reward", Text("DeckHeader"));
            // Counts the reward card panels by the pattern of their name keys, so the number of
            // offered cards must equal the game's CardChoicesCount.
            Assert.Equal(Data.CardChoicesCount, session.Texts().Keys.Count(k => Regex.IsMatch(k, @"^DeckCard\d+Name$")));
            string card = Text("DeckCard2Name");

            Run("click DeckCard2", "click DeckClose", "wait 100");
            // The deck size is taken before the fight, and after the pick it has grown by two,
            // with the picked card at its front.
            Assert.Equal(deck + 2, Data.MainPlayer.PlayerDeck.Count);
            Assert.Equal(card, Data.MainPlayer.PlayerDeck.Cards[0].Name);
            Assert.Equal("Choose an Accessory as a Reward", Text("ItemChoiceHeader"));
            string item = Text("Item3Name");

            Run("click Item3Choose", "wait 100");
            Assert.Contains(Data.MainPlayer.Items.Values, i => i != null && i.Name == item);
            // The essence gained from the boss falls between 9 and 17, and the vial's tooltip
            // shows that amount as a percentage.
            Assert.InRange(Data.MainPlayer.Currency, 9, 17);
            Run("hover Vial");
            Assert.Equal($"The vial is {Data.MainPlayer.Currency}% full", Text("TooltipMessage"));
            // After the win the current encounter is cleared and the dungeon's first-win dialog,
            // read from the Dungeon1 dialog file, fills Sister1.
            Assert.Null(Encounter);
            Assert.Equal(DialogIO.ReadDialogSequence("Dungeon1").Entries["Dungeon_FirstWin"].Text, Text("Sister1"));
        }

        // An item set off by the last enemy's death tells so before the win dialog, which keeps its way on.
        [Fact]
        public void AWinThatSetsOffAnItemKeepsTheWinDialogsChoice()
        {
            Fight("LONE_GOBLIN");
            Console("AddItem BA_WAR_TORC", "EnemyHealth1");
            // The meteor kills the goblin left at low health, the first reward card is taken, and
            // the deck dialog is closed before the win dialog is read.
            Run("drag " + Hand("SH_METEOR") + " Enemy1", "wait 400", "click DeckCard1", "click DeckClose", "wait 200");
            Assert.Contains("[Action]StartEncounter", Text("Choice1"));
        }

        // Killed by the goblin, by hit points gone before the turn ends, by an ensorcelling at its end, by a reflection at the next one's start.
        [Theory]
        [InlineData("SetHealth 1")]
        [InlineData("SetHealth 0")]
        [InlineData("ApplyEffect ARCANE_DOT 10 player", "SetHealth 5", "SetDefense 100 physical")]
        [InlineData("AddItem A_EMBER_RING", "ApplyEffect REFLECTION 10 GOBLIN", "SetHealth 5", "SetDefense 100")]
        public void LosingAFightShowsTheDefeatDialogWhoseRestoreComesBackStronger(params string[] death)
        {
            // Each death setup is run through the console before the turn ends, so the loss comes
            // at the end of the turn or at the start of the next one.
            Fight("LONE_GOBLIN");
            Console(death);
            Run("click EndTurnButton", "wait 600");
            Assert.Null(Encounter);
            Assert.Contains("<link=Defeat_RestoreGame>", Text("Choice1"));

            Run("link Defeat_RestoreGame");
            Assert.Contains("<link=[Action]RestoreLatest>", Text("Choice1"));
            Assert.Contains("<link=[Action]RestoreChapter1>", Text("Choice2"));
            Assert.Contains("<link=[Action]EndGame>", Text("Choice3"));

            // Restoring the latest save counts a second attempt and brings the Mage back with 80
            // hit points instead of 70.
            Run("link [Action]RestoreLatest", "wait 60");
            Assert.Equal(2, Data.AttemptCount);
            Assert.Equal(80, Data.MainPlayer.HitPoints);
            Assert.Equal("80/80", Text("PlayerHitPoints"));
            Assert.Contains("<link=[Action]StartEncounter>", Text("Choice1"));
        }

        [Fact]
        public void ThePilesDeckSheetAndTooltipsShowWhatTheFightHolds()
        {
            Fight("LONE_GOBLIN");
            Console("ViewDeck draw");
            Assert.Equal("View Deck", Text("DeckHeader"));
            // The deck view lists the draw pile in order, and Text returns null for the panel one
            // past the pile's last card.
            Assert.Equal(Encounter.DrawDeck.Cards[0].Name, Text("DeckCard1Name"));
            Assert.Null(Text("DeckCard" + (Encounter.DrawDeck.Count + 1) + "Name"));
            Run("hover DeckCard1Name");
            Assert.Equal($"<style=TooltipHeader>{Encounter.DrawDeck.Cards[0].Name}</style>", Text("TooltipTitle"));
            Run("click DeckClose");
            Console("ViewDeck player");
            // The player's deck view has at least ten card panels.
            Assert.NotNull(Text("DeckCard10Name"));
            Run("click DeckClose");
            // Closing the dialog removes its header text.
            Assert.Null(Text("DeckHeader"));

            Assert.Equal("Mage", Text("SheetClass"));
            Assert.StartsWith("Armor BASE_ARMOR | Weapon M_WEAPON_1", Text("gear"));
            Run("hover WeaponSlot");
            Assert.Equal($"<style=TooltipHeader>{Data.MainPlayer.Items[ItemSlot.Weapon].Name}</style>", Text("TooltipTitle"));
            Run("hover Vial");
            Assert.Equal("The vial is empty.", Text("TooltipMessage"));
            Run("hover Card1Name");
            Assert.Equal($"<style=TooltipHeader>{Encounter.Hand.Cards[0].Name}</style>", Text("TooltipTitle"));
            Run("hover Enemy1Intent");
            Assert.Equal($"<style=TooltipHeader>{Encounter.Enemies[0].CurrentAction.Title}</style>", Text("TooltipTitle"));
            Run("hover DiscardPile");
            // At the start of the fight nothing has been discarded, so the pile's tooltip says it
            // is empty.
            Assert.Equal("No cards in the Discard Pile", Text("TooltipMessage"));
        }

        [Fact]
        public void ACardOnTheWrongTargetOrBeyondTheEnergyLeftStaysInTheHand()
        {
            Fight("LONE_GOBLIN");
            string name = Hand("WEAPON");
            PlayerCard strike = Last("WEAPON");
            // A weapon card dropped on the Player is refused as the wrong target, and with the
            // energy then set to 0 it is refused on the goblin as well.
            Run("drag " + name + " Player", "wait 60");
            Console("SetEnergy 0");
            Run("drag " + name + " Enemy1", "wait 60");
            Assert.Contains(strike, Encounter.Hand.Cards);
            Assert.Equal(Encounter.Enemies[0].MaxHitPoints, Encounter.Enemies[0].HitPoints);
            // Neither play went through, so the card is still in hand, the goblin is unhurt and
            // the discard pile stays empty.
            Assert.Equal(0, Encounter.DiscardDeck.Count);
        }

        [Fact]
        public void ACardTargetsWhatItsTargetTypeSays()
        {
            Fight("LONE_GOBLIN");
            // The rules are checked on the running controller's combat manager, without any drag.
            CombatManager combat = GameControllerScript.GetInstance().encounterController.CombatManager;
            PlayerCard noTarget = Data.PlayerCardPool["SH_INSIGHT"], self = Data.PlayerCardPool["ARMOR"];
            PlayerCard all = Data.PlayerCardPool["SH_METEOR"];
            Enemy goblin = Encounter.Enemies[0];
            // A no-target card accepts only null, a Self card only the player, and the meteor only
            // a living enemy.
            Assert.True(combat.IsValidTargetForCard(noTarget, null));
            Assert.False(combat.IsValidTargetForCard(noTarget, goblin));
            Assert.True(combat.IsValidTargetForCard(self, Data.MainPlayer));
            Assert.False(combat.IsValidTargetForCard(self, goblin));
            Assert.True(combat.IsValidTargetForCard(all, goblin));
            Assert.False(combat.IsValidTargetForCard(all, null));

            // A Protected effect made from the pool's template makes the goblin an invalid target.
            goblin.Effects[CharacterEffectID.Protected] = Data.CharacterEffectPool[CharacterEffectID.Protected].CreateFromTemplate();
            Assert.False(combat.IsValidTargetForCard(all, goblin));
            // The effects are cleared first so that only the zero hit points decide the last
            // check.
            goblin.Effects.Clear();
            goblin.HitPoints = 0;
            Assert.False(combat.IsValidTargetForCard(all, goblin));
        }

        [Fact]
        public void ARewardPickKeepsAtMostTheAllowedCardsAndAViewOnlyDisplayKeepsNone()
        {
            Fight("LONE_GOBLIN");
            DeckDisplayControllerScript display = GameControllerScript.GetInstance().deckDisplayController;
            List<PlayerCard> cards = Encounter.Hand.Cards.Cast<PlayerCard>().ToList();
            // The dialog is a coroutine and runs on the display's own object; the one-frame wait
            // lets it draw its panels.
            display.StartCoroutine(display.ShowDialog(cards, "Pick", 1, 1));
            Run("wait 1");
            Assert.Equal("Select Card", Text("DeckCloseLabel"));
            // The close button is disabled until a card has been chosen, and its label says so.
            Assert.False(GameObject.Find("DeckClose").GetComponent<UnityEngine.UI.Button>().interactable);
            Run("click DeckCard1", "click DeckCard2");
            // With one pick allowed, clicking a second card replaces the first instead of adding
            // to it.
            Assert.Same(cards[1], display.SelectedCards.Single());
            Run("click DeckCard2");
            // Clicking the selected card again removes it from the selection.
            Assert.Empty(display.SelectedCards);
            // A card is picked and the dialog closed so the following view-only dialog starts from
            // nothing selected.
            Run("click DeckCard3", "click DeckClose");

            Console("ViewDeck draw");
            Run("click DeckCard1");
            // A view-only deck dialog ignores clicks on cards and only offers to close.
            Assert.Empty(display.SelectedCards);
            Assert.Equal("Close", Text("DeckCloseLabel"));
        }
    }
}
