/*
 * A keyword-only component: it reports the keyword "Burn" and a narrative line, and has no state
 * of its own.
 */
using System;

namespace MINELIX.Tragic.Model.Component {
    // *************************************************************************
    // SPEC
    //
    // Component: Burn
    // Keyword to drive game logic.
    //
    // JSON
    // {
    //   "Type": "Burn"
    // }
    // *************************************************************************

    public class Burn : IKeywordComponent {
        public string Keyword { get { return "Burn"; } }

        public Burn() {
        }

        public string NarrativeDescription {
            get {
                return "When played goes to the Burn pile.";
            }
        }

        /// <summary>
        /// With no state to copy, this only rejects a null source; MakeCopy therefore returns a
        /// fresh instance.
        /// </summary>
        public Burn(Burn other) {
            if (other == null) throw new ArgumentNullException("other");
        }

        public IComponent MakeCopy() {
            return new Burn(this);
        }

    } // END class 

} // END namespace
