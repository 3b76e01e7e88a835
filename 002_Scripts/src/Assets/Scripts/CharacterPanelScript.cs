using UnityEngine;
using UnityEngine.UI;
using MINELIX.Tragic.Model;

namespace MINELIX.Tragic.Scripts
{
    /// <summary>
    /// Sits on a character panel of an encounter (the player's panel and its enemy clones).
    /// It tells which character the panel shows, so that a card dropped on it finds its target,
    /// and it tints the panel to highlight the character.
    /// </summary>
    public class CharacterPanelScript : MonoBehaviour
    {
        /// <summary>
        /// Public, so each panel can be tinted differently in the inspector.
        /// </summary>
        public Color normalColor = Color.white;
        public Color buffColor = Color.green;
        public Color attackColor = Color.red;
        public Color curseColor = Color.magenta;

        /// <summary>
        /// The enemy shown by this panel, null for the main player's panel.
        /// </summary>
        public Enemy Enemy { get; set; }

        public void SetHighlight(HighlightType highlight)
        {
            // Panels without an Image ignore highlights.
            Image image = GetComponent<Image>();
            if (image == null)
            {
                return;
            }

            switch (highlight)
            {
                case HighlightType.Buff:
                    image.color = this.buffColor;
                    break;
                case HighlightType.Attack:
                    image.color = this.attackColor;
                    break;
                case HighlightType.Curse:
                    image.color = this.curseColor;
                    break;
                // None and any unlisted value restore normalColor. RemoveHighlight relies on this.
                default:
                    image.color = this.normalColor;
                    break;
            }
        }

        public void RemoveHighlight()
        {
            this.SetHighlight(HighlightType.None);
        }
    }
}
