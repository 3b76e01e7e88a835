using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;
using MINELIX.Tragic.Model;
using MINELIX.Tragic.Model.Component;
using MINELIX.Tragic.Model.Effect;

namespace MINELIX.Tragic.IO {
    /// <summary>
    /// This class handles IO of the "Config" files stored in /Assets/Resources/Config.
    /// </summary>
    public class ConfigIO {

        /// <summary>
        /// Reads in the character effect configuration text asset and converts it to a CharacterEffectList,
        /// which the caller can use to populate the GameData file during generation.
        /// </summary>
        /// <returns>A List of CharacterEffects</returns>
        public static List<CharacterEffect> ReadCharacterEffectsConfig() {
            List<CharacterEffect> results = new List<CharacterEffect>();
            // Resources.Load returns null when the asset is missing, so a missing file surfaces as
            // a NullReferenceException on .text.
            var configAsset = Resources.Load<TextAsset>("Config/CharacterEffects");
            var json = JsonConvert.DeserializeObject<CharacterEffectListJson>(configAsset.text);
            foreach(var entry in json.Effects) {
                results.Add(entry.ConvertToCharacterEffect());
            }
            return results;
        }


        /// <summary>
        /// Reads in the enemy configuration file and converts it to a list of game enemies
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static List<Enemy> ReadEnemyConfig(GameData data) {
            // Conversion receives GameData, so whatever it reads from data must be populated
            // before this call.
            List<Enemy> results = new List<Enemy>();
            var enemyAsset = Resources.Load<TextAsset>("Config/Enemies");
            var json = JsonConvert.DeserializeObject<EnemyListJson>(enemyAsset.text);
            foreach(var j in json.Enemies) {
                results.Add(j.ConvertToEnemy(data));
            }
            return results;
        }


        /// <summary>
        /// Reads in the card configuration text assets and converts it to a CardList,
        /// which the caller can use to populate the GameData file during generation.
        /// </summary>
        /// <returns>A List of Cards</returns>
        public static List<Card> ReadCardConfig() {

            // First define which card files should be considered valid to load as defaults
            var cardFiles = new List<string>();
            // This order sets the order of the returned list. It also decides which of two
            // duplicates is reported as the earlier one.
            cardFiles.Add("Cards_Tutorial");
            cardFiles.Add("Cards_Shared");
            cardFiles.Add("Cards_Curses");
            cardFiles.Add("Cards_Berserker");
            cardFiles.Add("Cards_Rogue");
            cardFiles.Add("Cards_Mage");

            // Create our results
            List<Card> results = new List<Card>();

            // Make two dictionaries: one to detect against overlapping card names.
            // Another to detect different cards with the same ID
            var cardIDs = new Dictionary<string, CardJson>();
            var cardNames = new Dictionary<string, CardJson>();

            // Grab cards from all defined card files
            foreach (var file in cardFiles) {

                // Attempt to load the config file
                var configAsset = Resources.Load<TextAsset>("Config/Cards/" + file);
                var json = JsonConvert.DeserializeObject<CardListJson>(configAsset.text);

                // Loop through each of the entries and create the real cards
                foreach (var entry in json.Cards) {

                    // If we see a card with the same ID
                    if (cardIDs.ContainsKey(entry.ID))
                        throw new Exception($"The card ID {entry.ID} is duplicated.");

                    // If we see a card with the same name
                    if (cardNames.ContainsKey(entry.Name)) 
                        throw new Exception($"The card Name {entry.Name} is duplicated in {entry.ID} and {cardNames[entry.Name].ID}");

                    // Registered only after a successful conversion. Any conversion error aborts
                    // the whole card load.
                    results.Add(entry.ConvertToCard());
                    cardIDs[entry.ID] = entry;
                    cardNames[entry.Name] = entry;
                }
            } 
            
            return results;

        }


        /// <summary>
        /// Reads in the item configuration text asset and converts it to an ItemList,
        /// which the caller can use to populate the GameData file during generation.
        /// </summary>
        /// <returns>A List of Items</returns>
        public static List<Item> ReadItemConfig() {
            // Create our results
            var results = new List<Item>();

            // First define which item files should be considered valid to load as defaults
            var itemFiles = new List<string>();
            // Items are appended with no ID or name check, so duplicates across files are all
            // kept, in file order.
            itemFiles.Add("Items");
            itemFiles.Add("Items_Berserker");
            itemFiles.Add("Items_Mage");
            itemFiles.Add("Items_Rogue");

            // Attempt to load the config file
            foreach (var file in itemFiles) {
                var configAsset = Resources.Load<TextAsset>("Config/Items/" + file);
                var json = JsonConvert.DeserializeObject<ItemListJson>(configAsset.text);

                // Loop through each of the entries and create the real Items
                foreach (var entry in json.Items) {
                    results.Add(entry.ConvertToItem());
                }
            }

            return results;
        }


        /// <summary>
        /// Reads in the encounter configuration text asset and converts it to a list of game encounters
        /// </summary>
        /// <returns>A List of Encounters</returns>
        public static List<EncounterGroup> ReadEncountersConfig(GameData data) {

            // Create our results
            List<EncounterGroup> results = new List<EncounterGroup>();

            // Attempt to load the config file
            var configAsset = Resources.Load<TextAsset>("Config/Encounters");
            // Each group is converted with data, so the same ordering requirement applies as for
            // enemies.
            var json = JsonConvert.DeserializeObject<EncounterGroupListJson>(configAsset.text);

            // Loop through each of the entries and create the real Encounters
            foreach (var entry in json.Encounters) {
                results.Add(entry.ConvertToEncounterGroup(data));
            }
            return results;
        }
    }
}
