using System;
using System.Collections.Generic;
using System.Linq;

namespace MINELIX.Tragic.Model.Action {
    /// <summary>
    /// Character action that heals that target.
    /// </summary>
    public class Heal : ITargetableAction, ICharacterAction, IRepeatableAction, IAmountAction {
        /// <summary>
        /// ID that identifies this action.
        /// </summary>
        public string ID { get; set; }
        /// <summary>
        /// Gets or sets if the card can be played more than once per combat.
        /// </summary>
        /// <value>true if the card can be played only once per combat.</value>
        public bool IsOnlyOnce { get; set; }
        /// <summary>
        /// Gets or sets the number of times the card has been played.
        /// </summary>
        /// <value>The use count.</value>
        public int UseCount { get; set; }
        /// <summary>
        /// Gets or sets the chance weight of this action. Actions with multiple values will be randomized based on this weight.
        /// </summary>
        public int ChanceWeight { get; set; }
        /// <summary>
        /// Title displayed in the Itent box.
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// Tooltip displayed when mouse hovers on the intent box
        /// </summary>
        public string Tooltip {
            get {
                if (!string.IsNullOrEmpty(TooltipOverride)) {
                    return TooltipOverride;
                }
                // The text shows Amount only, not Repeat.
                if (Target == ApplyEffectTarget.AllAllies) {
                    return string.Format("Heal all allies {0}", this.Amount);
                }
                if (Target == ApplyEffectTarget.Ally) {
                    return string.Format("Heal an ally {0}", this.Amount);
                }
                return string.Format("Heal {0}", this.Amount);
            }
        }
        /// <summary>
        /// Generated tooltip used in the tooltip property above. If empty the Tooltip property is automatically generated based on action parameters.
        /// </summary>
        public string TooltipOverride { get; set; }
        /// <summary>
        /// Gets or sets the preview text.
        /// </summary>
        /// <value>The preview text.</value>
        public string PreviewText { get; set; }
        /// <summary>
        /// Gets or sets a value indicating this object is a template.
        /// </summary>
        /// <value><c>true</c> if is template; otherwise, <c>false</c>.</value>
        public bool IsTemplate { get; set; }
        /// <summary>
        /// Gets or sets the maximum healed amount.
        /// </summary>
        /// <value>The maximum healing amount.</value>
        public int MaxAmount { get; set; }
        /// <summary>
        /// Gets or sets the minimum healed amount.
        /// </summary>
        /// <value>The minimum healing amount.</value>
        public int MinAmount { get; set; }
        /// <summary>
        /// Gets or sets the healing amount.
        /// </summary>
        /// <value>The healing amount.</value>
        public int Amount { get; set; }
        /// <summary>
        /// Gets or sets the action repeat amount.
        /// </summary>
        /// <value>The repeat count.</value>
        public int Repeat { get; set; }
        /// <summary>
        /// Gets or sets the target for healing.
        /// </summary>
        /// <value>The healing target.</value>
        public ApplyEffectTarget Target { get; set; }

        /// <summary>
        /// Gets or sets the mode for healing. Only applicable if healing an ally.
        /// </summary>
        /// <value>The healing mode.</value>
        public HealMode Mode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether enemies should attempt to heal other enemies (instead of self) first. 
        /// </summary>
        /// <value><c>true</c> if heal other enemies; otherwise, <c>false</c>.</value>
        public bool HealAlliesFirst { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Heal"/> class.
        /// </summary>
        public Heal() {
            // With these defaults, a template rolls Amount as 0 or 1 in CreateFromTemplate.
            Title = "Heal";

            MaxAmount = 1;
            MinAmount = 0;
            Amount = 0;
            Repeat = 1;
            ChanceWeight = 1;

            Target = ApplyEffectTarget.Self;
            Mode = HealMode.Random;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Heal"/> class.
        /// </summary>
        /// <param name="other">Instance to copy from.</param>
        public Heal(Heal other) {
            ID = other.ID;
            IsOnlyOnce = other.IsOnlyOnce;
            UseCount = other.UseCount;
            ChanceWeight = other.ChanceWeight;
            Title = other.Title;
            PreviewText = other.PreviewText;
            TooltipOverride = other.TooltipOverride;

            MaxAmount = other.MaxAmount;
            MinAmount = other.MinAmount;
            Amount = other.Amount;
            Repeat = other.Repeat;
            Target = other.Target;
            Mode = other.Mode;
            HealAlliesFirst = other.HealAlliesFirst;
        }

        /// <summary>
        /// Gets whether or not this action is an attack.
        /// </summary>
        /// <returns><c>True</c> if this action is an attack.</returns>
        public bool GetIsAttack() { return false; }
        /// <summary>
        /// Gets whether or not this action is a block.
        /// </summary>
        /// <returns><c>True</c> if this action is a block.</returns>
        public bool GetIsBlock() { return false; }
        /// <summary>
        /// Gets whether or not this is some other type of effect.
        /// </summary>
        /// <returns><c>True</c> if this is an effect.</returns>
        public bool GetIsEffect() { return true; }

        /// <summary>
        /// Gets the info to be shown for this action in the UI.
        /// </summary>
        /// <returns>Tuple with (Damage, Repeat) values. Return -1 for damage to hide the fields.</returns>
        public System.Tuple<int, int> GetDisplayValue() {
            // A template still holding Amount 0 shows 0, and CombinedAction skips zero values.
            return new System.Tuple<int, int>(this.Amount, this.Repeat);
        }

        /// <summary>
        /// Gets the damage type.
        /// </summary>
        /// <returns>The damage type.</returns>
        public DamageType GetDamageType() { return DamageType.None; }

        /// <summary>
        /// Applies the action
        /// </summary>
        /// <param name="encounter">Parent encounter instance that action is playing out within.</param>
        /// <param name="enemy">Enemy that is using this action.</param>
        /// <param name="result">Output result object. Applying the action should only affect output within the given object.</param>
        public void ApplyAction(EnemyEncounter encounter, Enemy enemy, EnemyActionResult result) {
            // The caster is the default target. It is kept for Self and for any target not handled
            // below.
            var healed = new List<Character>() { enemy };

            // Candidates are the other enemies below full health. The caster joins them when
            // HealAlliesFirst is off, or when there is no other candidate, so the list is never
            // empty and the [0] lookups below always find an entry.
            if (this.Target == ApplyEffectTarget.Ally) {
                // Only healing allies. If no valid other targets exist the caster is healed instead.
                List<Enemy> targets = encounter.Enemies.Where(e => e != enemy && e.HitPoints < e.MaxHitPoints).ToList();
                if (!this.HealAlliesFirst || (targets.Count == 0)) {
                    targets.Add(enemy); // don't really have any other targets to heal
                }

                if (this.Mode == HealMode.BiggestDrop) {
                    healed.Clear();
                    // Picks the most missing hit points. On a tie, the earliest enemy in encounter
                    // order wins, because OrderByDescending is stable.
                    healed.Add(targets.OrderByDescending(e => e.MaxHitPoints - e.HitPoints).ToList()[0]);
                } else if (this.Mode == HealMode.LowestHealth) {
                    healed.Clear();
                    // Compares absolute hit points, not the fraction of the maximum.
                    healed.Add(targets.OrderBy(e => e.HitPoints).ToList()[0]);
                } else { // random
                    healed.Clear();
                    // Next(count) gives an index from 0 to count - 1, so every candidate is
                    // equally likely.
                    healed.Add(targets[GameData.GetInstance().GameRandom.Next(targets.Count)]);
                }

                // Target enemies that are charmed should heal the player instead
                if (this.Target == ApplyEffectTarget.Ally && enemy.Effects.ContainsKey(Effect.CharacterEffectID.Fealty)) {
                    healed.Clear();
                    healed.Add(encounter.GetFealtySource());
                }
            } else if (this.Target == ApplyEffectTarget.AllAllies) {
                // Every enemy is healed, including the caster and those already at full health.
                healed = encounter.Enemies.OfType<Character>().ToList();
            } else if (this.Target == ApplyEffectTarget.Opponent) {
                throw new NotSupportedException("Enemy healing the player is not supported");
            }

            foreach (var healed_char in healed) {
                // Each repeat is capped at MaxHitPoints. For example, Amount 4 and Repeat 2 at
                // 7/10 end at 10, not 15.
                for (int i = 0; i < this.Repeat; ++i) {
                    healed_char.HitPoints = Math.Min(healed_char.MaxHitPoints, healed_char.HitPoints + this.Amount);
                }
                // This is set for every target, even one that was already at full health.
                result.IsEffectAppliedToEnemy = true;
                if (healed_char == enemy) {
                    // "Full health" is chosen by the state after healing. Otherwise the line
                    // reports Amount * Repeat, with "s" unless the total is 1.
                    if (enemy.HitPoints == enemy.MaxHitPoints) {
                        result.AddNarrative(String.Format("The {0} heals to full health.", enemy.Name));
                    } else {
                        result.AddNarrative(String.Format("The {0} heals {1} hit point{2}.", enemy.Name, this.Amount * this.Repeat, this.Amount * this.Repeat == 1 ? String.Empty : "s"));
                    }
                } else {
                    if (healed_char.HitPoints == healed_char.MaxHitPoints) {
                        result.AddNarrative(String.Format("The {0} heals the {1} to full health.", enemy.Name, healed_char.Name));
                    } else {
                        result.AddNarrative(String.Format("The {0} heals the {1} {2} hit point{3}.", enemy.Name, healed_char.Name, this.Amount * this.Repeat, this.Amount * this.Repeat == 1 ? String.Empty : "s"));
                    }
                }
            }
        }

        /// <summary>
        /// Creates a new action from a template action.
        /// </summary>
        /// <returns>New character action.</returns>
        public ICharacterAction CreateFromTemplate() {
            Heal newAction = new Heal(this);
            // Only a non-positive Amount is rolled; a fixed positive Amount is kept. The upper
            // bound is MaxAmount + 1 because Random.Next excludes its maximum, so MinAmount must
            // not exceed MaxAmount + 1 or Next throws.
            if (newAction.Amount <= 0) {
                newAction.Amount = GameData.GetInstance().GameRandom.Next(newAction.MinAmount, newAction.MaxAmount + 1);
            }
            newAction.IsTemplate = false;

            return newAction;
        } // CreateFromTemplate

        /// <summary>
        /// Creates a copy of the action.
        /// </summary>
        /// <returns>New character action.</returns>
        public ICharacterAction MakeCopy() {
            return new Heal(this);
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString() {
            return string.Format("Heal: {0}", Amount);
        }
    }
} // MINELIX.Tragic.Model.Action
