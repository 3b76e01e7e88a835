using MINELIX.Tragic.Model.Action;
using System;
using System.Collections.Generic;

namespace MINELIX.Tragic.IO {

	/// <summary>
	/// One action entry from JSON. Type picks the action class, and only the fields that class's
	/// interfaces use are read.
	/// </summary>
	public class CharacterActionJson {
		// Common
		public string Type;
		public string Title;
		public string Tooltip;
		public string ID;
		public string EffectID;
		public string PlayerCardID;
		public string EnemyID;
		public string Target;
		public string DamageType;
		public string PreviewText;

		public int MaxAmount;
		public int MinAmount;
		public int Amount;
		public int Repeat;
		public int Chance;

		public bool OnlyOnce;

		// Combined action
		public List<CharacterActionJson> Actions;

		/// <summary>
		/// Gets or sets the parent enemy object that owns this action.
		/// </summary>
		/// <value>The parent enemy.</value>
		private Model.Enemy ParentEnemy { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="CharacterActionJson"/> class.
		/// </summary>
		public CharacterActionJson() {
			// These defaults stay whenever the JSON leaves the field out.
			this.OnlyOnce = false;
			this.Amount = 0;
			this.Repeat = 1;
			this.MaxAmount = 0;
			this.MinAmount = 0;
			Actions = new List<CharacterActionJson>();
		}

		/// <summary>
		/// Converts the character action json item into a character action object.
		/// </summary>
		/// <param name="parentEnemy">Parent enemy.</param>
		/// <returns>The character action.</returns>
		public ICharacterAction ConvertToCharacterAction(Model.Enemy parentEnemy) {
			// Set first: error messages and nested Combined actions read ParentEnemy.
			this.ParentEnemy = parentEnemy;
			ICharacterAction action = null;
			switch (this.Type) {
				case "Sleep": action = new Sleep(); break;
				case "Damage": action = new DirectDamageAttack(); break;
				// Both spellings build a Block.
				case "Block": // Kept first for backward compatibility.
				case "Defense": action = new Block(); break;
				case "AddPlayerCard": action = this.ConvertToAddCardAction(); break;
				case "AddEnemy": action = this.ConvertToAddEnemy(); break;
				case "Heal": action = new Heal(); break;
				case "ApplyEffect": action = this.ConvertToApplyEffectAction(); break;
				case "Combined": action = this.ConvertToCombinedAction(); break;
				case "Custom": action = new CustomAction(); break;
				default:
					throw new Exception(string.Format("Unknown Character Action Type found for {0}: {1}", this.ParentEnemy.ID, this.Type));
			}
			// Weights of 1 or less, including an absent Chance of 0, become 1. For example, 0
			// gives 1 and 5 gives 5.
			action.ChanceWeight = (this.Chance > 1) ? this.Chance : 1;

			var targetAction = action as ITargetableAction;
			if (targetAction != null) {
				// ApplyEffect must name its Target. Other targetable actions fall back to Self
				// when it is empty or null.
				if ((this.Type == "ApplyEffect") && string.IsNullOrEmpty(this.Target)) {
					throw new NotSupportedException(string.Format("ApplyEffect on {0} needs defined Target", this.ParentEnemy.ID));
				}

				switch (this.Target) {
					case "Opponent": targetAction.Target = ApplyEffectTarget.Opponent; break;
					case "Ally": targetAction.Target = ApplyEffectTarget.Ally; break;
					case "AllAllies": targetAction.Target = ApplyEffectTarget.AllAllies; break;
					case "": case "Self": case null: targetAction.Target = ApplyEffectTarget.Self; break;
					default:
						throw new NotSupportedException(string.Format("Unknown Enemy Action Target for {0}-{1}: {2}", this.ParentEnemy.ID, this.Type, this.Target));
				}
			}
			action.PreviewText = this.PreviewText;

			var repeatAction = action as IRepeatableAction;
			if (repeatAction != null) {
				// A Repeat of zero or below becomes 1, so a repeatable action always runs at least
				// once.
				repeatAction.Repeat = this.Repeat <= 0 ? 1 : this.Repeat;
			}

			var amountAction = action as IAmountAction;
			if (amountAction != null) {
				amountAction.Amount = this.Amount;
				amountAction.MinAmount = this.MinAmount;
				amountAction.MaxAmount = this.MaxAmount;
				// After this block MinAmount <= Amount <= MaxAmount holds. All zero gives 1/1/1.
				// Min 2, Max 5, Amount 0 gives Amount 2, Min 2, Max 5. Amount 3, Min 5, Max 0
				// gives 3/3/3.
				if (((this.Amount == 0) && (this.MinAmount == 0)) && (this.MaxAmount == 0)) {
					amountAction.Amount = 1;
					amountAction.MinAmount = 1;
					amountAction.MaxAmount = 1;
				} else {
					// These tests read the raw JSON values, but compare against the Amount already
					// adjusted above.
					if ((this.Amount == 0) && (this.MinAmount != 0)) {
						amountAction.Amount = this.MinAmount;
					}

					// Ensure the values are defined within their own boundaries
					if ((this.MinAmount == 0) || (this.MinAmount > amountAction.Amount)) {
						amountAction.MinAmount = amountAction.Amount;
					}

					if ((this.MaxAmount == 0) || (this.MaxAmount < amountAction.Amount)) {
						amountAction.MaxAmount = amountAction.Amount;
					}
				}
			}

			var damageTypeAction = action as IDamageTypeAction;
			if (damageTypeAction != null) {
				damageTypeAction.DamageType = this.ConvertDamageType();
			}

			action.IsTemplate = true;
			action.IsOnlyOnce = this.OnlyOnce;
			action.UseCount = 0;

			// These only override when given, so the action class keeps its own ID, tooltip and
			// title otherwise.
			if (!string.IsNullOrEmpty(ID)) { action.ID = ID; }
			if (!string.IsNullOrEmpty(Tooltip)) { action.TooltipOverride = Tooltip; }
			if (!string.IsNullOrEmpty(Title)) { action.Title = Title; }

			return action;
		}

		/// <summary>
		/// Converts to apply effect action.
		/// </summary>
		/// <returns>The to apply effect action.</returns>
		public ApplyEffect ConvertToApplyEffectAction() {
			// Any failure, whether an unknown ID or an effect not yet in the pool, is rethrown as
			// one message naming the enemy and effect ID.
			try {
				return new ApplyEffect {
					Effect = Model.GameData.GetInstance().CharacterEffectPool[Model.Effect.CharacterEffectID.Lookup(this.EffectID)]
				};
			} catch (Exception) {
				throw new Exception(string.Format("Unknown Effect ID for {0}: {1}", this.ParentEnemy.ID, this.EffectID));
			}
		}

		/// <summary>
		/// Converts to add card action.
		/// </summary>
		/// <returns>The to add card action.</returns>
		public AddPlayerCard ConvertToAddCardAction() {
			return new AddPlayerCard {
				PlayerCardID = this.PlayerCardID
			};
		}

		/// <summary>
		/// Converts to add enemy action.
		/// </summary>
		/// <returns>The to add enemy action.</returns>
		public AddEnemy ConvertToAddEnemy() {
			return new AddEnemy {
				EnemyID = this.EnemyID
			};
		}

		/// <summary>
		/// Converts to combined action.
		/// </summary>
		/// <returns>The to combined action.</returns>
		public CombinedAction ConvertToCombinedAction() {
			CombinedAction combinedAction = new CombinedAction();
			// Children are converted with the same parent enemy, so their own Chance, Repeat and
			// Amount rules apply too. A Combined child recurses.
			foreach (CharacterActionJson action in this.Actions) {
				combinedAction.Actions.Add(action.ConvertToCharacterAction(this.ParentEnemy));
			}
			return combinedAction;
		}

		/// <summary>
		/// Converts the damage type to an enumeration.
		/// </summary>
		/// <returns>The damage type enumerator.</returns>
		private Model.DamageType ConvertDamageType() {
			// A missing DamageType throws for every action that takes one. There is no default.
			switch (this.DamageType) {
				case "Physical": return Model.DamageType.Physical;
				case "Arcane": return Model.DamageType.Arcane;
				case "Both": return Model.DamageType.Both;
				case "None": return Model.DamageType.None;
				default:
					throw new Exception(string.Format("Unknown damage type found for {0}-{1}: {2}", this.ParentEnemy.Name, this.Type, this.DamageType));
			}
		}

	} // CharacterActionJson

}
