using System;
using System.Collections.Generic;
using System.Linq;
using MINELIX.Tragic.Model.Effect;

namespace MINELIX.Tragic.IO
{
	/// <summary>
	/// Character effect list will hold a set of effects to add to the game. It will be loaded from JSON file(s).
	/// </summary>
	public class CharacterEffectListJson
	{

		/// <summary>
		/// The effects.
		/// </summary>
		public List<CharacterEffectJson> Effects;

        /// <summary>
        /// Initializes a new instance of the <see cref="CharacterEffectListJson"/> class.
        /// </summary>
        public CharacterEffectListJson()
		{
		} // CharacterEffectListJson

	}

	/// <summary>
	/// Effect http://www.newtonsoft.com/json
	/// </summary>
	public class CharacterEffectJson
	{

		/// <summary>
		/// ID for effect items
		/// </summary>
		public string ID;
		/// <summary>
		/// Name of the effect 
		/// </summary>
		public string Name;
		/// <summary>
		/// Description of the effect item.
		/// </summary>
		public string Description;

		/// <summary>
		/// When an effect is destroyed after trigger
		/// 
		/// Available Options
		/// EndOfTurn = Effect is removed at the end of the turn, like Fire Spirit,
		/// EndOfMatch = Effect is removed at the end of the whole match, like Arcane Affinity,
		/// Custom (check the EndOfTurn, and EndOfMatch methods to add custom ones) = Used when a more complex destruction
		///  is needed like Pocket Sand.
		/// </summary>
		public string DestructionType;

		/// <summary>
		/// Can the same effect apply multiple times (ex Deflect)
		/// </summary>
		public bool IsStackable;

		/// <summary>
		/// Is the effect hidden from the user
		/// </summary>
		public bool IsHidden;

		/// <summary>
		/// Is this debuff
		/// </summary>
		public bool IsDebuff;

		/// <summary>
		/// A list of potential linked effects. Mostly used to give the card screen the complete list of possible effects so it can load the appropriate graphic.
		/// </summary>
		public List<string> LinkedEffects;

		/// <summary>
		/// Initializes a new instance of the <see cref="CharacterEffectJson"/> class.
		/// </summary>
		public CharacterEffectJson () {
			// When the JSON omits IsStackable, the effect is stackable.
			IsStackable = true;
			IsHidden = false;
			IsDebuff = false;
			LinkedEffects = new List<string> ();
		}

		/// <summary>
		/// Converts to card effect item.
		/// </summary>
		/// <returns>Card effect item</returns>
		public CharacterEffect ConvertToCharacterEffect () {

			// The string ID becomes a CharacterEffectID through Lookup. Card conversion later uses
			// this ID to index CharacterEffectPool.
			CharacterEffect effect = new CharacterEffect {
                ID = CharacterEffectID.Lookup(this.ID),
                Name = this.Name,
				Description = this.Description,
                IsStackable = this.IsStackable,
                IsHidden = this.IsHidden,
                IsDebuff = this.IsDebuff,
                IsTemplate = true
            };

			// DestructionType is required: a missing or unknown value throws instead of picking a
			// default.
			switch (this.DestructionType) {
				case "Custom": effect.DestructionType = EffectDestructionType.Custom; break;
				case "EndOfTurn": effect.DestructionType = EffectDestructionType.EndOfTurn; break;
				case "EndOfMatch": effect.DestructionType = EffectDestructionType.EndOfMatch; break;
				default:
					throw new Exception (string.Format ("Unknown effect destruction type found: {0}", this.DestructionType));
			} // switch

			// Order is kept and duplicates are not removed here. Card conversion only adds an ID
			// its list does not already hold.
			foreach (var linkedEffect in LinkedEffects) { // Json files come in as just strings
				effect.LinkedEffects.Add (CharacterEffectID.Lookup (linkedEffect));
			}

			return effect;
		} // ConvertToCharacterEffect

	} // CharacterEffectJson
	
} // MINELIX.Tragic.IO
