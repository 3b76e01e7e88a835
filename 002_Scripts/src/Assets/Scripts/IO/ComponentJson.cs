/*
 * Turns one deserialized JSON component description into a game component object, for use while
 * loading card definitions. ConvertToComponent switches on the Type string and either creates a
 * component directly or hands off to a ConvertTo method. Those methods read the type-specific
 * fields and convert any nested child lists by calling ConvertToComponent on each child.
 * ResolveSharedAttributes then fills fields chosen by which interfaces the result implements:
 * trigger, target, damage type, repeat and amount. ParentCard, set through the overload that takes
 * a card, is passed down to children and decides defaults and error text. Any unrecognised string
 * value throws an Exception.
 */
using MINELIX.Tragic.Model;
using MINELIX.Tragic.Model.Component;
using MINELIX.Tragic.Model.Effect;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace MINELIX.Tragic.IO {
	public class ComponentJson {
		/// <summary>
		/// Set only by ConvertToComponent(PlayerCard) and passed on to children. When set, an empty
		/// Trigger defaults to CardPlay and an empty AppliesTo to the card's Targets. It also
		/// supplies the card ID in error messages.
		/// </summary>
		private PlayerCard ParentCard { get; set; }
		/// <summary>
		/// Picks the concrete component in ConvertToComponent; a null or unlisted value reaches the
		/// default case and throws.
		/// </summary>
		public string Type;
		public string DamageType;
		public string CardType;
		public string CardRarity;
		public string EffectID;
		public string Message;
		public string Trigger;
		public string AppliesTo;
		public string Condition;
		public string ID;
		public string Destination;
		/// <summary>
		/// ConditionalAmount and ConditionalRepeat name ConditionalValueMethod values and are
		/// resolved by ResolveConditionalMethod; null or empty gives None.
		/// </summary>
		public string ConditionalAmount;
		public string ConditionalRepeat;
		public string Set;
		public string Reset;

		public bool RandomTargets;
		public bool FirstTurnFree;
		public bool Drain;
		public bool OnlyOnce;

		/// <summary>
		/// Used raw as MultiplyEffect.Factor and ModularComponent.Modulo, but turned into 1 when it
		/// is 0 and the result implements IAmountComponent.
		/// </summary>
		public int Amount;
		public int Repeat;
		public int Discard;

		public List<ComponentJson> Always;
		public List<ComponentJson> Conditional;
		public List<ComponentJson> Even;
		public List<ComponentJson> Odd;
		public List<ComponentJson> Left;
		public List<ComponentJson> Right;

		/// <summary>
		/// The child lists start out empty so the foreach loops in the ConvertTo methods have
		/// something to iterate when the JSON leaves a list out. Repeat starts at 1, though
		/// ResolveSharedAttributes also raises anything below 1 to 1.
		/// </summary>
		public ComponentJson() {
			RandomTargets = false;
			FirstTurnFree = false;
			Amount = 0;
			Discard = 0;
			Repeat = 1;

			Always = new();
			Conditional = new();
			Even = new();
			Odd = new();
			Left = new();
			Right = new();
		}

		/// <summary>
		/// Returns an equivalent IComponent to this ComponentJson instance
		/// </summary>
		public IComponent ConvertToComponent(PlayerCard parentCard) {
			// ParentCard must be stored before converting, because the type-specific methods and
			// AddUseableFields read it and pass it on to nested children.
			ParentCard = parentCard;
			return ConvertToComponent();
		}

		/// <summary>
		/// Uses whatever ParentCard was stored earlier, which stays null if the card overload was
		/// never called on this instance.
		/// </summary>
		public IComponent ConvertToComponent() {
			IComponent output = null;

			switch (Type) {
				// Burnable
				case "Inert":
					output = new Inert();
					break;
				case "Burn":
					output = new Burn();
					break;
				case "Immolate":
					output = new Immolate();
					break;
				case "Incinerate":
					output = new Incinerate();
					break;
				case "Preemptive":
					output = new Preemptive();
					break;

				// Effect
				case "Chill":
					output = new Chill();
					break;
				case "Explosive":
					output = new Explosive();
					break;
				case "ApplyEffect":
					output = ConvertToApplyEffect();
					break;
				case "RemoveEffect":
					output = ConvertToRemoveEffect();
					break;
				case "MultiplyEffect":
					output = ConvertToMultiplyEffect();
					break;

				// EquipUse
				case "Defense":
					output = ConvertToDefense();
					break;
				case "Heal":
					output = new Heal();
					break;
				case "AddCard":
					output = ConvertToAddCard();
					break;
				case "DrawCard":
					output = ConvertToDrawCard();
					break;
				case "DiscardCard":
					output = ConvertToDiscardCard();
					break;

				// Attack
				case "DirectDamage":
					output = ConvertToDirectDamage();
					break;
				case "Weapon":
					output = new WeaponUse();
					break;
				case "Armor":
					output = new ArmorUse();
					break;

				// Charms
				case "NarrativeResponse":
					output = ConvertToNarrativeResponse();
					break;
				case "AddEnergy":
					output = new AddEnergy();
					break;
				case "AddCurrency":
					output = new AddCurrency();
					break;

				// Misc
				case "Conditional":
					output = ConvertToConditional();
					break;
				case "Custom":
					output = ConvertToCustom();
					break;
				case "Compound":
					output = ConvertToCompound();
					break;
				case "EvenOdd":
					output = ConvertToEvenOdd();
					break;
				case "AddHiddenComponents":
					output = ConvertToAddHiddenComponents();
					break;
				case "AddMaxHitPoints":
					output = new AddMaxHitPoints();
					break;
				case "Modular":
					output = ConvertToModularComponent();
					break;
				case "ChangeHandCount":
					output = new ChangeHandCount();
					break;
				default:
					// When there is no parent card, the message ends with an empty string instead
					// of an ID.
					throw new Exception($"Unknown card component type '{Type}' found on {(ParentCard == null ? string.Empty : ParentCard.ID)}");
			}

			// Runs after the type-specific conversion. Any Trigger, AppliesTo, Amount or Repeat
			// set by a ConvertTo method is overwritten when the component implements the matching
			// interface.
			ResolveSharedAttributes(output);
			return output;
		}


		#region Specific Component Parsing
		public ApplyEffect ConvertToApplyEffect() {
			// The ID is checked first so an unknown EffectID throws a readable message instead of
			// failing in the pool lookup below.
			if(!CharacterEffectID.IsValidID(EffectID)) {
				throw new Exception($"Invalid EffectID '{EffectID}' provided for {(ParentCard == null ? string.Empty : ParentCard.ID)}");
			}

			// The effect comes from the shared GameData pool, indexed by the value
			// CharacterEffectID.Lookup returns for the string ID.
			ApplyEffect output = new() {
				Effect = GameData.GetInstance().CharacterEffectPool[CharacterEffectID.Lookup(EffectID)],
				IsTargetRandomlySelected = RandomTargets
			};
			return output;
		}

		public RemoveEffect ConvertToRemoveEffect() {
			if (!CharacterEffectID.IsValidID(EffectID)) {
				throw new Exception($"Invalid EffectID '{EffectID}' provided for {(ParentCard == null ? string.Empty : ParentCard.ID)}");
			}

			RemoveEffect output = new()
			{
				Effect = GameData.GetInstance().CharacterEffectPool[CharacterEffectID.Lookup(EffectID)],
				IsTargetRandomlySelected = RandomTargets
			};
			return output;
		}

		public DirectDamage ConvertToDirectDamage() {
			DirectDamage output = new() {
				IsTargetRandomlySelected = RandomTargets
			};

			return output;
		}

		public Model.Component.Defense ConvertToDefense() {
			Model.Component.Defense output = new()
			{
				IsDrain = Drain
			};
			return output;
		}

		public MultiplyEffect ConvertToMultiplyEffect() {
			if (!CharacterEffectID.IsValidID(EffectID)) {
				throw new Exception($"Invalid EffectID '{EffectID}' provided for {(ParentCard == null ? string.Empty : ParentCard.ID)}");
			}

			// Factor takes Amount unchanged, so a missing Amount gives a factor of 0. The 0-to-1
			// rule in ResolveSharedAttributes applies only to IAmountComponent.
			MultiplyEffect output = new()
			{
				Effect = GameData.GetInstance().CharacterEffectPool[CharacterEffectID.Lookup(EffectID)],
				Factor = Amount
			};
			return output;
		}

		public ModularComponent ConvertToModularComponent() {
			// Count starts at 0 on every conversion, so each converted instance begins its modulo
			// cycle fresh.
			ModularComponent output = new()
			{
				Modulo = Amount,
				OnlyOnce = OnlyOnce,
				Count = 0
			};

			// Reset has no null case, so a modular component without a Reset value reaches the
			// default branch and throws.
			switch (Reset) {
				case "Never":
					output.Reset = ModularReset.Never;
					break;
				case "StartOfMatch":
					output.Reset = ModularReset.StartOfMatch;
					break;
				case "StartOfRound":
					output.Reset = ModularReset.StartOfRound;
					break;
				default:
					throw new Exception($"Unknown modular reset '{Reset}' provided for {(ParentCard == null ? string.Empty : ParentCard.ID)}");
			}

			// Each child receives this component's ParentCard, which keeps the card-based trigger
			// and target defaults in nested components.
			foreach (ComponentJson subComponent in Conditional) {
				output.ConditionalComponents.Add(subComponent.ConvertToComponent(ParentCard));
			}
			return output;
		}

		public AddCard ConvertToAddCard() {
			AddCard output = new()
			{
				IsFirstTurnFree = FirstTurnFree,
				PlayerCardID = ID
			};

			// Destination is required: null or any value other than Hand, Discard or Draw throws.
			switch (Destination) {
				case "Hand":
					output.Destination = AddCardDestination.Hand;
					break;
				case "Discard":
					output.Destination = AddCardDestination.Discard;
					break;
				case "Draw":
					output.Destination = AddCardDestination.Draw;
					break;
				default:
					throw new Exception($"Unknown Card Destination '{Destination}' for AddCard on {(ParentCard == null ? string.Empty : ParentCard.ID)}");
			}

			// A null or empty CardType leaves Classification null; only the four listed names are
			// accepted, and anything else throws.
			switch(CardType) {
				case null:
				case "":
					output.Classification = null;
					break;
				case "Effect":
					output.Classification = Model.CardType.Effect;
					break;
				case "Attack":
					output.Classification = Model.CardType.Attack;
					break;
				case "Curse":
					output.Classification = Model.CardType.Curse;
					break;
				case "Charm":
					output.Classification = Model.CardType.Charm;
					break;
				default:
					throw new Exception($"Unknown Card Type '{CardType}' for AddCard on {(ParentCard == null ? string.Empty : ParentCard.ID)}");
			}

			// Rarity follows the same rule: null or empty gives null, the three listed names map
			// to Rarity values, and anything else throws.
			switch(CardRarity) {
				case null:
				case "":
					output.Rarity = null;
					break;
				case "Normal":
					output.Rarity = Rarity.Normal;
					break;
				case "Epic":
					output.Rarity = Rarity.Epic;
					break;
				case "Legendary":
					output.Rarity = Rarity.Legendary;
					break;
				default:
					throw new Exception($"Unknown Card Rarity '{CardRarity}' for AddCard on {(ParentCard == null ? string.Empty : ParentCard.ID)}");
			}

			return output;
		}

		public DrawCard ConvertToDrawCard() {
			// Condition and Discard are copied unchanged; the Condition string is not checked
			// here.
			DrawCard output = new() {
				Condition = Condition,
				DiscardAmount = Discard
			};

			// Add conditional components
			foreach(ComponentJson conditional in Conditional) {
				output.ConditionalComponents.Add(conditional.ConvertToComponent(ParentCard));
			}

			return output;
		}

		public DiscardCard ConvertToDiscardCard() {
			DiscardCard output = new() {
				IsRandomlySelected = RandomTargets,
				DiscardSet = Set
			};

			return output;
		}

		public CustomComponent ConvertToCustom() {
			return new CustomComponent()
			{
				ID = ID
			};
		}

		/// <summary>
		/// Trigger and AppliesTo are fixed here instead of being read from the JSON fields.
		/// </summary>
		public NarrativeResponse ConvertToNarrativeResponse() {
			NarrativeResponse output = new()
			{
				Message = Message,
				Trigger = ComponentTrigger.CardPlay,
				AppliesTo = TargetType.NoTarget
			};

			return output;
		}
		
		public Conditional ConvertToConditional() {
			Conditional output = new() {
				Condition = Condition
			};
			foreach (ComponentJson conditionalJson in Conditional) {
				output.ConditionalComponents.Add(conditionalJson.ConvertToComponent(ParentCard));
			}

			return output;
		}

		public AddHiddenComponents ConvertToAddHiddenComponents() {
			AddHiddenComponents output = new();
			foreach (ComponentJson componentJson in Always) {
				// Children here are converted without passing ParentCard. Unless a child already
				// has one stored, its empty Trigger becomes Use and its empty AppliesTo becomes
				// Self, instead of the card-based defaults.
				output.ComponentGroup.Components.Add(componentJson.ConvertToComponent());
			}

			return output;
		}

		public CompoundComponent ConvertToCompound() {
			CompoundComponent output = new();
			// Left and Right are converted separately, each in list order, so the order in the
			// JSON is kept.
			foreach (ComponentJson leftComponent in Left) {
				output.Left.Add(leftComponent.ConvertToComponent(ParentCard));
			}
			foreach (ComponentJson rightComponent in Right) {
				output.Right.Add(rightComponent.ConvertToComponent(ParentCard));
			}
			
			return output;
		}

		public EvenOdd ConvertToEvenOdd() {
			EvenOdd output = new();
			// All three lists are filled in full. Which of them takes effect at play time is left
			// to EvenOdd.
			foreach (ComponentJson alwaysComponent in Always) {
				output.Always.Add(alwaysComponent.ConvertToComponent(ParentCard));
			}
			foreach (ComponentJson evenComponent in Even) {
				output.Even.Add(evenComponent.ConvertToComponent(ParentCard));
			}
			foreach (ComponentJson oddComponent in Odd) {
				output.Odd.Add(oddComponent.ConvertToComponent(ParentCard));
			}

			return output;
		}
		#endregion

		#region AttributeParsing
		/// <summary>
		/// With a parent card and an empty Trigger the result is CardPlay. Without a parent card,
		/// null, empty or "Use" all give Use. For example, a nested JSON with no Trigger gives
		/// CardPlay under a card but Use when converted on its own.
		/// </summary>
		private void AddUseableFields(IUseableComponent component) {
			if (ParentCard != null && string.IsNullOrEmpty(Trigger)) {
				component.Trigger = ComponentTrigger.CardPlay;
			} else {
				switch (Trigger) {
					case "Use":
					case null:
					case "":
						component.Trigger = ComponentTrigger.Use;
						break;
					case "CardDraw": 
						component.Trigger = ComponentTrigger.CardDraw;
						break;
					case "CardDrawCurse":
						component.Trigger = ComponentTrigger.CardDrawCurse;
						break;
					case "CardPlay":
						component.Trigger = ComponentTrigger.CardPlay;
						break;
					case "CardPlayAttack":
						component.Trigger = ComponentTrigger.CardPlayAttack;
						break;
					case "CardPlayCurse":
						component.Trigger = ComponentTrigger.CardPlayCurse;
						break;
					case "CardPlayEffect":
						component.Trigger = ComponentTrigger.CardPlayEffect;
						break;
					case "CardBurn":
						// Some JSON names differ from the enum names: CardBurn maps to
						// CardDestroyed, DeckAdd to DeckAddition, and Discard to CardDiscarded.
						component.Trigger = ComponentTrigger.CardDestroyed;
						break;
					case "CardBurnCurse":
						component.Trigger = ComponentTrigger.CardDestroyedCurse;
						break;
					case "DamageCaused":
						component.Trigger = ComponentTrigger.DamageCaused;
						break;
					case "DamageCausedArcane":
						component.Trigger = ComponentTrigger.DamageCausedArcane;
						break;
					case "DamageCausedPhysical":
						component.Trigger = ComponentTrigger.DamageCausedPhysical;
						break;
					case "DamageTaken":
						component.Trigger = ComponentTrigger.DamageTaken;
						break;
					case "DamageTakenArcane":
						component.Trigger = ComponentTrigger.DamageTakenArcane;
						break;
					case "DamageTakenPhysical":
						component.Trigger = ComponentTrigger.DamageTakenPhysical;
						break;
					case "DeckAdd":
						component.Trigger = ComponentTrigger.DeckAddition;
						break;
					case "DeckAddAttack":
						component.Trigger = ComponentTrigger.DeckAdditionAttack;
						break;
					case "DeckAddCurse":
						component.Trigger = ComponentTrigger.DeckAdditionCurse;
						break;
					case "DeckAddEffect":
						component.Trigger = ComponentTrigger.DeckAdditionEffect;
						break;
					case "DefenseGain":
						component.Trigger = ComponentTrigger.DefenseGain;
						break;
					case "DefenseGainArcane":
						component.Trigger = ComponentTrigger.DefenseGainArcane;
						break;
					case "DefenseGainPhysical":
						component.Trigger = ComponentTrigger.DefenseGainPhysical;
						break;
					case "Discard":
						component.Trigger = ComponentTrigger.CardDiscarded;
						break;
					case "EndOfMatch":
						component.Trigger = ComponentTrigger.EndOfMatch;
						break;
					case "EndOfTurn":
						component.Trigger = ComponentTrigger.EndOfTurn;
						break;
					case "EnemyDeath":
						component.Trigger = ComponentTrigger.EnemyDeath;
						break;
					case "EnemyDebuff":
						component.Trigger = ComponentTrigger.EnemyDebuff;
						break;
					case "EnemyDebuffWound":
						component.Trigger = ComponentTrigger.EnemyDebuffWound;
						break;
					case "StartOfMatch":
						component.Trigger = ComponentTrigger.StartOfMatch;
						break;
					case "StartOfTurn":
						component.Trigger = ComponentTrigger.StartOfTurn;
						break;
					case "Obtain":
						component.Trigger = ComponentTrigger.Obtain;
						break;
					default:
						// The thrown message includes the card ID, or "??" when there is none,
						// plus the component Type.
						throw CreateParsingException("Unknown ComponentTrigger found: " + Trigger);
				}
			}

			// Without an explicit AppliesTo, a component on a card targets whatever the card
			// targets. Without a card, null or empty falls back to Self.
			if(ParentCard != null && string.IsNullOrEmpty(AppliesTo)) {
				component.AppliesTo = ParentCard.Targets;
			} else {
				switch (AppliesTo) {
					case null:
					case "":
					case "Self":
						component.AppliesTo = TargetType.Self;
						break;
					case "SingleOpponent":
						component.AppliesTo = TargetType.SingleOpponent;
						break;
					case "AllOpponents":
						component.AppliesTo = TargetType.AllOpponents;
						break;
					case "NoTarget":
						component.AppliesTo = TargetType.NoTarget;
						break;
					default:
						throw CreateParsingException("Unknown TargetType found for {0}: " + AppliesTo);
				}
			}
		}

		/// <summary>
		/// Returns the DamageType, or None if it is not set
		/// </summary>
		private DamageType GetDamageType() {
			// DamageType is fully qualified here because the class has a string field with the
			// same name as the enum.
			switch (DamageType) {
				case null:
				case "":
					return global::MINELIX.Tragic.Model.DamageType.None;
				case "Physical":
					return global::MINELIX.Tragic.Model.DamageType.Physical;
				case "Arcane":
					return global::MINELIX.Tragic.Model.DamageType.Arcane;
				case "Both":
					return global::MINELIX.Tragic.Model.DamageType.Both;
				default:
					throw CreateParsingException("Unknown damage type found: " + DamageType);
			}
		}

		/// <summary>
		/// Returns a new standardized exception for any problem handling to the ComponentJson
		/// </summary>
		private Exception CreateParsingException(string message) {
			// Uses "??" for a missing parent card, while the messages built inline elsewhere use
			// an empty string.
			return new Exception($"Parse Error on card {(ParentCard == null ? "??" : ParentCard.ID)}, component {Type} - {message}");
		}

		private void ResolveSharedAttributes(IComponent component) {
			// Each as-cast gives null when the component does not implement that interface, so
			// each block below runs only for the interfaces the component actually has.
			IRepeatableComponent repeatable = component as IRepeatableComponent;
			IAmountComponent amounted = component as IAmountComponent;
			IDamageTypeComponent damageable = component as IDamageTypeComponent;
			IUseableComponent useable = component as IUseableComponent;

			if (useable != null) {
				AddUseableFields(useable);
			}

			if (damageable != null) {
				damageable.DamageType = GetDamageType();
			}

			if (repeatable != null) {
				// Values below 2 become 1: Repeat 0 or -3 gives 1, while Repeat 3 stays 3.
				repeatable.Repeat = Repeat > 1 ? Repeat : 1;
				repeatable.ConditionalRepeat = ResolveConditionalMethod(ConditionalRepeat);
			}

			if (amounted != null) {
				// Only exactly 0 is replaced. An omitted Amount, which the constructor sets to 0,
				// gives 1, while -2 stays -2.
				amounted.Amount = Amount == 0 ? 1 : Amount;
				amounted.ConditionalAmount = ResolveConditionalMethod(ConditionalAmount);
			}
		}

		/// <summary>
		/// "None", null and empty all give None. Some JSON names are shorter than the enum names:
		/// DiscardSize, DrawSize and BurnSize map to DiscardPileSize, DrawPileSize and
		/// DestroyedPileSize.
		/// </summary>
		private ConditionalValueMethod ResolveConditionalMethod(string condition) {
			switch (condition) {
				case "None":
				case null:
				case "":
					return ConditionalValueMethod.None;
				case "AttacksInDeck":
					return ConditionalValueMethod.AttacksInDeck;
				case "AttacksInHand":
					return ConditionalValueMethod.AttacksInHand;
				case "AttacksPlayedThisTurn":
					return ConditionalValueMethod.AttacksPlayedThisTurn;
				case "EffectsInDeck":
					return ConditionalValueMethod.EffectsInDeck;
				case "EffectsInHand":
					return ConditionalValueMethod.EffectsInHand;
				case "EffectsPlayedThisTurn":
					return ConditionalValueMethod.EffectsPlayedThisTurn;
				case "CursesInDeck":
					return ConditionalValueMethod.CursesInDeck;
				case "CursesInHand":
					return ConditionalValueMethod.CursesInHand;
				case "DamageDone":
					return ConditionalValueMethod.DamageDone;
				case "DeckSize":
					return ConditionalValueMethod.DeckSize;
				case "HandSize":
					return ConditionalValueMethod.HandSize;
				case "DiscardSize":
					return ConditionalValueMethod.DiscardPileSize;
				case "DrawSize":
					return ConditionalValueMethod.DrawPileSize;
				case "BurnSize":
					return ConditionalValueMethod.DestroyedPileSize;
				case "EnemyCount":
					return ConditionalValueMethod.EnemyCount;
				case "WeaponsInHand":
					return ConditionalValueMethod.WeaponsInHand;
				case "ArmorInHand":
					return ConditionalValueMethod.ArmorInHand;
				case "ArcaneDefense":
					return ConditionalValueMethod.ArcaneDefense;
				case "PhysicalDefense":
					return ConditionalValueMethod.PhysicalDefense;
				case "PlayerArcaneDefense":
					return ConditionalValueMethod.PlayerArcaneDefense;
				case "PlayerPhysicalDefense":
					return ConditionalValueMethod.PlayerPhysicalDefense;
				case "TotalDamage":
					return ConditionalValueMethod.TotalDamage;
				case "HitPoints":
					return ConditionalValueMethod.HitPoints;
				case "Energy":
					return ConditionalValueMethod.Energy;
				default:
					// Unlike CreateParsingException, this message carries neither the card ID nor
					// the component Type.
					throw new Exception("Unknown ResolveConditionalMethod found: " + condition);
			}
		}
		#endregion
	}
}
