/*
 * Converts the event map between its in-game form, keyed by chapter values and locations, and a
 * serializable form keyed by plain integers and two-digit strings. The constructor walks both
 * dictionaries of the live map and turns each boss encounter and each event triple into its save
 * type, and CreateFromSave does the reverse, building a new map and rebuilding every entry through
 * the game data. The private helpers translate keys in matching pairs, so chapter 2, section 3
 * becomes "23" and comes back through division and remainder by 10. A chapter or section outside 1
 * to 3 throws in either direction.
 */
using System;
using System.Collections.Generic;
using MINELIX.Tragic.Model;

namespace MINELIX.Tragic.IO.Save
{
    /// <summary>
    /// Subset of the <see cref="Model.Events.GameEventMap"/> object used for game saving
    /// </summary>
    public class GameEventMapSave
    {
        /// <summary>
        /// The chapter boss encounters (1, 2, and 3)
        /// </summary>
        public Dictionary<int, EnemyEncounterSave> FinalBosses { get; set; }

        /// <summary>
        /// The list of event choices after each event ("11", "13", "2M", etc.)
        /// </summary>
        public Dictionary<string, List<GameEventTripleSave>> EventChoices { get; set; }

        /// <summary>
        /// Both dictionaries start empty rather than null, so the copying constructor can fill them
        /// after chaining here with this().
        /// </summary>
        public GameEventMapSave()
        {
            FinalBosses = new Dictionary<int, EnemyEncounterSave>();
            EventChoices = new Dictionary<string, List<GameEventTripleSave>>();
        }

        public GameEventMapSave(Model.Events.GameEventMap map)
            : this()
        {
            foreach (var key in map.FinalBosses.Keys)
            {
                // Boss keys become 1, 2 or 3, and a chapter without a case in GetChapterInt throws
                // and stops the whole save.
                FinalBosses[GetChapterInt(key)] = new EnemyEncounterSave(map.FinalBosses[key]);
            }

            foreach (var key in map.EventChoices.Keys)
            {
                // Only chapter and section go into the key, so live locations that differ only in
                // SectionIndex map to the same string, and the later list replaces the earlier
                // one.
                var locationKey = GetLocationString(key);
                var triples = new List<GameEventTripleSave>();
                // The list is stored before it is filled, and because the dictionary holds the
                // same reference, the triples added below still end up in the entry.
                EventChoices[locationKey] = triples;

                foreach (var triple in map.EventChoices[key])
                {
                    triples.Add(new GameEventTripleSave(triple));
                }
            }
        }

        public Model.Events.GameEventMap CreateFromSave(GameData data)
        {
            var map = new Model.Events.GameEventMap();
            foreach (var key in FinalBosses.Keys)
            {
                map.FinalBosses[GetChapter(key)] = FinalBosses[key].CreateFromSave(data);
            }

            foreach (var key in EventChoices.Keys)
            {
                // A rebuilt location always has SectionIndex 0, whatever index the location had
                // when it was saved.
                var location = GetLocation(key);
                var triples = new List<Model.Events.GameEventTriple>();
                map.EventChoices[location] = triples;

                foreach (var triple in EventChoices[key])
                {
                    triples.Add(triple.CreateFromSave(data));
                }
            }

            return map;
        }

        private int GetChapterInt(GameChapter chapter)
        {
            switch (chapter)
            {
                case GameChapter.Chapter1:
                    return 1;
                case GameChapter.Chapter2:
                    return 2;
                case GameChapter.Chapter3:
                    return 3;
                default:
                    throw new Exception("Unsupported chapter");
            }
        }

        private GameChapter GetChapter(int index)
        {
            switch (index)
            {
                case 1:
                    return GameChapter.Chapter1;
                case 2:
                    return GameChapter.Chapter2;
                case 3:
                    return GameChapter.Chapter3;
                default:
                    throw new Exception("Unsupported chapter");
            }
        }

        private int GetSectionInt(DungeonSection section)
        {
            switch (section)
            {
                case DungeonSection.First:
                    return 1;
                case DungeonSection.Second:
                    return 2;
                case DungeonSection.Third:
                    return 3;
                default:
                    throw new Exception("Unsupported section");
            }
        }

        private DungeonSection GetSection(int index)
        {
            switch (index)
            {
                case 1:
                    return DungeonSection.First;
                case 2:
                    return DungeonSection.Second;
                case 3:
                    return DungeonSection.Third;
                default:
                    throw new Exception("Unsupported section");
            }
        }

        private string GetLocationString(GameLocation location)
        {
            // For example, Chapter3 with section Second gives "32".
            return $"{GetChapterInt(location.Chapter)}{GetSectionInt(location.Section)}";
        }

        private GameLocation GetLocation(string source)
        {
            // int.Parse throws on a key that is not a number. For "23", the chapter is 23 / 10 = 2
            // and the section is 23 % 10 = 3.
            var locationNumber = int.Parse(source);
            return new GameLocation
            {
                Chapter = GetChapter(locationNumber / 10),
                Section = GetSection(locationNumber % 10),
                SectionIndex = 0
            };
        }
    }
}
