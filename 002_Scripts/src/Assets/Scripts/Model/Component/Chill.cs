/*
 * A keyword-only component: it reports the keyword "Chill" and a narrative line, and has no state
 * of its own.
 */
using System;

namespace MINELIX.Tragic.Model.Component {
    // *************************************************************************
    // SPEC
    //
    // Component: Chill
    // Keyword to drive game logic.
    //
    // JSON
    // {
    //   "Type": "Chill"
    // }
    // *************************************************************************

    public class Chill : IKeywordComponent {
        public string Keyword { get { return "Chill"; } }

        public Chill() {
        }

        public string NarrativeDescription {
            get {
                return "Stays in the hand at the end of the turn.";
            }
        }

        /// <summary>
        /// With no state to copy, this only rejects a null source; MakeCopy therefore returns a
        /// fresh, equivalent instance.
        /// </summary>
        public Chill(Chill other) {
            if (other == null) throw new ArgumentNullException("other");
        }

        public IComponent MakeCopy() {
            return new Chill(this);
        }

    } // END class 

} // END namespace
