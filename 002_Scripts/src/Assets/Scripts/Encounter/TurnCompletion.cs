/*
 * Runs the turn cycle of an enemy encounter: setting up the player's turn, then the end-of-turn
 * phases in which hand cards, items and hidden components fire, damage-over-time and time bombs
 * resolve, defenses reset, effects decay and the hand is cleared. A turn runs StartTurn, then
 * EndTurnPlayerPreActionPhase, EndTurnEnemyPreActionPhase, EndTurnActionPhase once per enemy, and
 * finally EndTurnPostActionPhase. Each phase takes a TriggeredEventCollection that gathers what
 * the triggered components did, and most phases also return narrative text. All player state comes
 * from the shared GameData instance, and encounter state lives on the EnemyEncounter that is
 * passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MINELIX.Tragic.Model;
using MINELIX.Tragic.Model.Component;
using MINELIX.Tragic.Model.Effect;
using MINELIX.Tragic.Model.Events;

namespace MINELIX.Tragic.Encounter
{
    public class TurnCompletion
    {           
        /// <summary>
        /// Game state passed to the constructor; it gives the main player, the effect pool and the
        /// card pool that every phase reads and changes.
        /// </summary>
        private GameData Data { get; set; }
        /// <summary>
        /// Damage helper built on the same GameData, used for damage-over-time ticks on both the
        /// player and enemies.
        /// </summary>
        private Attacks Attack { get; set; }

        public TurnCompletion(GameData data) 

        {
            Data = data;
            Attack = new Attacks(data);
        }

        /// <summary>
        /// Starts a turn and throws away the triggered events; use the other overload when the
        /// caller must show them.
        /// </summary>
        public void StartTurn(EnemyEncounter encounter, CombatManager manager)
        {
            StartTurn(encounter, manager, new TriggeredEventCollection());
        }

        /// <summary>
        /// Moves the encounter into the player phase and adds a turn to the encounter history. On
        /// turn 1 it also does the once-per-match setup. It then sets energy, draws the opening
        /// hand and fires the start-of-turn triggers of items, hidden components and hand cards.
        /// Turn 1 is detected from the counter after it is incremented, so the counter must start
        /// at 0 for setup to run.
        /// </summary>
        public void StartTurn(EnemyEncounter encounter, CombatManager combatManager, TriggeredEventCollection events)
        {
            var data = GameData.GetInstance();
            encounter.CurrentPhase = EnemyEncounterPhase.PlayerTurn;
            encounter.TurnNumber++;
            data.History.CurrentEncounterHistory.CreateNextTurn();
            // Counts the cards already in hand before the normal draw; only turn 1 sets it, so
            // later turns draw the full StartingHandSize.
            var handSizeBonus = 0;

            // One-time match setup: energy, defenses, starting effects, deck pruning, preemptive
            // draws and StartOfMatch triggers.
            if (encounter.TurnNumber == 1)
            {
                encounter.CurrentEnergy = 0;
                data.MainPlayer.ResetDefenses();
                
                // A starting effect the player already has gains one application instead of being
                // replaced, so its existing count carries over.
                foreach (var effect in encounter.PlayerStartingEffects)
                {
                    if (data.MainPlayer.Effects.ContainsKey(effect))
                    {
                        data.MainPlayer.Effects[effect].ApplicationCount++;
                    }
                    else
                    {
                        data.MainPlayer.Effects[effect] = new CharacterEffect(data.CharacterEffectPool[effect]);
                    }
                }

                // Removes every Starter-group card from the draw pile. If that leaves the pile
                // empty, one card made from the S_RANDOM_ATTACKS template is added so the player
                // still has something to draw.
                if (data.MainPlayer.Effects.ContainsKey(CharacterEffectID.RemoveStarterCards))
                {
                    // FindAll returns a separate list, so removing from DrawDeck.Cards inside this
                    // loop is allowed. Every card is cast to PlayerCard here.
                    foreach (var starter in encounter.DrawDeck.Cards.FindAll(c => (c as PlayerCard).Group == CardGroup.Starter))
                    {
                        encounter.DrawDeck.Cards.Remove(starter);
                    }
                    if (encounter.DrawDeck.Cards.Count == 0)
                    {
                        encounter.DrawDeck.Cards.Add(data.PlayerCardPool["S_RANDOM_ATTACKS"].CreateFromTemplate());
                    }
                }

                // Preemptive cards are drawn before the shuffle and before the normal draw, and
                // they stop once the hand reaches MaxHandSize. ToList takes a snapshot because
                // drawing takes cards out of the draw pile.
                foreach(var card in encounter.DrawDeck.Cards.Where(c => c.HasComponent<Preemptive>()).ToList())
                {
                    if (encounter.Hand.Count < encounter.MaxHandSize)
                    {
                        combatManager.DrawCard(encounter, card, events, false);
                    }
                }
                // Preemptive cards count toward the opening hand. Example: StartingHandSize 5 with
                // 2 preemptive cards drawn gives 3 normal draws below.
                handSizeBonus = encounter.Hand.Count;

                // StartOfMatch counters are reset before the StartOfMatch item components below
                // fire, so those components see fresh counts.
                foreach (var item in Data.MainPlayer.Items.Values)
                {
                    foreach (var modular in item.Components.OfType<ModularComponent>().Where(m => m.Reset == ModularReset.StartOfMatch))
                    {
                        modular.ResetCount();
                    }
                }

                // The shuffle comes after the preemptive cards leave the pile, so it only reorders
                // what remains.
                encounter.DrawDeck.Shuffle();

                foreach (var item in Data.MainPlayer.Items.Values)
                {
                    foreach (var component in item.Components)
                    {
                        IUseableComponent useableComponent = component as IUseableComponent;
                        // Fires StartOfMatch item components against the target picked for the
                        // component's AppliesTo. An event is only recorded when the use produced
                        // narrative.
                        if (useableComponent != null && useableComponent.Trigger == ComponentTrigger.StartOfMatch)
                        {
                            var triggeredEvent = new TriggeredEvent(ComponentTrigger.StartOfMatch, item);
                            triggeredEvent.EventResult.MergeNarratives(useableComponent.Use(encounter, encounter.DetermineTargetForPlayer(useableComponent.AppliesTo)));

                            if (triggeredEvent.EventResult.Narrative.Count > 0)
                            {
                                events.Add(triggeredEvent);
                            }
                        }
                    }
                }
            }

            // With lingering or persistent energy, unspent energy carries over and is capped at
            // MaxEnergy. Example: Max 5, Current 2, RoundStart 3 gives 5, not 5 plus the leftover.
            // Without those effects, energy is set to RoundStartEnergy. On turn 1 both paths give
            // the same result because energy was just set to 0.
            if (data.MainPlayer.Effects.ContainsKey(CharacterEffectID.LingeringEnergy) || data.MainPlayer.Effects.ContainsKey(CharacterEffectID.PersistentEnergy))
            {
                encounter.CurrentEnergy = Math.Min(encounter.MaxEnergy, encounter.CurrentEnergy + encounter.RoundStartEnergy);
            }
            else 
            {
                encounter.CurrentEnergy = encounter.RoundStartEnergy;
            }
            
            // Math.Max keeps the count at zero or above when preemptive cards already filled more
            // than the starting hand size.
            var drawCount = Math.Max(0, encounter.StartingHandSize - handSizeBonus);
            for (var i = 0; i < drawCount; i++)
            {
                combatManager.DrawCard(encounter, events);
            }

            // StartOfRound counters are reset every turn, before the StartOfTurn item triggers
            // that may use them.
            foreach (var item in Data.MainPlayer.Items.Values)
            {
                foreach (var modular in item.Components.OfType<ModularComponent>().Where(m => m.Reset == ModularReset.StartOfRound))
                {
                    modular.ResetCount();
                }
            }

            foreach (var item in Data.MainPlayer.Items.Values)
            {
                foreach (var component in item.Components.OfType<IUseableComponent>().Where(u => u.Trigger == ComponentTrigger.StartOfTurn))
                {
                    var triggeredEvent = new TriggeredEvent(ComponentTrigger.StartOfTurn, item);
                    triggeredEvent.EventResult.MergeNarratives(component.Use(encounter, encounter.DetermineTargetForPlayer(component.AppliesTo)));

                    if (triggeredEvent.EventResult.Narrative.Count > 0)
                    {
                        events.Add(triggeredEvent);
                    }
                }
            }

            // Hidden component groups that hold a Burn component fire once and are then dropped.
            // They are collected here and removed after the loop, because removing a group while
            // enumerating HiddenComponents would break the enumeration.
            var toRemove = new List<BasicComponentGroup>();
            foreach (var group in Data.MainPlayer.HiddenComponents)
            {
                foreach (var component in group.Components.OfType<IUseableComponent>().Where(u => u.Trigger == ComponentTrigger.StartOfTurn))
                {
                    var triggeredEvent = new TriggeredEvent(ComponentTrigger.StartOfTurn, Data.MainPlayer);
                    triggeredEvent.EventResult.MergeNarratives(component.Use(encounter, encounter.DetermineTargetForPlayer(component.AppliesTo)));

                    if (group.HasComponent<Burn>())
                    {
                        toRemove.Add(group);
                    }

                    if (triggeredEvent.EventResult.Narrative.Count > 0)
                    {
                        events.Add(triggeredEvent);
                    }
                }
            }
            foreach (var group in toRemove)
            {
                Data.MainPlayer.HiddenComponents.Remove(group);
            }

            // The same list is cleared and reused for each enemy. Enemy events are added before
            // Use and whether or not they produce narrative, unlike the player's events, which are
            // only kept when they have narrative.
            foreach (var enemy in encounter.Enemies)
            {
                toRemove.Clear();
                foreach (var group in enemy.HiddenComponents)
                {
                    foreach (var component in group.Components.OfType<IUseableComponent>().Where(u => u.Trigger == ComponentTrigger.StartOfTurn))
                    {
                        var triggeredEvent = new TriggeredEvent(ComponentTrigger.StartOfTurn, enemy);
                        events.Add(triggeredEvent);
                        triggeredEvent.EventResult.MergeNarratives(component.Use(encounter, encounter.DetermineTargetForEnemy(enemy, component.AppliesTo)));

                        if (group.HasComponent<Burn>())
                        {
                            toRemove.Add(group);
                        }
                    }
                }
                foreach (var group in toRemove)
                {
                    enemy.HiddenComponents.Remove(group);
                }
            }

            // StartOfTurn components on cards now in hand fire after the draw, so freshly drawn
            // cards take part. Their events are always recorded.
            foreach (var card in encounter.Hand.Cards)
            {
                foreach (var component in card.Components.OfType<IUseableComponent>().Where(c => c.Trigger == ComponentTrigger.StartOfTurn))
                {
                    var triggeredEvent = new TriggeredEvent(ComponentTrigger.StartOfTurn, card as PlayerCard);
                    events.Add(triggeredEvent);
                    triggeredEvent.EventResult.MergeNarratives(component.Use(encounter, encounter.DetermineTargetForPlayer(component.AppliesTo)));
                }
            }

            // Grants arcane defense equal to the effect's application count. It runs last, after
            // any defense reset on turn 1.
            if (data.MainPlayer.Effects.ContainsKey(CharacterEffectID.GainArcaneDefense))
            {
                data.MainPlayer.AddDefense(data.MainPlayer.Effects[CharacterEffectID.GainArcaneDefense].ApplicationCount, DamageType.Arcane);
            }
        }

        /// <summary>
        /// Runs the player's end-of-turn triggers and throws away the events they produce.
        /// </summary>
        public string EndTurnPlayerPreActionPhase(EnemyEncounter encounter)
        {
            return EndTurnPlayerPreActionPhase(encounter, new TriggeredEventCollection());
        }

        /// <summary>
        /// Fires EndOfTurn components, first on cards still in hand and then on equipped items,
        /// each against its player-side target. Events are only recorded when they carry narrative.
        /// The results of this phase reach the caller through events.
        /// </summary>
        public string EndTurnPlayerPreActionPhase(EnemyEncounter encounter, TriggeredEventCollection events)
        {
            var result = new AttackResultDamage(Data.MainPlayer);
            var resultNarrative = new StringBuilder();
            foreach (var card in encounter.Hand.Cards)
            {
                foreach (var component in card.Components.OfType<IUseableComponent>().Where(c => c.Trigger == ComponentTrigger.EndOfTurn))
                {
                    var triggeredEvent = new TriggeredEvent(ComponentTrigger.EndOfTurn, card as PlayerCard);
                    triggeredEvent.EventResult.MergeNarratives(component.Use(encounter, encounter.DetermineTargetForPlayer(component.AppliesTo)));
                    
                    if (triggeredEvent.EventResult.Narrative.Count > 0)
                    {
                        events.Add(triggeredEvent);
                    }
                }
            }

            foreach (var item in GameData.GetInstance().MainPlayer.Items.Values)
            {
                foreach (var component in item.Components.OfType<IUseableComponent>().Where(c => c.Trigger == ComponentTrigger.EndOfTurn))
                {
                    var triggeredEvent = new TriggeredEvent(ComponentTrigger.EndOfTurn, item);
                    triggeredEvent.EventResult.MergeNarratives(component.Use(encounter, encounter.DetermineTargetForPlayer(component.AppliesTo)));

                    if (triggeredEvent.EventResult.Narrative.Count > 0)
                    {
                        events.Add(triggeredEvent);
                    }
                }
            }

            return resultNarrative.ToString();
        }

        /// <summary>
        /// Runs enemy damage-over-time and throws away the events it produces.
        /// </summary>
        public string EndTurnEnemyPreActionPhase(EnemyEncounter encounter)
        {
            return EndTurnEnemyPreActionPhase(encounter, new TriggeredEventCollection());
        }

        /// <summary>
        /// Ticks physical and arcane damage-over-time on each enemy, writing one custom line per
        /// tick to the returned narrative.
        /// </summary>
        public string EndTurnEnemyPreActionPhase(EnemyEncounter encounter, TriggeredEventCollection events)
        {
            // DamageMap keeps one damage record per enemy, so an enemy with both effects builds up
            // physical and arcane damage in the same record.
            var attackResult = new AttackResult(null);
            var narrativeBuff = new StringBuilder();
            foreach (var enemy in encounter.Enemies)
            {
                if (enemy.Effects.ContainsKey(CharacterEffectID.PhysicalDamageOverTime))
                {
                    // Reuses this enemy's record when one already exists, or else creates it and
                    // stores it in the map in the same expression.
                    var enemyResult = attackResult.DamageMap.ContainsKey(enemy) ? attackResult.DamageMap[enemy] : attackResult.DamageMap[enemy] = new AttackResultDamage(enemy);
                    var effect = enemy.Effects[CharacterEffectID.PhysicalDamageOverTime];
                    Attack.ApplyPhysicalDamage(effect.ApplicationCount, enemy, enemyResult, events);

                    // Narratives from the damage call are cleared so that only the single
                    // phase-specific line below is reported.
                    enemyResult.Narratives.Clear();
                    // Picks a line from the outcome: no damage, a fatal blow, or the amount of
                    // damage taken. A zero check comes first, so a 0-damage tick is never reported
                    // as fatal.
                    if (enemyResult.TotalDamageTaken == 0)
                    {
                        enemyResult.AddNarrative($"The {enemy.Name} is wounded, but takes no damage this turn.");
                    }
                    else if (enemyResult.IsFatal)
                    {
                        enemyResult.AddNarrative($"The wound you applied to the {enemy.Name} proves fatal and the creature is no more.");
                    }
                    else
                    {
                        enemyResult.AddNarrative($"The wounded {enemy.Name} takes {enemyResult.TotalDamageTaken} physical damage.");
                    }

                    foreach (var narrative in enemyResult.Narratives)
                    {
                        narrativeBuff.AppendLine(narrative);
                    }
                }

                if (enemy.Effects.ContainsKey(CharacterEffectID.ArcaneDamageOverTime))
                {
                    var enemyResult = attackResult.DamageMap.ContainsKey(enemy) ? attackResult.DamageMap[enemy] : attackResult.DamageMap[enemy] = new AttackResultDamage(enemy);
                    var effect = enemy.Effects[CharacterEffectID.ArcaneDamageOverTime];
                    Attack.ApplyArcaneDamage(effect.ApplicationCount, enemy, enemyResult, events);

                    enemyResult.Narratives.Clear();
                    // The arcane check reads ArcaneDamageTaken rather than the total, because the
                    // shared record may already hold physical damage from this same turn.
                    if (enemyResult.ArcaneDamageTaken == 0)
                    {
                        enemyResult.AddNarrative($"The {enemy.Name} is enscorcelled, but takes no damage this turn.");
                    }
                    else if(enemyResult.IsFatal)
                    {
                        enemyResult.AddNarrative($"Your enscorcelling of the {enemy.Name} proves fatal and the creature is no more.");
                    }
                    else
                    {
                        enemyResult.AddNarrative($"The wounded {enemy.Name} takes arcane damage.");
                    }

                    // Puts a blank line between this enemy's arcane text and whatever is already
                    // in the buffer.
                    if (narrativeBuff.Length > 0)
                    {
                        narrativeBuff.AppendLine();
                    }

                    foreach (var narrative in enemyResult.Narratives)
                    {
                        narrativeBuff.AppendLine(narrative);
                    }
                }
            }

            return narrativeBuff.ToString();
        }

        /// <summary>
        /// Carries out one enemy's current action and then moves its sequence on, so the next call
        /// uses the next action. Swapping these two steps would run the wrong action.
        /// </summary>
        public EnemyActionResult EndTurnActionPhase(EnemyEncounter encounter, Enemy enemy)
        {
            var result = new EnemyActionResult(enemy);
            enemy.CurrentAction.ApplyAction(encounter, enemy, result);
            enemy.AdvanceActionSequence();
            return result;
        }

        /// <summary>
        /// Runs the post-action phase with a fresh result and then takes exploded enemies out of
        /// the encounter. Removal waits until the phase has finished iterating Enemies.
        /// </summary>
        public string EndTurnPostActionPhase(EnemyEncounter encounter)
        {
            var result = new EnemyActionResult(null);
            var narrative = EndTurnPostActionPhase(encounter, result, new TriggeredEventCollection());
            result.EnemiesToRemove.ForEach(e => encounter.Enemies.Remove(e));
            return narrative;
        }

        /// <summary>
        /// Resolves the player's damage-over-time and time bombs, fires EndOfTurn hidden
        /// components, resets defenses, decays effects, burns Immolate cards and discards the rest
        /// of the hand. Exploded enemies are only added to result.EnemiesToRemove, so the caller
        /// has to remove them from the encounter.
        /// </summary>
        public string EndTurnPostActionPhase(EnemyEncounter encounter, EnemyActionResult result, TriggeredEventCollection events)
        {
            // One record holds the player's physical and arcane ticks, so each branch reads its
            // own fields when choosing a line.
            var playerResult = new AttackResultDamage(Data.MainPlayer);
            var manager = new CombatManager(Data);
            var narrative = new StringBuilder();

            if (Data.MainPlayer.Effects.ContainsKey(CharacterEffectID.PhysicalDamageOverTime))
            {
                var effect = Data.MainPlayer.Effects[CharacterEffectID.PhysicalDamageOverTime];
                Attack.ApplyPhysicalDamage(effect.ApplicationCount, Data.MainPlayer, playerResult, events);

                // The line depends on whether all damage was stopped, partly blocked or fully
                // taken.
                if (playerResult.TotalDamageTaken == 0)
                {
                    narrative.AppendLine("Due to your strong physical defense, you are able to hold off the damage from your wound.");
                }
                else if (playerResult.TotalBlocked > 0)
                {
                    narrative.AppendLine($"Your defense blunts the damage from your wound, but you still take {playerResult.TotalDamageTaken} damage.");
                }
                else
                {
                    narrative.AppendLine($"You take {playerResult.TotalDamageTaken} damage from your wound.");
                }
            }

            if (Data.MainPlayer.Effects.ContainsKey(CharacterEffectID.ArcaneDamageOverTime))
            {
                var effect = Data.MainPlayer.Effects[CharacterEffectID.ArcaneDamageOverTime];
                Attack.ApplyArcaneDamage(effect.ApplicationCount, Data.MainPlayer, playerResult, events);

                if (playerResult.ArcaneDamageTaken == 0)
                {
                    narrative.AppendLine("Due to your strong arcane defense, you are able to hold resist any damage from being enscorcelled.");
                }
                else if (playerResult.ArcaneDamageBlocked > 0)
                {
                    narrative.AppendLine($"Your defense reduces the effect of being ensorcelled, but you still take {playerResult.ArcaneDamageTaken} damage.");
                }
                else
                {
                    narrative.AppendLine($"You take {playerResult.ArcaneDamageTaken} damage from being enscorcelled.");
                }
            }

            // An enemy whose time bomb count is exactly 1 explodes for 15 physical damage to the
            // player. ToList takes a snapshot before the list of removals grows.
            foreach (var enemy in encounter.Enemies.Where(e => e.Effects.ContainsKey(CharacterEffectID.TimeBomb) && e.Effects[CharacterEffectID.TimeBomb].ApplicationCount == 1).ToList())
            {
                narrative.Append(enemy.Name);
                narrative.AppendLine(" explodes.");
                var attack = new Attacks(Data);
                var bombResult = new AttackResultDamage(Data.MainPlayer);
                attack.ApplyPhysicalDamage(15, Data.MainPlayer, bombResult, events);
                foreach (var bombNarrative in bombResult.Narratives)
                {
                    narrative.AppendLine(bombNarrative);
                }

                // The enemy stays in Enemies for the rest of this phase, so its hidden components
                // and effects are still handled below.
                result.EnemiesToRemove.Add(enemy);
            }

            // EndOfTurn hidden components fire with the same deferred removal of Burn groups that
            // StartTurn uses.
            var toRemove = new List<BasicComponentGroup>();
            foreach (var group in Data.MainPlayer.HiddenComponents)
            {
                foreach (var component in group.Components.OfType<IUseableComponent>().Where(u => u.Trigger == ComponentTrigger.EndOfTurn))
                {
                    var triggeredEvent = new TriggeredEvent(ComponentTrigger.EndOfTurn, Data.MainPlayer);
                    triggeredEvent.EventResult.MergeNarratives(component.Use(encounter, encounter.DetermineTargetForPlayer(component.AppliesTo)));

                    if (group.HasComponent<Burn>())
                    {
                        toRemove.Add(group);
                    }

                    if (triggeredEvent.EventResult.Narrative.Count > 0)
                    {
                        events.Add(triggeredEvent);
                    }
                }
            }
            foreach (var group in toRemove)
            {
                Data.MainPlayer.HiddenComponents.Remove(group);
            }

            foreach (var enemy in encounter.Enemies)
            {
                toRemove.Clear();
                foreach (var group in enemy.HiddenComponents)
                {
                    foreach (var component in group.Components.OfType<IUseableComponent>().Where(u => u.Trigger == ComponentTrigger.EndOfTurn))
                    {
                        var triggeredEvent = new TriggeredEvent(ComponentTrigger.EndOfTurn, enemy);
                        events.Add(triggeredEvent);
                        triggeredEvent.EventResult.MergeNarratives(component.Use(encounter, encounter.DetermineTargetForEnemy(enemy, component.AppliesTo)));

                        if (group.HasComponent<Burn>())
                        {
                            toRemove.Add(group);
                        }
                    }
                }

                foreach (var group in toRemove)
                {
                    enemy.HiddenComponents.Remove(group);
                }
            }           

            // Player defenses are cleared unless a lingering, hidden lingering or persistent
            // defense effect keeps them. This runs after every damage source in this phase, so
            // defense from this turn still counts against those hits.
            if (!Data.MainPlayer.Effects.ContainsKey(CharacterEffectID.LingeringDefense) && 
                !Data.MainPlayer.Effects.ContainsKey(CharacterEffectID.HiddenLingeringDefense) &&
                !Data.MainPlayer.Effects.ContainsKey(CharacterEffectID.PersistentDefense))
            {
                Data.MainPlayer.ResetDefenses();
            }              

            // Each enemy without one of these three effects loses its defenses.
            foreach (var enemy in encounter.Enemies
                .Where(e => !e.Effects.ContainsKey(CharacterEffectID.PersistentDefense) &&
                    !e.Effects.ContainsKey(CharacterEffectID.LingeringDefense) && 
                    !e.Effects.ContainsKey(CharacterEffectID.HiddenLingeringDefense)))
            {
                enemy.ResetDefenses();
            }

            // ToList takes a snapshot of each effect collection, because the update can remove the
            // current effect or add IncreaseArcaneDealt.
            foreach (var enemy in encounter.Enemies)
            {
                foreach (var effect in enemy.Effects.Values.ToList())
                {
                    UpdateEffectForEndOfTurn(enemy, effect, narrative);
                }
            }

            foreach (var effect in Data.MainPlayer.Effects.Values.ToList())
            {
                UpdateEffectForEndOfTurn(Data.MainPlayer, effect, narrative);
            }

            // Cards with Immolate are collected before burning, because BurnCard changes the hand.
            var burnedCards = encounter.Hand.Cards.Where(c => c.HasComponent<Immolate>()).ToList();
            foreach (var card in burnedCards)
            {
                manager.BurnCard(encounter, card);
            }

            if (burnedCards.Count == 1)
            {
                narrative.AppendLine($"At the end of the turn your {burnedCards[0].Name} immolates and is moved to the Burn pile.");
            }
            else if (burnedCards.Count > 1)
            {
                // Card names are joined with ", " on one line that ends without a newline.
                narrative.AppendLine("At the end of the turn the following cards immolate and are moved to the burn pile: ");
                var first = true;

                foreach (var card in burnedCards)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        narrative.Append(", ");
                    }

                    narrative.Append(card.Name);
                }
            }

            // Every card in hand except those with Chill is discarded, so Chill cards stay into
            // the next turn. The snapshot lets DiscardCard change the hand safely.
            foreach (var card in encounter.Hand.Cards.Where(c => !c.HasComponent<Chill>()).ToList())
            {
                manager.DiscardCard(encounter, card, false, events);
            }

            return narrative.ToString();
        }

        /// <summary>
        /// Applies one end-of-turn step to a single effect: decay, special per-effect rules, and
        /// then removal when it qualifies. The steps run in that order, so removal sees the count
        /// after every change.
        /// </summary>
        private void UpdateEffectForEndOfTurn(Character character, ICharacterEffect effect, StringBuilder responseBuff)
        {
            // Only stackable EndOfTurn effects with a positive count decay, one per turn, and a
            // count never drops below 0 here.
            if (effect.DestructionType == EffectDestructionType.EndOfTurn &&
                effect.IsStackable && 
                effect.ApplicationCount > 0)
            {
                effect.ApplicationCount--;
            }

            // With the head item R_WOUND_NO_DECAY equipped, the physical damage-over-time count is
            // raised by one. When the decrement above ran, this cancels it out; otherwise the
            // count grows.
            if (Data.MainPlayer != null &&
                Data.MainPlayer.Items.ContainsKey(ItemSlot.Head) && 
                Data.MainPlayer.Items[ItemSlot.Head].ID == "R_WOUND_NO_DECAY" && 
                effect.ID == CharacterEffectID.PhysicalDamageOverTime)
            {
                effect.ApplicationCount++;
            }

            // Each turn this adds its count to IncreaseArcaneDealt, creating that effect when it
            // is missing. Example: count 2 on an existing 3 gives 5.
            if (effect.ID == CharacterEffectID.IncreaseArcaneDealtEachTurn)
            {
                if (!character.Effects.ContainsKey(CharacterEffectID.IncreaseArcaneDealt))
                {
                    var newEffect = Data.CharacterEffectPool[CharacterEffectID.IncreaseArcaneDealt].CreateFromTemplate();
                    newEffect.ApplicationCount = effect.ApplicationCount;
                    character.Effects[CharacterEffectID.IncreaseArcaneDealt] = newEffect;
                }
                else
                {
                    character.Effects[CharacterEffectID.IncreaseArcaneDealt].ApplicationCount += effect.ApplicationCount;
                }
            }

            // Revive triggers once its count reaches 0 or less and restores half of MaxHitPoints
            // using integer division, so 15 gives 7.
            if (effect.ID == CharacterEffectID.Revive && effect.ApplicationCount <= 0)
            {
                character.HitPoints = character.MaxHitPoints / 2;
                responseBuff.AppendLine($"The {character.Name} revives, returning to life with half its health.");

                // A reviving Protector gives Protected again, with one application, to an enemy
                // whose ID is NECROMANCER in the current encounter from GameData, if one is
                // present.
                if (character.Effects.ContainsKey(CharacterEffectID.Protector))
                {
                    var data = GameData.GetInstance();
                    var necromancer = data.CurrentEnemyEncounter.Enemies.FirstOrDefault(e => e.ID == "NECROMANCER");

                    if (necromancer != null)
                    {
                        necromancer.Effects[CharacterEffectID.Protected] = new CharacterEffect(data.CharacterEffectPool[CharacterEffectID.Protected]) { ApplicationCount = 1 };
                        responseBuff.AppendLine($"The {necromancer.Name} is once again protected.");
                    }
                }
            }

            // AdaptiveDefense is set back to 3 at the end of every turn.
            if (effect.ID == CharacterEffectID.AdaptiveDefense)
            {
                effect.ApplicationCount = 3;
            }

            // Removal is checked last, so a stackable Revive that just reached 0 is removed after
            // it has triggered.
            if (IsEffectReadyToRemove(effect, true))
            {
                character.Effects.Remove(effect.ID);
            }
        }

        /// <summary>
        /// An effect is due for removal when it is stackable and its count is exactly 0, or when it
        /// is non-stackable with EndOfTurn destruction and the end of turn is being processed.
        /// </summary>
        private bool IsEffectReadyToRemove(ICharacterEffect effect, bool isEndOfTurn)
        {
            if (effect.IsStackable && effect.ApplicationCount == 0) return true;
            if (isEndOfTurn && effect.DestructionType == EffectDestructionType.EndOfTurn && !effect.IsStackable) return true;
            return false;
        }
    }
}
