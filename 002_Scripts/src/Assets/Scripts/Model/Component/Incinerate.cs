/*
 * Marks a card with the Incinerate keyword and gives its description. The class keeps no state, so
 * copying only checks the source for null and returns a new marker.
 */
using System;

namespace MINELIX.Tragic.Model.Component {
    // *************************************************************************
    // SPEC
    //
    // Component: Incinerate
    // Keyword to drive game logic.
    //
    // JSON
    // {
    //   "Type": "Incinerate"
    // }
    // *************************************************************************

    public class Incinerate : IKeywordComponent {
        public string Keyword { get { return "Incinerate"; } }

        public Incinerate() {
        }

        /// <summary>
        /// Fixed player-facing text; this class itself removes nothing from the deck.
        /// </summary>
        public string NarrativeDescription {
            get {
                return "Once played, this card is permanently removed from your Deck.";
            }
        }

        public Incinerate(Incinerate other) {
            if (other == null) throw new ArgumentNullException("other");
        }

        public IComponent MakeCopy() {
            return new Incinerate(this);
        }

    } // END class 

} // END namespace
