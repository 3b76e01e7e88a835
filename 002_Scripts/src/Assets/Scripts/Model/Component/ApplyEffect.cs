/*
 * Applies a copy of a configured character effect, or extra stacks of one already present, to
 * enemies or to the user when a card is played or the component is used. PlayCard chooses targets
 * from AppliesTo. Enemies go through ApplyEffectToEnemy, where a Counter effect can absorb the
 * attempt before the amount is resolved and added. After a successful application, the player's
 * items whose useable components trigger on enemy debuffs are fired. AddEffect writes the effect
 * onto the character and adds the amount to the result's per-character EffectsApplied totals. The
 * InRecursion flag keeps a nested call on this same instance from running the item loop a second
 * time.
 */
using MINELIX.Tragic.Model.Effect;
using MINELIX.Tragic.Model.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MINELIX.Tragic.Model.Component
{
    /// <summary>
    /// Component that applies an effect (or if stackable, more stacks of it) to the target
    /// </summary>
    public class ApplyEffect : ICardPlayable, IUseableComponent, IComponent, IEffectDescriptionModifier, IAmountComponent, ILinkedEffectComponent
    {
        #region Public Members
        /// <summary>
        /// When the component fires; defaults to CardPlay, and components of this kind are matched
        /// against EnemyDebuff or EnemyDebuffWound when items react to a debuff.
        /// </summary>
        public ComponentTrigger Trigger { get; set; }

        /// <summary>
        /// PlayCard acts only on AllOpponents, SingleOpponent and Self; any other value applies
        /// nothing.
        /// </summary>
        public TargetType AppliesTo { get; set; }

        /// <summary>
        /// A template effect: AddEffect stores a copy of it with IsTemplate false, and its ID keys
        /// the character's effect dictionary.
        /// </summary>
        public CharacterEffect Effect { get; set; }

        /// <summary>
        /// The fixed amount, used whenever ConditionalAmount is None; the description text always
        /// shows this value.
        /// </summary>
        public int Amount { get; set; }

        /// <summary>
        /// Read only when AppliesTo is SingleOpponent.
        /// </summary>
        public bool IsTargetRandomlySelected { get; set; }

        /// <summary>
        /// Any value other than None replaces Amount with a value resolved from the current
        /// encounter history at play time.
        /// </summary>
        public ConditionalValueMethod ConditionalAmount { get; set; }
        #endregion

        #region Private Members
        /// <summary>
        /// Set while this instance fires item components, so a re-entrant call on it skips the item
        /// loop.
        /// </summary>
        private bool InRecursion { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Effect is left null here and must be assigned before the component is played or
        /// described.
        /// </summary>
        public ApplyEffect()
        {
            // Callback default
            Amount = 1;

            IsTargetRandomlySelected = false;

            ConditionalAmount = ConditionalValueMethod.None;

            Trigger = ComponentTrigger.CardPlay;
            AppliesTo = TargetType.SingleOpponent;

            InRecursion = false;
        }
        #endregion

        #region Copy Constructor
        // Create a deep clone of "other"
        public ApplyEffect(ApplyEffect other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            // The effect is copied, so the clone and the original never share one template object.
            Effect = new CharacterEffect(other.Effect);
            Amount = other.Amount;
            IsTargetRandomlySelected = other.IsTargetRandomlySelected;
            ConditionalAmount = other.ConditionalAmount;

            Trigger = other.Trigger;
            AppliesTo = other.AppliesTo;

            InRecursion = other.InRecursion;
        }
        #endregion

        public IComponent MakeCopy()
        {
            return new ApplyEffect(this);
        }

        /// <summary>
        /// Results accumulate in result: each enemy or self application adds one narrative line.
        /// </summary>
        public void PlayCard(EnemyEncounter encounter, PlayerCard card, Character target, PlayCardResult result)
        {
            // target can be null

            if (AppliesTo == TargetType.AllOpponents)
            {
                // Each enemy is handled on its own, so a Counter on one enemy blocks only that
                // enemy's application.
                foreach (var enemy in encounter.Enemies)
                {
                    result.AddNarrative(ApplyEffectToEnemy(encounter, enemy, result));
                }
            }
            else if (AppliesTo == TargetType.SingleOpponent)
            {
                if (IsTargetRandomlySelected == true)
                {
                    // Picks an index in [0, Count), so the encounter must hold at least one enemy.
                    Random random = GameData.GetInstance().GameRandom;
                    Enemy randomEnemy = encounter.Enemies[random.Next(encounter.Enemies.Count)];
                    result.AddNarrative(ApplyEffectToEnemy(encounter, randomEnemy, result));
                }
                else if (target is Enemy)
                {
                    // A target that is not an Enemy, including null, gets nothing and adds no
                    // narrative.
                    result.AddNarrative(ApplyEffectToEnemy(encounter, target as Enemy, result));
                }
            }
            else if (AppliesTo == TargetType.Self)
            {
                // The user is the player, or the enemy holding this among its hidden components.
                var player = GameData.GetInstance().MainPlayer;
                // With no target the user is the main player; an enemy using this on itself passes
                // itself as target.
                var user = target ?? player;
                int finalAmount = ResolveAmount(user, result);
                string who = user == player ? "You" : $"The {user.Name}";
                // AddEffect fails only when the effect is unstackable and already present, so no
                // stacks change.
                if (AddEffect(user, finalAmount, result))
                {
                    // The |= keeps flags already set by earlier components in the same result.
                    result.IsEffectAppliedToPlayer |= user == player;
                    result.IsEffectAppliedToEnemy |= user != player;
                    result.AddNarrative($"{who} {(user == player ? "gain" : "gains")} {finalAmount} {RemoveEffect.GetEffectNarrativeName(Effect)}.");
                }
                else
                {
                    result.AddNarrative($"{who} already {(user == player ? "have" : "has")} {RemoveEffect.GetEffectNarrativeName(Effect)}.");
                }
            }
        }

        /// <summary>
        /// Wraps PlayCard with a fresh result and no card, for triggers outside card play.
        /// </summary>
        public GameEventResult Use(EnemyEncounter encounter, Character target)
        {
            PlayCardResult result = new PlayCardResult(encounter, null, target);
            PlayCard(encounter, null, target, result);
            return new GameEventResult(result);
        }

        public void AddLinkedEffects(List<CharacterEffectID> effectIDs)
        {
            effectIDs.Add(Effect.ID);
        }

        /// <summary>
        /// An empty source builds a description, e.g. AppliesTo AllOpponents and Amount 3 give
        /// "Apply 3 &lt;name&gt; to all enemies"; a Self component gives "Gain 3 &lt;name&gt;".
        /// </summary>
        public string ModifyEffectDescription(string source)
        {
            if (string.IsNullOrEmpty(source))
            {
                StringBuilder result = new StringBuilder();

                result.Append(AppliesTo == TargetType.Self ? "Gain " : "Apply ");
                result.Append(Amount);
                result.Append(' ');
                result.Append(Effect.Name);

                if (AppliesTo == TargetType.AllOpponents)
                {
                    result.Append(" to all enemies");
                }
                else if (IsTargetRandomlySelected == true)
                {
                    result.Append(" to a random enemy");
                }

                return result.ToString();
            }

            // A given source keeps its wording, and only the {EffectAmount} and {EffectName}
            // placeholders are filled in.
            return source.Replace("{EffectAmount}", Amount.ToString())
                         .Replace("{EffectName}", Effect.Name);
        }

        /// <summary>
        /// The character is passed to the conditional resolver so the value can depend on who
        /// receives the effect.
        /// </summary>
        private int ResolveAmount(Character character, PlayCardResult result)
        {
            if (ConditionalAmount != ConditionalValueMethod.None)
            {
                return GameData.GetInstance().History.CurrentEncounterHistory.ResolveConditionalValue(ConditionalAmount, character, result);
            }
            return Amount;
        }

        /// <summary>
        /// Adds the effect, or stacks of it, to the character and records it in the result.
        /// Returns false when an unstackable effect is already present.
        /// </summary>
        private bool AddEffect(Character character, int amount, PlayCardResult result)
        {
            // New effect: a copy whose ApplicationCount starts at the amount.
            if (!character.Effects.ContainsKey(Effect.ID))
            {
                character.Effects[Effect.ID] = new CharacterEffect(Effect) { IsTemplate = false, ApplicationCount = amount };
            }
            else if (Effect.IsStackable)
            {
                // Stackable and present: the existing entry grows, e.g. 2 stacks plus 3 gives 5.
                character.Effects[Effect.ID].ApplicationCount += amount;
            }
            else
            {
                return false;
            }

            var applied = result.EffectResult.EffectsApplied;
            if (!applied.ContainsKey(character))
            {
                applied[character] = new Dictionary<CharacterEffectID, int>();
            }
            // Totals accumulate per character and effect, so two applications of 2 in one result
            // record 4.
            applied[character][Effect.ID] = (applied[character].ContainsKey(Effect.ID) ? applied[character][Effect.ID] : 0) + amount;
            return true;
        }

        private string ApplyEffectToEnemy(EnemyEncounter encounter, Enemy enemy, PlayCardResult result)
        {
            GameData gameData = GameData.GetInstance();

            // Counter effects counter this.
            if (enemy.Effects.ContainsKey(CharacterEffectID.CounterEffect))
            {
                // A Counter with several stacks loses one, e.g. 3 becomes 2; the last one removes
                // the effect.
                if (enemy.Effects[CharacterEffectID.CounterEffect].ApplicationCount > 1)
                {
                    enemy.Effects[CharacterEffectID.CounterEffect].ApplicationCount--;
                }
                else
                {
                    enemy.Effects.Remove(CharacterEffectID.CounterEffect);
                }
                // A countered attempt resolves no amount and triggers no items.
                return $"You attempt to apply {RemoveEffect.GetEffectNarrativeName(Effect)} to the {enemy.Name}, but your attempt is countered.";
            }

            int applyAmount = ResolveAmount(enemy, result);
            if (!AddEffect(enemy, applyAmount, result))
            {
                return $"The {enemy.Name} already has {RemoveEffect.GetEffectNarrativeName(Effect)}.";
            }
            // Set only after a successful add, so a blocked unstackable effect leaves the flag as
            // it was.
            result.IsEffectAppliedToEnemy = true;

            // Items that trigger on debuffing an enemy (an item's own ApplyEffect does not set them off again).
            if (!InRecursion)
            {
                InRecursion = true;
                foreach (var item in gameData.MainPlayer.Items.Values)
                {
                    // Selected components trigger on any debuff, or on EnemyDebuffWound when this
                    // effect is PhysicalDamageOverTime.
                    var components = item.Components.OfType<IUseableComponent>().Where(c =>
                        (Effect.IsDebuff == true && c.Trigger == ComponentTrigger.EnemyDebuff) ||
                        ((c.Trigger == ComponentTrigger.EnemyDebuffWound) && (Effect.ID == CharacterEffectID.PhysicalDamageOverTime)));

                    // This instance is skipped, and ToList fixes the set before components run and
                    // may change state.
                    foreach (var component in components.Where(c => c != this).ToList())
                    {
                        var triggeredEvent = new TriggeredEvent(component.Trigger, item);
                        triggeredEvent.CharacterSource = enemy;

                        // Each triggered component gets its target from the encounter, using its
                        // own AppliesTo with this enemy.
                        triggeredEvent.EventResult.MergeNarratives(component.Use(encounter, encounter.DetermineTargetForPlayer(component.AppliesTo, enemy)));
                        // Only triggers that produced narrative are added to the result's
                        // TriggeredEvents.
                        if (triggeredEvent.EventResult.Narrative.Count > 0)
                        {
                            result.TriggeredEvents.Add(triggeredEvent);
                        }
                    }
                }
                InRecursion = false;
            }

            return $"You apply {applyAmount} {RemoveEffect.GetEffectNarrativeName(Effect)} to the {enemy.Name}.";
        }
    }
}
