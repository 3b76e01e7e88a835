/*
 * Marks a card with the Inert keyword and gives its description. The class keeps no state, so
 * copying only checks the source for null.
 */
using System;

namespace MINELIX.Tragic.Model.Component {
    // *************************************************************************
    // SPEC
    //
    // Component: Inert
    // Keyword to drive game logic.
    //
    // JSON
    // {
    //   "Type": "Inert"
    // }
    // *************************************************************************

    public class Inert : IKeywordComponent {
        public string Keyword { get { return "Inert"; } }

        public Inert() {
        }

        /// <summary>
        /// Fixed player-facing text; this class itself does not block play.
        /// </summary>
        public string NarrativeDescription {
            get {
                return "Unplayable.";
            }
        }

        public Inert(Inert other) {
            if (other == null) throw new ArgumentNullException("other");
        }

        public IComponent MakeCopy() {
            return new Inert(this);
        }

    } // END class 

} // END namespace
