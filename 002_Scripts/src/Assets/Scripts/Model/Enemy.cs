/*
 * Defines an enemy character built from a template, plus the result record of one enemy action. A
 * template carries a hit point range and a list of action templates. CreateFromTemplate copies
 * them through CopyInto, rolls MaxHitPoints within the range and fills hit points. At runtime, the
 * first CurrentAction read calls AdvanceActionSequence, which picks the next action template by
 * weighted random roll or from a queue refilled in list order. It makes a fresh action from that
 * template and records the template in TemplateMap, so the next advance can raise the template's
 * UseCount for once-only actions.
 */
using MINELIX.Tragic.Model.Action;
using MINELIX.Tragic.Model.Effect;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MINELIX.Tragic.Model
{
    public class Enemy : Character
    {
        #region Properties
        /// <summary>
        /// Upper and lower bounds of the range that CreateFromTemplate rolls MaxHitPoints from,
        /// with both ends possible.
        /// </summary>
        public int MaxHitPointsRangeUpper { get; set; }
        public int MaxHitPointsRangeLower { get; set; }
        public EnemyGroup Group { get; set; }
        public bool IsBoss { get; set; }
        public EnemyActionOrder ActionOrder { get; set; }
        public List<ICharacterAction> ActionSequence { get; set; }
        /// <summary>
        /// Holds templates still waiting their turn in Sequential order; AdvanceActionSequence
        /// drains it before choosing anew.
        /// </summary>
        private Queue<ICharacterAction> ActionQueue { get; set; }

        // only used for keeping track of which template to use when determining if an action is only use once
        private Dictionary<ICharacterAction, ICharacterAction> TemplateMap { get; set; }

        /// <summary>
        /// Keys are action instances made by AdvanceActionSequence, values the ActionSequence
        /// entries they came from.
        /// </summary>
        private ICharacterAction currentAction;
        /// <summary>
        /// Reading this on an enemy with no current action advances the sequence, which can roll
        /// the random generator and activate a CustomAction.
        /// </summary>
        public ICharacterAction CurrentAction
        {
            get
            {
                if (currentAction == null)
                    AdvanceActionSequence();
                return currentAction;
            }

            private set
            {
                currentAction = value;
            }
        }

        /// <summary>
        /// Maps a group to its display label, and any value not listed returns "Unknown".
        /// </summary>
        public static string GetGroupName(EnemyGroup group)
        {
            switch (group)
            {
                case EnemyGroup.Beast: return "Beast";
                case EnemyGroup.Bird: return "Bird";
                case EnemyGroup.Demon: return "Demon";
                case EnemyGroup.Dragon: return "Dragonkind";
                case EnemyGroup.Elemental: return "Elemental";
                case EnemyGroup.Human: return "Humanoid";
                case EnemyGroup.Insect: return "Insect";
                case EnemyGroup.Other: return "Unclassified";
                case EnemyGroup.Rodent: return "Rodent";
                case EnemyGroup.Snake: return "Snake";
                case EnemyGroup.Totem: return "Totem";
                case EnemyGroup.Undead: return "Undead";
                default: return "Unknown";
            }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Used to create a template (not a playable enemy). Should not be used
        /// to create a playable enemy.
        /// </summary>
        public Enemy()
            : base()
        {
            // Template defaults: unclassified group, random action order and empty runtime
            // collections.
            Group = EnemyGroup.Other;
            ActionOrder = EnemyActionOrder.Random;
            ActionSequence = new List<ICharacterAction>();
            ActionQueue = new Queue<ICharacterAction>();
            TemplateMap = new Dictionary<ICharacterAction, ICharacterAction>();
        }

        /// <summary>
        /// currentAction is not copied, so the first CurrentAction read on the copy advances its
        /// own sequence.
        /// </summary>
        public Enemy(Enemy other)
            : base(other)
        {
            MaxHitPointsRangeUpper = other.MaxHitPointsRangeUpper;
            MaxHitPointsRangeLower = other.MaxHitPointsRangeLower;
            Group = other.Group;
            IsBoss = other.IsBoss;
            ActionOrder = other.ActionOrder;
            // Clearing first leaves the dictionary holding exactly the source's effects, each
            // rebuilt as a new CharacterEffect keyed by its ID.
            Effects.Clear();
            foreach (var effect in other.Effects.Values)
            {
                Effects[effect.ID] = new CharacterEffect(effect);
            }

            ActionSequence = new List<ICharacterAction>();
            foreach (var action in other.ActionSequence)
            {
                ActionSequence.Add(action.MakeCopy());
            }

            // Queue and map are both only used at runtime, not properties associated with the template.
            // as a result, there is no assignment to other
            ActionQueue = new Queue<ICharacterAction>();
            TemplateMap = new Dictionary<ICharacterAction, ICharacterAction>();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Throws ArgumentException unless the target is an Enemy; effects and actions are rebuilt
        /// rather than shared with this enemy.
        /// </summary>
        public override void CopyInto(Character other)
        {
            Enemy enemy = other as Enemy;
            if (enemy == null) throw new ArgumentException("Enemy.CopyInto requires a parameter of type Enemy");
            base.CopyInto(enemy);

            enemy.MaxHitPointsRangeUpper = this.MaxHitPointsRangeUpper;
            enemy.MaxHitPointsRangeLower = this.MaxHitPointsRangeLower;
            enemy.ActionOrder = this.ActionOrder;
            enemy.IsBoss = this.IsBoss;
            enemy.Group = this.Group;
            enemy.Effects.Clear();
            foreach (var effect in Effects.Values)
            {
                enemy.Effects[effect.ID] = new CharacterEffect(effect);
            }

            // The target's ActionSequence must already exist, as it does after the Enemy()
            // constructor.
            enemy.ActionSequence.Clear();
            foreach (var action in ActionSequence)
            {
                enemy.ActionSequence.Add(action.MakeCopy());
            }

            // Tests the field, not the property, so copying never advances this enemy's sequence
            // as a side effect.
            if (currentAction == null)
                enemy.currentAction = null;
            else
                enemy.CurrentAction = CurrentAction.CreateFromTemplate();
        }

        /// <summary>
        /// Creates a playable enemy from a template
        /// </summary>
        /// <returns></returns>
        public Enemy CreateFromTemplate()
        {
            // Throws unless IsTemplate is set, so instances cannot be used to make further
            // instances.
            if (!IsTemplate) throw new Exception("Tried to create an enemy instance from a non-template enemy");

            GameData gameData = GameData.GetInstance();
            Enemy instance = new Enemy();
            this.CopyInto(instance);
            instance.IsTemplate = false;
            // With lower 20 and upper 25 the call is Next(20, 26), giving any value from 20 to 25.
            instance.MaxHitPoints = gameData.GameRandom.Next(instance.MaxHitPointsRangeLower, instance.MaxHitPointsRangeUpper + 1);    // Upper bound is exclusive, so + 1
            instance.HitPoints = instance.MaxHitPoints;

            return instance;
        }

        public string GetGroupName()
        {
            return GetGroupName(Group);
        }

        /// <summary>
        /// Selects the next action from the enemy action sequence, based on the enemy's ActionOrder
        /// </summary>
        /// <returns></returns>
        public void AdvanceActionSequence()
        {
            // if we advanced the current action template, then update its use count
            if (currentAction != null && TemplateMap.ContainsKey(currentAction))
            {
                // UseCount rises only when an action is left behind, so a once-only action counts
                // as used after it has been current and then advanced past.
                TemplateMap[currentAction].UseCount++;
            }

            // Queued templates take priority and return at once, skipping the once-only filter,
            // the random choice and the CustomAction activation at the end.
            if (ActionQueue.Count > 0)
            {
                ICharacterAction template = ActionQueue.Dequeue();
                CurrentAction = template.CreateFromTemplate();
                TemplateMap[currentAction] = template;
                return;
            }

            // Template filter: actions marked once-only drop out after their UseCount passes zero.
            var random = GameData.GetInstance().GameRandom;

            // if we exhausted an only-once action, it can't be used again
            List<ICharacterAction> availableActions = this.ActionSequence.Where(a => !a.IsOnlyOnce || a.UseCount == 0).ToList();

            // Reached when every action is once-only and already used, or when the sequence is
            // empty.
            if (availableActions.Count == 0)
            {
                throw new Exception("No available actions when advancing the action sequence for " + this.ID);
            }
            else if (availableActions.Count == 1)
            {
                // A single available action is used whatever the ActionOrder, even if it repeats
                // the current one.
                ICharacterAction template = availableActions[0];
                CurrentAction = template.CreateFromTemplate();
                TemplateMap[currentAction] = template;
            }
            else if (ActionOrder == EnemyActionOrder.Random)
            {
                // if there's more than one action, don't do the same thing twice in a row
                if (currentAction != null && availableActions.Count > 1)
                {
                    // Removes only the first action whose Title matches the current one; because
                    // more than one was available, at least one stays.
                    if (availableActions.Count(a => a.Title == currentAction.Title) > 0)
                    {
                        var action = availableActions.First(a => a.Title == currentAction.Title);
                        availableActions.Remove(action);
                    }
                }

                // now pick from the remaining actions
                int totalWeight = availableActions.Sum<ICharacterAction>(a => a.ChanceWeight);
                // Weighted pick: with weights 3, 1 and 2 the total is 6; a roll of 3 passes the
                // first running sum of 3 and stops at 4, choosing the second action.
                int chanceRoll = random.Next(totalWeight);
                int value = 0;
                // Cleared so the check after the loop can tell whether any action was picked; the
                // setter does not trigger an advance.
                CurrentAction = null;

                for (int i = 0; i < availableActions.Count; ++i)
                {
                    value += availableActions[i].ChanceWeight;
                    if (chanceRoll < value)
                    {
                        var template = availableActions[i];
                        CurrentAction = template.CreateFromTemplate();
                        TemplateMap[currentAction] = template;
                        break;
                    }
                }

                // Reached when no running sum exceeds the roll, for example when every remaining
                // weight is zero.
                if (currentAction == null)
                    throw new Exception("Random advancement of enemy action failed for " + this.ID);
            }
            else if (ActionOrder == EnemyActionOrder.Sequential)
            {
                // With available actions A, B and C, A becomes current now and B and C follow from
                // the queue before the list is filtered and queued again.
                foreach (var action in availableActions)
                {
                    ActionQueue.Enqueue(action);
                }

                var template = ActionQueue.Dequeue();
                CurrentAction = template.CreateFromTemplate();
                // currentAction was just set, so reading CurrentAction here does not advance
                // again.
                TemplateMap[CurrentAction] = template;
            }
            else
            {
                throw new Exception("Unknown ActionOrder");
            }


            // OnAdvance
            var customAction = CurrentAction as CustomAction;
            // A newly chosen CustomAction is activated against this enemy as soon as it becomes
            // current.
            if (customAction != null)
            {
                customAction.Activate(this);
            }

        }

        #endregion Methods
    }

    /// <summary>
    /// Collects what one enemy action did: damage to the main player, effect flags, narrative
    /// lines, enemies to add or remove, and triggered events.
    /// </summary>
    public class EnemyActionResult
    {
        public Enemy Enemy { get; set; }
        public AttackResultDamage DamageTracker { get; set; }
        public bool IsEffectAppliedToEnemy { get; set; }
        public bool IsEffectAppliedToPlayer { get; set; }
        /// <summary>
        /// True only when the tracked damage taken is above zero, so an action dealing no damage
        /// does not count as an attack.
        /// </summary>
        public bool IsAttackOnPlayer { get { return DamageTracker.TotalDamageTaken > 0; } }
        public bool IsCharacterSheetUpdateRequired { get; set; }
        public List<string> ActionNarratives { get; private set; }
        public List<Enemy> EnemiesToRemove { get; private set; }
        public List<Enemy> EnemiesToAdd { get; private set; }
        public Events.TriggeredEventCollection TriggeredEvents { get; set; }

        /// <summary>
        /// Joins the narrative lines with a line break between each one and none at the end; no
        /// narratives give an empty string.
        /// </summary>
        public string NarrativeDescription
        {
            get
            {
                var sb = new System.Text.StringBuilder();
                foreach (string s in ActionNarratives)
                {
                    if (sb.Length > 0)
                    {
                        sb.AppendLine();
                    }
                    sb.Append(s);
                }

                return sb.ToString();
            }
        }

        public EnemyActionResult(Enemy enemy)
        {
            Enemy = enemy;
            // The damage tracker is built for the main player, so GameData must already have a
            // MainPlayer.
            DamageTracker = new AttackResultDamage(GameData.GetInstance().MainPlayer);
            ActionNarratives = new List<string>();
            EnemiesToAdd = new List<Enemy>();
            EnemiesToRemove = new List<Enemy>();
            TriggeredEvents = new Events.TriggeredEventCollection();
        }

        public void AddDamage(AttackResultDamage damageTracker)
        {
            // Merges another tracker's damage into this result's running total.
            DamageTracker.Add(damageTracker);
        }

        public void AddNarrative(string narrativeDescription)
        {
            ActionNarratives.Add(narrativeDescription);
        }

    }
}
