using System.Collections.Generic;
using System.Linq;
using MINELIX.Tragic.Model.Component;

namespace MINELIX.Tragic.Model
{
    /// <summary>
    /// A card held in a Deck, made of components.
    /// </summary>
    public abstract class Card
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public List<IComponent> Components { get; private set; }

        protected Card()
        {
            Components = new List<IComponent>();
        }

        public bool HasComponent<T>() where T : IComponent
        {
            // A shallow check of direct components only.
            return HasComponent<T>(false);
        }

        /// <summary>
        /// Checks the card's components and, with a deep search, the components nested in them.
        /// </summary>
        public bool HasComponent<T>(bool deepSearch) where T : IComponent
        {
            if (Components.Any(c => c is T))
            {
                return true;
            }

            // Recurses through every component that implements IComponentParent, to any depth.
            return deepSearch && Components.OfType<IComponentParent>().Any(p => p.HasComponent<T>(true));
        }

        /// <summary>
        /// Creates a playable copy of this card.
        /// </summary>
        public abstract Card CreateFromTemplate();
    }
}
