using UnityEngine;
using UnityEngine.EventSystems;
using MINELIX.Tragic.Controller;
using MINELIX.Tragic.Model;

namespace MINELIX.Tragic.Scripts
{
    /// <summary>
    /// Sits on a card panel of the deck display; a click on the card asks the display to select or deselect it.
    /// </summary>
    public class CardDisplayScript : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// Both must be set before the first click, since OnPointerClick uses them without a null
        /// check.
        /// </summary>
        public DeckDisplayControllerScript DeckDisplayController { get; set; }
        public PlayerCard Card { get; set; }

        public void OnPointerClick(PointerEventData eventData)
        {
            this.DeckDisplayController.RequestSelection(this.Card);
        }
    }
}
