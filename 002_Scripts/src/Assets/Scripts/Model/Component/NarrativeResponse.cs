using MINELIX.Tragic.Model.Events;
using System;

namespace MINELIX.Tragic.Model.Component
{
    /// <summary>
    /// Component that replaces all narratives stored in result with a new one.
    /// </summary>
    public class NarrativeResponse : ICardPlayable, IUseableComponent, IComponent
    {
        #region Public Members
        public ComponentTrigger Trigger { get; set; }

        public TargetType AppliesTo { get; set; }

        public string Message { get; set; }
        #endregion

        #region Constructor
        public NarrativeResponse()
        {
        }
        #endregion

        #region Copy Constructor
        // Create a deep clone of "other"
        public NarrativeResponse(NarrativeResponse other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            Message = other.Message;
            Trigger = other.Trigger;
            AppliesTo = other.AppliesTo;
        }
        #endregion

        public void PlayCard(EnemyEncounter encounter, PlayerCard card, Character target, PlayCardResult result)
        {
            // Clearing first drops narratives from components that ran earlier. Components that
            // run later can still append.
            result.Narratives.Clear();
            result.Narratives.Add(Message);
        }

        /// <summary>
        /// Always throws, so this component works only through PlayCard, where a PlayCardResult
        /// exists.
        /// </summary>
        public GameEventResult Use(EnemyEncounter encounter, Character target)
        {
            // Not sure how to do this directly - it will te dependent on the result argument.
            throw new Exception("Narrative response requires a PlayCardResult to use.");
        }

        public IComponent MakeCopy()
        {
            return new NarrativeResponse(this);
        }
    }
}
