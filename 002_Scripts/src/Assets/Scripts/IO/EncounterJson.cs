using System;
using System.Collections.Generic;
using MINELIX.Tragic.Model;
using MINELIX.Tragic.IO.Save;
using MINELIX.Tragic.Model.Effect;

namespace MINELIX.Tragic.IO 
{
    /// <summary>
    /// This is a crude temporary way to specify meta-data about encounter lists. If we want to have external editors
    /// for these encounters, we probably would want to create JSON for them anyway.
    /// </summary>
    public class EncounterJson 
    {
        // These are the things we need regardless of Encounter type
        public string ID;
        public string Intro;
        public string BossType;
        public string PreviewText;
        public List<string> EnemyIDs;
        public List<string> PlayerEffects;

        public EncounterJson() 
        {
            EnemyIDs = new List<string>();
            PlayerEffects = new List<string>();
        }

        /// <summary>
        /// Produces a template encounter. data.EnemyPool must already be filled, because enemies
        /// are resolved by ID here.
        /// </summary>
        public EnemyEncounter ConvertToEnemyEncounter(GameData data) 
        {
            EnemyEncounter retval = new EnemyEncounter();

            retval.ID = this.ID;
            retval.IsTemplate = true;
            retval.NarrativeIntroduction = this.Intro;
            retval.PreviewText = this.PreviewText;

            // Check for the boss type
            switch (this.BossType) {
                // Null, empty and "Normal" all mean Normal. Any other string matches no case and
                // does not throw, so BossType keeps its constructed value.
                case null:
                case "":
                case "Normal":
                    retval.BossType = EncounterBossType.Normal;
                    break;
                case "Boss":
                    retval.BossType = EncounterBossType.Boss;
                    break;
                case "EndBoss":
                    retval.BossType = EncounterBossType.EndBoss;
                    break;
            }

            foreach (string enemyID in EnemyIDs) 
            {
                // An unknown enemy ID stops loading instead of being skipped.
                if (!(data.EnemyPool.ContainsKey(enemyID)))
                {
                    throw new Exception("Found an encounter with an unknown enemy ID: " + enemyID);
                }
                Enemy enemy = data.EnemyPool[enemyID];
                retval.Enemies.Add(enemy);
            }

            // These IDs go through Lookup but are not checked against data.CharacterEffectPool
            // here.
            foreach (string effectID in PlayerEffects)
            {
                retval.PlayerStartingEffects.Add(CharacterEffectID.Lookup(effectID));
            }
            return retval;
        }
    }
}
