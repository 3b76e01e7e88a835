using System;

namespace MINELIX.Tragic.Model.Action
{

	/// <summary>
	/// An action that only reports that the enemy sleeps this turn; it changes no game state.
	/// </summary>
	public class Sleep : ICharacterAction {
		/// <summary>
		/// The -1 damage value hides the UI fields. Tuple is immutable, so one instance serves
		/// every Sleep.
		/// </summary>
		private static Tuple<int, int> displayValue = new Tuple<int, int>(-1, 1);

		/// <summary>
		/// ID that identifies this action.
		/// </summary>
		public string ID { get; set; }
		/// <summary>
		/// Gets or sets if the card can be played more than once per combat.
		/// </summary>
		/// <value>true if the card can be played only once per combat.</value>
		public bool IsOnlyOnce { get; set; }
		/// <summary>
		/// Gets or sets the number of times the card has been played.
		/// </summary>
		/// <value>The use count.</value>
		public int UseCount { get; set; }
		/// <summary>
		/// Gets or sets the chance weight of this action. Actions with multiple values will be randomized based on this weight.
		/// </summary>
		public int ChanceWeight { get; set; }
		/// <summary>
		/// Title displayed in the Itent box.
		/// </summary>
		public string Title { get; set; }
		/// <summary>
		/// Description of the action to be revealed when mouse hovers over Intent icon. This is only a suggestion, and the game may ignore it to auto-generate tooltip text instead.
		/// </summary>
		public string Tooltip {
			// Tooltip and TooltipOverride are the same storage, so setting either one changes
			// both.
			get { return TooltipOverride; }
			set { TooltipOverride = value; }
		}
		/// <summary>
		/// Tooltip displayed when mouse hovers on the intent box
		/// </summary>
		public string TooltipOverride { get; set; }

		/// <summary>
		/// Gets or sets the preview text.
		/// </summary>
		/// <value>The preview text.</value>
		public string PreviewText { get; set; }
		/// <summary>
		/// Gets or sets a value indicating this object is a template.
		/// </summary>
		/// <value><c>true</c> if is template; otherwise, <c>false</c>.</value>
		public bool IsTemplate { get; set; }

		public Sleep() {
			this.Title = "Sleep";
			// The default text is stored through Tooltip, which means it lands in TooltipOverride
			// and is carried by the copy constructor.
			this.Tooltip = "No action this turn. Will remain in Sleep until damage is taken.";
			this.ChanceWeight = 1;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Sleep"/> class.
		/// </summary>
		/// <param name="other">Instance to copy from.</param>
		public Sleep(Sleep other) {
			// IsTemplate is not copied, so every copy, including one made by CreateFromTemplate,
			// starts with it false.
			ID = other.ID;
			IsOnlyOnce = other.IsOnlyOnce;
			UseCount = other.UseCount;
			ChanceWeight = other.ChanceWeight;
			Title = other.Title;
			TooltipOverride = other.TooltipOverride;
			PreviewText = other.PreviewText;

		}

		/// <summary>
		/// Gets whether or not this action is an attack.
		/// </summary>
		/// <returns><c>True</c> if this action is an attack.</returns>
		public bool GetIsAttack() { return false; }
		/// <summary>
		/// Gets whether or not this action is a block.
		/// </summary>
		/// <returns><c>True</c> if this action is a block.</returns>
		public bool GetIsBlock() { return false; }
		/// <summary>
		/// Gets whether or not this is some other type of effect.
		/// </summary>
		/// <returns><c>True</c> if this is an effect.</returns>
		public bool GetIsEffect() { return true; }

		/// <summary>
		/// Gets the damage type.
		/// </summary>
		/// <returns>The damage type.</returns>
		public DamageType GetDamageType() { return DamageType.None; }

		/// <summary>
		/// Gets the info to be shown for this action in the UI.
		/// </summary>
		/// <returns>Tuple with (Damage, Repeat) values. Return -1 for damage to hide the fields.</returns>
		public Tuple<int, int> GetDisplayValue() {
			return displayValue;
		}

		/// <summary>
		/// Applies the action.
		/// </summary>
		/// <param name="encounter">Parent encounter instance that action is playing out within.</param>
		/// <param name="enemy">Enemy that is using this action.</param>
		/// <param name="result">Result of performing the action.</param>
		public void ApplyAction(EnemyEncounter encounter, Enemy enemy, EnemyActionResult result) {
			// Only the narrative is written; the result records no effect on any character.
			result.AddNarrative(string.Format("The {0} was asleep when the turn began and takes no action.", enemy.Name));
		}

		/// <summary>
		/// Creates a new action from a template action.
		/// </summary>
		/// <returns>New character action.</returns>
		public ICharacterAction CreateFromTemplate() {
			// Sleeps don't need to build a new Action, but Interface compliance means we do this anyway.
			return new Sleep(this);
		}

		/// <summary>
		/// Creates a copy of the action.
		/// </summary>
		/// <returns>New character action.</returns>
		public ICharacterAction MakeCopy() {
			return new Sleep(this);
		}
	}
} // MINELIX.Tragic.Model.Action
