/*
 * Shows a deck of player cards in a scrollable dialog, lets the player pick between a minimum and
 * maximum number of them, and builds the rich-text labels and tooltips shown on each card panel. A
 * caller starts one of the ShowDialog coroutines and waits on it. That coroutine stores the deck
 * and the selection limits, clears the previous selection, creates one panel per card, and then
 * waits a frame at a time until the close button clears IsShowing. Card panels get a
 * back-reference to this controller, and selection changes go through RequestSelection into the
 * SelectedCards queue, which then recolours the panels and relabels the button. SelectedCards
 * stays readable after the dialog closes, until the next ShowDialog clears it.
 */
using MINELIX.Tragic.Model;
using MINELIX.Tragic.Model.Component;
using MINELIX.Tragic.Model.Effect;
using MINELIX.Tragic.Scripts;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MINELIX.Tragic.Controller
{
    /// <summary>
    /// Dictionary comparer that keys card panels by object identity, so two separate instances of
    /// the same card in one deck get separate panels. The hash joins the card ID with the card's
    /// position in a snapshot of the deck taken at construction. A card not in that snapshot gets
    /// IndexOf -1, which still hashes the same way every time.
    /// </summary>
    public class DeckCardDirectEqualityComparer : IEqualityComparer<PlayerCard>
    {
        private List<PlayerCard> SourceCards { get; set; }
        public DeckCardDirectEqualityComparer(Deck deck)
        {
            // Snapshot of the deck's PlayerCards. Later changes to the deck do not reach this
            // list, so hashes stay stable while the dialog is open.
            this.SourceCards = deck.Cards.OfType<PlayerCard>().ToList();
        }
        
        public bool Equals(PlayerCard source, PlayerCard other)
        {
            return ReferenceEquals(source, other);
        }

        public int GetHashCode(PlayerCard source)
        {
            return (source.ID + SourceCards.IndexOf(source).ToString()).GetHashCode();
        }
    }

    public class DeckDisplayControllerScript : MonoBehaviour
    {
        public RectTransform maskPanel;
        public RectTransform deckDisplayPanel;
        public RectTransform cardPanelTemplate;
        public RectTransform deckScrollContent;

        public TextMeshProUGUI headerText;
        public TextMeshProUGUI buttonText;
        public Button closeButton;

        private GameControllerScript gameController;
        /// <summary>
        /// Fetched lazily from the singleton on first read and cached in the field after that.
        /// </summary>
        private GameControllerScript GameController
        {
            get
            {
                if (this.gameController == null)
                {
                    this.gameController = GameControllerScript.GetInstance();
                }
                return this.gameController;
            }
            set
            {
                this.gameController = value;
            }
        }

        /// <summary>
        /// Flair colours that mark a panel as unselected or selected. UpdateCardUI applies them.
        /// </summary>
        private static Color unselectedColor = new Color32(255, 245, 200, 255);
        private static Color selectedColor = Color.cyan;

        public bool IsShowing { get; private set; }

        /// <summary>
        /// Selection in the order the cards were picked. When the queue is full, RequestSelection
        /// drops the oldest entry first.
        /// </summary>
        public Queue<PlayerCard> SelectedCards { get; private set; }

        public int MaxSelections { get; set; }
        public int MinSelections { get; set; }
        public Deck DisplayDeck { get; set; }
        private Dictionary<PlayerCard, RectTransform> CardPanelMap { get; set; }

        /// <summary>
        /// Sets up empty collections so the selection and panel lookups are never null, even before
        /// the first dialog is shown.
        /// </summary>
        public DeckDisplayControllerScript()
        {
            this.IsShowing = false;
            this.CardPanelMap = new Dictionary<PlayerCard, RectTransform>();
            this.SelectedCards = new Queue<PlayerCard>();
        }

        private void OnDestroy()
        {
            this.RemoveButtonListeners();
        }

        /// <summary>
        /// Offers three distinct random cards from the player's available pool, optionally filtered
        /// by type and rarity. The player may pick zero or one of them. Each chosen index is
        /// removed from the working list, so no card is offered twice.
        /// </summary>
        public IEnumerator ShowStandardCardPickDialog(CardType? optionalType, Rarity? optionalRarity)
        {
            int DialogChoices = 3;

            GameData gameData = GameData.GetInstance();
            List<PlayerCard> availableCardsDeck = gameData.GetAvailableCardsForPlayer().Where(c => (optionalType == null || c.Classification == optionalType) && (optionalRarity == null || c.Rarity == optionalRarity)).ToList();

            Deck choiceDeck = new Deck();
            for (int i = 0; i < DialogChoices; i++)
            {
                int index = gameData.GameRandom.Next(availableCardsDeck.Count);
                PlayerCard choiceCard = availableCardsDeck[index];
                choiceDeck.AddTop(choiceCard);
                availableCardsDeck.RemoveAt(index);
            }

            yield return this.StartCoroutine(this.ShowDialog(choiceDeck, "Choose a card to add to your deck", 0, 1));
        }

        /// <summary>
        /// Main dialog coroutine. It checks that the deck holds enough cards for the minimum,
        /// resets all dialog state, builds the panels and then spins until the close button is
        /// pressed. For example, a deck of 2 cards with minSelections 3 throws before anything is
        /// shown.
        /// </summary>
        public IEnumerator ShowDialog(Deck deck, string title, int minSelections, int maxSelections)
        {
            if (deck == null)
            {
                throw new ArgumentNullException("deck");
            }
            if (deck.Count < minSelections)
            {
                throw new ArgumentException(String.Format("Card selection requirements are too high. Cards in deck: {0} - Min Selection: {1}", deck.Count, minSelections));
            }

            this.IsShowing = true;
            this.DisplayDeck = deck;
            this.MinSelections = minSelections;
            this.MaxSelections = maxSelections;
            this.SelectedCards.Clear();
            // A new map is built for each dialog because its comparer captures a snapshot of this
            // deck.
            this.CardPanelMap = new Dictionary<PlayerCard, RectTransform>(new DeckCardDirectEqualityComparer(deck));

            this.maskPanel.GetComponent<VerticalLayoutGroup>().padding.right = 45;

            this.maskPanel.gameObject.SetActive(true);
            this.deckDisplayPanel.gameObject.SetActive(true);

            this.headerText.text = title;
            this.ResetCardUI();
            this.UpdateButtonUI();

            // Yields one frame at a time. Only CloseButtonClick clears IsShowing, so the outer
            // coroutine resumes only after the player closes the dialog.
            while (this.IsShowing)
            {
                yield return null;
            }

            this.HideDialog();
        }

        /// <summary>
        /// Info-only overload: with min and max both 0, clicks on cards are ignored and the button
        /// reads "Close".
        /// </summary>
        public IEnumerator ShowDialog(Deck deck, string title)
        {
            yield return this.StartCoroutine(this.ShowDialog(deck, title, 0, 0));
        }

        public IEnumerator ShowDialog(List<PlayerCard> cards, string title)
        {
            yield return this.StartCoroutine(this.ShowDialog(cards, title, 0, 0));
        }

        /// <summary>
        /// Wraps a plain card list in a temporary Deck so the Deck-based overload can do all the
        /// work.
        /// </summary>
        public IEnumerator ShowDialog(List<PlayerCard> cards, string title, int minSelections, int maxSelections)
        {
            Deck deck = new Deck();
            deck.Cards.AddRange(cards);
            yield return this.StartCoroutine(this.ShowDialog(deck, title, minSelections, maxSelections));
        }

        public void HideDialog()
        {
            this.maskPanel.gameObject.SetActive(false);
            this.deckDisplayPanel.gameObject.SetActive(false);
        }

        /// <summary>
        /// Toggles a card. Clicking a selected card removes it. Clicking an unselected card adds
        /// it, and if the queue is already full the oldest pick is dropped. For example, with
        /// MaxSelections 2 and picks [A, B], clicking C leaves [B, C].
        /// </summary>
        public void RequestSelection(PlayerCard card)
        {
            if (this.MaxSelections == 0)
            {
                return;
            }

            if (this.CardIsSelected(card))
            {
                //already selected - go for deselect
                this.DeselectCard(card);
            }
            else
            {
                //not selected - go for select
                if (this.SelectedCards.Count == this.MaxSelections)
                {
                    this.SelectedCards.Dequeue();
                }
                this.SelectedCards.Enqueue(card);
            }
            this.UpdateCardUI();
            this.UpdateButtonUI();
        }

        /// <summary>
        /// Rebuilds every card panel from DisplayDeck. It relies on the template's child layout:
        /// child 0 is the tracked panel, and under it child 0 holds the energy text, child 1 holds
        /// the name and description, and child 2 holds the type text and its background image.
        /// </summary>
        public void ResetCardUI()
        {
            this.RemoveCardUI();

            foreach (var card in this.DisplayDeck.Cards)
            {
                var playerCard = card as PlayerCard;
                if (playerCard == null)
                {
                    // A card that is not a PlayerCard stops the rebuild with an exception. Panels
                    // created for earlier cards in this pass stay in place.
                    throw new Exception("Display Deck dialog only supports PlayerCards");
                }
                RectTransform cardPanel = Instantiate(this.cardPanelTemplate, this.deckScrollContent);
                var cardDisplayScript = cardPanel.GetComponent<CardDisplayScript>();
                this.CardPanelMap[playerCard] = cardPanel;
                cardDisplayScript.DeckDisplayController = this;
                cardDisplayScript.Card = playerCard;

                Transform trackedPanel = cardPanel.GetChild(0);
                var energyText = trackedPanel.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>();
                var nameText = trackedPanel.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>();
                var descriptionText = trackedPanel.GetChild(1).GetChild(1).GetComponent<TextMeshProUGUI>();
                var typeText = trackedPanel.GetChild(2).GetChild(0).GetComponent<TextMeshProUGUI>();

                var className = playerCard.GetClassificationName().ToUpper();
                var typeColor = this.GetClassificationColor(playerCard);

                energyText.text = this.FormatEnergyText(playerCard);
                nameText.text = playerCard.Name;
                descriptionText.text = playerCard.EffectDescription;
                typeText.text = className;
                trackedPanel.GetChild(2).GetComponent<Image>().color = typeColor;
                                
                var rarityColor = this.GetRarityColor(playerCard);
                cardPanel.GetComponent<Image>().color = rarityColor;

                //Setup Tooltip
                TooltipElementScript tooltipScript = nameText.GetComponent<TooltipElementScript>();
                tooltipScript.Title = this.GenerateTooltipTitle(playerCard);
                // The panel tooltip passes false, so the details of the player's equipped weapon
                // and armor are left out.
                tooltipScript.Message = this.GenerateTooltipMessage(playerCard, false);
            }
            this.UpdateCardUI();
        }

        /// <summary>
        /// Recolours only the flair image of each panel, which is the first child, according to
        /// whether its card is currently selected.
        /// </summary>
        public void UpdateCardUI()
        {
            foreach (var cardPanel in this.CardPanelMap.Values)
            {
                PlayerCard card = cardPanel.GetComponent<CardDisplayScript>().Card;

                var flair = cardPanel.GetChild(0).GetComponent<Image>();
                if (this.CardIsSelected(card))
                {
                    flair.color = selectedColor;
                }
                else
                {
                    flair.color = unselectedColor;
                }
            }
        }

        /// <summary>
        /// Uses reference identity, so another instance with the same ID does not count as
        /// selected.
        /// </summary>
        private bool CardIsSelected(PlayerCard card)
        {
            foreach (var c in this.SelectedCards)
            {
                if (ReferenceEquals(card, c))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Each child is detached before Destroy because Unity defers destruction to the end of the
        /// frame. Without the detach, childCount would never drop and this loop would not end. The
        /// panel map is cleared afterwards so it holds no destroyed panels.
        /// </summary>
        public void RemoveCardUI()
        {
            while (this.deckScrollContent.childCount > 0)
            {
                Transform child = this.deckScrollContent.GetChild(0);
                child.SetParent(null);
                Destroy(child.gameObject);
            }
            this.CardPanelMap.Clear();
        }

        /// <summary>
        /// Chooses one of three modes. If min and max are both 0, the dialog is info only. If min
        /// is 0, picks are optional and the label follows the pick count. Otherwise the button is
        /// not interactable until enough cards are picked. For example, with min 2 and max 3 and
        /// one card picked, the label is "Select Cards" and the button cannot be pressed.
        /// </summary>
        public void UpdateButtonUI()
        {
            if (this.MinSelections == 0 && this.MaxSelections == 0)
            {
                //info only - these are not selection dialogs

                this.buttonText.text = "Close";
                this.closeButton.enabled = true;
            }
            else if (this.MinSelections == 0)
            {
                this.closeButton.enabled = true;
                if (this.SelectedCards.Count == 0)
                {
                    this.buttonText.text = "Skip Card Selection";
                }
                else if (this.SelectedCards.Count == 1)
                {
                    this.buttonText.text = "Select Card";
                }
                else
                {
                    this.buttonText.text = "Select Cards";
                }
            }
            else
            {
                if (this.SelectedCards.Count < this.MinSelections)
                {
                    this.buttonText.text = this.MaxSelections == 1 ? "Select Card" : "Select Cards";
                    this.closeButton.interactable = false;
                }
                else
                {
                    this.buttonText.text = this.SelectedCards.Count == 1 ? "Select Card" : "Select Cards";
                    this.closeButton.interactable = true;
                }
            }
        }

        /// <summary>
        /// Rebuilds the queue without any entry that is reference-equal to the card. The remaining
        /// picks keep their original order, which matters because the oldest pick is the one
        /// RequestSelection drops next.
        /// </summary>
        private void DeselectCard(PlayerCard card)
        {
            Queue<PlayerCard> newQueue = new Queue<PlayerCard>();
            while (this.SelectedCards.Count > 0)
            {
                PlayerCard selectedCard = this.SelectedCards.Dequeue();
                if (!ReferenceEquals(card, selectedCard))
                {
                    newQueue.Enqueue(selectedCard);
                }
            }
            while (newQueue.Count > 0)
            {
                this.SelectedCards.Enqueue(newQueue.Dequeue());
            }
        }

        public string GenerateTooltipTitle(PlayerCard card)
        {
            return String.Format("<style=TooltipHeader>{0}</style>", card.Name);
        }

        /// <summary>
        /// Builds the tooltip body. First comes a coloured subheader; outside the tutorial it also
        /// shows rarity and the first class restriction, or "All Classes". Next comes the effect
        /// text with markup, then a small-print section listing effects, item details, keywords and
        /// the even/odd rule. Outside the tutorial it ends with the card face text.
        /// </summary>
        public string GenerateTooltipMessage(PlayerCard card, bool showItemDetails)
        {
            GameData gameData = GameData.GetInstance();
            StringBuilder header = new StringBuilder();
            header.Append("<style=TooltipSubheader>");
            header.Append(this.ColorizeText(card.GetClassificationName().ToUpper(), GetClassificationColor(card)));
            if (gameData.GamePhase != MainGamePhase.InTutorial)
            {
                header.Append(" - ");
                header.Append(this.ColorizeText(card.GetRarityName(), GetRarityColor(card)));
                header.Append(" (");
                if (card.ClassRestrictions.Count == 0)
                {
                    header.Append("All Classes");
                }
                else
                {
                    header.Append(card.ClassRestrictions[0].ToString());
                }
                header.AppendLine(")</style>");
            }
            else
            {
                header.AppendLine("</style>");
            }

            string effectText = card.EffectDescription;

            // Swaps the bold ODD/EVEN markers for their own style before effect names are
            // coloured.
            if (card.HasComponent<EvenOdd>(true))
            {
                effectText = effectText.Replace("<b>ODD</b>", "<style=EvenOddTitle>ODD</style>");
                effectText = effectText.Replace("<b>EVEN</b>", "<style=EvenOddTitle>EVEN</style>");
            }

            effectText = this.ColorizeEffects(effectText, card.LinkedEffects);

            if (card.HasComponent<WeaponUse>(true))
            {
                // Plain, case-sensitive replacement, so every occurrence of "Weapon" or "Armor" in
                // the text gets the item style.
                effectText = effectText.Replace("Weapon", "<style=Item>Weapon</style>");
            }
            if (card.HasComponent<ArmorUse>(true))
            {
                effectText = effectText.Replace("Armor", "<style=Item>Armor</style>");
            }

            header.AppendLine(effectText);
            header.AppendLine("<style=LineBreak>");
            header.Append("</style>");

            bool hasDetails = false;

            header.Append("<style=TooltipSmall>");

            // FindAll with an always-true predicate makes a copy, so adding item effects below
            // never changes the card's own LinkedEffects list.
            List<CharacterEffectID> effectsToAdd = card.LinkedEffects.FindAll(e => true);
            if (showItemDetails)
            {
                if (card.HasComponent<WeaponUse>(true))
                {
                    // Reads whatever item is in the main player's weapon slot. The armor branch
                    // below does the same for the armor slot.
                    var item = gameData.MainPlayer.Items[ItemSlot.Weapon];
                    header.Append("<style=ItemTitle>");
                    header.Append(item.Name);
                    header.Append("</style>: ");
                    header.AppendLine(this.ColorizeEffects(item.EffectDescription, item.LinkedEffects));
                    effectsToAdd.AddRange(item.LinkedEffects);
                    hasDetails = true;
                }
                if (card.HasComponent<ArmorUse>(true))
                {
                    var item = gameData.MainPlayer.Items[ItemSlot.Armor];
                    header.Append("<style=ItemTitle>");
                    header.Append(item.Name);
                    header.Append("</style>: ");
                    header.AppendLine(this.ColorizeEffects(item.EffectDescription, item.LinkedEffects));
                    effectsToAdd.AddRange(item.LinkedEffects);
                    hasDetails = true;
                }
            }
            // Hidden effects are skipped here, just as ColorizeEffects skips them, so only visible
            // effects get a glossary line.
            foreach (var effectID in effectsToAdd)
            {
                var effect = gameData.CharacterEffectPool[effectID];
                if (!effect.IsHidden)
                {
                    header.Append("<style=CharacterEffectTitle>");
                    header.Append(effect.Name);
                    header.Append("</style>: ");
                    header.AppendLine(effect.Description);
                    hasDetails = true;
                }
            }
            foreach (var keywordComponent in card.GetComponents<IKeywordComponent>())
            {
                header.Append("<style=KeywordTitle>");
                header.Append(keywordComponent.Keyword);
                header.Append("</style>: ");
                header.AppendLine(keywordComponent.NarrativeDescription);
                hasDetails = true;
            }
            if (card.HasComponent<EvenOdd>(true))
            {
                header.AppendLine("<style=EvenOddTitle>EVEN/ODD</style>: Triggers based on the number of cards in hand.");
                hasDetails = true;
            }

            if (gameData.GamePhase != MainGamePhase.InTutorial)
            {
                // A separator line is added only when at least one detail line was written, so no
                // empty gap appears above the card face text.
                if (hasDetails)
                {
                    header.AppendLine("<style=LineBreak>");
                    header.Append("</style>");
                }
                header.Append("<style=CardFaceTitle>Card Face</style>: ");
                header.Append(card.NarrativeDescription);
            }

            header.Append("</style>");
            return header.ToString();
        }

        /// <summary>
        /// Wraps every occurrence of each visible linked effect's name in the CharacterEffect
        /// style. PhysicalDamageOverTime also styles the word "Wound".
        /// </summary>
        private string ColorizeEffects(string source, List<CharacterEffectID> linkedEffects)
        {
            GameData gameData = GameData.GetInstance();
            foreach (var id in linkedEffects)
            {
                var effect = gameData.CharacterEffectPool[id];
                if (!effect.IsHidden)
                {
                    if (id == CharacterEffectID.PhysicalDamageOverTime)
                    {
                        source = source.Replace("Wound", "<style=CharacterEffect>Wound</style>");
                    }
                    source = source.Replace(effect.Name, String.Format("<style=CharacterEffect>{0}</style>", effect.Name));
                }
            }
            return source;
        }

        private string ColorizeText(string source, Color color)
        {
            // ToHtmlStringRGBA produces eight hex digits, for example FF0000FF for Color.red,
            // which the colour tag accepts with a leading #.
            return String.Format("<color=#{0}>{1}</color>", ColorUtility.ToHtmlStringRGBA(color), source);
        }

        /// <summary>
        /// The checks run in order: a cost above base is red and a cost below base is green. Inert
        /// gives grey only when the cost equals base. For example, an Inert card costing 3 against
        /// a base of 2 is still red.
        /// </summary>
        public Color GetEnergyCostColor(PlayerCard card)
        {
            if (card.EnergyCost > card.BaseEnergyCost)
            {
                return Color.red;
            }
            else if (card.EnergyCost < card.BaseEnergyCost)
            {
                return Color.green;
            }
            else if (card.HasComponent<Inert>())
            {
                return Color.grey;
            }
            else
            {
                return Color.white;
            }
        }

        public string FormatEnergyText(PlayerCard card)
        {
            // Explosive cards show "*" instead of a number, but the colour still follows the cost
            // comparison.
            var energyText = card.HasComponent<Explosive>() ? "*" : card.EnergyCost.ToString();
            return this.ColorizeText(energyText, this.GetEnergyCostColor(card));
        }

        /// <summary>
        /// Only Epic, Normal and Legendary are mapped. Any other rarity throws, and that stops
        /// ResetCardUI.
        /// </summary>
        public Color GetRarityColor(PlayerCard card)
        {
            switch (card.Rarity)
            {
                case Rarity.Epic: return Color.blue;
                case Rarity.Normal: return Color.gray;
                case Rarity.Legendary: return new Color32(255, 225, 0, 255);
                default:
                    throw new Exception("Unknown PlayerCard Rarity found when displaying the deck");
            }
        }

        /// <summary>
        /// Only Attack, Charm, Curse and Effect are mapped. Any other classification throws, both
        /// while building panels and while building tooltips.
        /// </summary>
        public Color GetClassificationColor(PlayerCard card)
        {
            switch (card.Classification)
            {
                case CardType.Attack: return Color.red;
                case CardType.Charm: return Color.yellow;
                case CardType.Curse: return new Color32(127, 0, 110, 255);
                case CardType.Effect: return Color.blue;
                default:
                    throw new Exception("Unknown PlayerCard Classification found when displaying a deck");
            }
        }

        /// <summary>
        /// Ending the wait loop in ShowDialog is all this does. That coroutine then hides the
        /// panels.
        /// </summary>
        private void CloseButtonClick()
        {
            this.IsShowing = false;
        }

        private void AddButtonListeners()
        {
            // The listener is added once in Start. RemoveButtonListeners takes it off again when
            // this object is destroyed.
            this.closeButton.onClick.AddListener(() =>
            {
                this.CloseButtonClick();
            });
        }

        private void RemoveButtonListeners()
        {
            this.closeButton.onClick.RemoveAllListeners();
        }

        // Use this for initialization
        void Start()
        {
            // Hooks the close button up on start, so a dialog opened before Start has run cannot
            // yet be closed with it.
            this.AddButtonListeners();
        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
