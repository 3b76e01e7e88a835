/*
 * Models one item: identity, slot, rarity, class restrictions and a list of components that carry
 * its behavior. Rarity selects a fixed buy price from a static table and the sell price is half of
 * it. Availability combines source, duplicate and class checks against a player. The effect text
 * is either a stored string or is built from components that implement IEffectDescriptionModifier,
 * each prefixed by the sentence from GetComponentTriggerText. Equality and hashing use ID alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MINELIX.Tragic.Model.Component;
using MINELIX.Tragic.Model.Effect;

namespace MINELIX.Tragic.Model
{
    public class Item
    {
        /// <summary>
        /// Items whose SourceID differs from this value are treated as unavailable by
        /// IsAvailableForPlayer and by the game's accessory offer.
        /// </summary>
        public static string GeneralSourceID = "General";
        public static ItemSlot[] AccessorySlots = new ItemSlot[] {
            ItemSlot.Head,
            ItemSlot.Neck,
            ItemSlot.Waist,
            ItemSlot.Wrist,
            ItemSlot.Finger,
            ItemSlot.Foot
        };

        /// <summary>
        /// Holds only Normal, Epic and Legendary, so MarketBuyPrice throws for any other rarity
        /// value.
        /// </summary>
        private static Dictionary<Rarity, int> MarketPrice { get; set; }

        static Item()
        {
            MarketPrice = new Dictionary<Rarity, int>();
            MarketPrice[MINELIX.Tragic.Model.Rarity.Normal] = 40;
            MarketPrice[MINELIX.Tragic.Model.Rarity.Epic] = 50;
            MarketPrice[MINELIX.Tragic.Model.Rarity.Legendary] = 60;
        }

        public string ID { get; set; }
        public string Name { get; set; }
        private string effectDescription;
        /// <summary>
        /// A stored non-empty text wins; with null or empty text, the description is rebuilt from
        /// the components on every read.
        /// </summary>
        public string EffectDescription
        {
            get
            {
                if (!string.IsNullOrEmpty(this.effectDescription))
                {
                    return this.effectDescription;
                }

                return this.GenerateEffectDescription();
            }
            set
            {
                this.effectDescription = value;
            }
        }
        public string SourceID { get; set; }
        public ItemSlot Slot { get; set; }
        public List<IComponent> Components { get; set; }
        public List<PlayerClass> ClassRestrictions { get; set; }
        public Rarity Rarity { get; set; }

        public List<CharacterEffectID> LinkedEffects { get; set; }

        public int MarketBuyPrice
        {
            get
            {
                return Item.MarketPrice[this.Rarity];
            }
        }

        public int MarketSellPrice
        {
            get
            {
                // Integer division, so Normal sells for 20 and Epic for 25, and an odd price would
                // round down.
                return this.MarketBuyPrice / 2;
            }
        }

        public bool IsGeneralSource
        {
            get
            {
                return this.SourceID == Item.GeneralSourceID;
            }
        }

        public Item()
        {
            this.SourceID = Item.GeneralSourceID;
            this.Components = new List<IComponent>();
            this.ClassRestrictions = new List<PlayerClass>();
            this.LinkedEffects = new List<CharacterEffectID>();
        }

        public static string GetSlotName(ItemSlot slot)
        {
            switch (slot)
            {
                case ItemSlot.Armor:
                    return "Armor";
                case ItemSlot.Finger:
                    return "Finger";
                case ItemSlot.Foot:
                    return "Foot";
                case ItemSlot.Head:
                    return "Head";
                case ItemSlot.Inventory:
                    return "Inventory";
                case ItemSlot.Neck:
                    return "Neck";
                case ItemSlot.Waist:
                    return "Waist";
                case ItemSlot.Weapon:
                    return "Weapon";
                case ItemSlot.Wrist:
                    return "Wrist";
            }

            throw new Exception("Unknown item slot");
        }

        /// <summary>
        /// Returns the sentence opening for the component's trigger. Use returns an empty string,
        /// which makes GenerateEffectDescription append the description without a prefix; a trigger
        /// not listed throws.
        /// </summary>
        public static string GetComponentTriggerText(IUseableComponent useable)
        {
            switch(useable.Trigger)
            {
                case ComponentTrigger.CardDestroyed:
                    return "When a card is burned";
                case ComponentTrigger.CardDestroyedCurse:
                    return "When a Curse card is burned";
                case ComponentTrigger.CardDiscarded:
                    return "When a card is discarded";
                case ComponentTrigger.CardDraw:
                    return "When a card is drawn";
                case ComponentTrigger.CardDrawCurse:
                    return "When a Curse card is drawn";
                case ComponentTrigger.CardPlay:
                    return "When a card is played";
                case ComponentTrigger.CardPlayAttack:
                    return "When an Attack card is played";
                case ComponentTrigger.CardPlayCurse:
                    return "When a Curse card is played";
                case ComponentTrigger.CardPlayEffect:
                    return "When an Effect card is played";
                case ComponentTrigger.DamageCaused:
                    return "When you deal undefended damage";
                case ComponentTrigger.DamageCausedArcane:
                    return "When you deal undefended arcane damage";
                case ComponentTrigger.DamageCausedPhysical:
                    return "When you deal undefended physical damage";
                case ComponentTrigger.DamageTaken:
                    return "When you take undefended damage";
                case ComponentTrigger.DamageTakenArcane:
                    return "When you take undefended arcane damage";
                case ComponentTrigger.DamageTakenPhysical:
                    return "When you take undefended physical damage";
                case ComponentTrigger.DeckAddition:
                    return "When a card is added to your deck";
                case ComponentTrigger.DeckAdditionAttack:
                    return "When an Attack card is added to your deck";
                case ComponentTrigger.DeckAdditionCurse:
                    return "When a Curse card is added to your deck";
                case ComponentTrigger.DeckAdditionEffect:
                    return "When an Effect card is added to your deck";
                case ComponentTrigger.DefenseGain:
                    return "When you gain defense";
                case ComponentTrigger.DefenseGainArcane:
                    return "When you gain arcane defense";
                case ComponentTrigger.DefenseGainPhysical:
                    return "When you gain physical defense";
                case ComponentTrigger.EndOfMatch:
                    return "At the end of combat";
                case ComponentTrigger.EndOfTurn:
                    return "At the end of your turn";
                case ComponentTrigger.EnemyDeath:
                    return "When an enemy dies";
                case ComponentTrigger.EnemyDebuff:
                    return "When an effect is applied to an enemy";
                case ComponentTrigger.EnemyDebuffWound:
                    return "When an enemy gains Wound";
                case ComponentTrigger.Obtain:
                    return "When obtained";
                case ComponentTrigger.StartOfMatch:
                    return "At the start of combat";
                case ComponentTrigger.StartOfTurn:
                    return "At the start of your turn";
                case ComponentTrigger.Use:
                    return string.Empty;
            }

            throw new Exception("Unknown ComponentTrigger");
        }

        public bool IsElligibleForClass(PlayerClass playerClass)
        {
            // An empty restriction list means every class may use the item.
            return (this.ClassRestrictions.Count == 0) || this.ClassRestrictions.Contains(playerClass);
        }

        public string GetSlotName()
        {
            return Item.GetSlotName(this.Slot);
        }

        /// <summary>
        /// Checks in order: a null player is never eligible, then the source, then whether the
        /// player already holds an equal item, which goes by ID, then class.
        /// </summary>
        public bool IsAvailableForPlayer(PlayerCharacter player)
        {
            if (player == null)
            {
                return false;
            }

            // Ignore archived items.
            if (this.SourceID != GeneralSourceID)
            {
                return false;
            }

            // Ignore duplicate items.
            if (player.HasItem(this))
            {
                return false;
            }

            return this.IsElligibleForClass(player.Class);
        }

        /// <summary>
        /// Without deepSearch only direct components count. With it, every IComponentParent is
        /// asked to search its own children first, and then the direct components are checked.
        /// </summary>
        public bool HasComponent<T>(bool deepSearch)
            where T : IComponent
        {
            if (!deepSearch)
            {
                return this.Components.Count(c => c is T) > 0;
            }

            foreach (var comp in this.Components.OfType<IComponentParent>())
            {
                if (comp.HasComponent<T>(true))
                {
                    return true;
                }
            }

            return this.Components.Count(c => c is T) > 0;
        }

        /// <summary>
        /// Joins one sentence per describing component with ". " and ends with a single '.' only if
        /// at least one was written; with none it returns an empty string. Example: a StartOfTurn
        /// component described as "Gain 5 defense" followed by a Use component described as "Draw a
        /// card" gives "At the start of your turn gain 5 defense. Draw a card."
        /// </summary>
        public string GenerateEffectDescription()
        {
            var effectDesc = new StringBuilder();
            int count = 0;
            foreach (var comp in this.Components.OfType<IEffectDescriptionModifier>())
            {
                if (count > 0)
                {
                    effectDesc.Append(". ");
                }

                var descMod = comp.ModifyEffectDescription(null);
                var useable = comp as IUseableComponent;
                var useableTrigger = string.Empty;
                if (useable != null)
                {
                    useableTrigger = Item.GetComponentTriggerText(useable);
                }

                if (!string.IsNullOrEmpty(useableTrigger))
                {
                    effectDesc.Append(useableTrigger);
                    effectDesc.Append(' ');
                    // Lowercases the description's first character so it reads on from the trigger
                    // sentence.
                    effectDesc.Append(char.ToLowerInvariant(descMod[0]));
                    effectDesc.Append(descMod.Substring(1));
                }
                else
                {
                    effectDesc.Append(descMod);
                }
                count++;
            }

            if (count > 0)
            {
                effectDesc.Append('.');
            }

            return effectDesc.ToString();
        }

        /// <summary>
        /// Only ID is compared, so two items with the same ID count as equal even if their other
        /// fields differ; GetHashCode matches this.
        /// </summary>
        public override bool Equals(object obj)
        {
            var compare = obj as Item;
            if (compare == null)
            {
                return false;
            }

            return this.ID.Equals(compare.ID);
        }

        public override int GetHashCode()
        {
            return this.ID.GetHashCode();
        }

        public override string ToString()
        {
            return $"{this.Name} ({this.ID})";
        }
    }
}
