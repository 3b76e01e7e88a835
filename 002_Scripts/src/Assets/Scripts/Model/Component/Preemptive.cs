using MINELIX.Tragic.Model.Events;
using System;

namespace MINELIX.Tragic.Model.Component
{    
    /// <summary>
    /// A marker component to set the "IsPreemptive" flag on the card, so that it
    /// starts in the hand in certain encounters.
    /// </summary>
    public class Preemptive : IKeywordComponent, IComponent
    {
        /// <summary>
        /// Constant keyword. The component holds no state of its own.
        /// </summary>
        public string Keyword
        {
            get
            {
                return "Preemptive";
            }
        }
        
        public string NarrativeDescription
        {
            get
            {
                return "At the beginning of combat, starts in the hand.";
            }
        }        

        #region Constructor
        public Preemptive()
        {
        }
        #endregion

        #region Copy Constructor
        // Create a deep clone of "other"
        public Preemptive(Preemptive other)
        {
            // Nothing to copy. The null check keeps the same contract as the other copy
            // constructors.
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }
        }
        #endregion

        /// <summary>
        /// Returns a new marker, since there is no state to share.
        /// </summary>
        public IComponent MakeCopy()
        {
            return new Preemptive(this);
        }
    }
}
