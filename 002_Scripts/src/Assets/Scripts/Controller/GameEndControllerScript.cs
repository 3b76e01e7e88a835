/*
 * Shows a full-screen end dialog and then returns to the new-game screen. ShowDialog hides the
 * rest of the UI, shows the panels and then waits frame by frame until the close button clears
 * IsShowing. The listener is added in Start and removed in OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using TMPro;

namespace MINELIX.Tragic.Controller
{
    public class GameEndControllerScript : MonoBehaviour
    {
        public RectTransform maskPanel;
        public RectTransform borderPanel;
        public TextMeshProUGUI headerText;
        public TextMeshProUGUI buttonText;
        public Button closeButton;

        public bool IsShowing { get; private set; }

        private void OnDestroy()
        {
            this.RemoveButtonListeners();
        }

        public IEnumerator ShowDialog()
        {
            GameControllerScript gameController = GameControllerScript.GetInstance();
            gameController.HideAllUI();

            this.IsShowing = true;
            // The right padding is set to 45 each time the dialog opens.
            this.maskPanel.
                GetComponent<VerticalLayoutGroup>().
                padding.right = 45;
            
            this.maskPanel.gameObject.SetActive(true);
            this.borderPanel.gameObject.SetActive(true);
            // Yields one frame per pass, so a coroutine that waits on ShowDialog finishes only
            // after the close button is clicked.
            while (this.IsShowing)
            {
                yield return null;
            }

            this.HideDialog();
            gameController.newGameController.StartNewGameUI();
        }

        public void HideDialog()
        {
            this.maskPanel.gameObject.SetActive(false);
            this.borderPanel.gameObject.SetActive(false);
        }

        private void CloseButtonClick()
        {
            this.IsShowing = false;
        }

        private void AddButtonListeners()
        {
            this.closeButton.onClick.AddListener(() =>
                {
                    this.CloseButtonClick();
                }
            );
        }

        private void RemoveButtonListeners()
        {
            this.closeButton.onClick.RemoveAllListeners();
        }

        // Use this for initialization
        void Start()
        {
            this.AddButtonListeners();
        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
