/*
 * Marks a card with the Immolate keyword and gives its description. The class keeps no state, so
 * copying only checks the source for null and returns a new marker.
 */
using System;

namespace MINELIX.Tragic.Model.Component {
    // *************************************************************************
    // SPEC
    //
    // Component: Immolate
    // Keyword to drive game logic.
    //
    // JSON
    // {
    //   "Type": "Immolate"
    // }
    // *************************************************************************

    public class Immolate : IKeywordComponent {
        public string Keyword { get { return "Immolate"; } }

        public Immolate() {
        }

        /// <summary>
        /// Fixed player-facing text; this class itself moves no card to any pile.
        /// </summary>
        public string NarrativeDescription {
            get {
                return "When played goes to the Burn pile. If unplayed at the end of the turn, goes to the Burn pile.";
            }
        }

        public Immolate(Immolate other) {
            if (other == null) throw new ArgumentNullException("other");
        }

        public IComponent MakeCopy() {
            return new Immolate(this);
        }

    } // END class 

} // END namespace
