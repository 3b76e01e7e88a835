/*
 * Scales the stack count of one existing character effect by an integer Factor, on the player, one
 * enemy or every enemy, and writes the matching narrative or card description. PlayCard branches
 * on AppliesTo. The two enemy cases go through MultiplyEffectOnEnemy, which first lets a Counter
 * effect absorb the attempt. The self case works directly on GameData's MainPlayer rather than on
 * the passed target. A count that becomes zero drops the effect entry, so Factor 0 acts as
 * removal.
 */
using MINELIX.Tragic.Model.Effect;
using MINELIX.Tragic.Model.Events;
using System;
using System.Collections.Generic;

namespace MINELIX.Tragic.Model.Component
{
    /// <summary>
    /// Component that alters the number of stacks of an existing effect on the target.
    /// </summary>
    public class MultiplyEffect : ICardPlayable, IUseableComponent, IComponent, ILinkedEffectComponent, IEffectDescriptionModifier
    {
        #region Public Members
        public ComponentTrigger Trigger { get; set; }

        public TargetType AppliesTo { get; set; }

        public CharacterEffect Effect { get; set; }

        /// <summary>
        /// Multiplier applied to ApplicationCount. The values 0, 2 and 3 get their own wording
        /// ("remove", "double", "triple"); any other value uses the generic "multiply by" phrasing.
        /// </summary>
        public int Factor { get; set; }
        #endregion

        #region Constructor
        public MultiplyEffect()
        {
            // Callback default
            Trigger = ComponentTrigger.CardPlay;
            AppliesTo = TargetType.Self;
            // The default of 1 leaves counts unchanged.
            Factor = 1;
        }

        #endregion

        #region Copy Constructor
        // Create a deep clone of "other"
        public MultiplyEffect(MultiplyEffect other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            // The copy gets its own CharacterEffect built from other's, so replacing one
            // component's Effect does not reach the other.
            Effect = new CharacterEffect(other.Effect);
            Factor = other.Factor;
            Trigger = other.Trigger;
            AppliesTo = other.AppliesTo;
        }
        #endregion

        public IComponent MakeCopy()
        {
            return new MultiplyEffect(this);
        }

        public void PlayCard(EnemyEncounter encounter, PlayerCard card, Character target, PlayCardResult result)
        {
            // target can be null

            if (AppliesTo == TargetType.AllOpponents)
            {
                // The per-enemy narratives returned here are discarded. A single summary line is
                // added instead, and it reads the same even when some enemies countered the
                // attempt or lacked the effect.
                foreach (var enemy in encounter.Enemies)
                {
                    MultiplyEffectOnEnemy(enemy);
                }

                if (Factor == 0)
                {
                    result.AddNarrative($"You remove {Effect.Name} from all of your enemies.");
                }
                else if (Factor == 2)
                {
                    result.AddNarrative($"You double the power of {Effect.Name} on all of your enemies.");
                }
                else if (Factor == 3)
                {
                    result.AddNarrative($"You triple the power of {Effect.Name} on all of your enemies.");
                }
                else
                {
                    result.AddNarrative($"You multiply the power of {Effect.Name} on all of your enemies by {Factor}.");
                }
                return;
            }
            else if (AppliesTo == TargetType.SingleOpponent)
            {
                // The target must be an Enemy. The per-enemy result becomes the narrative,
                // including a countered or no-effect message.
                result.AddNarrative(MultiplyEffectOnEnemy(target as Enemy));
                return;
            }
            else if (AppliesTo == TargetType.Self)
            {
                // The self case always acts on the main player, whatever target was passed in.
                Character user = GameData.GetInstance().MainPlayer;
                if (user.Effects.ContainsKey(Effect.ID))
                {
                    // Stackability is read from this component's own Effect, not from the entry
                    // held by the player.
                    if (Effect.IsStackable)
                    {
                        // Example: 3 stacks with Factor 2 become 6. With Factor 0 they become 0,
                        // and the next lines remove the entry; only an exact zero removes it.
                        user.Effects[Effect.ID].ApplicationCount *= Factor;
                        if (user.Effects[Effect.ID].ApplicationCount == 0)
                        {
                            user.Effects.Remove(Effect.ID);
                        }

                        if (Factor == 0)
                        {
                            result.AddNarrative($"You remove {Effect.Name} from yourself.");
                        }
                        else if (Factor == 2)
                        {
                            result.AddNarrative($"You double the power of {Effect.Name} on yourself.");
                        }
                        else if (Factor == 3)
                        {
                            result.AddNarrative($"You triple the power of {Effect.Name} on yourself.");
                        }
                        else
                        {
                            result.AddNarrative($"You multiply the power of {Effect.Name} on yourself by {Factor}.");
                        }
                    }
                    else
                    {
                        // this case makes no sense.
                        throw new Exception("There should be no case where you attempt to multiply an unstackable effect: " + Effect.Name);
                    }
                }
                else
                {
                    // A missing effect changes nothing; only the narrative differs between Factor
                    // 0 and other factors.
                    if (Factor == 0)
                    {
                        result.AddNarrative($"Your attempt to remove {Effect.Name} from yourself has no effect.");
                    }
                    else
                    {
                        result.AddNarrative($"Your attempt to multiply the power of {Effect.Name} on yourself has no effect.");
                    }
                }
                // AppliesTo values other than the three handled here reach no branch, so the
                // method changes nothing and adds no narrative.
                return;
            }
        }

        public GameEventResult Use(EnemyEncounter encounter, Character target)
        {
            // No card exists here, so PlayCard receives null for it, which it never reads. The
            // collected narratives are then wrapped in a GameEventResult.
            PlayCardResult result = new PlayCardResult(encounter, null, target);
            PlayCard(encounter, null, target, result);
            return new GameEventResult(result);
        }

        public void AddLinkedEffects(List<CharacterEffectID> effectIDs)
        {
            // Appends this component's effect ID to the caller's list without checking for
            // duplicates.
            effectIDs.Add(Effect.ID);
        }

        public string ModifyEffectDescription(string source)
        {
            // A non-empty source is returned untouched; text is generated only for null or empty
            // input.
            if (!string.IsNullOrEmpty(source))
            {
                return source;
            }

            if (AppliesTo == TargetType.Self)
            {
                if (Factor == 0)
                {
                    return $"Remove {Effect.Name} from yourself";
                }
                else if (Factor == 2)
                {
                    return $"Double your {Effect.Name} power";
                }
                else if (Factor == 3)
                {
                    return $"Triple your {Effect.Name} power";
                }
                else
                {
                    return $"Multiply your {Effect.Name} power by {Factor}";
                }
            }
            else if (AppliesTo == TargetType.SingleOpponent)
            {
                if (Factor == 0)
                {
                    return $"Remove {Effect.Name} from an enemy";
                }
                else if (Factor == 2)
                {
                    return $"Double the power of {Effect.Name} on an enemy";
                }
                else if (Factor == 3)
                {
                    return $"Triple the power of {Effect.Name} on an enemy";
                }
                else
                {
                    return $"Multiply the power of {Effect.Name} on an enemy by {Factor}";
                }
            }
            else if (AppliesTo == TargetType.AllOpponents)
            {
                if (Factor == 0)
                {
                    return $"Remove {Effect.Name} from all enemies";
                }
                else if (Factor == 2)
                {
                    return $"Double the power of {Effect.Name} on all enemies";
                }
                else if (Factor == 3)
                {
                    return $"Triple the power of {Effect.Name} on all enemies";
                }
                else
                {
                    return $"Multiply the power of {Effect.Name} on all enemies by {Factor}";
                }
            }

            // Reached for any AppliesTo other than Self, SingleOpponent or AllOpponents.
            return "??";
        }

        /// <summary>
        /// Applies the change to this enemy in place and returns the narrative for it.
        /// </summary>
        private string MultiplyEffectOnEnemy(Enemy enemy)
        {
            // Special Case: Counter Effect
            if (enemy.Effects.ContainsKey(CharacterEffectID.CounterEffect))
            {
                // A Counter effect spends one stack to block the whole attempt: 2 stacks drop to
                // 1, and 1 drops to 0 so the entry is removed. The targeted effect stays as it
                // was.
                enemy.Effects[CharacterEffectID.CounterEffect].ApplicationCount--;
                if (enemy.Effects[CharacterEffectID.CounterEffect].ApplicationCount == 0)
                {
                    enemy.Effects.Remove(CharacterEffectID.CounterEffect);
                }
                return $"You attempt to affect {Effect.Name} on the {enemy.Name}, but your attempt is countered.";
            }

            if (enemy.Effects.ContainsKey(Effect.ID))
            {
                if (Effect.IsStackable)
                {
                    // Same arithmetic as the self case: 4 stacks times 3 give 12, and times 0 give
                    // 0, which removes the entry.
                    enemy.Effects[Effect.ID].ApplicationCount *= Factor;
                    if (enemy.Effects[Effect.ID].ApplicationCount == 0)
                    {
                        enemy.Effects.Remove(Effect.ID);
                    }

                    if (Factor == 0)
                    {
                        return $"You remove {Effect.Name} from the {enemy.Name}.";
                    }
                    else if (Factor == 2)
                    {
                        return $"You double the power of {Effect.Name} on the {enemy.Name}.";
                    }
                    else if (Factor == 3)
                    {
                        return $"You triple the power of {Effect.Name} on the {enemy.Name}.";
                    }
                    else
                    {
                        return $"You multiply the power of {Effect.Name} on the {enemy.Name} by {Factor}.";
                    }
                }
                else
                {
                    // this case makes no sense.
                    throw new Exception("There should be no case where an unstackable effect is multiplied: " + Effect.Name);
                }
            }
            else
            {
                // With no counter and no matching effect, nothing changes and only a failure
                // message is returned.
                if (Factor == 0)
                {
                    return $"Your attempt to remove {Effect.Name} on the {enemy.Name} had no effect.";
                }
                else
                {
                    return $"Your attempt to increase {Effect.Name} on the {enemy.Name} had no effect.";
                }
            }
        }
    }
}
