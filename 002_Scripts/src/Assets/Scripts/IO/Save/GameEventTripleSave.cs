/*
 * Saves an event triple as its icon description, a single-event flag and three options flattened
 * to strings, and rebuilds the triple from them. GetEventString encodes each option as an empty
 * string for no event, a story event's ID, or "Encounter:" followed by an encounter ID, or by Boss
 * or Normal when no encounter is set. GetEvent reverses this. It looks up concrete encounters in
 * the data's encounter pool and story events in a newly built table of known story events, and it
 * throws on any string it does not recognize.
 */
using System;
using System.Collections.Generic;
using MINELIX.Tragic.Model;
using MINELIX.Tragic.Model.Events;

namespace MINELIX.Tragic.IO.Save
{
    /// <summary>
    /// Subset of the <see cref="Model.Events.GameEventTriple"/> object used for game saving
    /// </summary>
    public class GameEventTripleSave
    {
        /// <summary>
        /// Combination of icons identifying this event
        /// </summary>
        public string IconDescription { get; set; }

        /// <summary>
        /// Whether or not this triple is for a single event instead of a doubled event (play again)
        /// </summary>
        public bool IsContainedInSingleEvent { get; set; }

        /// <summary>
        /// First event to choose from
        /// </summary>
        public string EventOption1 { get; set; }

        /// <summary>
        /// Second event to choose from
        /// </summary>
        public string EventOption2 { get; set; }

        /// <summary>
        /// Third event to choose from
        /// </summary>
        public string EventOption3 { get; set; }


        public GameEventTripleSave()
        {
        }

        public GameEventTripleSave(GameEventTriple triple)
        {
            IconDescription = triple.IconDescription;
            IsContainedInSingleEvent = triple.IsContainedInSingleEvent;
            // Each option is encoded on its own, so a triple with an empty slot keeps an empty
            // string for that slot only.
            EventOption1 = GetEventString(triple.EventOption1);
            EventOption2 = GetEventString(triple.EventOption2);
            EventOption3 = GetEventString(triple.EventOption3);
        }

        public GameEventTriple CreateFromSave(GameData data)
        {
            return new GameEventTriple
            {
                IconDescription = IconDescription,
                IsContainedInSingleEvent = IsContainedInSingleEvent,
                EventOption1 = GetEvent(EventOption1, data),
                EventOption2 = GetEvent(EventOption2, data),
                EventOption3 = GetEvent(EventOption3, data)
            };
        }

        private string GetEventString(IGameEvent gameEvent)
        {
            if (gameEvent == null)
            {
                return string.Empty;
            }

            if (gameEvent is IStoryEvent storyEvent)
            {
                return storyEvent.ID;
            }

            if (gameEvent is EnemyEncounterEvent encounterEvent)
            {
                if (encounterEvent.Encounter != null)
                {
                    return $"Encounter:{encounterEvent.Encounter.ID}";
                }
                else
                {
                    // Without a concrete encounter, only the boss flag is kept, so loading gives
                    // an EnemyEncounterEvent with no Encounter assigned.
                    return $"Encounter:{(encounterEvent.IsBoss ? "Boss" : "Normal")}";
                }
            }

            throw new Exception("Unknown game event");
        }

        private IGameEvent GetEvent(string source, GameData data)
        {
            // Null or empty maps back to a null option, matching the empty string written for a
            // null event.
            if (string.IsNullOrEmpty(source))
            {
                return null;
            }

            if (source.StartsWith("Encounter:"))
            {
                var encounter = source.Substring("Encounter:".Length);
                if (encounter == "Boss")
                {
                    return new EnemyEncounterEvent(true);
                }
                else if (encounter == "Normal")
                {
                    return new EnemyEncounterEvent(false);
                }
                else
                {
                    // The boss flag is taken from the pooled encounter's BossType rather than
                    // stored, so both Boss and EndBoss encounters load as boss events.
                    var realEncounter = data.EncounterPool[encounter];
                    return new EnemyEncounterEvent(
                        realEncounter.BossType == Model.EncounterBossType.Boss ||
                        realEncounter.BossType == Model.EncounterBossType.EndBoss)
                    {
                        Encounter = realEncounter
                    };
                }
            }

            // The table is rebuilt on every call, so each loaded option gets its own new story
            // event object, not shared with other options or triples.
            var storyEvents = GenerateStoryEventMap();
            if (storyEvents.ContainsKey(source))
            {
                return storyEvents[source];
            }

            // This check comes after the table lookup, so a listed story event with this same ID
            // would take precedence.
            if (source == "PLACEHOLDER_STORY")
            {
                return QuickStoryEvent.PlaceholderStoryEvent;
            }

            throw new Exception("Unknown game event");
        }

        /// <summary>
        /// A story event type missing from this list cannot be loaded: its saved ID falls through
        /// to the exception in GetEvent.
        /// </summary>
        private Dictionary<string, IStoryEvent> GenerateStoryEventMap()
        {
            var events = new Dictionary<string, IStoryEvent>();
            var allEvents = new List<IStoryEvent>
            {
                new ArenaEvent(),
                new BridgeEvent(),
                new CampfireEvent(),
                new EggsEvent(),
                new GambleEvent(),
                new GrindEvent(),
                new MagicianEvent(),
                new MarketEvent(),
                new MazeEvent(),
                new TotemEvent(),
                new WildEvent()
            };
            foreach (var e in allEvents)
            {
                events[e.ID] = e;
            }

            return events;
        }
    }
}
