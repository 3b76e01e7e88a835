/*
 * Marks a card with the Explosive keyword and supplies its player-facing text. It holds no state
 * and carries no effect logic, so the copy constructor only rejects null.
 */
using System;

namespace MINELIX.Tragic.Model.Component {
    // *************************************************************************
    // SPEC
    //
    // Component: Explosive
    // Keyword to drive game logic.
    //
    // JSON
    // {
    //   "Type": "Explosive"
    // }
    // *************************************************************************

    public class Explosive : IKeywordComponent {
        public string Keyword { get { return "Explosive"; } }

        public Explosive() {
        }

        /// <summary>
        /// Player-facing text for the keyword; this class does not itself spend any energy.
        /// </summary>
        public string NarrativeDescription {
            get {
                return "Uses all remaining energy when played.";
            }
        }

        public Explosive(Explosive other) {
            if (other == null) throw new ArgumentNullException("other");
        }

        public IComponent MakeCopy() {
            return new Explosive(this);
        }

    } // END class 

} // END namespace
