using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using MINELIX.Tragic.Controller;

namespace MINELIX.Tragic.Scripts
{
    /// <summary>
    /// Sits on the texts that carry dialog links: the choice texts, the speech bubble's "next" and the tutorial's continue text.
    /// A click on a link of a dialog text hands its link ID to the dialog controller; a click on the tutorial's continue text
    /// moves the tutorial on.
    /// </summary>
    public class DialogLinkHandlerScript : MonoBehaviour, IPointerClickHandler
    {
        public void OnPointerClick(PointerEventData eventData)
        {
            GameControllerScript gameController = GameControllerScript.GetInstance();
            TextMeshProUGUI text = GetComponent<TextMeshProUGUI>();

            // The tutorial's continue text is checked first and returns, so any link inside it
            // never reaches the dialog controller.
            if (text == gameController.tutorialController.tutorialContinueText)
            {
                gameController.tutorialController.HandleContinue();
                return;
            }

            // This returns -1 when the click misses every link, so a click on plain text does
            // nothing.
            int linkIndex = TMP_TextUtilities.FindIntersectingLink(text, eventData.position, eventData.pressEventCamera);
            if (linkIndex < 0)
            {
                return;
            }

            // Run on the dialog controller: the choice showing this text is destroyed when the choice is handled.
            string linkID = text.textInfo.linkInfo[linkIndex].GetLinkID();
            DialogControllerScript dialogController = gameController.dialogController;
            dialogController.StartCoroutine(dialogController.HandleDialogChoiceSelection(linkID));
        }
    }
}
