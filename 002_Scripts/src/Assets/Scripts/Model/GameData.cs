/*
 * Holds the state of one game run in a single shared instance: the content pools (cards, effects,
 * enemies, items, encounter groups and encounters), the player, location, phase, event map,
 * history and a random generator. The static constructor creates the first instance and
 * GetInstance returns whichever instance is current. ResetInstance builds a fresh instance but
 * moves the six pools across, so loaded content survives a new run, then clears encounter use,
 * unplaces quick stories and generates a new event map. The lookup helpers read the pools together
 * with MainPlayer's class and equipped items to pick encounter groups, reward offers and the next
 * weapon or armor tier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MINELIX.Tragic.Model.Events;
using MINELIX.Tragic.Model.Effect;

namespace MINELIX.Tragic.Model
{
    public class GameData
    {
        /// <summary>
        /// ResetInstance replaces this reference, so code that kept an earlier result of
        /// GetInstance still points at the previous run's object.
        /// </summary>
        private static GameData Instance;

        public Dictionary<string, PlayerCard> PlayerCardPool { get; private set; }
        public Dictionary<CharacterEffectID, CharacterEffect> CharacterEffectPool { get; private set; }

        public Dictionary<string, Enemy> EnemyPool { get; private set; }
        public Dictionary<string, Item> ItemPool { get; private set; }

        public List<EncounterGroup> EncounterGroups { get; private set; }
        public Dictionary<string, EnemyEncounter> EncounterPool { get; private set; }

        public string ID { get; set; }
        public int AttemptCount { get; set; }

        public GameplayMode Mode { get; set; }

        public MainGamePhase GamePhase { get; set; }

        public GameLocation CurrentLocation { get; set; }
        public GameEventMap EventMap { get; set; }
        public IGameEvent CurrentEvent { get; set; }
        public GameEventTriple CurrentEventTriple { get; set; }

        public PlayerCharacter MainPlayer { get; set; }
        public EnemyEncounter CurrentEnemyEncounter { get; set; }

        public GameHistory History { get; set; }
        public int CardChoicesCount { get; set; }
        public int ItemChoicesCount { get; set; }

        public Character DungeonMaster { get; set; }

        /// <summary>
        /// Built with the parameterless Random constructor, so it has no fixed seed; ResetInstance
        /// passes the new instance's generator to event map generation.
        /// </summary>
        public Random GameRandom { get; private set; }

        /// <summary>
        /// Private, so instances come only from the static constructor and ResetInstance. EventMap
        /// is left null here; in this class only ResetInstance builds a map, so the first instance
        /// has none until a map is assigned or a reset runs. The location starts in the Tutorial
        /// chapter with no section, and the player always starts as a Berserker at 485 of 485 hit
        /// points.
        /// </summary>
        private GameData()
        {
            this.PlayerCardPool = new Dictionary<string, PlayerCard>();
            this.CharacterEffectPool = new Dictionary<CharacterEffectID, CharacterEffect>();

            this.EnemyPool = new Dictionary<string, Enemy>();
            this.ItemPool = new Dictionary<string, Item>();

            this.EncounterGroups = new List<EncounterGroup>();
            this.EncounterPool = new Dictionary<string, EnemyEncounter>();

            this.GamePhase = MainGamePhase.NotStarted;
            this.GameRandom = new Random();
            this.CurrentLocation = new GameLocation();
            this.EventMap = null;
            this.CurrentEventTriple = null;
            this.CurrentEnemyEncounter = null;

            // History tracking.
            this.History = new GameHistory();

            // Number of cards the player chooses after a battle win.
            this.CardChoicesCount = 4;

            // Number of items the player chooses from after a victory.
            this.ItemChoicesCount = 3;

            // Attempt the player is currently on.
            this.AttemptCount = 1;

            this.DungeonMaster = new Character() { Name = "Kevin" }; // A character placeholder used for party effects.

            // Gameplay mode
            this.Mode = GameplayMode.Story;

            // Create the player character.
            this.MainPlayer = new PlayerCharacter(PlayerClass.Berserker)
            {
                Name = "Derrogan The Bold",
                MaxHitPoints = 485,
                HitPoints = 485,
            };
        }

        static GameData()
        {
            GameData.Instance = new GameData();
        }

        public static GameData GetInstance()
        {
            return GameData.Instance;
        }

        /// <summary>
        /// The order matters: the new instance must be stored in Instance before the pools are
        /// copied and cleared, because every later step works through GameData.Instance. The
        /// previous instance is dropped afterwards.
        /// </summary>
        public static void ResetInstance()
        {
            var oldInstance = GameData.Instance;
            GameData.Instance = new GameData();
            // These are reference assignments, so the old and new instances share the same
            // dictionaries and the same pooled objects; the empty pools made by the constructor
            // are discarded. Because pooled encounters keep their state, the use flags are cleared
            // below.
            GameData.Instance.CharacterEffectPool = oldInstance.CharacterEffectPool;
            GameData.Instance.EncounterPool = oldInstance.EncounterPool;
            GameData.Instance.EncounterGroups = oldInstance.EncounterGroups;
            GameData.Instance.EnemyPool = oldInstance.EnemyPool;
            GameData.Instance.ItemPool = oldInstance.ItemPool;
            GameData.Instance.PlayerCardPool = oldInstance.PlayerCardPool;
            // A new run: the shared pools forget the last run's encounters and stories
            foreach (GameChapter chapter in Enum.GetValues(typeof(GameChapter)))
            {
                // Runs for every GameChapter value, Tutorial and Test included, so no chapter
                // keeps encounters marked as used.
                GameData.Instance.ClearEncounterUses(chapter);
            }
            foreach (QuickStoryEvent story in QuickStoryEvent.AllQuickStories.Values)
            {
                story.IsPlaced = false;
            }
            // Uses the generator of the freshly built instance, not the one from the previous run.
            GameData.Instance.EventMap = GameEventMap.GenerateEventMap(GameData.Instance.GameRandom);
        }

        /// <summary>
        /// Tutorial and Test are matched by chapter alone and ignore Section. Any other chapter
        /// matches chapter plus section, and every section other than First, None included, falls
        /// through to the Second group. Example: Chapter 1 with Section None returns Chapter 1's
        /// Second group. First throws when no group matches.
        /// </summary>
        public EncounterGroup GetEncounterGroup(GameLocation location)
        {
            if (location.Chapter == GameChapter.Tutorial)
            {
                return this.EncounterGroups.First(g => (g.Location.Chapter == GameChapter.Tutorial));
            }
            else if (location.Chapter == GameChapter.Test)
            {
                return this.EncounterGroups.First(g => (g.Location.Chapter == GameChapter.Test));
            }
            else if (location.Section == DungeonSection.First)
            {
                return this.EncounterGroups.First(g => (g.Location.Chapter == location.Chapter) && (g.Location.Section == DungeonSection.First));
            }

            return this.EncounterGroups.First(g => (g.Location.Chapter == location.Chapter) && (g.Location.Section == DungeonSection.Second));
        }

        /// <summary>
        /// Lists cards that are elligible for player acquisition.
        /// </summary>
        /// <returns></returns>
        public List<PlayerCard> GetAvailableCardsForPlayer()
        {
            // A card is offered only if its class check passes for the player's class and it
            // belongs to the Standard group; the result is a new list each call.
            return this.PlayerCardPool.Values.Where(c => c.IsAllowedForClass(this.MainPlayer.Class) && (c.Group == CardGroup.Standard)).ToList();
        }

        /// <summary>
        /// Lists accessories that are in the item pool and available to the player.
        /// </summary>
        /// <returns></returns>
        public List<Item> GetAvailableAccessoriesForPlayer()
        {
            // Keeps every slot except armor, weapon and inventory, and only items from the general
            // source that the player's class may use and that the player does not already hold.
            return this.ItemPool.Values.Where(i =>
                ((i.Slot != ItemSlot.Armor)
                && (i.Slot != ItemSlot.Weapon)
                && (i.Slot != ItemSlot.Inventory)
                && (i.IsGeneralSource)
                && (i.IsElligibleForClass(this.MainPlayer.Class))
                && (!this.MainPlayer.HasItem(i)))).ToList();
        }

        /// <summary>
        /// Upgrades step one tier within the same letter prefix, for example a tier 1 weapon
        /// returns its tier 2 entry. A tier 3 weapon or any other ID reaches the throw, and a
        /// missing pool key throws from the dictionary indexer.
        /// </summary>
        public Item GetWeaponUpgradeForPlayer()
        {
            if (this.MainPlayer.Items[ItemSlot.Weapon].ID == "B_WEAPON_1")
            {
                return this.ItemPool["B_WEAPON_2"];
            }

            if (this.MainPlayer.Items[ItemSlot.Weapon].ID == "B_WEAPON_2")
            {
                return this.ItemPool["B_WEAPON_3"];
            }

            if (this.MainPlayer.Items[ItemSlot.Weapon].ID == "M_WEAPON_1")
            {
                return this.ItemPool["M_WEAPON_2"];
            }

            if (this.MainPlayer.Items[ItemSlot.Weapon].ID == "M_WEAPON_2")
            {
                return this.ItemPool["M_WEAPON_3"];
            }

            if (this.MainPlayer.Items[ItemSlot.Weapon].ID == "R_WEAPON_1")
            {
                return this.ItemPool["R_WEAPON_2"];
            }

            if (this.MainPlayer.Items[ItemSlot.Weapon].ID == "R_WEAPON_2")
            {
                return this.ItemPool["R_WEAPON_3"];
            }

            throw new Exception("Unable to upgrade current weapon");
        }

        public Item GetArmorUpgradeForPlayer()
        {
            // The shared base armor is the only entry point that depends on class; from tier 2 the
            // armor ID already names its class, so later steps ignore MainPlayer.Class.
            if (this.MainPlayer.Items[ItemSlot.Armor].ID == "BASE_ARMOR")
            {
                switch (this.MainPlayer.Class)
                {
                    case PlayerClass.Berserker:
                        return this.ItemPool["B_ARMOR_2"];
                    case PlayerClass.Mage:
                        return this.ItemPool["M_ARMOR_2"];
                    case PlayerClass.Rogue:
                        return this.ItemPool["R_ARMOR_2"];
                    default:
                        throw new Exception("Unknown player class");
                }
            }

            if (this.MainPlayer.Items[ItemSlot.Armor].ID == "B_ARMOR_2")
            {
                return this.ItemPool["B_ARMOR_3"];
            }

            if (this.MainPlayer.Items[ItemSlot.Armor].ID == "M_ARMOR_2")
            {
                return this.ItemPool["M_ARMOR_3"];
            }

            if (this.MainPlayer.Items[ItemSlot.Armor].ID == "R_ARMOR_2")
            {
                return this.ItemPool["R_ARMOR_3"];
            }

            throw new Exception("Unable to upgrade current armor");
        }

        /// <summary>
        /// Clears uses of encounters for a given chapter.
        /// </summary>
        /// <param name="chapter">Chapter to clear uses.</param>
        public void ClearEncounterUses(GameChapter chapter)
        {
            // Resets both the used flag and the phase, so an encounter can be drawn and started
            // again as if new. It changes the pooled objects in place, and these are shared across
            // resets.
            foreach (var group in this.EncounterGroups.Where(g => (g.Location.Chapter == chapter)))
            {
                foreach (var enemyEncounter in group.EnemyEncounters.Values)
                {
                    enemyEncounter.IsUsed = false;
                    enemyEncounter.CurrentPhase = EnemyEncounterPhase.NotStarted;
                }
            }
        }
    }
}
