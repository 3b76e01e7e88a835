/*
 * Collects triggered events and narrative lines. Each TriggeredEvent records which trigger fired,
 * its source card, item or character, an optional target and a GameEventResult.
 */
using System.Collections.Generic;

namespace MINELIX.Tragic.Model.Events
{
    public class TriggeredEventCollection
    {
        public List<TriggeredEvent> Events { get; set; }
        public List<string> Narratives { get; set; }

        public TriggeredEventCollection()
        {
            Events = new List<TriggeredEvent> ();
            Narratives = new List<string>();
        }

        public void AddNarrative(string narrative)
        {
            Narratives.Add(narrative);
        }

        public void ClearNarratives(){ Narratives.Clear();}

        public void Add(TriggeredEvent triggeredEvent)
        {
            Events.Add(triggeredEvent);
        }

        /// <summary>
        /// Clears the events only; narratives stay until ClearNarratives is called.
        /// </summary>
        public void Clear()
        {
            Events.Clear();
        }
    }

    public class TriggeredEvent
    {
        public ComponentTrigger Trigger { get; set; }
        public PlayerCard CardSource { get; set; }
        public Item ItemSource { get; set; }
        public Character CharacterSource { get; set; }
        public Character CharacterTarget { get; set; }
        public GameEventResult EventResult { get; set; }

        public TriggeredEvent()
        {
            // The default trigger is Use with an empty result. The typed constructors below call
            // this one first, then set the trigger and a single source.
            Trigger = ComponentTrigger.Use;
            EventResult = new GameEventResult();
        }

        public TriggeredEvent(ComponentTrigger trigger, PlayerCard card) : this()
        {
            Trigger=trigger;
            CardSource = card;
        }

        public TriggeredEvent(ComponentTrigger trigger, Item item) : this()
        {
            Trigger=trigger;
            ItemSource = item;
        }

        public TriggeredEvent(ComponentTrigger trigger, Character character) : this()
        {
            Trigger=trigger;
            CharacterSource = character;
        }

    }
}
