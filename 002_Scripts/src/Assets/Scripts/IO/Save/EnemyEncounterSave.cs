using MINELIX.Tragic.Model;
using MINELIX.Tragic.Model.Component;

namespace MINELIX.Tragic.IO.Save
{
    /// <summary>
    /// Describe an EnemyEncounter for saving. Create is responsible for restoring
    /// </summary>
    public class EnemyEncounterSave
    {
        public EnemyEncounterSave() 
        { }

        public EnemyEncounterSave(EnemyEncounter encounter)
        {
            this.ID = encounter.ID;
            this.IsUsed = encounter.IsUsed;
            this.IsTemplate = encounter.IsTemplate;
        }

        public EnemyEncounter CreateFromSave(GameData data) 
        {
            // The pool entry is the template; a non-template save is rebuilt by stamping it again,
            // and only IsUsed is carried over from the saved instance.
            EnemyEncounter retval = data.EncounterPool[ID];
            
            // Check to see if this is a stamped template or not
            if (!IsTemplate) 
            {    
                // The stamp replaces the pool reference, so IsUsed set below lands on the new
                // instance and not on the pool entry.
                retval = retval.CreateFromTemplate();
            }
            // Set after stamping so the restored flag is the last value written.
            retval.IsUsed = IsUsed;

            return retval;
        }

        // For serialization
        public string ID { get; set; }
        public bool IsUsed { get; set; }
        public bool IsTemplate { get; set; }        // True if this encounter is a template, needs to be stamped to be actually used
    }


    /// <summary>
    /// Stores the data needed to re-give an enemy.
    /// </summary>
    public class EnemySave
    {
        public EnemySave() 
        { }

        public EnemySave(Enemy enemy)
        {
            this.ID = enemy.ID;
            this.IsTemplate = enemy.IsTemplate;
        }

        public Enemy CreateFromSave(GameData data) 
        {
            // A template save returns the pool instance itself, while any other save gets a fresh
            // stamp.
            Enemy retval = data.EnemyPool[ID];
            
            // Check to see if this is a stamped template or not
            if (!IsTemplate) 
            {    
                return retval.CreateFromTemplate();
            }
            
            return retval;
        }

        // For serialization
        public string ID { get; set; }
        public bool IsTemplate { get; set; }        // True if this enemy is a template, needs to be stamped to be actually used
    }
}
