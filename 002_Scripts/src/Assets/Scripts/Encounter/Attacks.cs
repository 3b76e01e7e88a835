/*
 * Resolves physical and arcane hits against a character, with one pipeline per damage type that
 * runs in the same order. The steps are: scale the raw value by taken-damage effects; stop on
 * invulnerability or consume a parry or counter effect; split the rest into blocked and taken;
 * fire the player's item components; record the hit in the turn history; then let surviving
 * targets react with new effects. The list overloads apply a sequence of hits and stop at the
 * first one that is rejected. Per-type flags stop item components that deal damage from firing
 * more item triggers of the same type.
 */
using System.Collections.Generic;
using System.Linq;
using MINELIX.Tragic.Model;
using MINELIX.Tragic.Model.Component;
using MINELIX.Tragic.Model.Effect;
using MINELIX.Tragic.Model.Events;

namespace MINELIX.Tragic.Encounter
{
    /// <summary>
    /// Holds no per-attack state apart from the two trigger-guard flags, so one instance can be
    /// reused across attacks.
    /// </summary>
    public class Attacks
    {
        /// <summary>
        /// Used for the parry and counter narrative checks, the turn history and the effect
        /// templates, while the player and item lookups come from GameData.GetInstance() inside
        /// each method.
        /// </summary>
        private GameData Data { get; set; }
        /// <summary>
        /// Set only while the player's item components react to a physical hit. A nested
        /// ApplyPhysicalDamage call during that time still applies damage but fires no item
        /// triggers, so item reactions cannot chain.
        /// </summary>
        private bool InPhysicalRecursion { get; set; }
        /// <summary>
        /// The arcane counterpart of InPhysicalRecursion and independent of it, so an arcane hit
        /// made inside a physical trigger still fires arcane item triggers.
        /// </summary>
        private bool InArcaneRecursion { get; set; }

        public Attacks (GameData data)
        {
            Data = data;
            InPhysicalRecursion = false;
            InArcaneRecursion = false;
        }
        
        /// <summary>
        /// Without a source, the DamageCaused item triggers never fire, because they need the
        /// source to be the player.
        /// </summary>
        public void ApplyPhysicalDamage(List<int> damageToApply, Character target, AttackResultDamage damageTracker, TriggeredEventCollection events)
        {
            ApplyPhysicalDamage(damageToApply, target, damageTracker, null, events);
        }
        public void ApplyPhysicalDamage(List<int> damageToApply, Character target, AttackResultDamage damageTracker, Character source, TriggeredEventCollection events)
        {
            // Each entry is a separate hit resolved in full by the single-hit overload, so
            // defense, effects and history update between hits.
            foreach (var baseDamage in damageToApply)
            {
                // A false result means the target is invulnerable, and the remaining hits are
                // dropped. Parried and countered hits return true, so the loop goes on and the
                // next hit can land.
                if (ApplyPhysicalDamage(baseDamage, target, damageTracker, source, events))
                {
                    if (target.Effects.ContainsKey(CharacterEffectID.AdaptiveDefense))
                    {
                        var adaptiveDefense = target.Effects[CharacterEffectID.AdaptiveDefense];
                        // Defense grows by the current count before the count increments. Starting
                        // from 1, three hits add 1, 2 and then 3 defense, and each amount becomes
                        // available to block the following hit.
                        target.AddDefense(adaptiveDefense.ApplicationCount, DamageType.Physical, events);
                        adaptiveDefense.ApplicationCount += 1;
                    }
                    
                    // Advances the enemy's action sequence once per accepted hit, so a three-hit
                    // list moves it three steps.
                    if (target.Effects.ContainsKey(CharacterEffectID.Chaotic) && target is Enemy)
                    {
                        (target as Enemy).AdvanceActionSequence();
                    }
                }
                else
                {
                    break;
                }
            }
        }
        public bool ApplyPhysicalDamage(int baseDamage, Character target, AttackResultDamage damageTracker, TriggeredEventCollection events)
        {
            return ApplyPhysicalDamage(baseDamage, target, damageTracker, null, events);
        }
        /// <summary>
        /// Returns false only for invulnerability. Every other path, including a parry, a counter
        /// or a fully blocked hit, returns true.
        /// </summary>
        public bool ApplyPhysicalDamage (int baseDamage, Character target, AttackResultDamage damageTracker, Character source, TriggeredEventCollection events)
        {
            GameData data = GameData.GetInstance();
            PlayerCharacter player = data.MainPlayer;
            int damage = baseDamage;
            // Scaling happens before any other check. With base 10, IncreasePhysicalTaken gives 15
            // and ReducePhysicalTaken then gives 9.75, floored to 9. Reduce alone gives 6.5,
            // floored to 6.
            if (target.Effects.ContainsKey(CharacterEffectID.ReducePhysicalTaken) || target.Effects.ContainsKey(CharacterEffectID.IncreasePhysicalTaken))
            {
                double modifiedDamage = damage;
                if (target.Effects.ContainsKey(CharacterEffectID.IncreasePhysicalTaken))
                {
                    // The 1.75 multiplier applies only when the target is not the player and the
                    // player holds the buff item. In that case base 10 becomes 17.5, or 11 after a
                    // reduction.
                    modifiedDamage *= target != player && player.HasItem(data.ItemPool["S_INCREASE_PHYSICAL_TAKEN_BUFF"]) ? 1.75 : 1.5;
                }
                modifiedDamage *= target.Effects.ContainsKey(CharacterEffectID.ReducePhysicalTaken) ? 0.65 : 1;
                // Flooring always rounds down, so a base of 1 under ReducePhysicalTaken becomes 0
                // and later skips the damage > 0 reactions.
                damage = (int)System.Math.Floor(modifiedDamage);
            }
            // Only the first matching branch of this chain runs. Invulnerable wins over
            // InvulnerablePhysical, which wins over CounterPhysical, which wins over
            // CounterAttack.
            if (target.Effects.ContainsKey(CharacterEffectID.Invulnerable))
            {
                damageTracker.AddNarrative(string.Format("You attack the {0}, but your attack has no effect as the creature was invulnerable to all damage.", target.Name));
                return false;
            }
            else if (target.Effects.ContainsKey(CharacterEffectID.InvulnerablePhysical))
            {
                damageTracker.AddNarrative(string.Format("You attack the {0}, but your attack has no effect as the creature was invulnerable to physical damage.", target.Name));
                return false;
            }
            else if (target.Effects.ContainsKey(CharacterEffectID.CounterPhysical))
            {
                // Compares against Data.MainPlayer rather than the local player, and only picks
                // which narrative is written.
                if (target == Data.MainPlayer)
                {
                    damageTracker.AddNarrative("You parry the physical attack against you, leaving you unharmed from the strike.");
                }
                else
                {
                    damageTracker.AddNarrative(string.Format("Your physical attack against the {0} is parried, leaving the creature unharmed from the strike.", target.Name));
                }
                // A parry absorbs exactly one hit and is removed. The hit records no blocked or
                // taken damage, adds no history entry and returns before
                // FinalizeNarrativeResponse.
                target.Effects.Remove(CharacterEffectID.CounterPhysical);
                return true;
            }
            else if (target.Effects.ContainsKey(CharacterEffectID.CounterAttack))
            {
                if (target == Data.MainPlayer)
                {
                    damageTracker.AddNarrative("You counter the physical attack against you, leaving you undamaged.");
                }
                else
                {
                    damageTracker.AddNarrative(string.Format("Your physical attack against the {0} is countered by your foe.", target.Name));
                }
                // CounterAttack is shared with the arcane path, so one counter stops whichever
                // type of hit arrives first.
                target.Effects.Remove(CharacterEffectID.CounterAttack);
                return true;
            }
            // Defense absorbs up to the whole hit. With defense 4 and damage 9, 4 is blocked and 5
            // is taken. With defense 12 and damage 9, 9 is blocked, 0 is taken, and RemoveDefense
            // is given 9.
            int blockedDamage = System.Math.Min(target.PhysicalDefense, damage);
            damageTracker.PhysicalDamageBlocked += blockedDamage;
            target.RemoveDefense(blockedDamage, DamageType.Physical);
            int damageTaken = damage - blockedDamage;
            damageTracker.PhysicalDamageTaken += damageTaken;
            // Counts every hit that reaches the defense step, including fully blocked ones, but
            // not invulnerable, parried or countered hits.
            damageTracker.AttacksAdded++;
            if (damageTaken > 0)
            {
                target.ReduceHitPoints(damageTaken);
                // The flag must be cleared afterwards, or every later physical hit on this
                // instance would skip item triggers.
                if (!InPhysicalRecursion)
                {
                    InPhysicalRecursion = true;
                    // Damage taken by the player fires the player's own items. Otherwise, item
                    // triggers fire only when the player caused the damage. Hits between two
                    // non-player characters fire nothing.
                    if (target == player)
                    {
                        foreach (var item in player.Items.Values)
                        {
                            // Components listening to either the general or the physical-only
                            // trigger both fire. The event is always recorded under
                            // ComponentTrigger.DamageTaken.
                            foreach (var useableComponent in item.Components.OfType<IUseableComponent>().Where((c) => 
                                c.Trigger == ComponentTrigger.DamageTaken || c.Trigger == ComponentTrigger.DamageTakenPhysical
                            ))
                            {
                                // The event is added to the shared collection before the component
                                // runs, so it precedes any events the component's own effects add.
                                var triggeredEvent = new TriggeredEvent(ComponentTrigger.DamageTaken, item);
                                triggeredEvent.CharacterSource = source;
                                triggeredEvent.CharacterTarget = target;
                                events.Add(triggeredEvent);
                                var currentEncounter = data.CurrentEnemyEncounter;
                                // When there is no current enemy encounter, null is passed both as
                                // the encounter and as the target.
                                triggeredEvent.EventResult.MergeNarratives(useableComponent.Use(currentEncounter, currentEncounter?.DetermineTargetForPlayer(useableComponent.AppliesTo)));
                            }
                        }
                    }
                    else if (source == player)
                    {
                        foreach (var item in player.Items.Values)
                        {
                            foreach (var useableComponent in item.Components.OfType<IUseableComponent>().Where((c) => 
                                c.Trigger == ComponentTrigger.DamageCaused || c.Trigger == ComponentTrigger.DamageCausedPhysical
                            ))
                            {
                                var triggeredEvent = new TriggeredEvent(ComponentTrigger.DamageCaused, item);
                                triggeredEvent.CharacterSource = source;
                                triggeredEvent.CharacterTarget = target;
                                events.Add(triggeredEvent);
                                var currentEncounter = data.CurrentEnemyEncounter;
                                // The damaged enemy is passed as a hint for target selection. If
                                // the target is not an Enemy, null is passed instead.
                                triggeredEvent.EventResult.MergeNarratives(useableComponent.Use(currentEncounter, currentEncounter?.DetermineTargetForPlayer(useableComponent.AppliesTo, target as Enemy)));
                            }
                        }
                    }
                    InPhysicalRecursion = false;
                }
            }
            // Checks hit points after the hit, so IsFatal is also set when a target already at 0
            // is hit again for no damage.
            if (target.HitPoints <= 0)
            {
                damageTracker.IsFatal = true;
            }
            
            // Every landed hit passes the same tracker object to the current turn's history.
            Data.History.CurrentEncounterHistory.CurrentTurnHistory.AddDamage(damageTracker);
            // Tests the scaled damage, not damageTaken, so a hit fully absorbed by defense still
            // triggers these reactions. Each reaction requires the target to have survived.
            if (damage > 0)
            {
                if (target.HitPoints > 0 && target.Effects.ContainsKey(CharacterEffectID.Phase))
                {
                    damageTracker.AddNarrative(string.Format("You land an attack on the {0} causing {1} physical damage. The damage causes the {0} to phase attune to physical damage and gain Parry.", target.Name, damage));
                    // Grants a fresh CounterPhysical, so the next physical hit on this target is
                    // parried. A template that already exists is overwritten, not stacked.
                    var createdEffect = Data.CharacterEffectPool[CharacterEffectID.CounterPhysical].CreateFromTemplate();
                    target.Effects[createdEffect.ID] = createdEffect;
                }
                if (target.HitPoints > 0 && target.Effects.ContainsKey(CharacterEffectID.Berserker))
                {
                    damageTracker.AddNarrative(string.Format("You land an attack on the {0} causing {1} physical damage. The damage causes the {0} to enrage and increase its Ferocity.", target.Name, damage));
                    var createdEffect = Data.CharacterEffectPool[CharacterEffectID.IncreasePhysicalDealt].CreateFromTemplate();
                    // Repeated enraging stacks ApplicationCount on the existing
                    // IncreasePhysicalDealt effect instead of replacing it.
                    if (target.Effects.ContainsKey(createdEffect.ID))
                    {
                        target.Effects[createdEffect.ID].ApplicationCount++;
                    }
                    else
                    {
                        target.Effects[createdEffect.ID] = createdEffect;
                    }
                }
                // An Adaptive target ends with InvulnerablePhysical in place of any
                // InvulnerableArcane. The next physical hit in a list therefore returns false and
                // ends the loop.
                if (target.HitPoints > 0 && target.Effects.ContainsKey(CharacterEffectID.Adaptive))
                {
                    if (target.Effects.ContainsKey(CharacterEffectID.InvulnerableArcane))
                    {
                        damageTracker.AddNarrative(string.Format("You land an attack on the {0} causing {1} physical damage. The {0} adapts their defense from arcane to physical.", target.Name, damage));
                        target.Effects.Remove(CharacterEffectID.InvulnerableArcane);
                    }
                    else
                    {
                        damageTracker.AddNarrative(string.Format("You land an attack on the {0} causing {1} physical damage. Sensing a physical threat, the {0} adapts to counter further physical attack.", target.Name, damage));
                    }
                    var createdEffect = Data.CharacterEffectPool[CharacterEffectID.InvulnerablePhysical].CreateFromTemplate();
                    target.Effects[createdEffect.ID] = createdEffect;
                    
                }
            }
            // Runs only on paths that reached the defense step. Invulnerable, parry and counter
            // narratives are left unfinalized.
            damageTracker.FinalizeNarrativeResponse();
            return true;
        }

        public void ApplyArcaneDamage(List<int> damageToApply, Character target, AttackResultDamage damageTracker, TriggeredEventCollection events)
        {
            ApplyArcaneDamage(damageToApply, target, damageTracker, null, events);
        }
        /// <summary>
        /// Mirrors the physical list overload, but grows arcane defense from AdaptiveDefense.
        /// </summary>
        public void ApplyArcaneDamage(List<int> damageToApply, Character target, AttackResultDamage damageTracker, Character source, TriggeredEventCollection events)
        {
            foreach (var baseDamage in damageToApply)
            {
                // A false result stops the remaining arcane hits. A repelled hit returns true and
                // lets the sequence continue.
                if (ApplyArcaneDamage(baseDamage, target, damageTracker, source, events))
                {
                    if (target.Effects.ContainsKey(CharacterEffectID.AdaptiveDefense))
                    {
                        var adaptiveDefense = target.Effects[CharacterEffectID.AdaptiveDefense];
                        // Shares its ApplicationCount with the physical path, so mixed hits keep
                        // growing one common count.
                        target.AddDefense(adaptiveDefense.ApplicationCount, DamageType.Arcane, events);
                        adaptiveDefense.ApplicationCount += 1;
                    }
                    
                    if (target.Effects.ContainsKey(CharacterEffectID.Chaotic) && target is Enemy)
                    {
                        (target as Enemy).AdvanceActionSequence();
                    }
                }
                else
                {
                    break;
                }
            }
        }
        public bool ApplyArcaneDamage(int baseDamage, Character target, AttackResultDamage damageTracker, TriggeredEventCollection events)
        {
            return ApplyArcaneDamage(baseDamage, target, damageTracker, null, events);
        }
        /// <summary>
        /// Mirrors the physical single-hit path, using the arcane effects, the arcane defense, the
        /// arcane item triggers and InArcaneRecursion.
        /// </summary>
        public bool ApplyArcaneDamage (int baseDamage, Character target, AttackResultDamage damageTracker, Character source, TriggeredEventCollection events)
        {
            GameData data = GameData.GetInstance();
            PlayerCharacter player = data.MainPlayer;
            int damage = baseDamage;
            // Uses the same 1.5 or 1.75 and 0.65 factors as the physical path. For example, base 7
            // under IncreaseArcaneTaken alone becomes 10.5, floored to 10.
            if (target.Effects.ContainsKey(CharacterEffectID.ReduceArcaneTaken) || target.Effects.ContainsKey(CharacterEffectID.IncreaseArcaneTaken))
            {
                double modifiedDamage = damage;
                if (target.Effects.ContainsKey(CharacterEffectID.IncreaseArcaneTaken))
                {
                    // The 1.75 multiplier depends on the arcane buff item, which is separate from
                    // the physical one.
                    modifiedDamage *= target != player && player.HasItem(data.ItemPool["S_INCREASE_ARCANE_TAKEN_BUFF"]) ? 1.75 : 1.5;
                }
                modifiedDamage *= target.Effects.ContainsKey(CharacterEffectID.ReduceArcaneTaken) ? 0.65 : 1;
                damage = (int)System.Math.Floor(modifiedDamage);
            }
            // Invulnerable is checked first, then InvulnerableArcane, then CounterArcane, then
            // CounterAttack, and only one of these applies.
            if (target.Effects.ContainsKey(CharacterEffectID.Invulnerable))
            {
                damageTracker.AddNarrative(string.Format("You attack the {0}, but your attack has no effect as the creature was invulnerable to all damage.", target.Name));
                return false;
            }
            else if (target.Effects.ContainsKey(CharacterEffectID.InvulnerableArcane))
            {
                damageTracker.AddNarrative(string.Format("You attack the {0}, but your attack has no effect as the creature was invulnerable to arcane damage.", target.Name));
                return false;
            }
            else if (target.Effects.ContainsKey(CharacterEffectID.CounterArcane))
            {
                if (target == Data.MainPlayer)
                {
                    damageTracker.AddNarrative("The arcane attack against you is repelled by your Arcane Shield. Your shield is depleted.");
                }
                else
                {
                    damageTracker.AddNarrative(string.Format("Your arcane attack against the {0} is repelled by Arcane Shield, though the damage destroys the creature's shield.", target.Name));
                }
                // Arcane Shield is consumed by this one hit, which returns without recording
                // history or finalizing the narrative.
                target.Effects.Remove(CharacterEffectID.CounterArcane);
                return true;
            }
            else if (target.Effects.ContainsKey(CharacterEffectID.CounterAttack))
            {
                if (target == Data.MainPlayer)
                {
                    damageTracker.AddNarrative("You counter the arcane attack against you, leaving you undamaged.");
                }
                else
                {
                    damageTracker.AddNarrative(string.Format("Your arcane attack against the {0} is countered by your foe.", target.Name));
                }
                target.Effects.Remove(CharacterEffectID.CounterAttack);
                return true;
            }
            // With arcane defense 3 and damage 10, 3 is blocked and 7 is taken. Physical defense
            // is never touched here.
            int blockedDamage = System.Math.Min(target.ArcaneDefense, damage);
            damageTracker.ArcaneDamageBlocked += blockedDamage;
            target.RemoveDefense(blockedDamage, DamageType.Arcane);
            int damageTaken = damage - blockedDamage;
            damageTracker.ArcaneDamageTaken += damageTaken;
            damageTracker.AttacksAdded++;
            if (damageTaken > 0)
            {
                target.ReduceHitPoints(damageTaken);
                // Only InArcaneRecursion is checked, so a physical item trigger inside this block
                // can still fire physical triggers.
                if (!InArcaneRecursion)
                {
                    InArcaneRecursion = true;
                    // The same player-target and player-source split as on the physical path,
                    // matching DamageTakenArcane and DamageCausedArcane as well as the general
                    // triggers.
                    if (target == player)
                    {
                        foreach (var item in player.Items.Values)
                        {
                            foreach (var useableComponent in item.Components.OfType<IUseableComponent>().Where((c) => 
                                c.Trigger == ComponentTrigger.DamageTaken || c.Trigger == ComponentTrigger.DamageTakenArcane
                            ))
                            {
                                var triggeredEvent = new TriggeredEvent(ComponentTrigger.DamageTaken, item);
                                triggeredEvent.CharacterSource = source;
                                triggeredEvent.CharacterTarget = target;
                                events.Add(triggeredEvent);
                                var currentEncounter = data.CurrentEnemyEncounter;
                                triggeredEvent.EventResult.MergeNarratives(useableComponent.Use(currentEncounter, currentEncounter?.DetermineTargetForPlayer(useableComponent.AppliesTo)));
                            }
                        }
                    }
                    else if (source == player)
                    {
                        foreach (var item in player.Items.Values)
                        {
                            foreach (var useableComponent in item.Components.OfType<IUseableComponent>().Where((c) => 
                                c.Trigger == ComponentTrigger.DamageCaused || c.Trigger == ComponentTrigger.DamageCausedArcane
                            ))
                            {
                                // Arcane-only caused components are also recorded under the
                                // general DamageCaused trigger.
                                var triggeredEvent = new TriggeredEvent(ComponentTrigger.DamageCaused, item);
                                triggeredEvent.CharacterSource = source;
                                triggeredEvent.CharacterTarget = target;
                                events.Add(triggeredEvent);
                                var currentEncounter = data.CurrentEnemyEncounter;
                                triggeredEvent.EventResult.MergeNarratives(useableComponent.Use(currentEncounter, currentEncounter?.DetermineTargetForPlayer(useableComponent.AppliesTo, target as Enemy)));
                            }
                        }
                    }
                    // Clearing the flag re-enables arcane item triggers for the next call.
                    InArcaneRecursion = false;
                }
            }
            // Set after item components run, so hit points changed by those components count as
            // well.
            if (target.HitPoints <= 0)
            {
                damageTracker.IsFatal = true;
            }
            Data.History.CurrentEncounterHistory.CurrentTurnHistory.AddDamage(damageTracker);
            // As on the physical path, the reactions depend on the scaled damage and survival, not
            // on the amount taken.
            if (damage > 0)
            {
                if (target.HitPoints > 0 && target.Effects.ContainsKey(CharacterEffectID.Phase))
                {
                    // Phase answers arcane damage with CounterArcane, so the next arcane hit is
                    // repelled.
                    damageTracker.AddNarrative(string.Format("You land an attack on the {0} causing {1} arcane damage. The damage causes the {0} to phase shift out of this plane and gain Arcane Barrier.", target.Name, damage));
                    var createdEffect = Data.CharacterEffectPool[CharacterEffectID.CounterArcane].CreateFromTemplate();
                    target.Effects[createdEffect.ID] = createdEffect;
                }
                if (target.HitPoints > 0 && target.Effects.ContainsKey(CharacterEffectID.Berserker))
                {
                    damageTracker.AddNarrative(string.Format("You land an attack on the {0} causing {1} arcane damage. The damage causes the {0} to enrage and increase its Intensity.", target.Name, damage));
                    var createdEffect = Data.CharacterEffectPool[CharacterEffectID.IncreaseArcaneDealt].CreateFromTemplate();
                    // Stacks IncreaseArcaneDealt through ApplicationCount when the target already
                    // has it.
                    if (target.Effects.ContainsKey(createdEffect.ID))
                    {
                        target.Effects[createdEffect.ID].ApplicationCount++;
                    }
                    else
                    {
                        target.Effects[createdEffect.ID] = createdEffect;
                    }
                }
                if (target.HitPoints > 0 && target.Effects.ContainsKey(CharacterEffectID.Adaptive))
                {
                    // Swapping removes InvulnerablePhysical, so an Adaptive target is never left
                    // holding both invulnerabilities from this step.
                    if (target.Effects.ContainsKey(CharacterEffectID.InvulnerablePhysical))
                    {
                        damageTracker.AddNarrative(string.Format("You land an attack on the {0} causing {1} arcane damage. The {0} adapts their defense from physical to arcane.", target.Name, damage));
                        target.Effects.Remove(CharacterEffectID.InvulnerablePhysical);
                    }
                    else
                    {
                        damageTracker.AddNarrative(string.Format("You land an attack on the {0} causing {1} arcane damage. Sensing a magical threat, the {0} adapts to counter further arcane attacks.", target.Name, damage));
                    }
                    var createdEffect = Data.CharacterEffectPool[CharacterEffectID.InvulnerableArcane].CreateFromTemplate();
                    target.Effects[createdEffect.ID] = createdEffect;
                    
                }
            }
            // Finalizes only after all the reaction narratives above have been added.
            damageTracker.FinalizeNarrativeResponse();
            return true;
        }
    }
}
