/*
 * Builds the run's event map: each of eight dungeon locations gets three GameEventTriples, and
 * each chapter gets one randomly chosen final boss. Every triple starts as three plain enemy
 * encounters under a Sword icon, and per-location modifiers then swap options for story events,
 * special events or named encounters. Chance stories come from one shared pool that grows when
 * Chapter 2 and Chapter 3 are first reached and shrinks with each draw, so no chance story
 * repeats. GetLocationForTriple later maps a chosen triple back to its location.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MINELIX.Tragic.Model.Events
{
    public class GameEventMap
    {
        #region Static Generation
        public static GameEventMap GenerateEventMap(Random rand)
        {
            GameEventMap map = new GameEventMap();
            // Chapter 1's first section is not in this list, so it gets no entry in EventChoices.
            GameLocation[] required = new GameLocation[]
            {
                new GameLocation(GameChapter.Chapter1, DungeonSection.Second),
                new GameLocation(GameChapter.Chapter1, DungeonSection.Third),
                new GameLocation(GameChapter.Chapter2, DungeonSection.First),
                new GameLocation(GameChapter.Chapter2, DungeonSection.Second),
                new GameLocation(GameChapter.Chapter2, DungeonSection.Third),
                new GameLocation(GameChapter.Chapter3, DungeonSection.First),
                new GameLocation(GameChapter.Chapter3, DungeonSection.Second),
                new GameLocation(GameChapter.Chapter3, DungeonSection.Third)
            };

            // This pool is shared across all locations, and each draw removes an entry. There are
            // six draws for six stories. Chapter 1 Second always takes GRIND, Chapter 2 adds three
            // and draws two, and Chapter 3 adds two and draws three. Every story is placed exactly
            // once, and the pool is never empty at a draw.
            List<string> chanceOptions = new List<string>
            {
                "GRIND"
            };
            bool hasInitialedGambling = false;
            bool hasInitializedLucky = false;
            foreach(GameLocation section in required)
            {
                // Each chapter's stories are added once, at its first listed location, before that
                // location draws.
                if (!hasInitialedGambling && section.Chapter == GameChapter.Chapter2)
                {
                    hasInitialedGambling = true;
                    chanceOptions.Add("MARKET");
                    chanceOptions.Add("GAMBLE");
                    chanceOptions.Add("SKULL");
                }

                if (!hasInitializedLucky && section.Chapter == GameChapter.Chapter3)
                {
                    hasInitializedLucky = true;
                    chanceOptions.Add("WILD");
                    chanceOptions.Add("CARDS");
                }

                map.EventChoices[section] = GameEventMap.GenerateEventTriples(rand, section, chanceOptions);
            }

            // Bosses are picked after the triples, and they use GameData's random source rather
            // than rand.
            GameEventMap.GenerateFinalBosses(map);

            return map;
        }

        /// <summary>
        /// Searches every location's list linearly with List.Contains. Throws on null, or when no
        /// list holds the triple.
        /// </summary>
        public GameLocation GetLocationForTriple(GameEventTriple triple)
        {
            if(triple == null)
            {
                throw new ArgumentNullException("triple");
            }

            foreach(GameLocation loc in this.EventChoices.Keys)
            {
                if(this.EventChoices[loc].Contains(triple))
                {
                    return loc;
                }
            }

            throw new Exception("Unable to locate provided GameEventTriple");
        }

        /// <summary>
        /// For each chapter, finds the FinalBoss encounter group and picks one of its encounters
        /// uniformly.
        /// </summary>
        private static void GenerateFinalBosses(GameEventMap map)
        {
            GameData data = GameData.GetInstance();
            List<EnemyEncounter> chapter1Bosses = data.EncounterGroups.Find(g => g.Location.Chapter == GameChapter.Chapter1 && g.Location.Section == DungeonSection.FinalBoss).EnemyEncounters.Values.ToList();
            List<EnemyEncounter> chapter2Bosses = data.EncounterGroups.Find(g => g.Location.Chapter == GameChapter.Chapter2 && g.Location.Section == DungeonSection.FinalBoss).EnemyEncounters.Values.ToList();
            List<EnemyEncounter> chapter3Bosses = data.EncounterGroups.Find(g => g.Location.Chapter == GameChapter.Chapter3 && g.Location.Section == DungeonSection.FinalBoss).EnemyEncounters.Values.ToList();

            map.FinalBosses[GameChapter.Chapter1] = chapter1Bosses[data.GameRandom.Next(chapter1Bosses.Count)];
            map.FinalBosses[GameChapter.Chapter2] = chapter2Bosses[data.GameRandom.Next(chapter2Bosses.Count)];
            map.FinalBosses[GameChapter.Chapter3] = chapter3Bosses[data.GameRandom.Next(chapter3Bosses.Count)];
        }

        /// <summary>
        /// Builds three all-encounter triples per location. The first always gets the Sword
        /// treatment, and chapter and section shape the second and third. Example: Chapter 2 First
        /// yields Sword, Eggs and a chance story.
        /// </summary>
        private static List<GameEventTriple> GenerateEventTriples(Random rand, GameLocation location, List<string> chanceStories)
        {
            List<GameEventTriple> triples = new List<GameEventTriple>();

            for(int i = 0; i < 3; ++i)
            {
                triples.Add(GameEventMap.GenerateAllAttackTriple());
            }

            GameEventMap.ModifyTripleForSword(triples[0], rand);

            if(location.Chapter == GameChapter.Chapter1)
            {
                if(location.Section == DungeonSection.Second)
                {
                    GameEventMap.ModifyTripleForSnake(triples[1], rand);
                    GameEventMap.ModifyTripleForChanceStory(triples[2], chanceStories, rand);
                }
                else if(location.Section == DungeonSection.Third)
                {
                    GameEventMap.ModifyTripleForSpider(triples[1], rand);
                    GameEventMap.ModifyTripleForTrade(triples[2], rand);
                }
            }
            else if(location.Chapter == GameChapter.Chapter2)
            {
                if(location.Section == DungeonSection.First)
                {
                    // Puts the special event in EventOption1 and sets IsContainedInSingleEvent, as
                    // ModifyTripleForWild also does.
                    triples[1].EventOption1 = new EggsEvent();
                    triples[1].IsContainedInSingleEvent = true;
                    triples[1].IconDescription = "Eggs";
                    GameEventMap.ModifyTripleForChanceStory(triples[2], chanceStories, rand);
                }
                else if(location.Section == DungeonSection.Second)
                {
                    triples[1].EventOption1 = new MazeEvent();
                    triples[1].IsContainedInSingleEvent = true;
                    triples[1].IconDescription = "Maze";
                    GameEventMap.ModifyTripleForChanceStory(triples[2], chanceStories, rand);
                }
                else if(location.Section == DungeonSection.Third)
                {
                    GameEventMap.ModifyTripleForMushroom(triples[1], rand);
                    GameEventMap.ModifyTripleForCampfire(triples[2], rand);
                }
            }
            else if(location.Chapter == GameChapter.Chapter3)
            {
                if(location.Section == DungeonSection.First)
                {
                    GameEventMap.ModifyTripleForBridge(triples[1], rand);
                    GameEventMap.ModifyTripleForChanceStory(triples[2], chanceStories, rand);
                }
                else if(location.Section == DungeonSection.Second)
                {
                    triples[1].EventOption1 = new ArenaEvent();
                    triples[1].IsContainedInSingleEvent = true;
                    triples[1].IconDescription = "Arena";
                    GameEventMap.ModifyTripleForChanceStory(triples[2], chanceStories, rand);
                }
                else if(location.Section == DungeonSection.Third)
                {
                    GameEventMap.ModifyTripleForTotem(triples[1], rand);
                    GameEventMap.ModifyTripleForChanceStory(triples[2], chanceStories, rand);
                }
            }

            return triples;
        }

        /// <summary>
        /// Draws a story uniformly, removes it from the shared list so it cannot recur, and applies
        /// the matching modifier; CARDS reuses the Trade modifier. A null or empty list throws.
        /// </summary>
        private static void ModifyTripleForChanceStory(GameEventTriple triple, List<string> chanceStories, Random rand)
        {
            if(chanceStories == null || chanceStories.Count == 0)
            {
                throw new ArgumentException("chanceStories");
            }

            string result = chanceStories[rand.Next(chanceStories.Count)];
            chanceStories.Remove(result);

            switch (result)
            {
                case "GRIND":
                    GameEventMap.ModifyTripleForGrind(triple, rand);
                    break;
                case "GAMBLE":
                    GameEventMap.ModifyTripleForGamble(triple, rand);
                    break;
                case "WILD":
                    GameEventMap.ModifyTripleForWild(triple, rand);
                    break;
                case "MARKET":
                    GameEventMap.ModifyTripleForMarket(triple, rand);
                    break;
                case "SKULL":
                    GameEventMap.ModifyTripleForSkull(triple, rand);
                    break;
                case "CARDS":
                    GameEventMap.ModifyTripleForTrade(triple, rand);
                    break;
            }
        }

        private static void ModifyTripleForWild(GameEventTriple triple, Random rand)
        {
            triple.IconDescription = "Question Mark";
            triple.IsContainedInSingleEvent = true;
            triple.EventOption1 = new WildEvent();
        }

        /// <summary>
        /// The second check runs only when the first fails. So EventOption1 gets a story 25% of the
        /// time and EventOption2 about 19% (0.75 × 0.25), while EventOption3 is always the market.
        /// </summary>
        private static void ModifyTripleForMarket(GameEventTriple triple, Random rand)
        {
            triple.IconDescription = "Scales";

            if (rand.NextDouble() <= 0.25)
            {
                triple.EventOption1 = QuickStoryEvent.PlaceholderStoryEvent;
            }
            else if (rand.NextDouble() <= 0.25)
            {
                triple.EventOption2 = QuickStoryEvent.PlaceholderStoryEvent;
            }

            triple.EventOption3 = new MarketEvent();
        }

        /// <summary>
        /// The as casts rely on options 1 and 3 still being the EnemyEncounterEvents created by
        /// GenerateAllAttackTriple.
        /// </summary>
        private static void ModifyTripleForSkull(GameEventTriple triple, Random rand)
        {
            triple.IconDescription = "Skull";
            GameEventMap.ModifyEventForDefinedEncounter(triple.EventOption1 as EnemyEncounterEvent, "THREE_SKELETONS");
            triple.EventOption2 = QuickStoryEvent.PlaceholderStoryEvent;
            GameEventMap.ModifyEventForDefinedEncounter(triple.EventOption3 as EnemyEncounterEvent, "NECROMANCER");
        }

        /// <summary>
        /// Sets a story in option 1 35% of the time, the totem event in option 2, and the
        /// TOTEM_CARVER fight in option 3.
        /// </summary>
        private static void ModifyTripleForTotem(GameEventTriple triple, Random rand)
        {
            triple.IconDescription = "Totem";

            if (rand.NextDouble() <= 0.35)
            {
                triple.EventOption1 = QuickStoryEvent.PlaceholderStoryEvent;
            }

            triple.EventOption2 = new TotemEvent();
            GameEventMap.ModifyEventForDefinedEncounter(triple.EventOption3 as EnemyEncounterEvent, "TOTEM_CARVER");
        }

        /// <summary>
        /// Uses the same two-step draw as Market, at 75%: option 1 takes a story 75% of the time,
        /// and option 2 about 19% (0.25 × 0.75).
        /// </summary>
        private static void ModifyTripleForMushroom(GameEventTriple triple, Random rand)
        {
            triple.IconDescription = "Mushroom";

            if(rand.NextDouble() <= 0.75)
            {
                triple.EventOption1 = QuickStoryEvent.PlaceholderStoryEvent;
            }
            else if(rand.NextDouble() <= 0.75)
            {
                triple.EventOption2 = QuickStoryEvent.PlaceholderStoryEvent;
            }
            
            GameEventMap.ModifyEventForDefinedEncounter(triple.EventOption3 as EnemyEncounterEvent, "MUSHROOM_MASTER");
        }

        private static void ModifyTripleForCampfire(GameEventTriple triple, Random rand)
        {
            triple.IconDescription = "Campfire";
            triple.EventOption3 = new CampfireEvent();
        }

        /// <summary>
        /// Puts the bridge event in option 1; option 3 becomes a story half the time.
        /// </summary>
        private static void ModifyTripleForBridge(GameEventTriple triple, Random rand)
        {
            triple.IconDescription = "Bridge";
            triple.EventOption1 = new BridgeEvent();

            if(rand.NextDouble() <= 0.5)
            {
                triple.EventOption3 = QuickStoryEvent.PlaceholderStoryEvent;
            }
        }

        private static void ModifyTripleForGamble(GameEventTriple triple, Random rand)
        {
            triple.IconDescription = "Cup";
            // A new GambleEvent per triple, so its debt, credit and counters are not shared with
            // other triples.
            triple.EventOption1 = new GambleEvent();

            if(rand.NextDouble() <= 0.5)
            {
                triple.EventOption3 = QuickStoryEvent.PlaceholderStoryEvent;
            }
        }

        private static void ModifyTripleForTrade(GameEventTriple triple, Random rand)
        {
            triple.IconDescription = "Pair of Cards";

            if(rand.NextDouble() <= 0.35)
            {
                triple.EventOption1 = QuickStoryEvent.PlaceholderStoryEvent;
            }

            triple.EventOption3 = new MagicianEvent();
        }

        /// <summary>
        /// Puts the grind event in option 1; option 3 becomes a story 30% of the time.
        /// </summary>
        private static void ModifyTripleForGrind(GameEventTriple triple, Random rand)
        {
            triple.IconDescription = "Grindstone";
            triple.EventOption1 = new GrindEvent();

            if(rand.NextDouble() <= 0.3)
            {
                triple.EventOption3 = QuickStoryEvent.PlaceholderStoryEvent;
            }
        }

        /// <summary>
        /// Named fights fill options 1 and 3, with a story between them; Spider follows the same
        /// pattern.
        /// </summary>
        private static void ModifyTripleForSnake(GameEventTriple triple, Random rand)
        {
            triple.IconDescription = "Snake";
            GameEventMap.ModifyEventForDefinedEncounter(triple.EventOption1 as EnemyEncounterEvent, "TWO_SNAKES_CHARMER");
            GameEventMap.ModifyEventForDefinedEncounter(triple.EventOption3 as EnemyEncounterEvent, "FOUR_HEADED_SNAKE");
            triple.EventOption2 = QuickStoryEvent.PlaceholderStoryEvent;
        }

        private static void ModifyTripleForSpider(GameEventTriple triple, Random rand)
        {
            triple.IconDescription = "Spider";
            GameEventMap.ModifyEventForDefinedEncounter(triple.EventOption1 as EnemyEncounterEvent, "TWO_SPIDERLINGS_VERSATILE_SPIDER");
            GameEventMap.ModifyEventForDefinedEncounter(triple.EventOption3 as EnemyEncounterEvent, "BROODMOTHER");
            triple.EventOption2 = QuickStoryEvent.PlaceholderStoryEvent;
        }
        
        /// <summary>
        /// Two independent draws: option 1 takes a story at 15% and option 3 at 50%, and both can
        /// happen together.
        /// </summary>
        private static void ModifyTripleForSword(GameEventTriple triple, Random rand)
        {
            triple.IconDescription = "Sword";

            if(rand.NextDouble() <= 0.15)
            {
                triple.EventOption1 = QuickStoryEvent.PlaceholderStoryEvent;
            }

            if(rand.NextDouble() <= 0.5)
            {
                triple.EventOption3 = QuickStoryEvent.PlaceholderStoryEvent;
            }
        }

        /// <summary>
        /// Looks up the encounter by ID in the shared pool, sets IsUsed on it, and attaches it to
        /// the event.
        /// </summary>
        private static void ModifyEventForDefinedEncounter(EnemyEncounterEvent encounterEvent, string encounterID)
        {
            EnemyEncounter encounter = GameData.GetInstance().EncounterPool[encounterID];
            encounter.IsUsed = true;
            encounterEvent.Encounter = encounter;
        }

        /// <summary>
        /// The base triple is three encounter events with no Encounter set, under a Sword icon,
        /// which the modifiers then overwrite.
        /// </summary>
        private static GameEventTriple GenerateAllAttackTriple()
        {
            return new GameEventTriple()
            {
                IconDescription = "Sword",
                EventOption1 = new EnemyEncounterEvent(false),
                EventOption2 = new EnemyEncounterEvent(false),
                EventOption3 = new EnemyEncounterEvent(false)
            };
        }
        #endregion

        #region Properties and Fields
        /// <summary>
        /// Filled by GenerateEventMap and searched by GetLocationForTriple.
        /// </summary>
        public Dictionary<GameLocation, List<GameEventTriple>> EventChoices = new Dictionary<GameLocation, List<GameEventTriple>>();
        /// <summary>
        /// Holds one boss per chapter, set by GenerateFinalBosses.
        /// </summary>
        public Dictionary<GameChapter, EnemyEncounter> FinalBosses = new Dictionary<GameChapter, EnemyEncounter>();
        #endregion
    }
}
