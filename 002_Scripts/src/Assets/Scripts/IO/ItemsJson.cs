using System;
using System.Collections.Generic;
using System.Linq;
using MINELIX.Tragic.Model.Effect;
using MINELIX.Tragic.Model.Component;
using MINELIX.Tragic.Model;

namespace MINELIX.Tragic.IO {
    /// <summary>
    /// Wrapper to deserialize our config files to
    /// </summary>
    public class ItemListJson {
        // Just define what a list should look like
        public List<ItemJson> Items;
    }

    /// <summary>
    /// Holds & defines data to affect game entities
    /// </summary>
    public class ItemJson
    {
        // Public fields
        public string ID;                                       // Internal unique specifier of the item
        public string Name;                                     // User visible name of the item                                 
        public string EffectDescription;                        // A description of the mechanical effect of an item
        public string Slot;                                     // Enum
        public string Trigger;                                  // Enum
        public string Rarity;                                   // Enum
        public string Source;                                   // Name of item this was derived from - optional.
        public List<ComponentJson> Components;                  // The game logic to apply when equipping & unequipping the item
        public List<string> ClassRestrictions;                  // List of classes which this is available to. If Count==0, available to all


        /// <summary>
        /// Lists start empty so an item with no components or restrictions converts without null
        /// checks.
        /// </summary>
        public ItemJson() {
            Components = new List<ComponentJson>();
            ClassRestrictions = new List<string>();
        }

        /// <summary>
        /// No GameData is passed in, but CleanupLinkedEffects reads GameData.GetInstance(). The
        /// effect pool must be loaded before any item is converted.
        /// </summary>
        public Item ConvertToItem()
        {
            Item retval = new Item();

            retval.ID = this.ID;
            retval.Name = this.Name;
            retval.EffectDescription = this.EffectDescription;

            // Slot and Rarity have no fallback. A null or unrecognised string throws with the item
            // ID.
            switch (this.Slot) {
                case "Weapon":
                    retval.Slot = ItemSlot.Weapon;
                    break;
                case "Armor":
                    retval.Slot = ItemSlot.Armor;
                    break;
                case "Neck":
                    retval.Slot = ItemSlot.Neck;
                    break;
                case "Head":
                    retval.Slot = ItemSlot.Head;
                    break;
                case "Waist":
                    retval.Slot = ItemSlot.Waist;
                    break;
                case "Foot":
                    retval.Slot = ItemSlot.Foot;
                    break;
                case "Wrist":
                    retval.Slot = ItemSlot.Wrist;
                    break;
                case "Finger":
                    retval.Slot = ItemSlot.Finger;
                    break;
                case "Inventory":
                    retval.Slot = ItemSlot.Inventory;
                    break;
                default:
                    throw new Exception( String.Format("Unknown item slot '{0}' on item {1}", this.Slot, this.ID) );
            }

            switch (this.Rarity) {
                case "Normal":
                    retval.Rarity = MINELIX.Tragic.Model.Rarity.Normal;
                    break;
                case "Epic":
                    retval.Rarity = MINELIX.Tragic.Model.Rarity.Epic;
                    break;
                case "Legendary":
                    retval.Rarity = MINELIX.Tragic.Model.Rarity.Legendary;
                    break;
                default:
                    throw new Exception( String.Format("Unknown rarity '{0}' on item {1}", this.Rarity, this.ID) );
            }

            
            // Class names are matched case-sensitively. An empty list leaves the item available to
            // all classes.
            foreach (var restriction in ClassRestrictions) {
                if (restriction == "Mage") {
                    retval.ClassRestrictions.Add(PlayerClass.Mage);
                } else if (restriction == "Berserker") {
                    retval.ClassRestrictions.Add(PlayerClass.Berserker);
                } else if (restriction == "Rogue") {
                    retval.ClassRestrictions.Add(PlayerClass.Rogue);
                } else {
                    throw new Exception("Unknown player class: " + restriction);
                }
            }

            // Components must be converted before the linked-effect pass, because that pass reads
            // retval.Components.
            retval.Components.Clear();
            foreach (var c in Components) 
            {
                retval.Components.Add(c.ConvertToComponent());
            }

            // Make sure to collect all linked effects into the item
            retval.LinkedEffects.Clear();
            foreach (ILinkedEffectComponent c in retval.Components.OfType<ILinkedEffectComponent>()) 
            {
                c.AddLinkedEffects(retval.LinkedEffects);
            }
            // Must run after collection: it deduplicates and then pulls in chained effects.
            CleanupLinkedEffects(retval);

            // If this item has a higher-level source type then set that too
            if (!string.IsNullOrEmpty(this.Source)) {
                retval.SourceID = Source;
            }

            return retval;
        }

        // Handles making sure we don't link the same effect multiple times
        // This is based off the idea that every name is unique...
        private void CleanupLinkedEffects(Item item)
        {
            GameData data = GameData.GetInstance();
            // Keeps the first effect for each Name. For example, linked effects [A, B, A] become
            // [A, B].
            item.LinkedEffects = item.LinkedEffects.GroupBy(e => e.Name).Select(y => y.First()).ToList();

            // Make sure to also collect all downstream linked effects
            for (int i = 0; i < item.LinkedEffects.Count; i++) {
                var eff = item.LinkedEffects[i];
                foreach (var chained in data.CharacterEffectPool[eff].LinkedEffects) {
                    if (!item.LinkedEffects.Contains(chained)) {
                        item.LinkedEffects.Add(chained);
                    }
                }
            }
        }
    }
}
