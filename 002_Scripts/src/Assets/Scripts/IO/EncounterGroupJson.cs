/*
 * Turns one deserialized encounter-group entry into an EncounterGroup. The integer Chapter and
 * Section codes are mapped onto GameChapter and DungeonSection values. Each listed encounter is
 * then converted against the passed GameData. Every converted encounter is stored both in the
 * returned group and in data.EncounterPool under its ID, so this call also changes the shared
 * GameData.
 */
using System;
using System.Collections.Generic;
using MINELIX.Tragic.Model;
using MINELIX.Tragic.Model.Effect;

namespace MINELIX.Tragic.IO {
    /// <summary>
    /// This is a crude temporary way to specify meta-data about encounter lists. If we want to have external editors
    /// for these encounters, we probably would want to create JSON for them anyway.
    /// </summary>
    public class EncounterGroupJson
    {
        // Must specify chapter and section. These define the location of an encounter group.
        public int Chapter;
        /// <summary>
        /// Section codes must fall between -1 and 3; any other value makes ConvertToEncounterGroup
        /// throw.
        /// </summary>
        public int Section;
        public List<EncounterJson> EnemyEncounters;


        public EncounterGroup ConvertToEncounterGroup(GameData data) {
            var group = new EncounterGroup();
            group.Location = new GameLocation();

            // Chapter codes are shifted from the enum names: 0 is Chapter1, 2 is Chapter3 and 3 is
            // Special, while -1 and -99 select Tutorial and Test. Any other number throws.
            switch (Chapter) {
                case -99:
                    group.Location.Chapter = GameChapter.Test;
                    break;
                case -1:
                    group.Location.Chapter = GameChapter.Tutorial;
                    break;
                case 0:
                    group.Location.Chapter = GameChapter.Chapter1;
                    break;
                case 1:
                    group.Location.Chapter = GameChapter.Chapter2;
                    break;
                case 2:
                    group.Location.Chapter = GameChapter.Chapter3;
                    break;
                case 3:
                    group.Location.Chapter = GameChapter.Special;
                    break;
                default:
                    throw new Exception("Unknown encounter group chapter: " + Chapter);
            }

            // -1 means the group has no dungeon section, and 3 means FinalBoss.
            switch (Section) {
                case -1:
                    group.Location.Section = DungeonSection.None;
                    break;
                case 0:
                    group.Location.Section = DungeonSection.First;
                    break;
                case 1:
                    group.Location.Section = DungeonSection.Second;
                    break;
                case 2:
                    group.Location.Section = DungeonSection.Third;
                    break;
                case 3:
                    group.Location.Section = DungeonSection.FinalBoss;
                    break;
                default:
                    throw new Exception("Unknown encounter group section: " + Section);
            }

            // ConvertToEnemyEncounter resolves each enemy ID through data.EnemyPool and throws on
            // an unknown one, so the enemy pool must be filled before any group is converted.
            foreach(var enc in EnemyEncounters) {
                var newEnc = enc.ConvertToEnemyEncounter(data);
                group.EnemyEncounters[newEnc.ID] = newEnc;
                // Registering the encounter in the pool as well lets
                // EnemyEncounterSave.CreateFromSave find it by ID later.
                data.EncounterPool[newEnc.ID] = newEnc;
            }

            return group;
        }


    }
}
