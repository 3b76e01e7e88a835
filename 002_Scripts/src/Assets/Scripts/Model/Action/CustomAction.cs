/*
 * Runs enemy actions whose behaviour is scripted per ID rather than configured by data. Activate
 * picks this turn's move, usually by building an innerAction such as an attack, effect, block,
 * heal, enemy spawn or combined action. Most getters then defer to that inner action whenever one
 * exists. ApplyAction runs the inner action, except for snakes without one, which split into
 * smaller snakes. Activate must run on the same instance before ApplyAction, because the copy
 * constructor does not carry innerAction. CreateFromTemplate links each instance back to its
 * template, and the hydra advances its turn counter on that template.
 */
using MINELIX.Tragic.Model.Effect;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MINELIX.Tragic.Model.Action
{
    /// <summary>
    /// An action defined totally in code
    /// </summary>
    public class CustomAction : ICharacterAction, ILinkedEffectAction
    {
        public string ID { get; set; }
        public bool IsOnlyOnce { get; set; }
        public int UseCount { get; set; }
        public int ChanceWeight { get; set; }
        public string Title
        {
            // The setter writes only the backing field. While an inner action exists, a value
            // assigned here stays hidden behind the inner action's title.
            get => innerAction == null ? title : innerAction.Title;
            set => title = value;
        }
        public string PreviewText { get; set; }
        public string Tooltip
        {
            // The setter writes TooltipOverride. Any tooltip assigned through it therefore
            // outranks the inner action's tooltip from then on.
            get => !string.IsNullOrEmpty(TooltipOverride) ? TooltipOverride : innerAction == null ? TooltipOverride : innerAction.Tooltip;
            set => TooltipOverride = value;
        }
        public string TooltipOverride { get; set; }
        public bool IsTemplate { get; set; }
        public int Amount { get; set; }
        /// <summary>
        /// Falls back to a new empty list when there is no inner action or the inner action has no
        /// linked effects.
        /// </summary>
        public List<CharacterEffectID> LinkedEffects
        {
            get
            {
                if (innerAction != null && innerAction is ILinkedEffectAction linkedEffectAction)
                {
                    return linkedEffectAction.LinkedEffects;
                }

                return new List<CharacterEffectID>();
            }
        }

        private string title;
        /// <summary>
        /// Shown when no inner action exists, for example on the snake "Separate" turn, which
        /// resets it to this value.
        /// </summary>
        private Tuple<int, int> displayValue = new Tuple<int, int>(-1, 1);
        private DamageType damageType = DamageType.None;

        // for counting the turns of the bosses
        public int InternalCount { get; set; }
        /// <summary>
        /// Set only by CreateFromTemplate. The hydra logic increments InternalCount here, and the
        /// next instance created from the template starts from the advanced count.
        /// </summary>
        public CustomAction ParentTemplate { get; set; }

        /// <summary>
        /// Chosen anew by Activate each turn. When it is non-null, the GetIs*, GetDamageType,
        /// GetDisplayValue, Title and LinkedEffects members all read from it instead of the fields
        /// below.
        /// </summary>
        private ICharacterAction innerAction;
        private bool isAttack;
        private bool isBlock;
        private bool isEffect;

        public CustomAction()
        {
            ChanceWeight = 1;
        }

        /// <summary>
        /// Leaves innerAction, ParentTemplate, displayValue, damageType and the isAttack, isBlock
        /// and isEffect flags at their defaults. Title is read through its getter, so the copy
        /// stores the source's inner title, if it has one, as its own.
        /// </summary>
        public CustomAction(CustomAction other)
        {
            ID = other.ID;
            IsOnlyOnce = other.IsOnlyOnce;
            UseCount = other.UseCount;
            ChanceWeight = other.ChanceWeight;
            Title = other.Title;
            PreviewText = other.PreviewText;
            TooltipOverride = other.TooltipOverride;
            Amount = other.Amount;
            IsTemplate = other.IsTemplate;
            InternalCount = other.InternalCount;
        }

        public bool GetIsAttack()
        {
            return innerAction == null? isAttack : innerAction.GetIsAttack();
        }

        public bool GetIsBlock()
        {
            return innerAction == null? isBlock : innerAction.GetIsBlock();
        }

        public bool GetIsEffect()
        {
            return innerAction == null? isEffect : innerAction.GetIsEffect();
        }

        public DamageType GetDamageType()
        {
            return innerAction == null ? damageType : innerAction.GetDamageType();
        }

        public Tuple<int, int> GetDisplayValue()
        {
            return innerAction == null ? displayValue : innerAction.GetDisplayValue();
        }

        public ICharacterAction CreateFromTemplate()
        {
            // Amount and InternalCount carry over from the template, and ParentTemplate points
            // back to it for the hydra's turn counting.
            return new CustomAction(this) { IsTemplate = false, ParentTemplate = this };
        }

        public ICharacterAction MakeCopy()
        {
            return new CustomAction(this);
        }

        public void Activate(Enemy enemy)
        {
            // Unknown IDs throw, so each ID used in data must have a case here and in ApplyAction.
            switch(ID)
            {
                case "TWO_HEADED_SNAKE":
                case "THREE_HEADED_SNAKE":
                case "FOUR_HEADED_SNAKE":
                    ActivateSnake(enemy);
                    break;
                case "BROODMOTHER":
                    ActivateBroodmother(enemy);
                    break;
                case "TOTEM_CARVER":
                    ActivateTotemCarver(enemy);
                    break;
                case "MUSHROOM_MASTER":
                    ActivateMushroomMaster(enemy);
                    break;
                case "HYDRA":
                    ActivateHydra(enemy);
                    break;
                default:
                    throw new Exception("No logic provided for updating display fields for custom action: " + ID);
            }
        }

        public void ApplyAction(EnemyEncounter encounter, Enemy enemy, EnemyActionResult result)
        {
            // For these four IDs, innerAction must already have been set by Activate on this same
            // instance.
            switch(ID)
            {
                case "BROODMOTHER":
                case "TOTEM_CARVER":
                case "MUSHROOM_MASTER":
                case "HYDRA":
                    innerAction.ApplyAction(encounter, enemy, result);
                    break;
                case "TWO_HEADED_SNAKE":
                case "THREE_HEADED_SNAKE":
                case "FOUR_HEADED_SNAKE":
                    ApplyActionSnake(encounter, enemy, result);
                    break;
                default:
                    throw new Exception("No logic provided for applying custom action: " + ID);
            }
        }

        private void ApplyActionSnake(EnemyEncounter encounter, Enemy enemy, EnemyActionResult result)
        {
            // Attack and debuff turns run their inner action. Only the "Separate" turn, which
            // clears innerAction, reaches the split below.
            if (innerAction != null)
            {
                innerAction.ApplyAction(encounter, enemy, result);
                return;
            }

            var gameData = GameData.GetInstance();
            // The snake is removed from the encounter immediately and also queued in
            // EnemiesToRemove for the caller.
            result.EnemiesToRemove.Add(enemy);
            encounter.Enemies.Remove(enemy);
            if (ID == "FOUR_HEADED_SNAKE")
            {
                for (int i = 0; i < 2; ++i)
                {
                    var twoHeadedSnake = gameData.EnemyPool["TWO_HEADED_SNAKE"].CreateFromTemplate();
                    // Each child gets the parent's current HP as both maximum and current HP. A
                    // snake split at 14 HP yields children at 14/14.
                    twoHeadedSnake.MaxHitPoints = enemy.HitPoints;
                    twoHeadedSnake.HitPoints = enemy.HitPoints;
                    result.EnemiesToAdd.Add(twoHeadedSnake);
                }
                result.EnemiesToRemove.Add(enemy);
                // Names the result after the first spawned enemy. Each branch spawns only one
                // kind, so that name stands for all of them.
                result.AddNarrative(string.Format("Contorting unnaturally, the {0} divides itself into two {1}s.", enemy.Name, result.EnemiesToAdd[0].Name));
            }
            else if (ID == "THREE_HEADED_SNAKE")
            {
                for (int i = 0; i < 3; ++i)
                {
                    var snake = gameData.EnemyPool["SNAKE"].CreateFromTemplate();
                    snake.MaxHitPoints = enemy.HitPoints;
                    snake.HitPoints = enemy.HitPoints;
                    result.EnemiesToAdd.Add(snake);
                }
                result.EnemiesToRemove.Add(enemy);
                result.AddNarrative(string.Format("The three twisting colors that comprised the snake's body untwine from each other, separating the {0} into three {1}s.", enemy.Name, result.EnemiesToAdd[0].Name));
            }
            else if (ID == "TWO_HEADED_SNAKE")
            {
                for (int i = 0; i < 2; ++i)
                {
                    var snake = gameData.EnemyPool["SNAKE"].CreateFromTemplate();
                    snake.MaxHitPoints = enemy.HitPoints;
                    snake.HitPoints = enemy.HitPoints;
                    result.EnemiesToAdd.Add(snake);
                }
                result.EnemiesToRemove.Add(enemy);
                result.AddNarrative(string.Format("The {0} cleaves in half to separate into two {1}s.", enemy.Name, result.EnemiesToAdd[0].Name));
            }
        }

        private void ActivateMushroomMaster(Enemy enemy)
        {
            var gameData = GameData.GetInstance();
            var encounter = gameData.CurrentEnemyEncounter;
            // When this enemy is alone (or the encounter is empty), it spends the turn growing two
            // mushrooms instead of attacking.
            if(encounter != null && encounter.Enemies.Count <= 1)
            {
                innerAction = new AddEnemy() { IsTemplate = false, Title = "Grow", EnemyID = "MUSHROOM", Amount = 2, ID = "MUSHROOM" };
                return;
            }

            // Next(3) yields 0, 1 or 2, giving each move about a one-in-three chance.
            int selection = gameData.GameRandom.Next(3);
            if (selection == 0)
            {
                var damageAction = new DirectDamageAttack() { IsTemplate = false, ID = "MULTI_ATTACK", Amount = 3, Repeat = 3, Title = "Fester", DamageType = DamageType.Physical };
                var damageOverTimeAction = new ApplyEffect() { IsTemplate = false, ID = "WOUND", Amount = 5, Title = "Fester", Effect = gameData.CharacterEffectPool[CharacterEffectID.PhysicalDamageOverTime].CreateFromTemplate(), Target = ApplyEffectTarget.Opponent };
                innerAction = new CombinedAction() { IsTemplate = false, ID = "ATTACK_WOUND", Title = "Fester", Actions = new List<ICharacterAction> { damageAction, damageOverTimeAction } };
            }
            else if (selection == 1)
            {
                innerAction = new DirectDamageAttack() { IsTemplate = false, ID = "ATTACK", Amount = 15, Repeat = 1, Title = "Strike", DamageType = DamageType.Physical };
            }
            else
            {
                var blockAction = new Block() { IsTemplate = false, ID = "BLOCK", Amount = 12, Repeat = 1, Title = "Infuse", DamageType = DamageType.Both };
                var gainAction = new ApplyEffect() { IsTemplate = false, ID = "INC_ATTACK", Amount = 2, Target = ApplyEffectTarget.Self, Title = "Infuse", Effect = gameData.CharacterEffectPool[CharacterEffectID.IncreasePhysicalDealt].CreateFromTemplate() };
                innerAction = new CombinedAction() { IsTemplate = false, ID = "ATTACK_CHARM", Title = "Infuse", Actions = new List<ICharacterAction> { blockAction, gainAction } };
            }
        }

        private void ActivateTotemCarver(Enemy enemy)
        {
           var gameData = GameData.GetInstance();

            var encounter = gameData.CurrentEnemyEncounter;
            // With two or fewer enemies present, it adds two totems, each drawn independently from
            // the seven types, so both can be the same.
            if (encounter != null && encounter.Enemies.Count <= 2)
            {
                var typePool = new string[] { "ARCANE_TOTEM", "EFFECT_TOTEM", "DEFENSE_TOTEM", "HEAL_TOTEM", "COUNTER_TOTEM", "REFLECT_TOTEM", "DOT_TOTEM" };
                var totem1 = typePool[gameData.GameRandom.Next(typePool.Length)];
                var totem2 = typePool[gameData.GameRandom.Next(typePool.Length)];
                var twoTotemsAction = new CombinedAction { IsTemplate = false, Title = "Totem Toss", TooltipOverride = "Add 2 totems to the field", ID = "TWO_TOTEMS" };
                var add1 = new AddEnemy { IsTemplate = false, EnemyID = totem1, Amount = 1, ID = "TOTEM1"};
                var add2 = new AddEnemy { IsTemplate = false, EnemyID = totem2, Amount = 1, ID = "TOTEM2"};
                twoTotemsAction.Actions.Add(add1);
                twoTotemsAction.Actions.Add(add2);
                innerAction = twoTotemsAction;
            }
            else
            {
                int selection = gameData.GameRandom.Next(3);
                if (selection == 0)
                {
                    innerAction = new DirectDamageAttack() { IsTemplate = false, ID = "MULTI_ATTACK", Amount = 6, Repeat = 3, Title = "Stabbing", DamageType = DamageType.Physical };
                }
                else if (selection == 1)
                {
                    innerAction = new DirectDamageAttack() { IsTemplate = false, ID = "ATTACK", Amount = 20, Repeat = 1, Title = "Voodoo Strike", DamageType = DamageType.Arcane };
                }
                else
                {
                    var damageAction = new DirectDamageAttack() { IsTemplate = false, ID = "ATTACK", Amount = 12, Repeat = 1, Title = "Hex", DamageType = DamageType.Arcane };
                    var charmAction = new ApplyEffect() { IsTemplate = false, ID = "APPLY_CHARM", Amount = 2, Target = ApplyEffectTarget.Opponent, Title = "HEX", Effect = gameData.CharacterEffectPool[CharacterEffectID.NoAttacks].CreateFromTemplate() };
                    innerAction = new CombinedAction() { IsTemplate = false, ID = "ATTACK_CHARM", Title = "Hex", Actions = new List<ICharacterAction> { damageAction, charmAction } };
                }
            }
        }

        private void ActivateHydra(Enemy enemy)
        {
            var gameData = GameData.GetInstance();

            var encounter = gameData.CurrentEnemyEncounter;
            // Counts non-boss enemies. A missing encounter is treated as 2, which skips the
            // regrowth branch.
            var numOtherEnemies = encounter == null ? 2 : encounter.Enemies.Count(e => !e.IsBoss);
            // With one or no heads left, this turn regrows two heads and does not advance the turn
            // counter.
            if (numOtherEnemies <= 1)
            {
                var twoHeadsAction = new CombinedAction() { IsTemplate = false, Title = "Regrowth", TooltipOverride = "Regrow 2 Hydra Heads", ID = "TWO_HYDRA_HEADS"};
                var add1 = new AddEnemy() { IsTemplate = false, EnemyID = "HYDRA_HEAD1", Amount = 1, ID = "HEAD1"};
                var add2 = new AddEnemy() { IsTemplate = false, EnemyID = "HYDRA_HEAD2", Amount = 1, ID = "HEAD2"};
                twoHeadsAction.Actions.Add(add1);
                twoHeadsAction.Actions.Add(add2);
                innerAction = twoHeadsAction;
            }
            else if (InternalCount % 5 == 0 || InternalCount % 5 == 2)
            {
                ParentTemplate.InternalCount++;
                var gainStrengthAction = new CombinedAction() { IsTemplate = false, Title = "Gather Strength", ID="GATHER_STRENGTH"};
                var defAction = new Block() { IsTemplate = false, Amount = 10, ID = "DEFENSE", DamageType = DamageType.Both, MaxAmount = 10, MinAmount = 10, Repeat = 1, Target = ApplyEffectTarget.Self };
                var buffAction = new ApplyEffect() { IsTemplate = false, Amount = 3, ID = "STRENGTH", MaxAmount = 3, MinAmount = 3, Effect = gameData.CharacterEffectPool[CharacterEffectID.IncreasePhysicalDealt], Target = ApplyEffectTarget.Self };
                gainStrengthAction.Actions.Add(defAction);
                gainStrengthAction.Actions.Add(buffAction);
                innerAction = gainStrengthAction;
            }
            else if (InternalCount % 5 == 1 || InternalCount % 5 == 3)
            {
                ParentTemplate.InternalCount++;
                innerAction = new DirectDamageAttack() { Amount = 8, Repeat = 2, Title = "Raring Slash", DamageType = DamageType.Physical, MaxAmount = 8, MinAmount = 8, ID = "COMBINED_ATTACK" };
            }
            else
            {
                ParentTemplate.InternalCount++;
                if (numOtherEnemies >= 2)
                {
                    // One hit per other enemy plus one. With three heads present, this is four
                    // hits of 10 physical damage.
                    innerAction = new DirectDamageAttack() { Amount = 10, Repeat = numOtherEnemies + 1, Title = "Combined Attack", DamageType = DamageType.Physical, MaxAmount = 10, MinAmount = 10, ID = "COMBINED_ATTACK"};
                }
                else
                {
                    innerAction = new DirectDamageAttack() { Amount = 30, Repeat = 1, Title = "Tail Whip", DamageType = DamageType.Physical, MaxAmount = 30, MinAmount = 30, ID = "TAIL_WHIP"};
                }
            }
        }

        private void ActivateBroodmother(Enemy enemy)
        {
            var gameData = GameData.GetInstance();
            var encounter = gameData.CurrentEnemyEncounter;
            // Cleared first so the null check below can tell whether a heal was chosen.
            innerAction = null;
            if (encounter == null)
            {
                ActivateWeakenAction(2);
                return;
            }

            // Next(6, 10) rolls a heal amount from 6 to 9. When no other enemy is hurt,
            // innerAction stays null and the weaken below is used instead.
            ActivateHealActionIfAllyNeed(encounter, enemy, gameData.GameRandom.Next(6, 10));
            if (innerAction == null)
            {
                ActivateWeakenAction(2);
            }
        }

        private void ActivateSnake(Enemy enemy)
        {
            var random = GameData.GetInstance().GameRandom;
            // Integer arithmetic: MaxHitPoints 50 gives 150 / 5 = 30, so the snake separates once
            // its HP drops below 30.
            if (enemy != null && enemy.HitPoints < enemy.MaxHitPoints * 3 / 5) // 60%, 60% of 100 is 60, 3/5
            {
                displayValue = new Tuple<int, int>(-1, 1);
                Title = "Separate";
                // Assigned through the Tooltip setter, this text becomes TooltipOverride and
                // outranks any inner tooltip until overwritten.
                Tooltip = enemy.ID == "FOUR_HEADED_SNAKE" ? "Separate into two Two Headed Snakes with health equal to the health of this snake" : "Separate into individual snakes with health equal to the health of this snake";
                innerAction = null;
                isAttack = false;
                isBlock = false;
                isEffect = true;
            }
            else
            {
                if (ID == "FOUR_HEADED_SNAKE")
                {
                    // 70% Damage[12-17], 30% Debuff
                    if (random.Next(100) < 70)
                    {
                        ActivateDamageAction(random.Next(12, 17), DamageType.Arcane, "Ssserpent Eyesss");
                    }
                    else
                    {
                        ActivateDebuffAction(CharacterEffectID.IncreaseArcaneTaken, 3);
                    }
                }
                else if (ID == "THREE_HEADED_SNAKE")
                {
                    // 70% Damage[8-12], 30% Debuff
                    if (random.Next(100) < 70)
                    {
                        // Next(8, 12) rolls 8 to 11.
                        ActivateDamageAction(random.Next(8, 12), DamageType.Physical, "Strike");
                    }
                    else
                    {
                        ActivateDebuffAction(CharacterEffectID.IncreasePhysicalTaken, 2);
                    }
                }
                else if (ID == "TWO_HEADED_SNAKE")
                {
                    // 100% Damage[6-9]
                    ActivateDamageAction(random.Next(6, 9), DamageType.Physical, "Strike");
                }
            }
        }

        private void ActivateHealActionIfAllyNeed(EnemyEncounter encounter, Enemy sourceEnemy, int healAmount)
        {
            // A heal is only set up when at least one enemy other than the caster is below its
            // maximum HP.
            if (encounter.Enemies.Count(e => e != sourceEnemy && e.HitPoints < e.MaxHitPoints) == 0)
            {
                return;
            }

            innerAction = new Heal()
            {
                Amount = healAmount,
                Target = ApplyEffectTarget.Ally,
                HealAlliesFirst = true,
                Mode = HealMode.BiggestDrop,
                Repeat = 1
            };
            UpdateDisplayValuesForInnerAction();
        }

        private void ActivateWeakenAction(int amount)
        {
            var gameData = GameData.GetInstance();
            // Mages are weakened in arcane damage dealt; every other class is weakened in physical
            // damage dealt.
            var weakenType = gameData.MainPlayer.Class == PlayerClass.Mage ? CharacterEffectID.ReduceArcaneDealt : CharacterEffectID.ReducePhysicalDealt;
            innerAction = new ApplyEffect()
            {
                Amount = amount,
                Effect = gameData.CharacterEffectPool[weakenType],
                Target = ApplyEffectTarget.Opponent
            };
            UpdateDisplayValuesForInnerAction();
        }

        private void ActivateDamageAction(int damageAmount, DamageType damageType, string title)
        {
            innerAction = new DirectDamageAttack()
            {
                Title = title,
                Amount = damageAmount,
                DamageType = damageType,
                IsTemplate = false,
                Repeat = 1
            };
            UpdateDisplayValuesForInnerAction();
        }

        private void ActivateBuffAction(CharacterEffectID effectID, int amount)
        {
            innerAction = new ApplyEffect()
            {
                Amount = amount,
                Effect = GameData.GetInstance().CharacterEffectPool[effectID].CreateFromTemplate(),
                IsTemplate = false,
                Target = ApplyEffectTarget.Self
            };
            UpdateDisplayValuesForInnerAction();
        }

        private void ActivateDebuffAction(CharacterEffectID effectID, int amount)
        {
            innerAction = new ApplyEffect()
            {
                Amount = amount,
                Effect = GameData.GetInstance().CharacterEffectPool[effectID].CreateFromTemplate(),
                IsTemplate = false,
                Target = ApplyEffectTarget.Opponent
            };
            UpdateDisplayValuesForInnerAction();
        }

        private void UpdateDisplayValuesForInnerAction()
        {
            // Copies the inner action's display data into this object's own fields. The snapshot
            // stays valid after innerAction is later cleared, as the snake split does. Tooltip
            // goes through its setter, so it lands in TooltipOverride.
            displayValue = innerAction.GetDisplayValue();
            Title = innerAction.Title;
            Tooltip = innerAction.Tooltip;
            isAttack = innerAction.GetIsAttack();
            isBlock = innerAction.GetIsBlock();
            isEffect = innerAction.GetIsEffect();
        }
    }
}
