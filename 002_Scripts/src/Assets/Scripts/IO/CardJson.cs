using System;
using System.Collections.Generic;
using System.Linq;
/// <summary>
/// Classes to use to serialize and deserialize from JSON
/// </summary>

namespace MINELIX.Tragic.IO
{
	/// <summary>
	/// Card list hold the entire set of cards for the game. It will be loaded from JSON.
	/// </summary>
	public class CardListJson {

		/// <summary>
		/// Gets or sets the card list.
		/// </summary>
		/// <value>The cards.</value>
		public List<CardJson> Cards;
	}


	/// <summary>
	/// Card json.
	/// Note: added a ID json property for a JSON unique id always needed to edit card item.
	/// </summary>
	public class CardJson {

        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        /// <value>The ID.</value>
        public string ID;
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name;
        /// <summary>
        /// Gets or sets the narrative.
        /// </summary>
        /// <value>The narrative.</value>
        public string NarrativeDescription;
        /// <summary>
        /// Gets or sets the cost.
        /// </summary>
        /// <value>The cost.</value>
        public int Cost;
		/// <summary>
		/// Gets or sets the rarity.
		/// </summary>
		/// <value>The rarity.</value>
		public string Rarity;
		/// <summary>
		/// Gets or sets the targets.
		/// </summary>
		/// <value>The targets.</value>
		public string Targets;
		/// <summary>
		/// Gets or sets the classification.
		/// </summary>
		/// <value>The classification.</value>
		public string Classification;
		/// <summary>
		/// Gets or sets the description.
		/// </summary>
		/// <value>The description.</value>
		public string EffectDescription;
		/// <summary>
		/// Gets or sets the group.
		/// </summary>
		/// <value>The group.</value>
		public string Group;
		/// <summary>
		/// Gets or sets the class restrictions.
		/// </summary>
		/// <value>The class restrictions.</value>
		public List<string> ClassRestrictions;
		/// <summary>
		/// Gets or sets the components.
		/// </summary>
		/// <value>The components.</value>
		public List<ComponentJson> Components;

        /// <summary>
        /// Initializes a new instance of the <see cref="CardJson"/> class.
        /// </summary>
        public CardJson()
		{
			ClassRestrictions = new List<string>();
			Components = new List<ComponentJson>();
		}

		/// <summary>
		/// Converts the card json into a Player Card object and sets the extended
		/// properties that are stored as strings into their object properties (like enums).
		/// </summary>
		/// <returns>Model.PlayerCard</returns>
		public Model.PlayerCard ConvertToCard() {
			Model.PlayerCard playerCard = new Model.PlayerCard {
				ID = ID,
				Name = Name,
				EffectDescription = EffectDescription,
				NarrativeDescription = NarrativeDescription,
				BaseEnergyCost = Cost,
				IsTemplate = true,
			};

			// Rarity, Targets and Classification must match one of these exact, case-sensitive
			// strings. A missing or unknown value throws, and the message names the card ID so the
			// bad entry can be found.
			switch (Rarity) {
				case "Normal": playerCard.Rarity = Model.Rarity.Normal; break;
				case "Epic": playerCard.Rarity = Model.Rarity.Epic; break;
				case "Legendary": playerCard.Rarity = Model.Rarity.Legendary; break;
				default:
					throw new Exception(string.Format("Unknown card rarity '{0}' found on card '{1}'", Rarity, ID));
			}

			switch (Targets) {
				case "Self": playerCard.Targets = Model.TargetType.Self; break;
				case "SingleOpponent": playerCard.Targets = Model.TargetType.SingleOpponent; break;
				case "AllOpponents": playerCard.Targets = Model.TargetType.AllOpponents; break;
				case "NoTarget": playerCard.Targets = Model.TargetType.NoTarget; break;
				default:
					throw new Exception(string.Format("Unknown target type '{0}' found on card '{1}'", Targets, ID));
			}

			// Group is the lenient one: any other value, including a missing one, quietly becomes
			// Standard.
			switch (Group) {
				case "Starter": playerCard.Group = Model.CardGroup.Starter; break;
				case "Restricted": playerCard.Group = Model.CardGroup.Restricted; break;
				default: playerCard.Group = Model.CardGroup.Standard; break;
			}

			// An empty list adds no restrictions. Any unknown class name throws, so a typo fails
			// the whole load.
			foreach (var entry in this.ClassRestrictions) {
				if (entry == "Mage") {
					playerCard.ClassRestrictions.Add(Model.PlayerClass.Mage);
				} else if (entry == "Berserker") {
					playerCard.ClassRestrictions.Add(Model.PlayerClass.Berserker);
				} else if (entry == "Rogue") {
					playerCard.ClassRestrictions.Add(Model.PlayerClass.Rogue);
				} else {
					throw new Exception(string.Format("Unknown player class: {0}", entry));
				}
			}

			switch (Classification) {
				case "Attack": playerCard.Classification = Model.CardType.Attack; break;
				case "Curse": playerCard.Classification = Model.CardType.Curse; break;
				case "Effect": playerCard.Classification = Model.CardType.Effect; break;
				case "Charm": playerCard.Classification = Model.CardType.Charm; break;
				default:
					throw new Exception(string.Format("Unknown card classification '{0}' found on card '{1}'", Classification, ID));
			}

			// Components are converted in JSON order. Each receives the finished playerCard, so
			// the enum fields above are already set when a component reads them.
			playerCard.Components.Clear();
			foreach (ComponentJson componentJson in this.Components) {
				playerCard.Components.Add(componentJson.ConvertToComponent(playerCard));
			}

			// Track all effects that the card can give the player. This is to help reduce searching for the correct icon in the reward card
			// Use the component-created effects first
			playerCard.LinkedEffects.Clear();
			// Component effects go in first so they lead the list, and keep first place through
			// the name de-duplication below.
			foreach (Model.Component.ILinkedEffectComponent withEffects in playerCard.Components.OfType<Model.Component.ILinkedEffectComponent>()) {
				withEffects.AddLinkedEffects(playerCard.LinkedEffects);
			}

			// Then assign the linked effects based on their specified effects (so custom per-card effects aren't hidden)
			// Note that if an effect is already chosen, it will not be moved into the base list (to preserve order)
			CleanupLinkedEffects(playerCard);

			return playerCard;
		} // ConvertToCard

		/// <summary>
		/// Cleanups the linked effects.
		/// </summary>
		/// <param name="card">The card.</param>
		private void CleanupLinkedEffects(Model.PlayerCard card) {
			var gameData = Model.GameData.GetInstance();
			// Keeps the first effect of each Name and drops later ones. GroupBy keeps first-seen
			// order, so the list order survives.
			card.LinkedEffects = card.LinkedEffects
				.GroupBy(e => e.Name)
				.Select(y => y.First()).ToList(); // Removed dupes

			// Loops over a snapshot because the body appends to card.LinkedEffects, and a list
			// changed during its own enumeration throws. Only one level is expanded: if A links C,
			// [A, B] becomes [A, B, C], but effects linked from C are not added. Every effect here
			// is read from CharacterEffectPool, so effects must be loaded before cards are
			// converted.
			foreach (Model.Effect.CharacterEffectID curEffect in card.LinkedEffects.ToList()) {

				foreach (Model.Effect.CharacterEffectID linkedEffect in gameData.CharacterEffectPool[curEffect].LinkedEffects) {
					if (!card.LinkedEffects.Contains(linkedEffect)) {
						card.LinkedEffects.Add(linkedEffect);
					}
				}
			}
		} // CleanupLinkedEffects

	}
}
