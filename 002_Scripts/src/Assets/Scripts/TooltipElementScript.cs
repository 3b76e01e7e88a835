using UnityEngine;
using UnityEngine.EventSystems;
using MINELIX.Tragic.Controller;

namespace MINELIX.Tragic.Scripts
{
    /// <summary>
    /// Sits on a UI element that has a tooltip: hovering it shows the tooltip, leaving it hides it.
    /// The texts come from the Generator when one is set, otherwise from Title, Message and Icon.
    /// </summary>
    public class TooltipElementScript : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public Sprite Icon { get; set; }
        public string ID { get; set; }
        public ITooltipGenerator Generator { get; set; }

        public void OnPointerEnter(PointerEventData eventData)
        {
            string title = this.Title;
            string message = this.Message;
            Sprite icon = this.Icon;
            // With a Generator set, all three values come from it, even when it returns null.
            // Title, Message and Icon are then not used.
            if (this.Generator != null)
            {
                title = this.Generator.GenerateTooltipTitle(this.ID);
                message = this.Generator.GenerateTooltipMessage(this.ID);
                // GetTooltipIcon is called only when HasTooltipIcon says there is an icon.
                icon = this.Generator.HasTooltipIcon(this.ID) ? this.Generator.GetTooltipIcon(this.ID) : null;
            }

            // With no title and no message, nothing is shown, even if there is an icon.
            if (string.IsNullOrEmpty(title) && string.IsNullOrEmpty(message))
            {
                return;
            }

            TooltipControllerScript tooltipController = GameControllerScript.GetInstance().tooltipController;
            // The coroutine runs on the controller, so disabling this element does not stop it.
            tooltipController.StartCoroutine(
                tooltipController.ShowTooltip(GetComponent<RectTransform>(), title, message, icon));
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            GameControllerScript.GetInstance().tooltipController.HideTooltip();
        }
    }
}
