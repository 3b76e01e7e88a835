using System.Linq;
using MINELIX.Tragic.Model;

namespace MINELIX.Tragic.IO.Save
{
    /// <summary>
    /// Subset of the <see cref="GameData"/> object used for game saving
    /// </summary>
    public class GameDataSave
    {
        /// <summary>
        /// The ID for this particular playthrough (unique)
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// The number of times we failed the game to set the difficulty level
        /// </summary>
        public int AttemptCount { get; set; }

        /// <summary>
        /// Easy/Card Mode
        /// </summary>
        public GameplayMode Mode { get; set; }

        /// <summary>
        /// The current phase of gameplay, either choosing an event or processing it
        /// </summary>
        public MainGamePhase GamePhase { get; set; }

        /// <summary>
        /// The number of card choices we will receive at the next event
        /// </summary>
        public int CardChoicesCount { get; set; }

        /// <summary>
        /// The number of item choices we will receive at the next event
        /// </summary>
        public int ItemChoicesCount { get; set; }

        /// <summary>
        /// Current chapter and section of the dungeon we are in
        /// </summary>
        public GameLocation CurrentLocation { get; set; }

        /// <summary>
        /// The description of the icons to uniquely identify the event we chose
        /// </summary>
        public string CurrentEventTripleIcon { get; set; }

        /// <summary>
        /// The player character
        /// </summary>
        public PlayerCharacterSave MainPlayer { get; set; }

        /// <summary>
        /// The event choice map, which is updated and progresses with each event
        /// </summary>
        public GameEventMapSave EventMap { get; set; }

        /// <summary>
        /// Our game history for counters and tracking
        /// </summary>
        public GameHistorySave History { get; set; }

        /// <summary>
        /// Default constructor for serialization
        /// </summary>
        public GameDataSave()
        {
        }

        /// <summary>
        /// Create a serialization save object from the original game data
        /// </summary>
        /// <param name="data">The original game data</param>
        public GameDataSave(GameData data)
        {
            ID = data.ID;
            AttemptCount = data.AttemptCount;
            Mode = data.Mode;
            GamePhase = data.GamePhase;
            CurrentLocation = data.CurrentLocation;
            // A missing event triple is saved as string.Empty, so this field is never null in the
            // save.
            CurrentEventTripleIcon = data.CurrentEventTriple == null
                ? string.Empty
                : data.CurrentEventTriple.IconDescription;
            EventMap = new GameEventMapSave(data.EventMap);
            MainPlayer = new PlayerCharacterSave(data.MainPlayer);
            CardChoicesCount = data.CardChoicesCount;
            ItemChoicesCount = data.ItemChoicesCount;
            History = new GameHistorySave(data.History);
        }

        /// <summary>
        /// Create a full game data object from the serialization save
        /// </summary>
        /// <param name="data">Existing game data template with placeholder information</param>
        /// <returns>A full and valid game data object</returns>
        public GameData CreateFromSave(GameData data)
        {
            // The placeholder object passed in is filled in place and returned, not copied.
            data.ID = ID;
            data.AttemptCount = AttemptCount;
            data.Mode = Mode;
            data.GamePhase = GamePhase;
            data.CurrentLocation = CurrentLocation;
            // EventMap and MainPlayer are assigned before History is restored below, so
            // History.CreateFromSave already sees the restored values on data.
            data.EventMap = EventMap.CreateFromSave(data);
            // The cast yields null rather than throwing if the restored character is not a
            // PlayerCharacter.
            data.MainPlayer = MainPlayer.CreateFromSave(data) as PlayerCharacter;
            // The dungeon master is not saved; a new Character is created on every load.
            data.DungeonMaster = new Character {Name = "Kevin"};
            data.CardChoicesCount = CardChoicesCount;
            data.ItemChoicesCount = ItemChoicesCount;

            data.History = History.CreateFromSave(data);
            // The current encounter and event are not saved, so loading always resumes with both
            // cleared.
            data.CurrentEnemyEncounter = null;
            data.CurrentEvent = null;
            // The key uses only chapter and section because the restored map keys are built with
            // SectionIndex 0, not the current index.
            var section = new GameLocation(data.CurrentLocation.Chapter, data.CurrentLocation.Section);
            // With no choices for this location, triples stays null and the ?. below leaves
            // CurrentEventTriple null.
            data.EventMap.EventChoices.TryGetValue(section, out var triples);
            // The triple is found again by its icon description. If none matches,
            // CurrentEventTriple is null.
            data.CurrentEventTriple = triples?.FirstOrDefault(t => t.IconDescription == CurrentEventTripleIcon);

            return data;
        }
    }
}
