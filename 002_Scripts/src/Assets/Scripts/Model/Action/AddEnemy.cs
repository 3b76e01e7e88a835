using MINELIX.Tragic.Model.Effect;
using System;
using System.Linq;

namespace MINELIX.Tragic.Model.Action
{
    /// <summary>
    /// Adds copies of the EnemyID enemy to the encounter (as specified by Amount)
    /// </summary>
    public class AddEnemy : IAmountAction, ICharacterAction
    {
        #region Public Members
        /// <summary>
        /// Weight 1 unless data supplies another value; copies carry it over.
        /// </summary>
        public string ID { get; set; }

        public bool IsOnlyOnce { get; set; }

        public int UseCount { get; set; }

        public int ChanceWeight { get; set; }

        // Not localized - comes from fixed data
        public string Title { get; set; }

        // Not localized - comes from fixed data
        public string PreviewText { get; set; }

        // Empty is ok if the EnemyName system is being used.
        // Not localized - comes from fixed data
        public string Tooltip
        {
            get
            {
                // A null or empty override falls back to the fixed text.
                if(string.IsNullOrEmpty(TooltipOverride))
                {
                    return "Call for reinforcements";
                }
                return TooltipOverride;
            }
        }

        // Optional tooltip override, useful for Special Case counters.
        // Not Localized - comes from fixed data.
        public string TooltipOverride { get; set; }

        public bool IsTemplate { get; set; }

        public string EnemyID { get; set; }

        public int Amount { get; set; }

        public int MaxAmount { get; set; }

        public int MinAmount { get; set; }
        #endregion

        #region Constructor
        public AddEnemy()
        {
            // Defaults to 1 when the data does not set a weight.
            ChanceWeight = 1;
        }

        #endregion

        #region Copy Constructor
        // Create a deep clone of "other"
        public AddEnemy(AddEnemy other)
        {
            ID = other.ID;
            IsOnlyOnce = other.IsOnlyOnce;
            UseCount = other.UseCount;
            Title = other.Title;
            TooltipOverride = other.TooltipOverride;
            PreviewText = other.PreviewText;
            Amount = other.Amount;
            MaxAmount = other.MaxAmount;
            MinAmount = other.MinAmount;
            EnemyID = other.EnemyID;
            ChanceWeight = other.ChanceWeight;
        }
        #endregion

        public bool GetIsAttack()
        {
            return false;
        }
        
        public bool GetIsBlock()
        {
            return false;
        }

        public bool GetIsEffect()
        {
            return true;
        }

        public DamageType GetDamageType()
        {
            return DamageType.None;
        }
        
        public Tuple<int, int> GetDisplayValue()
        {
            return displayValue;
        }
        /// <summary>
        /// Tuple is immutable, so one shared (-1, 1) instance serves every call and every AddEnemy.
        /// </summary>
        private static Tuple<int, int> displayValue = new Tuple<int, int>(-1, 1);

        public ICharacterAction CreateFromTemplate()
        {
            // Random.Next excludes its upper bound, so the +1 makes MaxAmount reachable: Min 1,
            // Max 3 gives 1, 2 or 3. MaxAmount below MinAmount makes Next throw.
            return new AddEnemy(this) { Amount = GameData.GetInstance().GameRandom.Next(MinAmount, MaxAmount + 1), IsTemplate = false };
        }

        public ICharacterAction MakeCopy()
        {
            return new AddEnemy(this);
        }

        public void ApplyAction(EnemyEncounter encounter, Enemy enemy, EnemyActionResult result)
        {
            GameData gameData = GameData.GetInstance();
            // Checked before the loop so a bad ID fails before any enemy is queued.
            if (!gameData.EnemyPool.ContainsKey(EnemyID))
            {
                // This means we forgot to class up our JSON file!
                throw new Exception("Could not find enemy to add: " + EnemyID);
            }

            // The cap counts enemies already present plus those queued in this result, so several
            // actions in one turn share it: 3 present, 1 queued, max 5, Amount 3 adds only 1.
            // Amount 0 or less queues nothing, but the narrative is still added.
            for (int i = 0; i < Amount; i++)
            {
                // Do not exceed the maximum enemies for the encounter.
                if (encounter.Enemies.Count + result.EnemiesToAdd.Count < encounter.MaxEnemies)
                {
                    // Each pass builds a fresh instance from the pool template, so added enemies
                    // share no state.
                    result.EnemiesToAdd.Add(gameData.EnemyPool[EnemyID].CreateFromTemplate());
                }
            }

            // Could use the existing list of enemies to add for this narrative but it seems the same repeated number of times.
            result.AddNarrative($"The {enemy.Name} calls a {gameData.EnemyPool[EnemyID].Name} to the battlefield{(Amount > 1 ? (" " + Amount.ToString() + " times") : string.Empty)}.");
        }
    }
}
