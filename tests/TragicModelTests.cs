/*
 * Runs Tragic's rules on the shipped configuration without the screen. ReadConfiguration calls
 * GameControllerScript's private loader through reflection; NewGame reads the configuration once
 * if the pools are empty, then resets the GameData singleton and builds a berserker with a
 * ten-card deck. StartFight picks an unused chapter-one encounter and starts its first turn,
 * EndTurn steps through the turn's phases in the order the encounter controller uses, and the
 * tests then call the combat manager, the attacks and the effects directly. GameData is global,
 * which is why the class shares the "World" collection with the fight tests, so xUnit does not run
 * the two in parallel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MINELIX.Tragic.Controller;
using MINELIX.Tragic.Encounter;
using MINELIX.Tragic.IO;
using MINELIX.Tragic.Model;
using MINELIX.Tragic.Model.Component;
using MINELIX.Tragic.Model.Effect;
using MINELIX.Tragic.Model.Events;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Tragic's rules: the configuration, the dungeon map and a fight, on the shipped data.
    /// </summary>
    [Collection("World")]
    public class TragicModelTests
    {
        // Reads the configuration with GameControllerScript's own ReadConfigurationData, as its Start does.
        private static void ReadConfiguration(GameData data)
        {
            // The scene is reset on both sides of the read so that it starts from an empty scene
            // and does not leave the controller made here behind.
            SceneRunner.Reset();
            // The group list is emptied first, so it holds only the groups this read adds.
            data.EncounterGroups.Clear();
            var controller = new GameObject("GameController").AddComponent<GameControllerScript>();
            // The loader is private and takes no arguments, so it is found with NonPublic and
            // Instance flags and invoked with null; a failure inside it surfaces wrapped in a
            // TargetInvocationException.
            typeof(GameControllerScript).GetMethod("ReadConfigurationData", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(controller, null);
            SceneRunner.Reset();
        }

        // A new game with a berserker as NewGameControllerScript makes one: gear, hit points, starting deck.
        private static GameData NewGame()
        {
            var data = GameData.GetInstance();
            // The configuration is read only when a pool is empty, so the read happens once unless
            // a test has emptied a pool.
            if (data.PlayerCardPool.Count == 0 || data.EncounterGroups.Count == 0)
            {
                ReadConfiguration(data);
            }

            // The pools are read again right after the reset, so the code relies on them outliving
            // ResetInstance while the player and the fight state are rebuilt.
            GameData.ResetInstance();
            data = GameData.GetInstance();
            var player = data.MainPlayer;
            player.Equip(data.ItemPool["BASE_ARMOR"]);
            player.Equip(data.ItemPool["B_WEAPON_1"]);
            player.MaxHitPoints = player.HitPoints = 80;
            // Five WEAPON, four ARMOR and one POLARITY make the ten-card deck that later tests
            // count on; each card gets a fresh UniqueID, which RemoveFromDeck matches on.
            foreach (var id in Enumerable.Repeat("WEAPON", 5).Concat(Enumerable.Repeat("ARMOR", 4)).Append("POLARITY"))
            {
                player.PlayerDeck.AddBottom(new PlayerCard(data.PlayerCardPool[id]) { UniqueID = Guid.NewGuid() });
            }

            return data;
        }

        // A fight in chapter 1, started as GameControllerScript.StartEnemyEncounter and EncounterControllerScript.StartTurn do.
        private static (GameData, EnemyEncounter, CombatManager) StartFight()
        {
            var data = NewGame();
            data.CurrentLocation = new GameLocation(GameChapter.Chapter1, DungeonSection.First);
            // The encounter is marked used before it is set up, and setting it up is what fills
            // CurrentEnemyEncounter, which the turn start below reads.
            var template = data.GetEncounterGroup(data.CurrentLocation).SelectUnusedEncounter(false);
            template.IsUsed = true;
            template.SetupEncounter();
            var combat = new CombatManager(data);
            combat.TurnManager.StartTurn(data.CurrentEnemyEncounter, combat);
            return (data, data.CurrentEnemyEncounter, combat);
        }

        // EncounterControllerScript.EndTurn: the player's and enemies' phases, each enemy's action, then the clean-up.
        private static void EndTurn(EnemyEncounter encounter, CombatManager combat)
        {
            // One event collection is shared by the phases, so events raised in one phase can be
            // handled by the later ones.
            var events = new TriggeredEventCollection();
            var turn = combat.TurnManager;
            encounter.CurrentPhase = EnemyEncounterPhase.EnemyTurn;
            turn.EndTurnPlayerPreActionPhase(encounter, events);
            turn.EndTurnEnemyPreActionPhase(encounter, events);
            // Enemies lying dead with a Revive effect take no action; the list is copied because
            // actions can add and remove enemies while the loop runs.
            foreach (var enemy in encounter.Enemies.Where(e => !e.Effects.ContainsKey(CharacterEffectID.Revive)).ToList())
            {
                var result = turn.EndTurnActionPhase(encounter, enemy);
                // Removals and summons are applied after each enemy's action, so the next enemy
                // acts on the updated list.
                result.EnemiesToRemove.ForEach(e => encounter.Enemies.Remove(e));
                encounter.Enemies.AddRange(result.EnemiesToAdd);
            }

            // The clean-up gets a result with no enemy, since it runs after all the enemies have
            // acted.
            turn.EndTurnPostActionPhase(encounter, new EnemyActionResult(null), events);
        }

        // What an enemy action may change: each character's hit points, defenses and effects, the piles and the energy.
        private static string Fight(EnemyEncounter encounter, Character player)
        {
            // Builds a snapshot string for before-and-after comparison: for each character "hit
            // points/physical/arcane/" followed by effect names with their counts, then
            // "|draw/discard/hand/destroyed/energy"; for example "80/0/0/;1/0/0/|5/0/5/0/3".
            string Of(Character c) => $"{c.HitPoints}/{c.PhysicalDefense}/{c.ArcaneDefense}/" + string.Join(",", c.Effects.Select(e => e.Key.Name + e.Value.ApplicationCount));
            return string.Join(";", new[] { player }.Concat(encounter.Enemies).Select(Of))
                + $"|{encounter.DrawDeck.Count}/{encounter.DiscardDeck.Count}/{encounter.Hand.Count}/{encounter.DestroyedCards.Count}/{encounter.CurrentEnergy}";
        }

        private static PlayerCard InHand(EnemyEncounter encounter, string id)
        {
            // A new instance is made from the pool's template and put on top of the hand; the cast
            // gives back a PlayerCard for the callers.
            var card = GameData.GetInstance().PlayerCardPool[id].CreateFromTemplate();
            encounter.Hand.AddTop(card);
            return (PlayerCard)card;
        }

        [Fact]
        public void ReadingTheConfigurationFillsEveryPool()
        {
            var data = GameData.GetInstance();
            ReadConfiguration(data);

            Assert.NotEmpty(data.CharacterEffectPool);
            Assert.Contains("B_WEAPON_1", data.ItemPool.Keys);
            Assert.Contains("WEAPON", data.PlayerCardPool.Keys);
            Assert.Contains("TUTORIAL_DRAGON_WHELP", data.EnemyPool.Keys);
            Assert.Contains("THREE_SKELETONS", data.EncounterPool.Keys);
            Assert.Contains(data.EncounterGroups, g => g.Location.Chapter == GameChapter.Tutorial);
            Assert.All(data.EncounterPool.Values, e => Assert.NotEmpty(e.Enemies));

            // The parts of a card's compound and even/odd components take the card's defaults, as its other components do.
            var bash = (CompoundComponent)data.PlayerCardPool["B_SHIELD_BASH"].Components[0];
            var gambit = (EvenOdd)data.PlayerCardPool["R_GAMBIT"].Components[0];
            Assert.All(bash.Left.Concat(bash.Right).Concat(gambit.Odd), c => Assert.Equal(ComponentTrigger.CardPlay, ((IUseableComponent)c).Trigger));
            Assert.Equal(TargetType.SingleOpponent, ((IUseableComponent)gambit.Odd[0]).AppliesTo);
        }

        [Fact]
        public void ABadEntryIsRefusedWithTheCodesMessage()
        {
            NewGame();
            // Json.NET accepts the single-quoted, unquoted-key JSON, so a small card can be
            // written inline with only its component varying.
            string Card(string component) =>
                "{ID:'X_BAD',Name:'Bad',Cost:1,Rarity:'Normal',Targets:'Self',Classification:'Effect',Components:[" + component + "]}";

            // Both failures come from ConvertToCard, not from the JSON read, and each message
            // names the card's ID.
            var unknown = Assert.Throws<Exception>(() => JsonConvert.DeserializeObject<CardJson>(Card("{Type:'Teleport'}")).ConvertToCard());
            Assert.Equal("Unknown card component type 'Teleport' found on X_BAD", unknown.Message);

            var effect = Assert.Throws<Exception>(() => JsonConvert.DeserializeObject<CardJson>(Card("{Type:'ApplyEffect',EffectID:'NO_SUCH_EFFECT'}")).ConvertToCard());
            Assert.Equal("Invalid EffectID 'NO_SUCH_EFFECT' provided for X_BAD", effect.Message);
        }

        [Fact]
        public void TheEventMapFillsEveryLocationWithTriples()
        {
            var data = NewGame();
            // The seed 3 makes the generated map the same on every run.
            var map = GameEventMap.GenerateEventMap(new System.Random(3));

            Assert.Equal(8, map.EventChoices.Count);
            Assert.All(map.EventChoices.Values, triples =>
            {
                Assert.Equal(3, triples.Count);
                Assert.All(triples, t => Assert.NotNull(t.EventOption1));
            });
            Assert.Equal(new[] { GameChapter.Chapter1, GameChapter.Chapter2, GameChapter.Chapter3 }, map.FinalBosses.Keys.OrderBy(c => c));
            var encounters = map.EventChoices.Values.SelectMany(t => t)
                .SelectMany(t => new[] { t.EventOption1, t.EventOption2, t.EventOption3 })
                .OfType<EnemyEncounterEvent>().Where(e => e.Encounter != null).Select(e => e.Encounter);
            // Every encounter on the map must be the pool's own instance, not a copy.
            Assert.All(encounters, e => Assert.Same(data.EncounterPool[e.ID], e));
        }

        // What the fights played through the screen (TragicFightTests) leave out: the piles are copies of the player's deck,
        // a play goes into the turn's history, and the end of the turn discards the hand and counts the turn.
        [Fact]
        public void AFightDealsCopiesOfTheDeckRecordsPlaysAndCountsTurns()
        {
            var (data, encounter, combat) = StartFight();
            // The ten-card deck is split between the draw pile and the hand, and the hand holds
            // new card objects, none of them taken from the player's deck.
            Assert.Equal(10, encounter.DrawDeck.Count + encounter.Hand.Count);
            Assert.DoesNotContain(encounter.Hand.Cards, c => data.MainPlayer.PlayerDeck.Cards.Contains(c));

            var weapon = InHand(encounter, "WEAPON");
            var enemy = encounter.Enemies.First(e => combat.IsValidTargetForCard(weapon, e));
            // The card is played on the first enemy it may target, and FinishPlayOfCard completes
            // the play using the PlayCard result.
            combat.FinishPlayOfCard(encounter, weapon, combat.PlayCard(encounter, weapon, enemy));
            Assert.Contains(weapon, data.History.CurrentEncounterHistory.CurrentTurnHistory.CardsPlayed);

            var oldHand = encounter.Hand.Cards.ToList();
            EndTurn(encounter, combat);
            Assert.Empty(encounter.Hand.Cards);
            Assert.All(oldHand, c => Assert.Contains(c, encounter.DiscardDeck.Cards));
            combat.TurnManager.StartTurn(encounter, combat);
            // Starting the next turn after the clean-up raises the turn number from 1 to 2.
            Assert.Equal(2, encounter.TurnNumber);
        }

        [Fact]
        public void AFightIsLostWhenThePlayersHitPointsReachZero()
        {
            var (data, encounter, combat) = StartFight();
            var enemy = encounter.Enemies[0];
            // The enemy's effects are cleared so none of them changes the damage.
            enemy.Effects.Clear();
            var result = new EnemyActionResult(enemy);
            // The attack deals 20 more than the player's hit points, which stop at 0 rather than
            // going negative.
            new MINELIX.Tragic.Model.Action.DirectDamageAttack { Amount = data.MainPlayer.HitPoints + 20 }.ApplyAction(encounter, enemy, result);
            Assert.True(result.IsAttackOnPlayer);
            Assert.Equal(0, data.MainPlayer.HitPoints);
        }

        [Fact]
        public void EveryCardAndEnemyActionOfTheDataPlays()
        {
            var (data, encounter, combat) = StartFight();
            // Inert cards are skipped because they cannot be played.
            foreach (var template in data.PlayerCardPool.Values.Where(c => !c.HasComponent<Inert>()))
            {
                var card = InHand(encounter, template.ID);
                // The target follows the card's target type: the player for Self, null for
                // NoTarget and the first enemy for every other type.
                var target = template.Targets == TargetType.Self ? data.MainPlayer
                    : template.Targets == TargetType.NoTarget ? null
                    : (Character)encounter.Enemies[0];
                var result = combat.PlayCard(encounter, card, target);
                combat.FinishPlayOfCard(encounter, card, result);
                Assert.DoesNotContain(card, encounter.Hand.Cards);
                if (card.HasComponent<NarrativeResponse>())
                {
                    Assert.Equal(card.GetComponent<NarrativeResponse>().Message, Assert.Single(result.Narratives));
                }
                // Hit points and energy are restored after every card so that no later card fails
                // for lack of energy or for a dead target.
                encounter.Enemies.ForEach(e => e.HitPoints = e.MaxHitPoints);
                data.MainPlayer.HitPoints = data.MainPlayer.MaxHitPoints;
                encounter.CurrentEnergy = encounter.MaxEnergy;
            }

            // Each enemy action changes the fight but a sleep, which changes nothing. Before each, the enemies are hurt and
            // no one has defense or the player effects, so that a heal, a block or an effect shows.
            foreach (var template in data.EnemyPool.Values)
            {
                var enemy = template.CreateFromTemplate();
                encounter.Enemies.Add(enemy);
                // Running twice the length of the action sequence goes through each of the enemy's
                // actions at least once when they come in order.
                for (int i = 0; i < 2 * enemy.ActionSequence.Count; i++)
                {
                    encounter.Enemies.ForEach(e => { e.HitPoints = 1; e.ResetDefenses(); });
                    data.MainPlayer.HitPoints = data.MainPlayer.MaxHitPoints;
                    data.MainPlayer.ResetDefenses();
                    data.MainPlayer.Effects.Clear();
                    var action = enemy.CurrentAction;
                    string before = Fight(encounter, data.MainPlayer);
                    var result = combat.TurnManager.EndTurnActionPhase(encounter, enemy);
                    // A change counts if the snapshot differs or the action summoned or removed
                    // enemies, since summons are left in the result and not yet in the enemy list.
                    bool changed = Fight(encounter, data.MainPlayer) != before || result.EnemiesToAdd.Count + result.EnemiesToRemove.Count > 0;
                    // Only a sleep may leave the fight unchanged; the message names the enemy and
                    // the action that broke this.
                    Assert.True(changed != (action is MINELIX.Tragic.Model.Action.Sleep), template.ID + ": " + action.Title);
                }

                encounter.Enemies.Remove(enemy);
            }

            // The elder dragon's Call Brood calls two young dragons; with one place left in the encounter one comes.
            while (encounter.Enemies.Count < encounter.MaxEnemies - 1) encounter.Enemies.Add(data.EnemyPool["GOBLIN"].CreateFromTemplate());
            var called = new EnemyActionResult(encounter.Enemies[0]);
            // Call Brood is the elder dragon's last action; a fresh instance of it is applied with
            // the first enemy as caster.
            data.EnemyPool["ELDER_DRAGON"].ActionSequence.Last().CreateFromTemplate().ApplyAction(encounter, encounter.Enemies[0], called);
            Assert.Single(called.EnemiesToAdd);

            // A random enemy whose other action weighs nothing picks none, and says so rather than repeating its last.
            var rat = data.EnemyPool["GIANT_RAT"].CreateFromTemplate();
            Assert.NotNull(rat.CurrentAction);
            rat.ActionSequence.ForEach(a => a.ChanceWeight = 0);
            // With every action weighted 0, advancing throws instead of choosing or repeating an
            // action.
            Assert.Throws<Exception>(() => rat.AdvanceActionSequence());
        }

        [Fact]
        public void EnergyCostCountsTheDeltaAndATurnOnlyDeltaEndsWithThePlay()
        {
            var (data, encounter, combat) = StartFight();
            var card = InHand(encounter, "WEAPON");
            // The cost is clamped at zero: with a base cost of 1 the delta is -3, and the cost is
            // 0 rather than -2.
            card.EnergyCostDelta = -card.BaseEnergyCost - 2;
            Assert.Equal(0, card.EnergyCost);
            card.EnergyCostDelta = 1;
            card.IsEnergyDeltaCurrentTurnOnly = true;
            // The delta of 1 is marked for the current turn only.
            Assert.Equal(card.BaseEnergyCost + 1, card.EnergyCost);

            encounter.CurrentEnergy = 5;
            combat.FinishPlayOfCard(encounter, card);
            Assert.Equal(5 - card.BaseEnergyCost - 1, encounter.CurrentEnergy);
            // Playing the card spends base plus one from the 5 energy, and the turn-only delta is
            // reset to 0 by the play.
            Assert.Equal(0, card.EnergyCostDelta);
        }

        [Fact]
        public void AnEmptyDrawPileIsRefilledFromTheDiscardsAndIncineratingACopyTakesItsCardFromTheDeck()
        {
            var (data, encounter, combat) = StartFight();
            encounter.Hand.Clear();
            // The hand is dropped and the whole draw pile moved to the discards, so the next draw
            // finds the draw pile empty.
            encounter.DrawDeck.MoveAll(encounter.DiscardDeck);
            Assert.NotNull(combat.DrawCard(encounter));
            Assert.Empty(encounter.DiscardDeck.Cards);
            // Trace: five cards were dealt, so five lay in the discards; they are shuffled back
            // into the draw pile and one is drawn, leaving 4.
            Assert.Equal(4, encounter.DrawDeck.Count);

            var played = (PlayerCard)encounter.Hand.Cards[0];
            // The drawn card is a copy, yet removing it takes the deck card with the same
            // UniqueID, leaving 9.
            data.MainPlayer.RemoveFromDeck(played);
            Assert.Equal(9, data.MainPlayer.PlayerDeck.Count);
            Assert.DoesNotContain(data.MainPlayer.PlayerDeck.Cards, c => ((PlayerCard)c).UniqueID == played.UniqueID);
        }

        [Fact]
        public void DamageIsSplitIntoBlockedAndTaken()
        {
            var (data, encounter, combat) = StartFight();
            var enemy = encounter.Enemies[0];
            enemy.Effects.Clear();
            enemy.ResetDefenses();
            // With 3 physical defense and 10 hit points, the blocked and taken parts of each hit
            // can be traced.
            enemy.AddDefense(3, DamageType.Physical);
            enemy.HitPoints = 10;
            var tracker = new AttackResultDamage(enemy);
            var attacks = new Attacks(data);

            // Trace: the 5 hit loses 3 to the defense and deals 2, and the 4 hit meets no defense
            // and deals all 4, giving 3 blocked, 6 taken, 9 in total over 2 attacks and 4 hit
            // points left.
            attacks.ApplyPhysicalDamage(new List<int> { 5, 4 }, enemy, tracker, data.MainPlayer, new TriggeredEventCollection());
            Assert.Equal((3, 6, 9, 2), (tracker.PhysicalDamageBlocked, tracker.PhysicalDamageTaken, tracker.TotalDamage, tracker.AttacksAdded));
            Assert.Equal((0, 4), (enemy.PhysicalDefense, enemy.HitPoints));
            Assert.Single(tracker.Narratives);

            // The same tracker keeps adding: the 20 arcane damage is counted in full even though
            // only 4 hit points were left, so 6 + 20 = 26 are taken and the blow is fatal.
            attacks.ApplyArcaneDamage(20, enemy, tracker, new TriggeredEventCollection());
            Assert.Equal((0, true, 26), (enemy.HitPoints, tracker.IsFatal, tracker.TotalDamageTaken));
            // The turn's history records the same 26 for the enemy.
            Assert.Equal(26, data.History.CurrentEncounterHistory.CurrentTurnHistory.DamageRecord[enemy].TotalDamageTaken);
        }

        [Fact]
        public void BurnChillAndInertCardsGoWhereTheirKeywordSays()
        {
            var (data, encounter, combat) = StartFight();
            var burn = InHand(encounter, "WEAPON");
            // Adding the Burn component sends the played card to the destroyed pile instead of the
            // discards.
            burn.Components.Add(new Burn());
            combat.FinishPlayOfCard(encounter, burn);
            Assert.Contains(burn, encounter.DestroyedCards.Cards);
            Assert.DoesNotContain(burn, encounter.DiscardDeck.Cards);

            var inert = InHand(encounter, "WEAPON");
            inert.Components.Add(new Inert());
            Assert.False(combat.IsValidTargetForCard(inert, encounter.Enemies[0]));
            // An Inert card is no valid target for anything, and PlayCard throws if it is played
            // anyway.
            Assert.Throws<Exception>(() => combat.PlayCard(encounter, inert, encounter.Enemies[0]));

            var chill = InHand(encounter, "ARMOR");
            chill.Components.Add(new Chill());
            combat.TurnManager.EndTurnPostActionPhase(encounter);
            Assert.Contains(chill, encounter.Hand.Cards);
            // At the end of the turn a Chill card stays in hand while every card without Chill is
            // discarded.
            Assert.All(encounter.Hand.Cards, c => Assert.True(c.HasComponent<Chill>()));
        }

        [Fact]
        public void EffectsStackAndDecayAtTheEndOfTheTurn()
        {
            var (data, encounter, combat) = StartFight();
            var player = data.MainPlayer;
            var ids = new[] { CharacterEffectID.Sleep, CharacterEffectID.Protected, CharacterEffectID.TotemWard };
            // Builds effects with chosen rules: Sleep stacks and ends with the turn with a count
            // of 2, Protected does not stack and ends with the turn with a count of 1, and
            // TotemWard stacks but has a custom ending.
            CharacterEffect Effect(int i, EffectDestructionType destruction, bool stackable) =>
                new CharacterEffect(ids[i], ids[i].Name, string.Empty) { DestructionType = destruction, IsStackable = stackable, ApplicationCount = i == 0 ? 2 : 1 };
            player.Effects.Clear();
            player.Effects[ids[0]] = Effect(0, EffectDestructionType.EndOfTurn, true);
            player.Effects[ids[1]] = Effect(1, EffectDestructionType.EndOfTurn, false);
            player.Effects[ids[2]] = Effect(2, EffectDestructionType.Custom, true);

            // A starting effect the player already has stacks onto it.
            encounter.TurnNumber = 0;
            encounter.PlayerStartingEffects.Add(ids[2]);
            combat.TurnManager.StartTurn(encounter, combat);
            Assert.Equal(2, player.Effects[ids[2]].ApplicationCount);

            // Trace: at the end of the turn Sleep goes from 2 to 1, Protected from 1 to gone, and
            // TotemWard, which has a custom ending, stays at 2.
            combat.TurnManager.EndTurnPostActionPhase(encounter);
            Assert.Equal(1, player.Effects[ids[0]].ApplicationCount);
            Assert.False(player.Effects.ContainsKey(ids[1]));
            Assert.Equal(2, player.Effects[ids[2]].ApplicationCount);
            // A second end of turn takes Sleep from 1 to gone.
            combat.TurnManager.EndTurnPostActionPhase(encounter);
            Assert.False(player.Effects.ContainsKey(ids[0]));
        }
    }
}
