/*
 * Takes stacks of one character effect away from the player, a chosen or random enemy, or every
 * enemy. For enemy targets it then fires the player's item components that react to an enemy being
 * debuffed. The amount is either the fixed Amount or a value resolved from the current encounter
 * history through ConditionalAmount. An effect with more stacks than the amount loses exactly that
 * many; otherwise the whole entry is removed. An enemy holding a Counter effect loses one Counter
 * stack instead and skips both the removal and the item reactions.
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
    /// Component that removes an effect entirely (or if stackable, 1 stack)
    /// </summary>
    public class RemoveEffect : ICardPlayable, IUseableComponent, IComponent, IEffectDescriptionModifier, IAmountComponent, ILinkedEffectComponent
    {
        #region Public Members
        public ComponentTrigger Trigger { get; set; }

        public TargetType AppliesTo { get; set; }

        public CharacterEffect Effect { get; set; }

        /// <summary>
        /// Number of stacks to remove, 1 by default. It is replaced whenever ConditionalAmount is
        /// anything but None.
        /// </summary>
        public int Amount { get; set; }

        /// <summary>
        /// Only consulted for SingleOpponent; when true, the passed target is ignored.
        /// </summary>
        public bool IsTargetRandomlySelected { get; set; }

        public ConditionalValueMethod ConditionalAmount { get; set; }
        #endregion

        #region Private Members
        private bool InRecursion { get; set; }
        #endregion

        #region Constructor
        public RemoveEffect() 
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
        public RemoveEffect(RemoveEffect other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            // The copy gets its own CharacterEffect built from other's.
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
            return new RemoveEffect(this);
        }

        public void PlayCard(EnemyEncounter encounter, PlayerCard card, Character target, PlayCardResult result)
        {
            int finalAmount = Amount;
            if (ConditionalAmount != ConditionalValueMethod.None)
            {
                // Resolved against the passed target and result. RemoveEffectFromEnemy resolves
                // its own amount for each enemy, so for AllOpponents the summary number comes from
                // here while each removal uses that enemy's value.
                finalAmount = GameData.GetInstance().History.CurrentEncounterHistory.ResolveConditionalValue(ConditionalAmount, target, result);
            }

            // target can be null

            if (AppliesTo == TargetType.AllOpponents)
            {
                foreach (var enemy in encounter.Enemies)
                {
                    // The returned per-enemy narratives are dropped; only the summary below is
                    // added.
                    RemoveEffectFromEnemy(encounter, enemy, result.TriggeredEvents);
                }
                result.AddNarrative($"You remove {finalAmount} {GetEffectNarrativeName(Effect)} from all of your foes.");
            }
            else if (AppliesTo == TargetType.SingleOpponent)
            {
                if (IsTargetRandomlySelected == true)
                {
                    Random random = GameData.GetInstance().GameRandom;
                    // Random.Next(n) returns a value from 0 to n-1, so any current enemy can be
                    // chosen.
                    Enemy randomEnemy = encounter.Enemies[random.Next(encounter.Enemies.Count)];
                    result.AddNarrative(RemoveEffectFromEnemy(encounter, randomEnemy, result.TriggeredEvents));
                }
                else
                {
                    result.AddNarrative(RemoveEffectFromEnemy(encounter, target as Enemy, result.TriggeredEvents));
                }
            }
            else if (AppliesTo == TargetType.Self)
            {
                var user = GameData.GetInstance().MainPlayer;
                // When the player lacks the effect, nothing changes and no narrative is added.
                if (user.Effects.ContainsKey(Effect.ID))
                {
                    // Example: 5 stacks and an amount of 2 leave 3. With 2 stacks and an amount of
                    // 2, or with an unstackable effect, the else branch removes the entry.
                    if (Effect.IsStackable == true && user.Effects[Effect.ID].ApplicationCount > finalAmount)
                    {
                        user.Effects[Effect.ID].ApplicationCount -= finalAmount;
                        result.AddNarrative($"You lose {finalAmount} {GetEffectNarrativeName(Effect)}.");
                    }
                    else
                    {
                        // The stack count only chooses the wording: more than one stack says
                        // "all", otherwise the plain form is used.
                        if (user.Effects[Effect.ID].ApplicationCount > 1)
                        {
                            user.Effects.Remove(Effect.ID);
                            result.AddNarrative($"You lose all your {GetEffectNarrativeName(Effect)}.");
                        }
                        else
                        {
                            user.Effects.Remove(Effect.ID);
                            result.AddNarrative($"Your lose {GetEffectNarrativeName(Effect)}.");
                        }
                    }
                }
            }
        }

        public GameEventResult Use(EnemyEncounter encounter, Character target)
        {
            // Entry point without a card: PlayCard gets a null card and a fresh result, whose
            // narratives and triggered events are wrapped in a GameEventResult.
            PlayCardResult result = new PlayCardResult(encounter, null, target);
            PlayCard(encounter, null, target, result);
            return new GameEventResult(result);
        }

        public void AddLinkedEffects(List<CharacterEffectID> effectIDs)
        {
            effectIDs.Add(Effect.ID);
        }

        public string ModifyEffectDescription(string source)
        {
            // With no source, this builds text such as "Remove 2 <name> from all enemies" or "...
            // from a random enemy". A single chosen target or Self gets no suffix. It always uses
            // Amount, never the conditional value.
            if (string.IsNullOrEmpty(source))
            {
                StringBuilder result = new StringBuilder();

                result.Append("Remove ");
                result.Append(Amount);
                result.Append(' ');
                result.Append(Effect.Name);

                if (AppliesTo == TargetType.AllOpponents)
                {
                    result.Append(" from all enemies");
                }
                else if (IsTargetRandomlySelected == true)
                {
                    result.Append(" from a random enemy");
                }

                return result.ToString();
            }

            // A supplied source keeps its own wording, with the {EffectAmount} and {EffectName}
            // placeholders filled in.
            return source.Replace("{EffectAmount}", Amount.ToString())
                         .Replace("{EffectName}", Effect.Name);
        }

        private string RemoveEffectFromEnemy(EnemyEncounter encounter, Enemy enemy, TriggeredEventCollection events)
        {
            GameData gameData = GameData.GetInstance();

            int removeAmount = Amount;
            if (ConditionalAmount != ConditionalValueMethod.None)
            {
                // Resolved against this enemy, since no result is available here.
                removeAmount = gameData.History.CurrentEncounterHistory.ResolveConditionalValue(ConditionalAmount, enemy, null);
            }

            // Counter effects counter this.
            if (enemy.Effects.ContainsKey(CharacterEffectID.CounterEffect))
            {
                // A Counter stack is spent and the method returns at once, so neither the effect
                // nor any item reaction is touched.
                if (enemy.Effects[CharacterEffectID.CounterEffect].ApplicationCount > 1)
                {
                    enemy.Effects[CharacterEffectID.CounterEffect].ApplicationCount--;
                }
                else
                {
                    enemy.Effects.Remove(CharacterEffectID.CounterEffect);
                }
                return $"You attempt to remove {Effect.Name} from the {enemy.Name}, but your attempt is countered.";
            }

            // Stays null when the enemy lacks the effect, and that null is what the method
            // returns.
            string finalResult = null;
            if (enemy.Effects.ContainsKey(Effect.ID))
            {
                if (Effect.IsStackable == true && enemy.Effects[Effect.ID].ApplicationCount > removeAmount)
                {
                    enemy.Effects[Effect.ID].ApplicationCount -= removeAmount;
                    finalResult = $"You remove {removeAmount} {GetEffectNarrativeName(Effect)} from the {enemy.Name}.";
                }
                else
                {
                    if (enemy.Effects[Effect.ID].ApplicationCount > 1)
                    {
                        enemy.Effects.Remove(Effect.ID);
                        finalResult = $"You remove all {GetEffectNarrativeName(Effect)} from the {enemy.Name}.";
                    }
                    else
                    {
                        enemy.Effects.Remove(Effect.ID);
                        finalResult = $"You remove {GetEffectNarrativeName(Effect)} from the {enemy.Name}.";
                    }
                }
            }

            // Item reactions run whether or not a stack was actually removed. A component
            // qualifies when it listens for EnemyDebuff and the removed effect is not a debuff, or
            // when it listens for EnemyDebuffWound and the effect is PhysicalDamageOverTime.
            foreach (var item in gameData.MainPlayer.Items.Values)
            {
                var components = item.Components.OfType<IUseableComponent>().Where(c =>
                    (Effect.IsDebuff == false && c.Trigger == ComponentTrigger.EnemyDebuff) ||
                    ((c.Trigger == ComponentTrigger.EnemyDebuffWound) && (Effect.ID == CharacterEffectID.PhysicalDamageOverTime)));

                foreach (var component in components)
                {
                    // Skips this very component, so a RemoveEffect held by an item does not fire
                    // itself from within its own removal.
                    if (component != this)
                    {
                        var triggeredEvent = new TriggeredEvent(ComponentTrigger.EnemyDebuff, item);
                        // The event is labelled EnemyDebuffWound for Wound removals, even for
                        // components selected by the EnemyDebuff rule.
                        if (Effect.ID == CharacterEffectID.PhysicalDamageOverTime)
                        {
                            triggeredEvent.Trigger = ComponentTrigger.EnemyDebuffWound;
                        }
                        triggeredEvent.CharacterSource = enemy;

                        // The component's target is chosen from its own AppliesTo, with this enemy
                        // as context, and its narratives are merged into the event.
                        triggeredEvent.EventResult.MergeNarratives(component.Use(encounter, encounter.DetermineTargetForPlayer(component.AppliesTo, enemy)));
                        // Events that produced no narrative are not recorded.
                        if (triggeredEvent.EventResult.Narrative.Count > 0)
                        {
                            events.Add(triggeredEvent);
                        }
                    }
                }
            }

            return finalResult;
        }

        /// <summary>
        /// PhysicalDamageOverTime is shown to the player as "Wound"; every other effect uses its
        /// own Name.
        /// </summary>
        internal static string GetEffectNarrativeName(CharacterEffect effect)
        {
            if (effect.ID == CharacterEffectID.PhysicalDamageOverTime)
            {
                return "Wound";
            }
            else
            {
                return effect.Name;
            }
        }
    }
}
