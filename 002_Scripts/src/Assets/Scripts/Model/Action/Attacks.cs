/*
 * Resolves one enemy's direct-damage attack against the main player. ApplyAction first settles the
 * damage type, which is swapped when the enemy has ReversePolarity. It then adjusts the per-hit
 * amount by the enemy's dealt-damage effects and lands one hit or a list of hits through the
 * encounter Attacks helper. Next it writes a narrative line and merges the damage into the shared
 * EnemyActionResult. Only after that does it run the SoulDrain, Mirror and Reflection follow-ups,
 * which read what the hits did. CreateFromTemplate rolls a concrete Amount from the
 * MinAmount–MaxAmount range on a copy, so the template itself is never changed.
 */
using MINELIX.Tragic.Model.Effect;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MINELIX.Tragic.Model.Action
{
    /// <summary>
    /// General parameterizable direct damage attack
    /// For poison/burning damage use the effects
    /// </summary>
    public class DirectDamageAttack : IAmountAction, ICharacterAction, IDamageTypeAction, IRepeatableAction
    {
        public string ID { get; set; }
        public bool IsOnlyOnce { get; set; }
        public int UseCount { get; set; }
        public int ChanceWeight { get; set; }
        public string Title { get; set; }
        public string PreviewText { get; set; }
        public bool IsTemplate { get; set; }
        public DamageType DamageType { get; set; }
        public int MaxAmount { get; set; }
        public int MinAmount { get; set; }
        public int Amount { get; set; }
        /// <summary>
        /// Number of hits. Any value above 1 takes the repeated-hit path in ApplyAction; 1 or less
        /// lands a single hit.
        /// </summary>
        public int Repeat { get; set; }

        public string Tooltip
        {
            // Example: Amount 6, Repeat 3, Physical gives "Deal 6x3 physical damage". With Repeat
            // 1 the "xN" part is left out. A non-empty TooltipOverride replaces the generated
            // text.
            get => !string.IsNullOrEmpty(TooltipOverride) ? TooltipOverride : string.Format("Deal {0}{1} {2} damage", Amount, Repeat == 1 ? string.Empty : "x" + Repeat.ToString(), DamageType == DamageType.Physical ? "physical" : "arcane");
        }
        public string TooltipOverride { get; set; }

        public DirectDamageAttack()
        {
            Title = "Attack";
            DamageType = DamageType.Physical;
            // With these defaults an unconfigured template rolls an Amount of 0 or 1 in
            // CreateFromTemplate.
            MaxAmount = 1;
            MinAmount = 0;
            Amount = 0;
            Repeat = 1;
            ChanceWeight = 1;
        }

        /// <summary>
        /// Copies every settable member except IsTemplate, which keeps its default of false.
        /// </summary>
        public DirectDamageAttack(DirectDamageAttack other)
        {
            ID = other.ID;
            IsOnlyOnce = other.IsOnlyOnce;
            UseCount = other.UseCount;
            ChanceWeight = other.ChanceWeight;
            Title = other.Title;
            PreviewText = other.PreviewText;
            TooltipOverride = other.TooltipOverride;
            DamageType = other.DamageType;
            MaxAmount = other.MaxAmount;
            MinAmount = other.MinAmount;
            Amount = other.Amount;
            Repeat = other.Repeat;
        }

        public bool GetIsAttack()
        {
            return true;
        }

        public bool GetIsBlock()
        {
            return false;
        }

        public bool GetIsEffect()
        {
            return false;
        }

        public DamageType GetDamageType()
        {
            return DamageType;
        }

        public Tuple<int, int> GetDisplayValue()
        {
            // Reports the base per-hit Amount and the hit count. These are not the values after
            // the enemy's effects that ApplyAction actually uses.
            return new Tuple<int, int>(Amount, Repeat);
        }

        public void ApplyAction(EnemyEncounter encounter, Enemy enemy, EnemyActionResult result)
        {
            var gameData = GameData.GetInstance();
            var attacksUtil = new MINELIX.Tragic.Encounter.Attacks(gameData);
            var damageResult = new AttackResultDamage(gameData.MainPlayer);

            // ReversePolarity maps Physical to Arcane and every other type to Physical. A reversed
            // Both or None attack therefore lands as Physical instead of reaching the exception
            // below.
            var reverseAggression = enemy.Effects.ContainsKey(CharacterEffectID.ReversePolarity);
            //first, determine if this enemy's attack type is reversed
            DamageType attackIsOfType = DamageType;
            if (reverseAggression)
            {
                attackIsOfType = this.DamageType == DamageType.Physical ? DamageType.Arcane : DamageType.Physical;
            }

            //Now, calculate the amount that is getting through
            int amountAfterEnemyActions = Amount;
            if (attackIsOfType == DamageType.Arcane && enemy.Effects.ContainsKey(CharacterEffectID.IncreaseArcaneDealt))
            {
                // The effect's ApplicationCount is used directly as the flat bonus per hit.
                amountAfterEnemyActions += enemy.Effects[CharacterEffectID.IncreaseArcaneDealt].ApplicationCount;
            }
            if (attackIsOfType == DamageType.Physical && enemy.Effects.ContainsKey(CharacterEffectID.IncreasePhysicalDealt))
            {
                amountAfterEnemyActions += enemy.Effects[CharacterEffectID.IncreasePhysicalDealt].ApplicationCount;
            }
            if (attackIsOfType == DamageType.Arcane && enemy.Effects.ContainsKey(CharacterEffectID.ReduceArcaneDealt))
            {
                // The ratio drops from 0.75 to 0.6 when the player holds the item found under this
                // ItemPool key. With it, 13 × 0.6 = 7.8 floors to 7.
                var reductionRatio = gameData.MainPlayer.HasItem(gameData.ItemPool["S_REDUCE_ARCANE_DEALT_BUFF"]) ? 0.6f : 0.75f;
                amountAfterEnemyActions = (int)Math.Floor(amountAfterEnemyActions * reductionRatio);
            }
            else if (attackIsOfType == DamageType.Physical && enemy.Effects.ContainsKey(CharacterEffectID.ReducePhysicalDealt))
            {
                var reductionRatio = gameData.MainPlayer.HasItem(gameData.ItemPool["S_REDUCE_PHYSICAL_DEALT_BUFF"]) ? 0.6f : 0.75f;
                amountAfterEnemyActions = (int)Math.Floor(amountAfterEnemyActions * reductionRatio);
            }

            //attack using the repeat
            if (Repeat > 1)
            {
                // Every hit carries the same adjusted amount. Repeat 3 with an amount of 9 gives
                // the list [9, 9, 9] for the helper to apply.
                List<int> repeatedAttacks = new List<int>();
                for (int i = 0; i < Repeat; i++)
                {
                    repeatedAttacks.Add(amountAfterEnemyActions);
                }

                if (attackIsOfType == DamageType.Physical)
                {
                    attacksUtil.ApplyPhysicalDamage(repeatedAttacks, gameData.MainPlayer, damageResult, enemy, result.TriggeredEvents);
                }
                else if (attackIsOfType == DamageType.Arcane)
                {
                    attacksUtil.ApplyArcaneDamage(repeatedAttacks, gameData.MainPlayer, damageResult, enemy, result.TriggeredEvents);
                }
                else
                {
                    // Only Both or None attacks without ReversePolarity get here.
                    throw new Exception("Enemy attacked with unsupported damage type");
                }

                //generically compose attack text we can override later with more serious text if we want to.
                if (damageResult.TotalBlocked == 0)
                {
                    result.AddNarrative(string.Format("The {0} attacks you {1} times, dealing {2} damage.", enemy.Name, Repeat, damageResult.TotalDamage));
                }
                else if (damageResult.TotalDamageTaken == 0)
                {
                    result.AddNarrative(string.Format("The {0} attacks you {1} times, dealing {2} damage, but you are able to defend against it all.", enemy.Name, Repeat, damageResult.TotalDamage));
                }
                else
                {
                    result.AddNarrative(string.Format("The {0} attacks you {1} times, dealing {2} damage, {3} of which you defend.", enemy.Name, Repeat, damageResult.TotalDamage, damageResult.TotalBlocked));
                }
                // Merging into the result is what lets the SoulDrain check below see this attack's
                // damage through result.DamageTracker.
                result.AddDamage(damageResult);
            }
            else  
            { 
                // Also reached with a Repeat of 0 or less, which still lands exactly one hit.
                if (attackIsOfType == DamageType.Physical)
                {
                    attacksUtil.ApplyPhysicalDamage(amountAfterEnemyActions, gameData.MainPlayer, damageResult, enemy, result.TriggeredEvents);
                }
                else if (attackIsOfType == DamageType.Arcane)
                {
                    attacksUtil.ApplyArcaneDamage(amountAfterEnemyActions, gameData.MainPlayer, damageResult, enemy, result.TriggeredEvents);
                }
                else
                {
                    throw new Exception("Enemy attacked with unsupported damage type");
                }

                //generically compose attack text we can override later with more serious text if we want to.
                if (damageResult.TotalBlocked == 0)
                {
                    result.AddNarrative(string.Format("The {0} attacks you, dealing {1} damage.", enemy.Name, damageResult.TotalDamage));
                }
                else if (damageResult.TotalDamageTaken == 0)
                {
                    result.AddNarrative(string.Format("The {0} attacks you, dealing {1} damage, though none of it is able to penetrate your defenses.", enemy.Name, damageResult.TotalDamage));
                }
                else
                {
                    result.AddNarrative(string.Format("The {0} attacks you, dealing {1} damage, {2} of which you are able to defend.", enemy.Name, damageResult.TotalDamage, damageResult.TotalBlocked));
                }
                result.AddDamage(damageResult);
            }

            //add any special logic for this attack
            if (enemy.Effects.ContainsKey(CharacterEffectID.SoulDrain))
            {
                // Reads the result's combined tracker, not just this attack's damageResult. Any
                // damage taken that is already recorded in the result therefore also triggers the
                // drain.
                if (result.DamageTracker.TotalDamageTaken > 0)
                {
                    // Takes at most 5 Soul Essence. A player with 3 loses 3; a player with 0 loses
                    // nothing and gets no narrative line.
                    var amountDrained = Math.Min(5, gameData.MainPlayer.Currency);
                    if (amountDrained > 0)
                    {
                        gameData.MainPlayer.Currency -= amountDrained;
                        result.AddNarrative(string.Format("As the {0} damages you, it sucks away {1} of your Soul Essence.", enemy.Name, amountDrained));
                        // Signals the caller that the player's currency shown on screen has
                        // changed.
                        result.IsCharacterSheetUpdateRequired = true;
                    }
                }
            }

            //do an attack back on the enemy with the same amount of damage
            //if it was arcane or phys, the mirrored attack of the same type as the original
            //if it was both, the same amount of physical and arcane
            if (gameData.MainPlayer.Effects.ContainsKey(CharacterEffectID.Mirror))
            {
                //counter attack with damage of the same type as the original damage
                AttackResultDamage resultCounter = new AttackResultDamage(enemy);
                // Mirror sends back the exact arcane and physical totals of this attack, each as a
                // separate hit on the enemy. An attack that dealt 0 of a type sends none of it
                // back.
                if (damageResult.TotalArcaneDamage > 0)
                {
                    attacksUtil.ApplyArcaneDamage(damageResult.TotalArcaneDamage, enemy, resultCounter, result.TriggeredEvents);
                }
                if (damageResult.TotalPhysicalDamage > 0)
                {
                    attacksUtil.ApplyPhysicalDamage(damageResult.TotalPhysicalDamage, enemy, resultCounter, result.TriggeredEvents);
                }
                // HitPoints is checked after both counter hits, so the kill line covers either
                // type finishing the enemy.
                if(enemy.HitPoints == 0)
                {
                    result.AddNarrative(string.Format("The mirrored damage from the {0} attack on you kills the creature.", enemy.Name));
                }
                else
                {
                    result.AddNarrative(string.Format("The damage caused by the attack of the {0} mirrors back on the creature causing it {1} damage.", enemy.Name, resultCounter.TotalDamageTaken));
                }
            }


            //now, if you have the reflection skill, this reflects damage back on the enemy
            if (gameData.MainPlayer.Effects.ContainsKey(CharacterEffectID.Reflection))
            {
                // The returned amount is the Reflection effect's ApplicationCount, not the damage
                // received.
                var reflectEffect = gameData.MainPlayer.Effects[CharacterEffectID.Reflection];

                //counter attack with damage of the same type as the original damage
                AttackResultDamage resultCounter = new AttackResultDamage(enemy);
                // Each damage type present in the attack triggers its own hit of ApplicationCount.
                // An attack carrying both types reflects twice.
                if (damageResult.TotalArcaneDamage > 0)
                {
                    attacksUtil.ApplyArcaneDamage(reflectEffect.ApplicationCount, enemy, resultCounter, result.TriggeredEvents);
                }
                if (damageResult.TotalPhysicalDamage > 0)
                {
                    attacksUtil.ApplyPhysicalDamage(reflectEffect.ApplicationCount, enemy, resultCounter, result.TriggeredEvents);
                }
                if (enemy.HitPoints == 0)
                {
                    result.AddNarrative(string.Format("The reflected damage from the {0} attack on you kills the creature.", enemy.Name));
                }
                else
                {
                    result.AddNarrative(string.Format("The damage caused by the attack of the {0} reflects back on the creature causing it {1} damage.", enemy.Name, resultCounter.TotalDamageTaken));
                }

            }
        }

        public ICharacterAction CreateFromTemplate()
        {
            DirectDamageAttack attack = new DirectDamageAttack(this);
            // Random.Next excludes its upper bound, hence the +1. MinAmount 4 and MaxAmount 7 roll
            // 4 to 7 inclusive. Random.Next throws if MinAmount exceeds MaxAmount + 1.
            attack.Amount = GameData.GetInstance().GameRandom.Next(attack.MinAmount, attack.MaxAmount + 1);
            attack.IsTemplate = false;
            return attack;
        }

        public ICharacterAction MakeCopy()
        {
            // Keeps the already rolled Amount, so a copy of a concrete attack hits for the same
            // value.
            return new DirectDamageAttack(this);
        }

        private static string GetDamageTypeDescription(DamageType damageType)
        {
            switch (damageType)
            {
                case DamageType.Physical:
                    return "Physical";
                case DamageType.Arcane:
                    return "Arcane";
                case DamageType.Both:
                    return "Both";
                case DamageType.None:
                    return "None";
            }
            // Returned for any enum value outside the four handled cases.
            return "???";
        }

        public override string ToString()
        {
            return string.Format("DirectDamageAttack: {0} {1}", Amount, GetDamageTypeDescription(DamageType));
        }
    }
}
