/*
 * Shows a single tooltip panel beside a UI element. Callers set the title, message and optional
 * icon and start ShowTooltip as a coroutine, which waits one frame and then positions the panel
 * next to the source element. Update hides the panel again once its source is gone or inactive.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MINELIX.Tragic.Model;

namespace MINELIX.Tragic.Controller
{
    public class TooltipControllerScript : MonoBehaviour
    {
        public Transform tooltipPanel;
        public Transform tooltipCanvas;
        public Image tooltipImage;
        public TextMeshProUGUI tooltipTitleText;
        public TextMeshProUGUI tooltipMessageText;
        public string Title { get; set; }
        public string Message { get; set; }
        public Sprite Icon { get; set; }
        /// <summary>
        /// The element the current tooltip belongs to; Update watches it to decide when to hide the
        /// panel.
        /// </summary>
        private RectTransform CurrentSourceTransform {get;set;}

        public TooltipControllerScript()
        {
            this.Title = "Title";
            this.Message = "Message";
            this.Icon = null;
        }

        /// <summary>
        /// Copies the stored text into the labels and hides the icon image when no icon is set.
        /// </summary>
        public void UpdateTooltipUI()
        {
            this.tooltipTitleText.text = this.Title;
            this.tooltipMessageText.text = this.Message;
            if (this.Icon == null)
            {
                this.tooltipImage.gameObject.SetActive(false);
            }
            else
            {
                this.tooltipImage.sprite = this.Icon;
                this.tooltipImage.gameObject.SetActive(true);
            }
        }

        public IEnumerator ShowTooltip(RectTransform sourceTransform, string title, string message, Sprite icon)
        {
            this.Title = title;
            this.Message = message;
            this.Icon = icon;
            this.UpdateTooltipUI();
            yield return StartCoroutine(this.ShowTooltip(sourceTransform));
        }

        /// <summary>
        /// Keeps the panel active but scaled to zero for one frame, so it is not seen before it is
        /// placed. It then reads the panel's rect to position it.
        /// </summary>
        public IEnumerator ShowTooltip(RectTransform sourceTransform)
        {
            var offset = 5f;
            this.CurrentSourceTransform = sourceTransform;
            tooltipPanel.gameObject.SetActive(true);
            tooltipPanel.localScale = Vector3.zero;
            yield return null;
            tooltipPanel.localScale = Vector3.one;
            RectTransform t = tooltipPanel.GetComponent<RectTransform>();

            // Find canvas positions for sourceTransform
            Vector3[] sourcePoints = new Vector3[4];
            Vector3[] destPoints = new Vector3[4];
            // GetWorldCorners fills bottom-left, top-left, top-right and bottom-right. These are
            // converted into the game canvas's local space, so index 1 below is the source's
            // top-left corner.
            sourceTransform.GetWorldCorners(sourcePoints);
            var gameCanvas = GameControllerScript.GetInstance().gameCanvas;
            RectTransform canvas = gameCanvas.GetComponent<RectTransform>();
            var tooltipCanvasRT = this.tooltipCanvas.GetComponent<RectTransform>();
            for (var i = 0; i < sourcePoints.Length; i++)
            {
                destPoints[i] = canvas.InverseTransformPoint(sourcePoints[i]);
            }

            // Start with Left Corner
            var position = destPoints[1];
            // Adding half the panel's size puts a centered panel's lower-left corner offset units
            // above and to the right of that corner.
            position.x = position.x + t.rect.width/2;
            position.y = position.y + t.rect.height/2;
            position.x = position.x + offset;
            position.y = position.y + offset;

            // Clamp horizontal
            var rightSideOffset = position.x + ( t.rect.width / 2) ;
            var viewWidth = canvas.rect.width / 2;
            var overlap = (rightSideOffset - viewWidth);
            // Canvas-local x is compared with half the canvas width, and the panel shifts left if
            // its right edge comes within offset of it. Example: on a canvas 800 wide, a right
            // edge at 410 gives an overlap of 10 and a shift of 15, so the edge ends at 395.
            if (overlap > (-1 *offset))
            {
                position.x = position.x - overlap - offset;
            }

            // Clamp Vertical
            var topSideOffset = position.y + ( t.rect.height / 2) ;
            var viewHeight = canvas.rect.height / 2;
            overlap = t.rect.height + sourceTransform.rect.height + (2 * offset);
            // If the top edge passes the top of the canvas, the panel moves down by its own
            // height, the source's height and two offsets, which flips it below the source.
            if (topSideOffset - viewHeight > 0)
            {
                position.y = position.y - overlap;
            }

            // Set the Rect position
            Vector3 worldPosition = tooltipCanvasRT.TransformPoint(position);
            t.SetPositionAndRotation(worldPosition, Quaternion.identity);
        }

        public void HideTooltip()
        {
            tooltipPanel.gameObject.SetActive(false);
        }

        // Use this for initialization
        void Start()
        {
            this.HideTooltip();
        }

        // Update is called once per frame
        void Update()
        {
            if (this.tooltipPanel.gameObject.activeSelf)
            {
                // Unity's overloaded null check also catches destroyed objects, so a tooltip whose
                // source was destroyed or deactivated is hidden on the next frame.
                if (this.CurrentSourceTransform == null || this.CurrentSourceTransform.gameObject == null  || !this.CurrentSourceTransform.gameObject.activeSelf)
                {
                    this.HideTooltip();
                }
            }
        }
    }
}
