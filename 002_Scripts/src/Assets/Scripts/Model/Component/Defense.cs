using System;
using System.Text;

namespace MINELIX.Tragic.Model.Component
{
    /// <summary>
    /// Defense granted to the player against physical and/or arcane damage.
    /// </summary>
    public class Defense : ICardPlayable, IUseableComponent, IDamageTypeComponent, IAmountComponent, IRepeatableComponent, IEffectDescriptionModifier, IDamageTypeReversable
    {
        /// <summary>
        /// Gets or sets the trigger condition for this component.
        /// </summary>
        public ComponentTrigger Trigger { get; set; }

        /// <summary>
        /// Gets or sets the target type for this component.
        /// </summary>
        public TargetType AppliesTo { get; set; }

        /// <summary>
        /// Gets or sets the base amount of defense for this component.
        /// </summary>
        public int Amount { get; set; }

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
        /// Gets or sets the damage type for this component.
        /// </summary>
        public DamageType DamageType { get; set; }

        /// <summary>
        /// Gets or sets whether this causes the target to recover the specified amounts instead.
        /// </summary>
        public bool IsDrain { get; set; }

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
                // Only single-type defenses can be swapped. Both, and any other type, reports
                // false, which matches ReverseDamageType leaving those types unchanged.
                return this.DamageType == DamageType.Arcane || this.DamageType == DamageType.Physical;
            }
        }

        /// <summary>
        /// Creates a new instance of the <see cref="Defense"/> class.
        /// </summary>
        public Defense()
        {
            this.Amount = 0;
            // Repeat defaults to 1 so an unconfigured defense applies its amount once. A value of
            // 0 would grant nothing.
            this.Repeat = 1;
            this.ConditionalAmount = ConditionalValueMethod.None;
            this.ConditionalRepeat = ConditionalValueMethod.None;
            this.DamageType = DamageType.Physical;
            this.AppliesTo = TargetType.Self;
            this.Trigger = ComponentTrigger.CardPlay;
            this.IsDrain = false;
            this.IsDamageTypeReversed = false;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="Defense"/> class.
        /// </summary>
        /// <param name="amount">The amount of defense this grants.</param>
        /// <param name="damageType">The damage type of this defense.</param>
        public Defense(int amount, DamageType damageType) : this()
        {
            this.Amount = amount;
            this.DamageType = damageType;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="Defense"/> class.
        /// </summary>
        /// <param name="other">The defense to copy from.</param>
        public Defense(Defense other)
        {
            if (other == null)
            {
                throw new System.ArgumentNullException(nameof(other));
            }

            // This constructor does not chain to the parameterless one, so every property must be
            // copied here. Any property not listed would keep its type default rather than the
            // class default.
            this.Amount = other.Amount;
            this.Repeat = other.Repeat;
            this.ConditionalAmount = other.ConditionalAmount;
            this.ConditionalRepeat = other.ConditionalRepeat;
            this.DamageType = other.DamageType;
            this.Trigger = other.Trigger;
            this.AppliesTo = other.AppliesTo;
            this.IsDrain = other.IsDrain;
            this.IsDamageTypeReversed = other.IsDamageTypeReversed;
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
            // The passed target is discarded. Defense always goes to the main player, and
            // conditional values are resolved against the main player as well.
            target = GameData.GetInstance().MainPlayer;
            int totalArcaneDefense = 0;
            int totalPhysicalDefense = 0;
            int repeatCount = this.Repeat;
            if(this.ConditionalRepeat != ConditionalValueMethod.None)
            {
                repeatCount = GameData.GetInstance().History.CurrentEncounterHistory.ResolveConditionalValue(this.ConditionalRepeat, target, result);
            }

            PlayerCharacter mainPlayer = GameData.GetInstance().MainPlayer;
            int amount = this.Amount;
            if(this.ConditionalAmount != ConditionalValueMethod.None)
            {
                amount = GameData.GetInstance().History.CurrentEncounterHistory.ResolveConditionalValue(this.ConditionalAmount, target, result);
            }

            // The reduction is applied to a single application, before the drain sign flip and
            // before the repeat. Integer division truncates the positive value: 7 becomes 21 / 4 =
            // 5.
            if (mainPlayer.Effects.ContainsKey(MINELIX.Tragic.Model.Effect.CharacterEffectID.ReduceDefenseGained))
            {
                amount = (amount * 3) / 4;
            }

            // Drain is negated after the reduction. AddDefense then receives a negative amount,
            // and the result totals decrease.
            if(this.IsDrain)
            {
                amount *= -1;
            }

            // Both puts the full amount into each pool rather than splitting it between them.
            if(this.DamageType == DamageType.Arcane || this.DamageType == DamageType.Both)
            {
                totalArcaneDefense = (amount * repeatCount);
            }

            if(this.DamageType == DamageType.Physical || this.DamageType == DamageType.Both)
            {
                totalPhysicalDefense += (amount * repeatCount);
            }

            // The 50% bonus applies to the repeated total and truncates toward zero. Example:
            // Amount 5, Repeat 2 with ReduceDefenseGained gives 15 / 4 = 3 per application and 6
            // in total, then 6 + 3 = 9. For a drain total of -5 the bonus is -2, giving -7.
            if(mainPlayer.Effects.ContainsKey(MINELIX.Tragic.Model.Effect.CharacterEffectID.IncreasePhysicalDefense))
            {
                totalPhysicalDefense += (int)(totalPhysicalDefense * 0.5);
            }

            if (mainPlayer.Effects.ContainsKey(MINELIX.Tragic.Model.Effect.CharacterEffectID.IncreaseArcaneDefense))
            {
                totalArcaneDefense += (int)(totalArcaneDefense * 0.5);
            }

            // Both pools are always passed to AddDefense, including a zero total for the type this
            // component does not cover.
            target.AddDefense(totalArcaneDefense, DamageType.Arcane, result.TriggeredEvents);
            target.AddDefense(totalPhysicalDefense, DamageType.Physical, result.TriggeredEvents);

            // Result amounts accumulate with +=, so several components on one card add up into the
            // same narrative.
            result.IsEffectAppliedToPlayer = true;
            result.EffectResult.ResultAmount.ArcaneDamageBlocked += totalArcaneDefense;
            result.EffectResult.ResultAmount.PhysicalDamageBlocked += totalPhysicalDefense;
            result.EffectResult.IsDrain = this.IsDrain;
            result.AddNarrative(result.EffectResult.GenerateDefenseGainedNarrativeResponse());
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

        /// <inheritdoc />
        public string ModifyEffectDescription(string source)
        {
            // With no template, a default text is built from Amount and Repeat only, and
            // conditional values are not reflected. Example: Amount 4, Repeat 3, Arcane gives
            // "Gain 4x3 arcane defense".
            if(String.IsNullOrEmpty(source))
            {
                StringBuilder strb = new StringBuilder();
                strb.Append("Gain ");
                strb.Append(Amount);
                if(Repeat > 1)
                {
                    strb.Append($"x{Repeat}");
                }
                strb.Append(' ');

                if(DamageType == DamageType.Arcane)
                {
                    strb.Append("arcane defense");
                }
                else if(DamageType == DamageType.Physical)
                {
                    strb.Append("physical defense");
                }
                else if(DamageType == DamageType.Both)
                {
                    strb.Append("physical and arcane defense");
                }

                return strb.ToString();
            }
            else
            {
                // With a template, only the placeholder matching the type is replaced, so a
                // physical-only defense leaves {ArcaneDefense} as written. Repeat is not
                // substituted.
                if(DamageType == DamageType.Arcane)
                {
                    return source.Replace("{ArcaneDefense}", Amount.ToString());
                }
                else if(DamageType == DamageType.Physical)
                {
                    return source.Replace("{PhysicalDefense}", Amount.ToString());
                }
                else if(DamageType == DamageType.Both)
                {
                    return source.Replace("{ArcaneDefense}", Amount.ToString()).Replace("{PhysicalDefense}", Amount.ToString());
                }
                else
                {
                    return source;
                }
            }
        }

        /// <inheritdoc />
        public void ReverseDamageType()
        {
            // The flag toggles on every call, even for Both, whose type stays unchanged. Calling
            // twice restores the original state.
            this.IsDamageTypeReversed = !this.IsDamageTypeReversed;
            if(this.DamageType == DamageType.Arcane)
            {
                this.DamageType = DamageType.Physical;
            }
            else if(this.DamageType == DamageType.Physical)
            {
                this.DamageType = DamageType.Arcane;
            }
        }

        /// <summary>
        /// Creates a copy of this component.
        /// </summary>
        /// <returns>A copy of this.</returns>
        public IComponent MakeCopy()
        {
            return new Defense(this);
        }
    }
}
