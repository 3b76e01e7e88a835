/*
 * Shows a modal list of items and lets the player pick one or dismiss the list, as a coroutine
 * that callers yield on. ShowDialog stores the items and settings, turns the panels on, builds one
 * panel per item from a template and then waits frame by frame. A select button or the close
 * button ends the wait by clearing IsShowing, after which the panels are torn down and the caller
 * reads SelectedItem. The per-item button label depends on ChoiceMode, which must be set before
 * ShowDialog is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using MINELIX.Tragic.Model;
using MINELIX.Tragic.Scripts;

namespace MINELIX.Tragic.Controller {

    public class ItemChoiceControllerScript : MonoBehaviour {

        public RectTransform maskPanel;
        public RectTransform borderPanel;
        public RectTransform itemDisplayPanel;
        public RectTransform itemPanelTemplate;
        public TextMeshProUGUI headerText;
        public TextMeshProUGUI buttonText;
        public Button closeButton;

        /// <summary>
        /// Read when the panels are built, so changing it while the dialog is open has no effect
        /// until ResetItemUI runs again.
        /// </summary>
        public ItemChoiceMode ChoiceMode { get; set; }
        public string DeclineSelectionText { get; set; }
        public bool IsShowing { get; private set; }
        /// <summary>
        /// Stays null when the dialog is ended through the close button; set to the clicked item
        /// otherwise.
        /// </summary>
        public Item SelectedItem { get; set; }
        public bool IsSelectionRequired { get; set; }
        public List<Item> DisplayItems { get; set; }
        /// <summary>
        /// Keyed by item reference; if the same item appears twice in DisplayItems, the second
        /// panel replaces the first in the map, though both panels are still created.
        /// </summary>
        private Dictionary<Item, RectTransform> ItemPanelMap { get; set; }

        private GameControllerScript gameController;
        /// <summary>
        /// Fetched lazily from the singleton on first use and then cached.
        /// </summary>
        private GameControllerScript GameController {
            get {
                if (gameController == null) {
                    gameController = GameControllerScript.GetInstance();
                }
                return gameController;
            }
            set {
                gameController = value;
            }
        }

        /// <summary>
        /// Defaults set here mean a dialog shown without setting ChoiceMode labels its buttons
        /// "Choose".
        /// </summary>
        public ItemChoiceControllerScript()
        {
            ChoiceMode = ItemChoiceMode.ChooseOne;
            IsShowing = false;
            ItemPanelMap = new Dictionary<Item, RectTransform>();
        }

        private void OnDestroy()
        {
            RemoveButtonListeners();
        }

        /// <summary>
        /// Short form: no decline text and selection required, so the close button is hidden and
        /// only an item click can end the dialog.
        /// </summary>
        public IEnumerator ShowDialog(List<Item> items, string title)
        {
            yield return StartCoroutine(ShowDialog(items, title, string.Empty, true));
        }

        public IEnumerator ShowDialog(List<Item> items, string title, string declineText, bool isSelectionRequired)
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            if (items.Count < 1)
            {
                throw new ArgumentException("no items");
            }

            // SelectedItem is reset so a value from an earlier dialog cannot leak into this one.
            IsShowing = true;
            DeclineSelectionText = declineText;
            DisplayItems = items;
            IsSelectionRequired = isSelectionRequired;
            SelectedItem = null;

            VerticalLayoutGroup verticalGroup = maskPanel.GetComponent<VerticalLayoutGroup>();
            verticalGroup.padding.right = 265;
            maskPanel.gameObject.SetActive(true);
            borderPanel.gameObject.SetActive(true);
            itemDisplayPanel.gameObject.SetActive(true);
            headerText.text = title;

            ResetItemUI();
            UpdateButtonUI();

            // Polls once per frame; only SelectItemButtonClick and CloseButtonClick clear
            // IsShowing, so the caller's yield lasts until one of them runs.
            while (IsShowing)
            {
                yield return null;
            }

            HideDialog();
        }

        public void HideDialog()
        {
            // Listeners come off before the panels go away; itemDisplayPanel itself is left
            // active.
            RemoveItemUI();

            maskPanel.gameObject.SetActive(false);
            borderPanel.gameObject.SetActive(false);
        }

        public void ResetItemUI()
        {
            RemoveItemUI();

            CharacterSheetControllerScript sheetController = GameControllerScript.GetInstance().characterSheetController;
            // The template's child order is relied on: child 0 is the card with its frame image
            // and inner card image, child 1 holds the name, slot and description texts plus the
            // tooltip, and child 2 is the select button with its label.
            foreach (Item item in DisplayItems)
            {
                // instantiate
                RectTransform newPanel = Instantiate<RectTransform>(itemPanelTemplate, itemDisplayPanel);
                ItemPanelMap[item] = newPanel;

                // find child components
                Transform cardDisplay = newPanel.GetChild(0);
                Image frameImage = cardDisplay.GetComponent<Image>();
                Image bareCardImage = cardDisplay.GetChild(0).GetComponent<Image>();

                Transform descriptorDisplay = newPanel.GetChild(1);
                TextMeshProUGUI nameText = descriptorDisplay.GetChild(0).GetComponent<TextMeshProUGUI>();
                TextMeshProUGUI slotText = descriptorDisplay.GetChild(1).GetComponent<TextMeshProUGUI>();
                TextMeshProUGUI descriptionText = descriptorDisplay.GetChild(2).GetComponent<TextMeshProUGUI>();
                
                Transform choiceDisplay = newPanel.GetChild(2);
                Button selectButton = choiceDisplay.GetComponent<Button>();
                TextMeshProUGUI selectButtonText = choiceDisplay.GetChild(0).GetComponent<TextMeshProUGUI>();

                // set member values
                nameText.text = item.Name;
                // Rarity name wrapped in a colour tag, then the slot name, for example an Epic
                // item gives "<color=#0000FFFF>…</color>" followed by its slot.
                slotText.text = $"{ColorizeText(PlayerCard.GetRarityName(item.Rarity), GetRarityColor(item))} {item.GetSlotName()}";
                descriptionText.text = item.EffectDescription;
                frameImage.sprite = sheetController.GetItemTokenSprite(item);
                bareCardImage.sprite = sheetController.GetItemSprite(item);
                // The lambda captures this loop's item, so each button reports its own item;
                // RemoveItemUI removes these listeners.
                selectButton.onClick.AddListener(() => { SelectItemButtonClick(item); });
                if (ChoiceMode == ItemChoiceMode.ChooseOne)
                {
                    selectButtonText.text = "Choose";
                }
                else if (ChoiceMode == ItemChoiceMode.BuyOne)
                {
                    selectButtonText.text = $"Buy for\n{item.MarketBuyPrice} essence";
                }
                else if (ChoiceMode == ItemChoiceMode.TradeOne)
                {
                    Item current = GameData.GetInstance().MainPlayer.Items[item.Slot];
                    // Cost is the offered item's buy price less the sell price of what the player
                    // holds in the same slot, e.g. 120 − 40 = 80 essence.
                    int tradeCost = item.MarketBuyPrice - current.MarketSellPrice;
                    selectButtonText.text = $"Trade for\n{tradeCost} essence";
                }

                // add tooltip
                TooltipElementScript tooltipElem = descriptorDisplay.GetComponent<TooltipElementScript>();
                tooltipElem.Title = GenerateTooltipTitle(item);
                tooltipElem.Message = GenerateTooltipMessage(item);
            }

            UpdateItemUI();
        }

        public void UpdateItemUI()
        {
        }

        public void RemoveItemUI()
        {
            // Always takes child 0; detaching it with SetParent(null) drops childCount at once,
            // because Destroy only takes effect at the end of the frame and the loop would
            // otherwise never end.
            while (itemDisplayPanel.childCount > 0)
            {
                Transform newPanelChild = itemDisplayPanel.GetChild(0); // child will shift left during each iteration
                Transform newPanelGrandchild = newPanelChild.GetChild(2);
                Button selectButton = newPanelGrandchild.GetComponent<Button>();
                selectButton.onClick.RemoveAllListeners();

                newPanelChild.SetParent(null);
                Destroy(newPanelChild.gameObject);
            }

            ItemPanelMap.Clear();
        }

        public void UpdateButtonUI()
        {
            // With selection required the close button is hidden, leaving an item click as the
            // only way out.
            closeButton.gameObject.SetActive(!IsSelectionRequired);            
            buttonText.text = DeclineSelectionText;
        }

        public string GenerateTooltipTitle(Item item)
        {
            return $"<style=TooltipHeader>{item.Name}</style>";
        }

        public string GenerateTooltipMessage(Item item)
        {
            return GameController.characterSheetController.GenerateTooltipMessage(item);
        }

        private string ColorizeText(string source, Color color)
        {
            return $"<color=#{ColorUtility.ToHtmlStringRGBA(color)}>{source}</color>";
        }

        /// <summary>
        /// Epic, Normal and Legendary have colours; any other rarity throws, which aborts
        /// ResetItemUI for that item list.
        /// </summary>
        public Color GetRarityColor(Item item)
        {
            switch (item.Rarity)
            {
                case Rarity.Epic:
                    return Color.blue;
                case Rarity.Normal:
                    return Color.gray;
                case Rarity.Legendary:
                    return Color.yellow;
                default:
                    throw new Exception("Unknown PlayerCard Rarity found when displaying the deck");
            }
        }

        private void SelectItemButtonClick(Item item)
        {
            SelectedItem = item;
            IsShowing = false;
        }

        private void CloseButtonClick()
        {
            IsShowing = false;
        }

        private void AddButtonListeners()
        {
            closeButton.onClick.AddListener(() => { CloseButtonClick(); });
        }

        private void RemoveButtonListeners()
        {
            closeButton.onClick.RemoveAllListeners();
        }

        /// <summary>
        /// The close listener is added once here and removed in OnDestroy, not per dialog.
        /// </summary>
        private void Start()
        {
            AddButtonListeners();
        }

        private void Update()
        {
        }
    }
}
