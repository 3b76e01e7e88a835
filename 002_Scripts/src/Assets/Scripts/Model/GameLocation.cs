/*
 * Identifies a place in the run by chapter, dungeon section and an index within that section, with
 * value equality so two separately built locations that match on all three fields compare equal.
 */
using System;
using MINELIX.Tragic.Model.Events;

namespace MINELIX.Tragic.Model
{
    public class GameLocation
    {
        public GameChapter Chapter { get; set; }
        public DungeonSection Section { get; set; }
        public int SectionIndex { get; set; }

        public GameLocation()
        {
            this.Chapter = GameChapter.Tutorial;
            this.Section = DungeonSection.None;
            this.SectionIndex = 0;
        }

        /// <summary>
        /// Chains to the parameterless constructor, so SectionIndex starts at 0 here too.
        /// </summary>
        public GameLocation(GameChapter chapter, DungeonSection section)
            : this()
        {
            this.Chapter = chapter;
            this.Section = section;
        }

        public override string ToString()
        {
            return $"Chapter: {this.Chapter} Section: {this.Section} Index: {this.SectionIndex}";
        }

        public override bool Equals(object obj)
        {
            var compare = obj as GameLocation;
            if (compare == null)
            {
                return false;
            }

            return this.Chapter == compare.Chapter
                && this.Section == compare.Section
                && this.SectionIndex == compare.SectionIndex;
        }

        /// <summary>
        /// Built from the same three fields Equals compares, so equal locations always hash alike;
        /// for example Tutorial, None, 0 hashes the string "TutorialNone0".
        /// </summary>
        public override int GetHashCode()
        {
            return $"{this.Chapter}{this.Section}{this.SectionIndex}".GetHashCode();
        }
    }
}
