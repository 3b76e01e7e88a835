using System.Collections.Generic;

namespace MINELIX.Tragic.Model
{
    /// <summary>
    /// An ordered pile of cards (draw pile, hand, discard pile, burn pile or the player's deck).
    /// The top of the deck is the end of Cards.
    /// </summary>
    public class Deck
    {
        /// <summary>
        /// The top of the deck is the last element, so adding or taking from the top never shifts
        /// the other cards.
        /// </summary>
        public List<Card> Cards { get; private set; }
        public int Count { get { return Cards.Count; } }
        public bool IsTemplate { get; set; }

        public Deck()
        {
            Cards = new List<Card>();
            // New decks count as templates; only CreateFromTemplate clears the flag.
            IsTemplate = true;
        }

        public void AddTop(Card card)
        {
            Cards.Add(card);
        }

        public void AddBottom(Card card)
        {
            Cards.Insert(0, card);
        }

        /// <summary>
        /// Adds the card at a random position.
        /// </summary>
        public void AddShuffled(Card card)
        {
            // Next(Count + 1) gives 0 to Count inclusive, so the card can land at the bottom or
            // the top. For example, 3 cards give 4 possible slots.
            Cards.Insert(GameData.GetInstance().GameRandom.Next(Cards.Count + 1), card);
        }

        public void Remove(Card card)
        {
            Cards.Remove(card);
        }

        public void Clear()
        {
            Cards.Clear();
        }

        public void Shuffle()
        {
            Cards.Shuffle();
        }

        public Card TakeTop()
        {
            // On an empty deck the index is -1, but Take returns null before using it.
            return Take(Cards.Count - 1);
        }

        public Card TakeBottom()
        {
            return Take(0);
        }

        private Card Take(int index)
        {
            // An empty deck yields null instead of throwing, so callers must check the result.
            if (Cards.Count == 0)
            {
                return null;
            }

            Card card = Cards[index];
            Cards.RemoveAt(index);
            return card;
        }

        /// <summary>
        /// Moves every card onto the top of the destination, keeping their order.
        /// </summary>
        public void MoveAll(Deck destination)
        {
            // AddRange appends in order, so this deck's top card becomes the destination's top
            // card.
            destination.Cards.AddRange(Cards);
            Cards.Clear();
        }

        /// <summary>
        /// Moves the top or bottom card onto the top or bottom of the destination.
        /// </summary>
        /// <returns>The card moved, or null when this deck is empty.</returns>
        public Card MoveOne(Deck destination, bool fromTop, bool toTop)
        {
            Card card = fromTop ? TakeTop() : TakeBottom();
            if (card != null)
            {
                if (toTop)
                {
                    destination.AddTop(card);
                }
                else
                {
                    destination.AddBottom(card);
                }
            }

            return card;
        }

        /// <summary>
        /// Adds copies of this deck's cards to the destination: playable instances, or plain copies.
        /// </summary>
        public void CopyAll(Deck destination, bool instantiate)
        {
            foreach (var card in Cards)
            {
                // The plain-copy path casts every card to PlayerCard, so a card of any other type
                // throws here.
                destination.Cards.Add(instantiate ? card.CreateFromTemplate() : new PlayerCard((PlayerCard)card));
            }
        }

        /// <summary>
        /// Creates a playable deck holding a playable instance of each card, in the same order.
        /// </summary>
        public Deck CreateFromTemplate()
        {
            Deck deck = new Deck() { IsTemplate = false };
            CopyAll(deck, true);
            return deck;
        }
    }
}
