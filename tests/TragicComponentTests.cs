/*
 * Plays cards built from single components through a CombatManager and checks what each component
 * does to the characters, the play result or the card text. Items go through trigger, Use and
 * hand-size tests. The constructor puts a Berserker player at 40 of 50 hit points and two enemies
 * of 10 hit points, Rat and Bat, on the shared GameData instance. It records the encounter in a
 * fresh GameHistory and builds the CombatManager over that data. Each test builds a card with the
 * Card helper and plays it with PlayCard, or calls a component's Use directly. Because GameData is
 * shared, the "World" collection runs these tests one at a time, and each constructor replaces the
 * player, encounter and history.
 */
using System.Collections.Generic;
using System.Linq;
using MINELIX.Tragic.Encounter;
using MINELIX.Tragic.Model;
using MINELIX.Tragic.Model.Component;
using MINELIX.Tragic.Model.Effect;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The card and item components, as CombatManager plays their cards and TurnCompletion fires their items.
    /// </summary>
    [Collection("World")]
    public class TragicComponentTests
    {
        private readonly GameData data = GameData.GetInstance();
        private readonly EnemyEncounter encounter = new EnemyEncounter { IsTemplate = false };
        private readonly CombatManager combat;

        // A player and two enemies in a running encounter, set on the game's shared data.
        public TragicComponentTests()
        {
            data.MainPlayer = new PlayerCharacter(PlayerClass.Berserker) { Name = "Hero", MaxHitPoints = 50, HitPoints = 40 };
            encounter.Enemies.Add(new Enemy { Name = "Rat", MaxHitPoints = 10, HitPoints = 10 });
            encounter.Enemies.Add(new Enemy { Name = "Bat", MaxHitPoints = 10, HitPoints = 10 });
            data.CurrentEnemyEncounter = encounter;
            data.History = new GameHistory();
            data.History.AddNewEncounter(encounter);
            combat = new CombatManager(data);
        }

        /// <summary>
        /// The effect's name is the ID's Name and its description is empty; effects stack unless
        /// told otherwise.
        /// </summary>
        private static CharacterEffect Effect(CharacterEffectID id, bool stackable = true) =>
            new CharacterEffect(id, id.Name, string.Empty) { IsStackable = stackable };

        private static PlayerCard Card(TargetType targets, params IComponent[] components)
        {
            var card = new PlayerCard { ID = "TEST", Name = "Test", Targets = targets, Classification = CardType.Effect };
            card.Components.AddRange(components);
            return card;
        }

        [Fact]
        public void ApplyEffectStacksOnTheTargetAndFiresWoundItems()
        {
            var wound = Effect(CharacterEffectID.PhysicalDamageOverTime);
            // Amount 2 per play: two plays on Bat should leave 4 applications.
            var card = Card(TargetType.SingleOpponent, new ApplyEffect { Effect = wound, Amount = 2 });
            // The ring gives 1 energy on each EnemyDebuffWound trigger; starting from 0 energy,
            // two wounding plays give 2.
            data.MainPlayer.Items[ItemSlot.Finger] = new Item { Slot = ItemSlot.Finger, Name = "Ring", Components = { new AddEnergy(1) { Trigger = ComponentTrigger.EnemyDebuffWound } } };
            encounter.CurrentEnergy = 0;
            var (rat, bat) = (encounter.Enemies[0], encounter.Enemies[1]);

            combat.PlayCard(encounter, card, bat);
            var result = combat.PlayCard(encounter, card, bat);

            Assert.Equal(4, bat.Effects[wound.ID].ApplicationCount);
            Assert.Empty(rat.Effects);
            // The result belongs to the second play only, so it reports 2 applications, not 4.
            Assert.Equal(2, result.EffectResult.EffectsApplied[bat][wound.ID]);
            Assert.Equal(2, encounter.CurrentEnergy);
        }

        [Fact]
        public void ApplyEffectIsCounteredByTheEnemysCounterEffect()
        {
            var sleep = Effect(CharacterEffectID.Sleep);
            var rat = encounter.Enemies[0];
            // The test expects the counter to stop the sleep and be used up, which leaves the rat
            // with no effects at all.
            rat.Effects[CharacterEffectID.CounterEffect] = Effect(CharacterEffectID.CounterEffect);

            var result = combat.PlayCard(encounter, Card(TargetType.SingleOpponent, new ApplyEffect { Effect = sleep }), rat);

            Assert.Empty(rat.Effects);
            Assert.Empty(result.EffectResult.EffectsApplied);
        }

        [Fact]
        public void ApplyEffectReachesAllEnemiesARandomOneOrThePlayer()
        {
            // Not stackable, so each enemy holds exactly 1 application.
            var sleep = Effect(CharacterEffectID.Sleep, stackable: false);
            combat.PlayCard(encounter, Card(TargetType.AllOpponents, new ApplyEffect { Effect = sleep, AppliesTo = TargetType.AllOpponents }), encounter.Enemies[0]);
            Assert.All(encounter.Enemies, e => Assert.Equal(1, e.Effects[sleep.ID].ApplicationCount));

            var power = Effect(CharacterEffectID.IncreasePhysicalDealt);
            // A randomly chosen target: exactly one of the two enemies gets the effect, whatever
            // target is passed.
            combat.PlayCard(encounter, Card(TargetType.SingleOpponent, new ApplyEffect { Effect = power, IsTargetRandomlySelected = true }), encounter.Enemies[0]);
            Assert.Single(encounter.Enemies, e => e.Effects.ContainsKey(power.ID));

            // Sleep is not stackable here, so two plays of Amount 3 leave 3 applications, not 6.
            var self = Card(TargetType.Self, new ApplyEffect { Effect = sleep, Amount = 3, AppliesTo = TargetType.Self });
            combat.PlayCard(encounter, self, data.MainPlayer);
            combat.PlayCard(encounter, self, data.MainPlayer);
            Assert.Equal(3, data.MainPlayer.Effects[sleep.ID].ApplicationCount);
        }

        [Fact]
        public void ArmorUsePlaysTheArmorsComponentsRepeatTimes()
        {
            // Defense 3 on the armor, used through ArmorUse with Repeat 2, gives 3 × 2 = 6
            // physical defense.
            data.MainPlayer.Items[ItemSlot.Armor] = new Item { Slot = ItemSlot.Armor, Name = "Plate", Components = { new Defense(3, DamageType.Physical) { Trigger = ComponentTrigger.Use } } };
            var armorUse = new ArmorUse { Repeat = 2 };

            combat.PlayCard(encounter, Card(TargetType.Self, armorUse), data.MainPlayer);

            Assert.Equal(6, data.MainPlayer.PhysicalDefense);
        }

        // The even/odd panel and the character sheet look for an item's EvenOdd with a deep search.
        [Fact]
        public void AnItemsOwnEvenOddIsFoundByADeepSearch()
        {
            var item = new Item { Components = { new EvenOdd { Trigger = ComponentTrigger.StartOfTurn } } };
            // The true argument asks for the deep search.
            Assert.True(item.HasComponent<EvenOdd>(true));
        }

        [Fact]
        public void DefenseOfBothTypesFillsBothAmountsInTheCardText()
        {
            // DamageType.Both fills both the {PhysicalDefense} and {ArcaneDefense} placeholders
            // with the same amount, 4.
            var card = Card(TargetType.Self, new Defense(4, DamageType.Both));
            card.EffectDescription = "Gain {PhysicalDefense} physical and {ArcaneDefense} arcane defense";

            Assert.Equal("Gain 4 physical and 4 arcane defense", card.EffectDescription);
        }

        [Fact]
        public void UseWithoutACardReportsTheWeaponsHitsAndARandomTargetIsNamed()
        {
            // A turn is opened in the encounter history before the play.
            data.History.CurrentEncounterHistory.CreateNextTurn();
            var random = Card(TargetType.SingleOpponent, new DirectDamage(1, DamageType.Arcane) { Repeat = 2, IsTargetRandomlySelected = true });
            // No target is given; two random hits of 1 leave the chosen enemy at 10 − 2 = 8, which
            // is how the test finds its name.
            var result = combat.PlayCard(encounter, random, null);
            Assert.Contains($"You attack the {encounter.Enemies.Single(e => e.HitPoints == 8).Name} 2 times:", result.Narratives);

            var rat = encounter.Enemies[0];
            // Two hits of 3 physical damage make the 6 in the narrative.
            data.MainPlayer.Items[ItemSlot.Weapon] = new Item { Slot = ItemSlot.Weapon, Name = "Daggers", Components = { new DirectDamage(3, DamageType.Physical) { Trigger = ComponentTrigger.Use, Repeat = 2 } } };
            var narrative = new WeaponUse().Use(encounter, rat).Narrative;
            Assert.Contains("You attack the Rat 2 times:", narrative);
            Assert.Contains("You deal 6 damage to the Rat.", narrative);
        }

        [Fact]
        public void CustomComponentsPlayWithoutACardOrADeckCopy()
        {
            data.History.CurrentEncounterHistory.CreateNextTurn();
            data.MainPlayer.PhysicalDefense = 6;
            // Played without a card: NormalizeDefense is expected to raise arcane defense to the
            // physical value of 6.
            new CustomComponent { ID = "NormalizeDefense" }.Use(encounter, data.MainPlayer);
            Assert.Equal(6, data.MainPlayer.ArcaneDefense);

            var card = Card(TargetType.SingleOpponent, new DirectDamage(2, DamageType.Physical), new CustomComponent { ID = "AttackPermanentIncrease", Amount = 3 });
            card.ClassRestrictions.Add(PlayerClass.Berserker);
            // The card's own DirectDamage rises from 2 to 2 + 3 = 5 after the play.
            combat.PlayCard(encounter, card, encounter.Enemies[0]);
            Assert.Equal(5, card.GetComponent<DirectDamage>().Amount);
        }

        [Fact]
        public void AddMaxHitPointsRaisesMaximumAndCurrentHitPoints()
        {
            // Both values rise by 5: maximum 50 → 55 and current 40 → 45.
            var result = combat.PlayCard(encounter, Card(TargetType.Self, new AddMaxHitPoints { Amount = 5 }), data.MainPlayer);

            Assert.Equal((55, 45), (data.MainPlayer.MaxHitPoints, data.MainPlayer.HitPoints));
            Assert.True(result.IsCharacterSheetUpdateRequired);
        }

        [Fact]
        public void ChangeHandCountOnAnItemChangesTheHandDrawnEachTurn()
        {
            data.MainPlayer.Items[ItemSlot.Neck] = new Item { Slot = ItemSlot.Neck, Name = "Amulet", Components = { new ChangeHandCount { Amount = 2, Trigger = ComponentTrigger.StartOfMatch } } };
            for (int i = 0; i < 12; i++)
            {
                // Twelve cards, enough to fill the larger hand.
                encounter.DrawDeck.AddTop(new PlayerCard { ID = "C" + i, Name = "C" + i });
            }

            combat.TurnManager.StartTurn(encounter, combat);

            // Seven cards drawn with the amulet's +2 means a hand of 5 without it.
            Assert.Equal(7, encounter.Hand.Count);
        }
    }
}
