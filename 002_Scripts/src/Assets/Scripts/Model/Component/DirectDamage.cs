/*
 * Resolves a direct-damage card component. It picks the characters to hit from AppliesTo, builds a
 * per-hit damage list, applies it through a cached Encounter.Attacks helper, and writes narrative
 * into the PlayCardResult. PlayCard runs each target through DealDirectDamage. For enemies
 * carrying Mirror or Reflection, it then runs MirrorDamage or ReflectDamage, which hit the main
 * player and add into two shared player-side trackers. Per-target damage is kept in
 * result.DamageTrackers and copied into result.AttackResult.DamageMap for enemies before
 * narratives are read. Use wraps PlayCard for non-card effects with a null card, and the component
 * can also render its own description text and swap arcane and physical types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MINELIX.Tragic.Model.Component
{
    /// <summary>
    /// Attack defined as direct physical or arcane damage dealt to its targets.
    /// </summary>
    public class DirectDamage : ICardPlayable, IUseableComponent, IDamageTypeComponent, IAmountComponent, IRepeatableComponent, IEffectDescriptionModifier, IDamageTypeReversable
    {
        /// <summary>
        /// Cached attack helper and the GameData it was built from. AttackUtils compares the two to
        /// decide when the helper must be rebuilt.
        /// </summary>
        private Encounter.Attacks attackUtils;
        private GameData attackUtilsData;

        /// <summary>
        /// Gets or sets the trigger condition for this component.
        /// </summary>
        public ComponentTrigger Trigger { get; set; }

        /// <summary>
        /// Gets or sets the target type for this component.
        /// </summary>
        public TargetType AppliesTo { get; set; }

        /// <summary>
        /// Get or sets the base amount of damage for this component.
        /// </summary>
        public int Amount { get; set; }

        /// <summary>
        /// Gets or sets the damage type for this component.
        /// </summary>
        public DamageType DamageType { get; set; }

        /// <summary>
        /// Gets or sets the number of times this component is repeated/applied.
        /// </summary>
        public int Repeat { get; set; }

        /// <summary>
        /// Gets or sets the method of handling a conditional amount.
        /// </summary>
        public ConditionalValueMethod ConditionalAmount { get; set; }

        /// <summary>
        /// Gets or sets the method of handling a conditional repeat.
        /// </summary>
        public ConditionalValueMethod ConditionalRepeat { get; set; }

        /// <summary>
        /// Gets or sets whether the target of this direct damage is randomly selected.
        /// </summary>
        public bool IsTargetRandomlySelected { get; set; }

        /// <summary>
        /// Gets or sets whether the damage type is reversed with Inverse Polarity equipment.
        /// </summary>
        public bool IsDamageTypeReversed { get; set; }

        /// <summary>
        /// Gets whether this component's DamageType can be changed to its opposite when wearing Inverse Polarity equipment.
        /// </summary>
        public bool IsDamageTypeReversable
        {
            get
            {
                // Only the two single types qualify. Both, or any other type, is reported as not
                // reversable, which matches ReverseDamageType leaving such types unchanged.
                return this.DamageType == DamageType.Arcane || this.DamageType == DamageType.Physical;
            }
        }

        /// <summary>
        /// Card being played, set at the start of PlayCard so DamageModificationCallback can
        /// inspect it during DealDirectDamage. Use passes a null card, which makes the callback add
        /// nothing.
        /// </summary>
        private PlayerCard ParentCard { get; set; }

        private Encounter.Attacks AttackUtils
        {
            get
            {
                // Rebuilds when nothing is cached, or when GameData.GetInstance now returns a
                // different object than the one the helper was made with, so the helper keeps
                // following the current game state.
                if(this.attackUtils == null || this.attackUtilsData != GameData.GetInstance())
                {
                    this.attackUtilsData = GameData.GetInstance();
                    this.attackUtils = new Encounter.Attacks(this.attackUtilsData);
                }

                return this.attackUtils;
            }
        }

        /// <summary>
        /// Creates a new instance of the <see cref="DirectDamage"/> class.
        /// </summary>
        public DirectDamage()
        {
            // Defaults describe one physical hit of zero against a single chosen opponent,
            // triggered on card play.
            this.Amount = 0;
            this.DamageType = DamageType.Physical;
            this.Repeat = 1;
            this.ConditionalAmount = ConditionalValueMethod.None;
            this.ConditionalRepeat = ConditionalValueMethod.None;
            this.AppliesTo = TargetType.SingleOpponent;
            this.Trigger = ComponentTrigger.CardPlay;
            this.IsTargetRandomlySelected = false;
            this.IsDamageTypeReversed = false;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="DirectDamage"/> class
        /// </summary>
        public DirectDamage(int amount, DamageType damageType) : this()
        {
            this.Amount = amount;
            this.DamageType = damageType;
            this.Repeat = 1;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="DirectDamage"/> class.
        /// </summary>
        /// <param name="other">The direct damage to copy from.</param>
        public DirectDamage(DirectDamage other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            // Copies every settable property. ParentCard and the cached attack helper are not
            // carried over, so the copy sets or builds them on its own first play.
            this.Amount = other.Amount;
            this.DamageType = other.DamageType;
            this.Repeat = other.Repeat;
            this.ConditionalAmount = other.ConditionalAmount;
            this.ConditionalRepeat = other.ConditionalRepeat;
            this.Trigger = other.Trigger;
            this.AppliesTo = other.AppliesTo;
            this.IsTargetRandomlySelected = other.IsTargetRandomlySelected;
            this.IsDamageTypeReversed = other.IsDamageTypeReversed;
        }

        /// <summary>
        /// Creates a copy of this component.
        /// </summary>
        /// <returns>A copy of this.</returns>
        public IComponent MakeCopy()
        {
            return new DirectDamage(this);
        }

        /// <summary>
        /// Executes functions to play a card with this component.
        /// </summary>
        /// <param name="encounter">The EnemyEncounter where this was played.</param>
        /// <param name="card">The PlayerCard which contains this card component.</param>
        /// <param name="target">The indicated target, if targeting a Character.</param>
        /// <param name="result">The PlayCardResult which tracks the results of this card play.</param>
        public void PlayCard(EnemyEncounter encounter, PlayerCard card, Character target, PlayCardResult result)
        {
            // Shouldn't need to do this manually as it should be cleared between plays.
            result.AttackResult.DamageMap.Clear();
            // Trackers from any earlier use of this result are dropped, so totals, the Sleep check
            // and the damage map reflect only this play.
            result.DamageTrackers.Clear();

            // These two player-side trackers collect all damage bounced back by Mirror and
            // Reflection across every enemy hit in this play, so one summary line can be written
            // for each at the end.
            AttackResultDamage reflectDamageCount = new AttackResultDamage(GameData.GetInstance().MainPlayer);
            AttackResultDamage mirrorDamageCount = new AttackResultDamage(GameData.GetInstance().MainPlayer);
            this.ParentCard = card;

            if (this.AppliesTo == TargetType.AllOpponents)
            {
                foreach (var enemy in encounter.Enemies)
                {
                    if (!result.DamageTrackers.ContainsKey(enemy)) result.DamageTrackers[enemy] = new AttackResultDamage(enemy);
                    var damageTracker = result.DamageTrackers[enemy];

                    // DealDirectDamage runs before the Mirror and Reflection checks, so those
                    // steps can read what this enemy actually took in its tracker.
                    DealDirectDamage(this.AttackUtils, this, enemy, damageTracker, result.TriggeredEvents);

                    if (enemy.Effects.ContainsKey(MINELIX.Tragic.Model.Effect.CharacterEffectID.Mirror))
                    {
                        MirrorDamage(this.AttackUtils, damageTracker, mirrorDamageCount, result.TriggeredEvents);
                    }

                    if (enemy.Effects.ContainsKey(MINELIX.Tragic.Model.Effect.CharacterEffectID.Reflection))
                    {
                        ReflectDamage(this.AttackUtils, damageTracker, reflectDamageCount, enemy.Effects[MINELIX.Tragic.Model.Effect.CharacterEffectID.Reflection], result.TriggeredEvents);
                    }
                }
            }
            else if(this.AppliesTo == TargetType.SingleOpponent)
            {
                var selectedTarget = target;
                if(this.IsTargetRandomlySelected)
                {
                    var random = GameData.GetInstance().GameRandom;
                    // The random pick replaces the chosen target, and target is overwritten too,
                    // so the conditional repeat and the repeat heading later name the enemy
                    // actually hit.
                    selectedTarget = encounter.Enemies[random.Next(encounter.Enemies.Count)];
                    target = selectedTarget;
                }

                if (!result.DamageTrackers.ContainsKey(selectedTarget)) result.DamageTrackers[selectedTarget] = new AttackResultDamage(selectedTarget);
                var damageTracker = result.DamageTrackers[selectedTarget];

                DealDirectDamage(this.AttackUtils, this, selectedTarget, damageTracker, result.TriggeredEvents);

                if (selectedTarget.Effects.ContainsKey(MINELIX.Tragic.Model.Effect.CharacterEffectID.Mirror))
                {
                    MirrorDamage(this.AttackUtils, damageTracker, mirrorDamageCount, result.TriggeredEvents);
                }

                if (selectedTarget.Effects.ContainsKey(MINELIX.Tragic.Model.Effect.CharacterEffectID.Reflection))
                {
                    ReflectDamage(this.AttackUtils, damageTracker, reflectDamageCount, selectedTarget.Effects[MINELIX.Tragic.Model.Effect.CharacterEffectID.Reflection], result.TriggeredEvents);
                }
            }
            else if(this.AppliesTo == TargetType.Self)
            {
                // Self-damage hits the main player and writes its own narrative, then returns
                // early. No damage map entry, repeat heading or reflect/mirror summary is produced
                // in this case.
                GameData game = GameData.GetInstance();
                if (!result.DamageTrackers.ContainsKey(game.MainPlayer)) result.DamageTrackers[game.MainPlayer] = new AttackResultDamage(game.MainPlayer);
                var damageTracker = result.DamageTrackers[game.MainPlayer];

                DealDirectDamage(this.AttackUtils, this, game.MainPlayer, damageTracker, result.TriggeredEvents);

                StringBuilder text = new StringBuilder();
                // Example: a tracker with 4 physical and 0 arcane gives "You take 4 physical
                // damage from <card name>." With no card, the sentence just ends in a period.
                if (damageTracker.TotalArcaneDamage > 0 && damageTracker.TotalPhysicalDamage > 0)
                {
                    text.Append($"You take {damageTracker.TotalPhysicalDamage} physical and {damageTracker.TotalArcaneDamage} arcane damage");
                }
                else if(damageTracker.TotalArcaneDamage > 0)
                {
                    text.Append($"You take {damageTracker.TotalArcaneDamage} arcane damage");
                }
                else if(damageTracker.TotalPhysicalDamage > 0)
                {
                    text.Append($"You take {damageTracker.TotalPhysicalDamage} physical damage");
                }
                else
                {
                    text.Append($"You take no damage");
                }

                if(card == null)
                {
                    text.Append('.');
                }
                else
                {
                    text.Append($" from {card.Name}.");
                }

                result.AddNarrative(text.ToString());
                return;
            }

            // Only trackers whose target is an Enemy are copied into the damage map, which
            // GetNarratives reads just below.
            foreach(var attackTracker in result.DamageTrackers.Values)
            {
                if(attackTracker.Target is Enemy enemy)
                {
                    result.AttackResult.DamageMap[enemy] = attackTracker;
                }
            }

            // The repeat count is resolved here, after damage was dealt, only to word the
            // multi-hit heading. DealDirectDamage resolved its own count for the actual hits,
            // passing no result.
            int repeatCount = this.Repeat;
            if(this.ConditionalRepeat != ConditionalValueMethod.None)
            {
                repeatCount = GameData.GetInstance().History.CurrentEncounterHistory.ResolveConditionalValue(this.ConditionalRepeat, target, result);
            }

            if(repeatCount > 1)
            {
                // With SingleOpponent and a repeat of 3 this reads "You attack the <name> 3
                // times:". Any other target type reads "all opponents".
                result.AddNarrative($"You attack {(this.AppliesTo == TargetType.SingleOpponent ? $"the {target.Name}" : "all opponents")} {repeatCount} times:");
            }

            // Per-enemy narratives come from the damage map filled just above, so that copy must
            // happen before this loop.
            foreach(var narrative in result.AttackResult.GetNarratives())
            {
                result.AddNarrative(narrative);
            }

            // The wording depends on which types are non-zero. The final branch reports arcane
            // whenever physical is zero.
            if(reflectDamageCount.TotalDamage > 0)
            {
                if(reflectDamageCount.TotalPhysicalDamage > 0 && reflectDamageCount.TotalArcaneDamage > 0)
                {
                    result.AddNarrative($"{reflectDamageCount.TotalPhysicalDamage} physical damage and {reflectDamageCount.TotalArcaneDamage} arcane damage was reflected back at you during your attack.");
                }
                else if(reflectDamageCount.TotalPhysicalDamage > 0)
                {
                    result.AddNarrative($"{reflectDamageCount.TotalPhysicalDamage} physical damage was reflected back at you during your attack.");
                }
                else
                {
                    result.AddNarrative($"{reflectDamageCount.TotalArcaneDamage} arcane damage was reflected back at you during your attack.");
                }
            }

            if(mirrorDamageCount.TotalDamage > 0)
            {
                if(mirrorDamageCount.TotalPhysicalDamage > 0 && mirrorDamageCount.TotalArcaneDamage > 0)
                {
                    result.AddNarrative($"{mirrorDamageCount.TotalPhysicalDamage} physical damage and {mirrorDamageCount.TotalArcaneDamage} arcane damage was mirrored back at you during your attack.");
                }
                else if (mirrorDamageCount.TotalPhysicalDamage > 0)
                {
                    result.AddNarrative($"{mirrorDamageCount.TotalPhysicalDamage} physical damage was mirrored back at you during your attack.");
                }
                else
                {
                    result.AddNarrative($"{mirrorDamageCount.TotalArcaneDamage} arcane damage was mirrored back at you during your attack.");
                }
            }
        }

        /// <summary>
        /// Executes functions to use a non-card effect with this component.
        /// </summary>
        /// <param name="encounter">The EnemyEncounter where this was used.</param>
        /// <param name="target">The indicated target, if targeting a Character.</param>
        /// <returns>An instance of <see cref="Events.GameEventResult"/> containing the details of the result of this.</returns>
        public Events.GameEventResult Use(EnemyEncounter encounter, Character target)
        {
            var result = new PlayCardResult(encounter, null, target);
            this.PlayCard(encounter, null, target, result);
            return new Events.GameEventResult(result);
        }

        /// <summary>
        /// Executes functions to dynamically modify the damage component damage.
        /// </summary>
        /// <returns>The additional damage to add to the base amount.</returns>
        public int DamageModificationCallback()
        {
            // Without a parent card, as when called through Use, no bonus is added.
            if (this.ParentCard == null)
            {
                return 0;
            }

            // Special modification
            if (this.ParentCard.ID == "B_DAMAGE_INCREASE_WEAPONS")
            {
                // Example: three cards in hand that carry a WeaponUse component give a bonus of 6.
                // DealDirectDamage adds that bonus to each hit.
                EnemyEncounter encounter = GameData.GetInstance().CurrentEnemyEncounter;
                return 2 * encounter.Hand.Cards.Count(c => c.HasComponent<WeaponUse>());
            }

            return 0;
        }

        /// <inheritdoc />
        public string ModifyEffectDescription(string source)
        {
            // With no source text, a description is built from the fields. For example, Amount 3,
            // Repeat 2, Arcane and AllOpponents give "Deal 3x2 arcane damage to all enemies". A
            // non-empty source is returned untouched.
            if(String.IsNullOrEmpty(source))
            {
                StringBuilder strb = new StringBuilder();
                strb.Append("Deal ");
                strb.Append(Amount.ToString());
                if(Repeat > 1)
                {
                    strb.Append($"x{Repeat}");
                }
                strb.Append(' ');

                if(DamageType == DamageType.Physical)
                {
                    strb.Append("physical damage");
                }
                else if(DamageType == DamageType.Arcane)
                {
                    strb.Append("arcane damage");
                }

                if(AppliesTo == TargetType.Self)
                {
                    strb.Append(" to yourself");
                }
                else if(AppliesTo == TargetType.AllOpponents)
                {
                    strb.Append(" to all enemies");
                }

                return strb.ToString();
            }

            return source;
        }

        /// <inheritdoc />
        public void ReverseDamageType()
        {
            // The flag toggles on every call, while only Arcane and Physical actually swap, so two
            // calls restore the original state.
            this.IsDamageTypeReversed = !this.IsDamageTypeReversed;
            if (this.DamageType == DamageType.Arcane)
            {
                this.DamageType = DamageType.Physical;
            }
            else if (this.DamageType == DamageType.Physical)
            {
                this.DamageType = DamageType.Arcane;
            }
        }

        private void DealDirectDamage(Encounter.Attacks attacks, DirectDamage damage, Character target, AttackResultDamage damageTracker, Events.TriggeredEventCollection events)
        {
            // The tracker must belong to the character being hit, since its totals drive the Sleep
            // check and the later damage map.
            if (target != damageTracker.Target)
                throw new ArgumentException("Target and Damage Tracker Target did not match");

            GameData game = GameData.GetInstance();
            PlayerCharacter player = game.MainPlayer;
            List<int> rawPhysDamage = new List<int>();
            List<int> rawArcaneDamage = new List<int>();

            // ReversePolarity on the main player swaps physical and arcane for each hit, without
            // changing the component's own DamageType.
            bool reversePolarity = game.MainPlayer.Effects.ContainsKey(MINELIX.Tragic.Model.Effect.CharacterEffectID.ReversePolarity);
            int amount = damage.Amount;
            int repeat = damage.Repeat;
            DamageType type = damage.DamageType;

            if(damage.ConditionalAmount != ConditionalValueMethod.None)
            {
                // Conditional values are resolved against the character being hit, with no result
                // passed in.
                amount = game.History.CurrentEncounterHistory.ResolveConditionalValue(damage.ConditionalAmount, target, null);
            }

            if(damage.ConditionalRepeat != ConditionalValueMethod.None)
            {
                repeat = game.History.CurrentEncounterHistory.ResolveConditionalValue(damage.ConditionalRepeat, target, null);
            }

            // The callback bonus is added to the per-hit amount before the loop, so every repeat
            // carries it.
            amount += damage.DamageModificationCallback();

            // One list entry is added per hit. A Both or other non-specific type throws on the
            // first hit, while a repeat of zero or less leaves both lists empty and deals nothing.
            for (int i = 0; i < repeat; ++i)
            {
                if (!reversePolarity && type == DamageType.Physical || reversePolarity && type == DamageType.Arcane)
                {
                    rawPhysDamage.Add(amount);
                }
                else if (!reversePolarity && type == DamageType.Arcane || reversePolarity && type == DamageType.Physical)
                {
                    rawArcaneDamage.Add(amount);
                }
                else
                {
                    throw new Exception("Did not expect a direct damage card component without specific damage type.");
                }
            }

            // Player modifiers apply per hit in a fixed order: flat increases, then a 25% cut
            // rounded down, then physical doubling. Example: 6 physical with an increase of 2,
            // ReducePhysicalDealt and DoublePhysicalDealt gives 6+2=8, then floor(8*0.75)=6, then
            // 6*2=12.
            if (player.Effects.ContainsKey(MINELIX.Tragic.Model.Effect.CharacterEffectID.IncreasePhysicalDealt))
            {
                var increase = player.Effects[MINELIX.Tragic.Model.Effect.CharacterEffectID.IncreasePhysicalDealt].ApplicationCount;
                rawPhysDamage = rawPhysDamage.Select(x => x + increase).ToList();
            }

            if (player.Effects.ContainsKey(MINELIX.Tragic.Model.Effect.CharacterEffectID.IncreaseArcaneDealt))
            {
                var increase = player.Effects[MINELIX.Tragic.Model.Effect.CharacterEffectID.IncreaseArcaneDealt].ApplicationCount;
                rawArcaneDamage = rawArcaneDamage.Select(x => x + increase).ToList();
            }

            if (player.Effects.ContainsKey(MINELIX.Tragic.Model.Effect.CharacterEffectID.ReducePhysicalDealt))
            {
                rawPhysDamage = rawPhysDamage.Select(x => (int)Math.Floor(x * 0.75)).ToList();
            }

            if (player.Effects.ContainsKey(MINELIX.Tragic.Model.Effect.CharacterEffectID.ReduceArcaneDealt))
            {
                rawArcaneDamage = rawArcaneDamage.Select(x => (int)Math.Floor(x * 0.75)).ToList();
            }

            if (player.Effects.ContainsKey(MINELIX.Tragic.Model.Effect.CharacterEffectID.DoublePhysicalDealt))
            {
                rawPhysDamage = rawPhysDamage.Select(x => x * 2).ToList();
            }

            // Both lists are passed on even when empty, with the main player given as the
            // attacker.
            attacks.ApplyPhysicalDamage(rawPhysDamage, target, damageTracker, player, events);
            attacks.ApplyArcaneDamage(rawArcaneDamage, target, damageTracker, player, events);

            // Sleep is removed only when this target's tracker shows damage above zero. Because
            // PlayCard starts each play with fresh trackers, this means damage taken in this play.
            if (target.Effects.ContainsKey(MINELIX.Tragic.Model.Effect.CharacterEffectID.Sleep) && damageTracker.TotalDamage > 0)
            {
                events.AddNarrative($"Attacking the {target.Name} caused it to wake from Sleep.");
                target.Effects.Remove(MINELIX.Tragic.Model.Effect.CharacterEffectID.Sleep);
            }
        }

        /// <summary>
        /// Mirror sends the full arcane and physical totals recorded for the enemy back to the main
        /// player, adding them into the shared mirror tracker.
        /// </summary>
        private void MirrorDamage(Encounter.Attacks attacks, AttackResultDamage sourceDamage, AttackResultDamage reflectionDamageTracker, Events.TriggeredEventCollection events)
        {
            GameData game = GameData.GetInstance();
            if (sourceDamage.TotalArcaneDamage > 0)
            {
                attacks.ApplyArcaneDamage(sourceDamage.TotalArcaneDamage, game.MainPlayer, reflectionDamageTracker, events);
            }

            if (sourceDamage.TotalPhysicalDamage > 0)
            {
                attacks.ApplyPhysicalDamage(sourceDamage.TotalPhysicalDamage, game.MainPlayer, reflectionDamageTracker, events);
            }
        }

        /// <summary>
        /// Reflection sends back a fixed amount equal to the effect's ApplicationCount for each
        /// damage type the enemy took, however much it took. For example, 10 physical taken with
        /// ApplicationCount 3 returns 3 physical to the main player.
        /// </summary>
        private void ReflectDamage(Encounter.Attacks attacks, AttackResultDamage sourceDamage, AttackResultDamage reflectionDamageTracker, MINELIX.Tragic.Model.Effect.ICharacterEffect reflectEffect, Events.TriggeredEventCollection events)
        {
            GameData game = GameData.GetInstance();

            if(sourceDamage.TotalArcaneDamage > 0)
            {
                attacks.ApplyArcaneDamage(reflectEffect.ApplicationCount, game.MainPlayer, reflectionDamageTracker, events);
            }

            if (sourceDamage.TotalPhysicalDamage > 0)
            {
                attacks.ApplyPhysicalDamage(reflectEffect.ApplicationCount, game.MainPlayer, reflectionDamageTracker, events);
            }
        }
    }
}
