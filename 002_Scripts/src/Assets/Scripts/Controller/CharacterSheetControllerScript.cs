/*
 * Drives a Unity character sheet panel: it shows or hides the panel, fills in the name and class
 * text, and paints each equipment slot with a rarity token, an item picture and a tooltip. Start
 * must run before any update, because it loads the vial sprites, builds the placeholder and
 * empty-slot sprite tables and the item sprite cache, and registers this object as tooltip
 * generator for the vial and inventory images. Item tooltips are built eagerly as rich-text
 * strings with style tags. Vial and inventory tooltips are produced on request, chosen by an ID
 * string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using MINELIX.Tragic.Model;
using MINELIX.Tragic.Model.Effect;
using MINELIX.Tragic.Scripts;

namespace MINELIX.Tragic.Controller
{
	public class CharacterSheetControllerScript : MonoBehaviour, ITooltipGenerator
	{
		/// <summary>
		/// Start assigns these IDs to the vial and inventory tooltip elements, and the string-based
		/// tooltip methods compare against them to choose their content.
		/// </summary>
		private static string vialTooltipID = "VIAL_TOOLTIP";
		private static string inventoryTooltipID = "INVENTORY_TOOLTIP";

		public RectTransform characterSheetPanel;
		public RectTransform itemPanelTemplate;
		public RectTransform accessoriesPanel;
		public RectTransform currencyPanel;

		public TextMeshProUGUI characterNameText;
		public TextMeshProUGUI classNameText;

		public Image vialImage;

		public Image inventoryImage;
		public Sprite tokenDefaultSprite;
		public Sprite tokenNormalSprite;
		public Sprite tokenEpicSprite;
		public Sprite tokenLegendarySprite;

		/// <summary>
		/// Filled in Start. UpdateLoadoutUI uses index 0 for zero currency, the last index for 100
		/// or more, and a computed index in between.
		/// </summary>
		private Sprite[] CurrencyVialSprites;

		public Image armorImage;
		public Image weaponImage;
		public Image headImage;
		public Image neckImage;
		public Image waistImage;
		public Image wristImage;
		public Image fingerImage;
		public Image footImage;	

		/// <summary>
		/// Fallback item pictures per slot, used when no picture exists for a specific item ID.
		/// </summary>
		private Dictionary<ItemSlot, Sprite>ItemBaseSprites { get; set; }
		/// <summary>
		/// Token shown on a slot that has nothing equipped.
		/// </summary>
		private Dictionary<ItemSlot, Sprite> SlotBaseSprites { get; set; }
		/// <summary>
		/// Keyed by resource path. Only successful loads are stored, so a missing picture is looked
		/// up again on every call.
		/// </summary>
		private Dictionary<string, Sprite> ItemSpriteCache { get; set; }
		
		public void ShowCharacterSheet()
		{
			this.characterSheetPanel.gameObject.SetActive(true);
		}

		public void HideCharacterSheet()
		{
			this.characterSheetPanel.gameObject.SetActive(false);
		}

		public void UpdateClassInfoUI()
		{
			GameData gameData = GameData.GetInstance();

			this.characterNameText.text = gameData.MainPlayer.Name;
			this.classNameText.text = gameData.MainPlayer.ClassName;
		}

		public void UpdateLoadoutUI()
		{
			GameData gameData = GameData.GetInstance();

			UpdateLoadoutUI(ItemSlot.Armor);
			UpdateLoadoutUI(ItemSlot.Weapon);

			foreach(ItemSlot slot in Item.AccessorySlots)
			{
				UpdateLoadoutUI(slot);
			}

			int currency = gameData.MainPlayer.Currency;
			if(currency == 0)
			{
				this.vialImage.sprite = this.CurrencyVialSprites[0];
			}
			else if(currency >= 100)
			{
				this.vialImage.sprite = this.CurrencyVialSprites[this.CurrencyVialSprites.Length-1];
			}
			else
			{
				// Integer division buckets the currency: 40 gives 40/15 = 2, plus 1, so index 3.
				// Currency 99 gives index 7, so values 1 to 99 use indices 1 to 7.
				this.vialImage.sprite = this.CurrencyVialSprites[(currency / 15) + 1];
			}
		}

		/// <summary>
		/// Expects the slot Image to carry a TooltipElementScript and to have a first child with an
		/// Image that shows the item picture.
		/// </summary>
		private void UpdateLoadoutUI(ItemSlot slot)
		{
			GameData gameData = GameData.GetInstance();

			Image slotImage = GetSlotImage(slot);
			Image itemImage = slotImage.transform.GetChild(0).GetComponent<Image>();
			TooltipElementScript tooltip = slotImage.GetComponent<TooltipElementScript>();

			// A slot that is absent from the dictionary and a slot mapped to null are both shown
			// as empty.
			if(gameData.MainPlayer.Items.ContainsKey(slot) && gameData.MainPlayer.Items[slot] != null)
			{
				Item item = gameData.MainPlayer.Items[slot];
				slotImage.sprite = this.GetItemTokenSprite(item);
				itemImage.sprite = this.GetItemSprite(item);
				itemImage.gameObject.SetActive(true);

				tooltip.Title = this.GenerateTooltipTitle(item);
				tooltip.Message = this.GenerateTooltipMessage(item);
			}
			else
			{
				slotImage.sprite = this.SlotBaseSprites[slot];
				itemImage.gameObject.SetActive(false);

				tooltip.Title = Item.GetSlotName(slot);
				tooltip.Message = "Nothing equipped";
			}
		}

		public string GenerateTooltipTitle(Item item)
		{
			return string.Format("<style=TooltipHeader>{0}</style>", item.Name);
		}

		/// <summary>
		/// Builds the first line from the coloured rarity name, the slot name and the class
		/// restriction. Below it comes the effect description, with ODD/EVEN and effect names
		/// styled, followed by one line per linked effect giving its name and description. Every
		/// linked ID must exist in CharacterEffectPool.
		/// </summary>
		public string GenerateTooltipMessage(Item item)
		{
			GameData gameData = GameData.GetInstance();

			StringBuilder str = new StringBuilder();
			str.Append(this.ColorizeText(PlayerCard.GetRarityName(item.Rarity), this.GetRarityColor(item)));
			str.Append(" - ");
			str.Append(item.GetSlotName());
			str.Append(" (");
			if(item.ClassRestrictions.Count == 0)
			{
				str.Append("All Classes");
			}
			else
			{
				// Only the first restriction is shown, even when the list holds several.
				str.Append(item.ClassRestrictions[0].ToString());
			}
			str.AppendLine(")");

			string effText = item.EffectDescription;
			if(item.HasComponent<Model.Component.EvenOdd>(true))
			{
				effText = effText.Replace("<b>ODD</b>", "<style=EvenOddTitle>ODD</style>");
				effText = effText.Replace("<b>EVEN</b>", "<style=EvenOddTitle>EVEN</style>");
			}

			// Styling is applied before the per-effect lines are appended, so those appended names
			// are not wrapped a second time.
			effText = this.ColorizeEffects(effText, item.LinkedEffects);

			str.Append(effText);

			foreach(CharacterEffectID id in item.LinkedEffects)
			{
				CharacterEffect effect = gameData.CharacterEffectPool[id];
				str.AppendLine();
				str.Append("<style=CharacterEffectTitle>");
				str.Append(effect.Name);
				str.Append("</style>: ");
				str.Append(effect.Description);
			}
		
			return str.ToString();
		}

		/// <summary>
		/// Neither the vial nor the inventory tooltip shows an icon.
		/// </summary>
		public bool HasTooltipIcon(string tooltipID)
		{
			return false;
		}
		
		public Sprite GetTooltipIcon(string tooltipID)
		{
			return null;
		}

		public string GenerateTooltipTitle(string tooltipID)
		{
			if(tooltipID == vialTooltipID)
			{
				GameData gameData = GameData.GetInstance();
				// The title stays "Mysterious Vial" only while currency is zero and no recorded
				// encounter has reached the Completed phase.
				if(gameData.MainPlayer.Currency == 0 && gameData.History.Encounters.Where(e => e.Key.CurrentPhase == EnemyEncounterPhase.Completed).Count() == 0)
				{
					return "<style=TooltipHeader>Mysterious Vial</style>";
				}
				return "<style=TooltipHeader>Soul Essence</style>";
			}
			else if(tooltipID == inventoryTooltipID)
			{
                return "<style=TooltipHeader>You have:</style>";
            }

			return string.Empty;
		}

		/// <summary>
		/// A MaxCurrency above 100 means two vials, and the first fills to 100 before the second.
		/// For example, Currency 130 gives "One vial is 100% full" and then "One vial is 30% full".
		/// </summary>
		public string GenerateTooltipMessage(string tooltipID)
		{
			if(tooltipID == vialTooltipID)
			{
				GameData gameData = GameData.GetInstance();
				if(gameData.MainPlayer.Currency == 0)
				{
					return string.Format("The {0} empty.", gameData.MainPlayer.MaxCurrency > 100 ? "vials are" : "vial is");
				}

				if(gameData.MainPlayer.MaxCurrency > 100)
				{
					if(gameData.MainPlayer.Currency > 100)
					{
						return string.Format("One vial is 100% full.\nOne vial is {0}% full.", gameData.MainPlayer.Currency - 100);
					}
					else if(gameData.MainPlayer.Currency == 100)
					{
						return "One vial is 100% full.\nOne vial is empty.";
					}
					
					return string.Format("One vial is {0}% full.\nOne vial is empty.", gameData.MainPlayer.Currency);
				}

				// With a single vial, the currency value is shown directly as the percentage.
				return string.Format("The vial is {0}% full", gameData.MainPlayer.Currency);				
			}
			else if(tooltipID == inventoryTooltipID)
			{
                StringBuilder str = new StringBuilder();
                GameData gameData = GameData.GetInstance();
                PlayerCharacter player = gameData.MainPlayer;
				// Draws from the game's shared GameRandom instance, so opening this tooltip
				// consumes values from that sequence.
				System.Random rand = gameData.GameRandom;

				if(player.Inventory.Count == 0)
				{
                    string[] emptyStrings = new string[8] { "No towel", "Nothing", "Absolutely nothing", "Nada", "Zilch", "Zip", "Zero", "Jack squat" };

					return emptyStrings[rand.Next(emptyStrings.Length)];
				}
				else
				{
					// Next(10) returns 0 to 9, so this line appears about one time in ten.
					if(rand.Next(10) < 1)
					{
						str.AppendLine("No towel");
					}

					// Inventory maps each item to its count, giving one "count x name" line per
					// item.
					foreach(Item item in player.Inventory.Keys)
					{
						str.Append(player.Inventory[item]);
						str.Append(" x ");
						str.AppendLine(item.Name);
					}

					return str.ToString();
                }
            }

			return string.Empty;
		}

		/// <summary>
		/// Any rarity other than these three falls back to the default token. GetRarityColor throws
		/// in that case instead.
		/// </summary>
		public Sprite GetItemTokenSprite(Item item)
		{
			switch(item.Rarity)
			{
				case Rarity.Normal:
					return this.tokenNormalSprite;
				case Rarity.Epic:
					return this.tokenEpicSprite;
				case Rarity.Legendary:
					return this.tokenLegendarySprite;
			}
			return this.tokenDefaultSprite;
		}

		public Sprite GetItemSprite(Item item)
		{
			// The path takes the form Images/Items/<slot name>/<item ID> and also serves as the
			// cache key.
			string filepath = string.Format("Images/Items/{0}/{1}", Item.GetSlotName(item.Slot), item.ID);
			if(this.ItemSpriteCache.ContainsKey(filepath))
			{
				return this.ItemSpriteCache[filepath];
			}

			var itemSprite = Resources.Load<Sprite>(filepath);

			if(itemSprite == null)
			{
				// This fallback is not cached.
				return this.ItemBaseSprites[item.Slot];
			}

			this.ItemSpriteCache[filepath] = itemSprite;
			return itemSprite;
		}

		/// <summary>
		/// Replace is case-sensitive and changes every occurrence. Hidden effects are left
		/// unstyled. PhysicalDamageOverTime also styles the word "Wound" in addition to its own
		/// name.
		/// </summary>
		private string ColorizeEffects(string source, List<CharacterEffectID> linkedEffects)
		{
			GameData gameData = GameData.GetInstance();

			foreach(CharacterEffectID id in linkedEffects)
			{
				var effect = gameData.CharacterEffectPool[id];
				if(effect.IsHidden)
				{
					continue;
				}

				if(id == CharacterEffectID.PhysicalDamageOverTime)
				{
					source = source.Replace("Wound", "<style=CharacterEffect>Wound</style>");
				}

				source = source.Replace(effect.Name, string.Format("<style=CharacterEffect>{0}</style>", effect.Name));
			}

			return source;
		}

		private string ColorizeText(string source, Color color)
		{
			// ToHtmlStringRGBA yields eight hex digits, RRGGBBAA, which follow the # in the color
			// tag.
			return string.Format("<color=#{0}>{1}</color>", ColorUtility.ToHtmlStringRGBA(color), source);
		}

		/// <summary>
		/// The exception here makes GenerateTooltipMessage fail for any item whose rarity is
		/// outside these three.
		/// </summary>
		private Color GetRarityColor(Item item)
		{
			switch(item.Rarity)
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

		private Sprite GetSlotDefaultSprite(ItemSlot slot)
		{
			return this.SlotBaseSprites[slot];
		}

		/// <summary>
		/// Maps each slot to its inspector-assigned Image, and throws for any slot not listed.
		/// </summary>
		private Image GetSlotImage(ItemSlot slot)
		{
			switch(slot)
			{
				case ItemSlot.Armor:
					return this.armorImage;
				case ItemSlot.Weapon:
					return this.weaponImage;
				case ItemSlot.Head:
					return this.headImage;
				case ItemSlot.Neck:
					return this.neckImage;
				case ItemSlot.Wrist:
					return this.wristImage;
				case ItemSlot.Waist:
					return this.waistImage;
				case ItemSlot.Finger:
					return this.fingerImage;
				case ItemSlot.Foot:
					return this.footImage;
				default:
					throw new Exception("Unknown slot");
			}
		}

		#region Unity_Messages
		// Use this for initialization
		void Start()
		{
			// The folder path is used exactly as spelled.
			this.CurrencyVialSprites = Resources.LoadAll<Sprite>("Images/Vails");

			var vialTooltip = this.vialImage.GetComponent<TooltipElementScript>();
			vialTooltip.ID = vialTooltipID;
			vialTooltip.Generator = this;

			var inventoryTooltip = this.inventoryImage.GetComponent<TooltipElementScript>();
			inventoryTooltip.ID = inventoryTooltipID;
			inventoryTooltip.Generator = this;

			this.ItemSpriteCache = new Dictionary<string, Sprite>();

			this.ItemBaseSprites = new Dictionary<ItemSlot, Sprite>();
			this.ItemBaseSprites[ItemSlot.Armor] = Resources.Load<Sprite>("Images/Items/Armor/BASE_ARMOR");
			// Armor and weapon use fixed paths. Accessories follow the pattern Images/Items/<slot
			// name>/BASE_<SLOT NAME>, with the name uppercased.
			this.ItemBaseSprites[ItemSlot.Weapon] = Resources.Load<Sprite>("Images/Items/Weapon/B_WEAPON_1");
			foreach(ItemSlot slot in Item.AccessorySlots)
			{
				string slotName = Item.GetSlotName(slot);
				this.ItemBaseSprites[slot] = Resources.Load<Sprite>(string.Format("Images/Items/{0}/BASE_{1}", slotName, slotName.ToUpper()));
			}

			this.SlotBaseSprites = new Dictionary<ItemSlot, Sprite>();
			// Empty armor and weapon slots show the default token, while each accessory slot loads
			// its own NO_<SLOT NAME> picture.
			this.SlotBaseSprites[ItemSlot.Armor] = this.tokenDefaultSprite;
			this.SlotBaseSprites[ItemSlot.Weapon] = this.tokenDefaultSprite;
			foreach (ItemSlot slot in Item.AccessorySlots)
			{
				string slotName = Item.GetSlotName(slot);
				this.SlotBaseSprites[slot] = Resources.Load<Sprite>(string.Format("Images/Items/{0}/NO_{1}", slotName, slotName.ToUpper()));
			}
		}
		
		// Update is called once per frame
		void Update()
		{

		}
		#endregion
	}
}
