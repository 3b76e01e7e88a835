/*
 * Reads text commands typed into a debug panel and applies them directly to the shared game state
 * held by the GameData singleton and to the scene controllers reached through the
 * GameControllerScript singleton. Start hooks the input field's end-of-edit event to
 * HandleDebugCommand, which splits the text on spaces and dispatches on the first word to one
 * handler per command. Each handler checks its own argument count, logs and returns on bad input,
 * changes player, encounter or location data, and then asks the matching UI controller to redraw.
 * Several jump and event handlers set the save ID to "TEST" and overwrite the current location, so
 * they replace whatever run was in progress. Update shows or hides the panel on a Left Ctrl + Left
 * Shift press.
 */
namespace MINELIX.Tragic.Controller 
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using UnityEngine;
    using MINELIX.Tragic.Encounter;
    using MINELIX.Tragic.Model;
    using MINELIX.Tragic.Model.Effect;
    using MINELIX.Tragic.Model.Events;
    using UnityEngine.UI;


    /// <summary>
    /// This script will power the behavior of the debug console
    /// </summary>
    public class DebugConsoleControllerScript : MonoBehaviour
    {
        /// <summary>
        /// Set on the frame the show/hide shortcut fires and cleared on the next frame, so two
        /// frames in a row can never both toggle the panel.
        /// </summary>
        private bool isProcessingDebugKeys = false;

        /// <summary>
        /// Public field on a MonoBehaviour, so it is assigned in the Unity inspector; Start
        /// subscribes to its onEndEdit event, and its text is the command that gets parsed.
        /// </summary>
        public InputField consoleInputField;

        /// <summary>
        /// Panel whose active state is the console's visible state; ShowConsole, HideConsole and
        /// the keyboard toggle in Update all act only on this object.
        /// </summary>
        public RectTransform consolePanel;

        /// <summary>
        /// Close button; Start attaches HideConsole to its click event.
        /// </summary>
        public Button hideButton;

        /// <summary>
        /// Named starting points accepted by "JumpTo"; each name typed after JumpTo is matched as
        /// the same literal string in DebugAdvanceGame(string[]) and mapped to the member with that
        /// name.
        /// </summary>
        public enum DebugStartLocation
        {
            StartOfGame,
            Tutorial,
            TutorialEpilogue,
            Chapter1,
            CharacterCreation,
            Dungeon1,
            Dungeon2,
            Dungeon3,
            Encounter,
            FirstPool,
            Finale
        }

        /// <summary>
        /// Process a command given by the user into the Debug Console
        /// </summary>
        /// <param name="command">command text</param>
        public void HandleDebugCommand(string command)
        {
            // RemoveEmptyEntries collapses repeated spaces, so "AddCard   X" becomes ["AddCard",
            // "X"] and handlers can read arguments by fixed index. The full token array, command
            // word included, is passed on, which is why every handler reads its first argument at
            // index 1.
            string[] split_command = command.Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries);

            // Empty or all-space input gives a zero-length array; returning here keeps
            // split_command[0] below from being read out of range.
            if (split_command.Length < 1)
            {
                return;
            }

            // Command words are compared with exact, case-sensitive string matching, so "addcard"
            // goes to the default branch and is only logged.
            switch(split_command[0])
            {
                case "AddCard":
                    AddCard(split_command);
                    break;
                case "JumpTo":
                    DebugAdvanceGame(split_command);
                    break;
                // This command takes no arguments; any extra words are ignored and every enemy's
                // health is set to 1, capped by its maximum.
                case "EnemyHealth1":
                    SetAllEnemyHealth(1);
                    break;
                case "AddItem":
                    AddItem(split_command);
                    break;
                case "SetCurrency":
                    SetCurrency(split_command);
                    break;
                case "ClearItem":
                    ClearItem(split_command);
                    break;
                case "SetHealth":
                    SetHealth(split_command);
                    break;
                case "SetDefense":
                    SetDefense(split_command);
                    break;
                case "SetEnemyDefense":
                    SetEnemyDefense(split_command);
                    break;
                case "StartEvent":
                    StartEvent(split_command);
                    break;
                case "SetEnergy":
                    SetEnergy(split_command);
                    break;
                case "AnimationTest":
                    AnimationTest(split_command);
                    break;
                case "ViewDeck":
                    ViewDeck(split_command);
                    break;
                case "AddEnemy":
                    AddEnemy(split_command);
                    break;
                case "ApplyEffect":
                    ApplyEffect(split_command);
                    break;
                case "Discard":
                    Discard(split_command);
                    break;
                case "Burn":
                    Burn(split_command);
                    break;
                case "StartEncounter":
                    StartEncounter(split_command);
                    break;
                // Two command words share one handler, so either spelling starts a quick story
                // event by its ID.
                case "StartQuickStory":
                case "StartQuickEvent":
                    StartQuickEvent(split_command);
                    break;
                case "SaveGame":
                    SaveGame(split_command);
                    break;
                case "LoadGame":
                    LoadGame(split_command);
                    break;
                // The only command that ignores the token array; it reports how many UI elements
                // lie under the mouse.
                case "MouseRayCheck":
                    MouseRayCheck();
                    break;
                default:
                    Debug.Log("Unknown debug command: " + split_command[0]);
                    break;
            }
        }

        public void ShowConsole()
        {
            this.consolePanel.gameObject.SetActive(true);
        }

        public void HideConsole()
        {
            this.consolePanel.gameObject.SetActive(false);
        }

        public void DebugAdvanceGame(string[] parameters)
        {
            // JumpTo needs at least a location word; with only the command word there is nothing
            // to jump to.
            if (parameters.Length < 2)
            {
                Debug.Log("Debug Command 'JumpTo' failed - no location provided");
                return;
            }

            // Four or more tokens select the numeric form "JumpTo chapter section index". Exactly
            // three tokens, such as "JumpTo 2 3", fall through to the named switch below and are
            // logged as an unknown location "2".
            if (parameters.Length >= 4)
            {
                // Try to parse out three integers, see if we have a specific location
                int.TryParse(parameters[1], out int chapter);
                // A value that fails to parse is left at 0 by TryParse, and 0 falls into the
                // Chapter1 / First defaults of the integer overload. For example "JumpTo x 2 5"
                // goes to Chapter1, Second section, index 5.
                int.TryParse(parameters[2], out int section);
                int.TryParse(parameters[3], out int sectionIndex);

                this.DebugAdvanceGame(chapter, section, sectionIndex);
                return;
            }

            // Named form: the second token has to match a DebugStartLocation member name exactly,
            // case included.
            switch(parameters[1])
            {
                case "StartOfGame":
                    this.DebugAdvanceGame(DebugStartLocation.StartOfGame);
                    break;
                case "Tutorial":
                    this.DebugAdvanceGame(DebugStartLocation.Tutorial);
                    break;
                case "TutorialEpilogue":
                    this.DebugAdvanceGame(DebugStartLocation.TutorialEpilogue);
                    break;
                case "Chapter1":
                    this.DebugAdvanceGame(DebugStartLocation.Chapter1);
                    break;
                case "CharacterCreation":
                    this.DebugAdvanceGame(DebugStartLocation.CharacterCreation);
                    break;
                case "Dungeon1":
                    this.DebugAdvanceGame(DebugStartLocation.Dungeon1);
                    break;
                case "Dungeon2":
                    this.DebugAdvanceGame(DebugStartLocation.Dungeon2);
                    break;
                case "Dungeon3":
                    this.DebugAdvanceGame(DebugStartLocation.Dungeon3);
                    break;
                case "Encounter":
                    this.DebugAdvanceGame(DebugStartLocation.Encounter);
                    break;
                case "FirstPool":
                    this.DebugAdvanceGame(DebugStartLocation.FirstPool);
                    break;
                case "Finale":
                    this.DebugAdvanceGame(DebugStartLocation.Finale);
                    break;
                default:
                    Debug.Log("Debug Command 'JumpTo' failed - unknown location: " + parameters[1]);
                    break;
            }
        }

        public void DebugAdvanceGame(int chapter, int section, int sectionIndex)
        {
            // Only 2 and 3 pick another chapter; every other value, including 0, 1 and negatives,
            // stays Chapter1.
            GameChapter game_chapter = GameChapter.Chapter1;
            if (chapter == 2)
            {
                game_chapter = GameChapter.Chapter2;
            }
            else if(chapter == 3)
            {
                game_chapter = GameChapter.Chapter3;
            }

            // Section 2, 3 and 4 map to Second, Third and FinalBoss; any other number stays First.
            // Example: (2, 4, 0) gives Chapter2 / FinalBoss with index 0.
            DungeonSection dungeon_section = DungeonSection.First;

            if (section == 2)
            {
                dungeon_section = DungeonSection.Second;
            }
            else if(section == 3)
            {
                dungeon_section = DungeonSection.Third;
            }
            else if(section == 4)
            {
                dungeon_section = DungeonSection.FinalBoss;
            }

            GameData game_data = GameData.GetInstance();
            // The save ID is forced to "TEST" so any save made during the jump is written under
            // that ID.
            game_data.ID = "TEST";

            GameLocation location = new GameLocation(game_chapter, dungeon_section);

            // Find the first event at this location I guess? Not ideal, but this debug function is not robust
            if (game_data.EventMap.EventChoices.ContainsKey(location))
            {
                // Takes the first triple listed for this chapter and section. When the map has no
                // entry for the location, CurrentEventTriple keeps whatever value it already had.
                game_data.CurrentEventTriple = game_data.EventMap.EventChoices[location][0];
            }
            // The section index is set after the EventChoices lookup, so the lookup uses the
            // location exactly as it was constructed; the index then travels with the location
            // into the GameLocation overload.
            location.SectionIndex = sectionIndex;

            this.DebugAdvanceGame(location);
        }

        /// <summary>
        /// Start the game directly at the specified location index
        /// </summary>
        /// <param name="location">Location index of where to start</param>
        public void DebugAdvanceGame(GameLocation location)
        {
            {
                // The location is stored in the shared GameData before any controller call below,
                // so the dialog load and StartCurrentEvent run with the requested location already
                // in place.
                GameData game_data = GameData.GetInstance();
                game_data.ID = "TEST";
                game_data.CurrentLocation = location;

                GameControllerScript game_controller = GameControllerScript.GetInstance();
                // A fresh debug character is built before the character sheet is shown, so the
                // sheet and encounter UI draw that character rather than an empty or earlier
                // player.
                CreateDebugCharacter();
                game_controller.characterSheetController.ShowCharacterSheet();
                game_controller.encounterController.ShowEncounterUI();
                game_controller.dialogController.LoadDialogSequenceForCurrentLocation();
                // Starting the event comes last, after the character, UI and dialog sequence are
                // ready.
                game_controller.StartCurrentEvent();
            }
        }

        /// <summary>
        /// This function is not robust and does not handle every possible "current location" value.
        /// It just tries some major ones that should work to skip quickly through the game.
        /// </summary>
        /// <param name="loc">Location to advance to</param>
        public void DebugAdvanceGame(DebugStartLocation loc)
        {
            GameData game_data = GameData.GetInstance();
            game_data.ID = "TEST";
            // Every jump first resets to Chapter1 / First; the dungeon branches below then move on
            // from there through their Start calls.
            game_data.CurrentLocation = new GameLocation(GameChapter.Chapter1, DungeonSection.First);

            GameControllerScript game_controller = GameControllerScript.GetInstance();
            if (loc == DebugStartLocation.StartOfGame)
            {
                // StartOfGame applies only the ID and location reset above and starts nothing
                // else.
                return;
            }
            else if (loc == DebugStartLocation.Tutorial)
            {
                // Tutorial and TutorialEpilogue load the "Prologue" dialog sequence. The epilogue
                // then shows the "TutorialStory_02" entry directly instead of running the
                // tutorial.
                game_controller.dialogController.LoadDialogSequence("Prologue");
                game_controller.tutorialController.StartTutorial();
            }
            else if (loc == DebugStartLocation.TutorialEpilogue)
            {
                game_controller.dialogController.LoadDialogSequence("Prologue");
                game_controller.dialogController.ShowDialogEntry("TutorialStory_02");
            }
            else if (loc == DebugStartLocation.Chapter1)
            {
                game_controller.dialogController.LoadDialogSequence("Chapter1");
                game_controller.dialogController.ShowInitialDialogEntry();
                // These two assignments match the reset a few lines above; the Chapter1 jump only
                // adds the chapter's dialog.
                game_data.CurrentLocation.Chapter = GameChapter.Chapter1;
                game_data.CurrentLocation.Section = DungeonSection.First;
            }
            else if (loc == DebugStartLocation.CharacterCreation)
            {
                // Character creation runs the normal registration flow, so no debug character is
                // made on this path.
                game_controller.StartRegistration();
            }
            else
            {
                // Every location from here on (the dungeons, Encounter, FirstPool and Finale)
                // needs a player, so the debug character and its UI are set up once before the
                // branch-specific start.
                CreateDebugCharacter();
                game_controller.characterSheetController.ShowCharacterSheet();
                game_controller.encounterController.ShowEncounterUI();

                if (loc == DebugStartLocation.Dungeon1)
                {
                    game_controller.StartDungeon1(false);
                }
                else if (loc == DebugStartLocation.Encounter)
                {
                    // Encounter enters Dungeon1 first, then runs the encounter start as a
                    // coroutine on this component so it can span several frames.
                    game_controller.StartDungeon1(false);
                    StartCoroutine(game_controller.StartEncounterForCurrentLocation());
                }
                else if(loc == DebugStartLocation.FirstPool)
                {
                    game_controller.StartDungeon1(false);
                    // The section index is written after StartDungeon1 returns, so the FirstPool
                    // entry is shown with index 3 as the current location.
                    GameData.GetInstance().CurrentLocation.SectionIndex = 3;
                    game_controller.dialogController.ShowDialogEntry("Dungeon_FirstPool");
                }
                else if (loc == DebugStartLocation.Dungeon2)
                {
                    game_controller.StartDungeon2();
                }
                else if (loc == DebugStartLocation.Dungeon3)
                {
                    game_controller.StartDungeon3();
                }
                else if (loc == DebugStartLocation.Finale)
                {
                    // Finale collapses the encounter UI that was just shown, as a coroutine, and
                    // then starts the "Finale" dialog from its first entry.
                    StartCoroutine(game_controller.encounterController.CollapseEncounterUI());
                    game_controller.dialogController.LoadDialogSequence("Finale");
                    game_controller.dialogController.ShowInitialDialogEntry();
                }
            }
        }

        /// <summary>
        /// Start an event based on the four options described in the original game's design.
        /// Useful to test various events without working through the first dungeon.
        /// </summary>
        /// <param name="parameters">StartEvent {Bridge|Maze|Totem|Snake| etc. }</param>
        public void StartEvent(string[] parameters)
        {
            // The second token is the event's icon description, such as "Bridge" or "Totem";
            // without it there is nothing to search for.
            if (parameters.Length < 2)
            {
                Debug.Log("Debug Command StartEvent needs an event ID parameter");
                return;
            }

            // Hack for Cards & Questions. The current event only keeps IconDescription. This maps them back out.
            string eventIconDescription = parameters[1];
            // Descriptions that contain a space cannot be typed as a single token, so "Cards" and
            // "Question" are rewritten to "Pair of Cards" and "Question Mark" before the search.
            if (eventIconDescription == "Cards")
            {
                eventIconDescription = "Pair of Cards";
            }
            else if(eventIconDescription == "Question")
            {
                eventIconDescription = "Question Mark";
            }

            GameData game_data = GameData.GetInstance();
            game_data.ID = "TEST";
            GameControllerScript game_controller = GameControllerScript.GetInstance();

            List<GameEventTriple> triples_list = new List<GameEventTriple>();

            // Linearize the triples list
            foreach (List<GameEventTriple> triples in game_data.EventMap.EventChoices.Values)
            {
                // All triples from every location are merged into one list, in the order the
                // EventChoices values enumerate, so the search below covers the whole event map.
                triples_list.AddRange(triples);
            }

            // Only the first triple whose description matches is used. With no match the method
            // returns quietly, with no log line and no state change other than the "TEST" ID set
            // above.
            GameEventTriple triple = triples_list.FirstOrDefault(t => t.IconDescription == eventIconDescription);
            if(triple == null)
            {
                return;
            }

            // Find some way to populate the CurrentEventTriple, sigh
            GameLocation location = game_data.EventMap.GetLocationForTriple(triple);
            // A new location is built from just the chapter and section of the triple's location;
            // the section index is set by the switch below where an option needs one.
            game_data.CurrentLocation = new GameLocation(location.Chapter, location.Section);
            game_data.CurrentEventTriple = triple;

            // The description decides which of the triple's three options runs and which section
            // index goes with it. Example: "StartEvent Cards" becomes "Pair of Cards", which sets
            // SectionIndex to 2 and starts EventOption3. A description not listed here leaves the
            // location and triple set but starts no event.
            switch(triple.IconDescription)
            {
                case "Arena":
                case "Maze":
                case "Bridge":
                case "Grindstone":
                case "Spider":
                case "Snake":
                case "Mushroom":
                case "Cup":
                case "Question Mark":
                    // These descriptions use the first option, and SectionIndex keeps the value of
                    // the location built above.
                    game_controller.StartEvent(triple.EventOption1);
                    break;
                case "Totem":
                    game_data.CurrentLocation.SectionIndex = 1;
                    game_controller.StartEvent(triple.EventOption2);
                    break;
                case "Scales":
                case "Campfire":
                case "Pair of Cards":
                    game_data.CurrentLocation.SectionIndex = 2;
                    game_controller.StartEvent(triple.EventOption3);
                    break;
                default:
                    break;
            }
        }

        public void MouseRayCheck()
        {
            // Builds a synthetic pointer event at the current mouse position on the active
            // EventSystem, the same kind of data the input module uses for UI hit testing.
            UnityEngine.EventSystems.PointerEventData pointerData = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
            pointerData.pointerId = -1;
            pointerData.position = Input.mousePosition;

            List<UnityEngine.EventSystems.RaycastResult> raycastResults = new List<UnityEngine.EventSystems.RaycastResult>();
            // RaycastAll asks every registered raycaster for hits at that position; only the
            // number of hits is logged, which shows whether something is blocking clicks there.
            UnityEngine.EventSystems.EventSystem.current.RaycastAll(pointerData, raycastResults);

            Debug.Log(raycastResults.Count);
        }

        /// <summary>
        /// Start an encounter by Encounter Pool ID, useful for quick testing.
        /// </summary>
        /// <param name="parameters">Encounter</param>
        /// <returns>None</returns>
        public void StartEncounter(string[] parameters)
        {
            // The second token is the key into GameData.EncounterPool.
            if (parameters.Length < 2)
            {
                Debug.Log("Debug command StartEncounter requires an Encounter ID");
                return;
            }

            GameData game_data = GameData.GetInstance();
            game_data.ID = "TEST";

            var game_controller = GameControllerScript.GetInstance();

            // An unknown key is logged and rejected here, before the encounter is started.
            if (game_data.EncounterPool.ContainsKey(parameters[1]) == false)
            {
                Debug.Log("StartEncounter was unable to find the encounter with ID: " + parameters[1]);
                return;
            }

            // The encounter start is a coroutine and runs on this component, so it continues
            // across frames after this method returns.
            StartCoroutine(game_controller.StartEnemyEncounter(game_data.EncounterPool[parameters[1]]));
        }

        /// <summary>
        /// Start a quick event, useful for debugging quick stories that require specific buttons.
        /// </summary>
        /// <param name="parameters">StartQuickStory {QuickStoryID}</param>
        /// <returns>none</returns>
        public void StartQuickEvent(string[] parameters)
        {
            // The second token is the key into the static QuickStoryEvent.AllQuickStories table.
            if (parameters.Length < 2)
            {
                Debug.Log("Debug command StartQuickEvent requires a Quick Event ID");
                return;
            }

            var game_controller = GameControllerScript.GetInstance();
            if (QuickStoryEvent.AllQuickStories.TryGetValue(parameters[1], out QuickStoryEvent storyEvent) == false)
            {
                Debug.Log("StartQuickEvent was unable to find the quick event with ID: " + parameters[1]);
                return;
            }
            // Unlike StartEvent and StartEncounter, this path changes neither the save ID nor the
            // current location; the story event starts with whatever location is already set.
            game_controller.StartEvent(storyEvent);
        }

        public void AnimationTest(string[] parameters)
        {
            var gameController = GameControllerScript.GetInstance();
            var animController = gameController.animationController;
            var encounterController = gameController.encounterController;

            // With no argument or "1" the encounter UI collapses; "2" expands it; any other value
            // does nothing.
            if (parameters.Length < 2 || parameters[1] == "1")
            {
                StartCoroutine(encounterController.CollapseEncounterUI());
            }
            else if (parameters[1] == "2")
            {
                StartCoroutine(encounterController.ExpandEncounterUI());
            }
        }

        /// <summary>
        /// Set the currency for the current player
        /// </summary>
        /// <param name="parameters">SetCurrency {Value}</param>
        public void SetCurrency(string[] parameters)
        {
            // A missing or non-numeric value is rejected before the player is touched.
            if (parameters.Length < 2 || int.TryParse(parameters[1], out int currency) == false)
            {
                Debug.Log("Debug Command SetCurrency needs to provide a currency parameter");
                return;
            }

            PlayerCharacter player = GameData.GetInstance().MainPlayer;

            // The value is clamped to [0, MaxCurrency]: "SetCurrency -5" stores 0, and
            // "SetCurrency 500" with a MaxCurrency of 200 stores 200.
            currency = Math.Max(currency, 0);
            currency = Math.Min(currency, player.MaxCurrency);
            player.Currency = currency;

            // Currency is shown on the loadout, so that view is the one refreshed.
            GameControllerScript.GetInstance().characterSheetController.UpdateLoadoutUI();
        }

        /// <summary>
        /// Set the hit points of the current player
        /// </summary>
        /// <param name="parameters">SetHealth {Hit Points}</param>
        /// <returns>None</returns>
        public void SetHealth(string[] parameters)
        {
            if (parameters.Length < 2 || int.TryParse(parameters[1], out int hitPoints) == false)
            {
                Debug.Log("Debug Command SetHealth needs to provide a hit points parameter");
                return;
            }

            PlayerCharacter player = GameData.GetInstance().MainPlayer;

            // Clamped to [0, MaxHitPoints] in the same way as currency; with MaxHitPoints 40,
            // "SetHealth 99" stores 40.
            hitPoints = Math.Max(hitPoints, 0);
            hitPoints = Math.Min(hitPoints, player.MaxHitPoints);
            player.HitPoints = hitPoints;

            GameControllerScript.GetInstance().encounterController.UpdatePlayerCharacterUI();
        }

        /// <summary>
        /// Set the defense of the current player
        /// </summary>
        /// <param name="parameters">SetDefense {Amount} [|Physical|Arcane]</param>
        /// <returns>None</returns>
        public void SetDefense(string[] parameters)
        {
            // The amount is not clamped, so any integer parsed here, negative values included, is
            // written as the defense.
            int defenseAmount = 0;
            if (parameters.Length < 2 || int.TryParse(parameters[1], out defenseAmount) == false)
            {
                Debug.Log("Debug Command SetDefense needs to provide a defense amount parameter");
                return;
            }

            // Without a third token both defenses are set. A third token matching "physical" or
            // "arcane", ignoring case, narrows it to that one; any other word still sets both.
            // Example: "SetDefense 5 ARCANE" sets only ArcaneDefense to 5.
            DamageType type = DamageType.Both;
            if (parameters.Length > 2 && string.Equals("physical", parameters[2], StringComparison.OrdinalIgnoreCase))
            {
                type = DamageType.Physical;
            }
            if (parameters.Length > 2 && string.Equals("arcane", parameters[2], StringComparison.OrdinalIgnoreCase))
            {
                type = DamageType.Arcane;
            }

            PlayerCharacter player = GameData.GetInstance().MainPlayer;

            if (type == DamageType.Physical || type == DamageType.Both)
            {
                player.PhysicalDefense = defenseAmount;
            }
            if (type == DamageType.Arcane || type == DamageType.Both)
            {
                player.ArcaneDefense = defenseAmount;
            }

            GameControllerScript.GetInstance().encounterController.UpdatePlayerCharacterUI();
        }

        /// <summary>
        /// Set the defense of the current enemy
        /// </summary>
        /// <param name="parameters">SetEnemyDefense {Amount} [|Physical|Arcane]</param>
        /// <returns>None</returns>
        public void SetEnemyDefense(string[] parameters)
        {
            // Same parsing and damage-type choice as SetDefense; the arguments are checked before
            // the encounter check below.
            int defenseAmount = 0;
            if (parameters.Length < 2 || int.TryParse(parameters[1], out defenseAmount) == false)
            {
                Debug.Log("Debug Command SetEnemyDefense needs to provide a defense amount parameter");
                return;
            }

            DamageType type = DamageType.Both;
            if (parameters.Length > 2 && string.Equals("physical", parameters[2], StringComparison.OrdinalIgnoreCase))
            {
                type = DamageType.Physical;
            }
            if (parameters.Length > 2 && string.Equals("arcane", parameters[2], StringComparison.OrdinalIgnoreCase))
            {
                type = DamageType.Arcane;
            }

            if (GameData.GetInstance().CurrentEnemyEncounter == null)
            {
                Debug.Log("Can't set enemy defense when not in an encounter");
                return;
            }

            // Only the first enemy in the encounter's list is changed, however many there are.
            Enemy enemy = GameData.GetInstance().CurrentEnemyEncounter.Enemies[0];

            if (type == DamageType.Physical || type == DamageType.Both)
            {
                enemy.PhysicalDefense = defenseAmount;
            }
            if (type == DamageType.Arcane || type == DamageType.Both)
            {
                enemy.ArcaneDefense = defenseAmount;
            }

            // UpdateCharactersUI is used here, rather than the player-only refresh used by
            // SetDefense, so the enemy display is redrawn too.
            GameControllerScript.GetInstance().encounterController.UpdateCharactersUI();
        }

        /// <summary>
        /// Set the energy of the current encounter
        /// </summary>
        /// <param name="parameters">SetEnergy {Value}</param>
        public void SetEnergy(string[] parameters)
        {
            // Energy is written exactly as parsed, with no clamp against any maximum.
            if (parameters.Length < 2 || int.TryParse(parameters[1], out int energy) == false)
            {
                Debug.Log("Debug Command SetEnergy needs to provide an energy amount parameter");
                return;
            }

            // Energy belongs to the running encounter, so outside an encounter the command is
            // logged and ignored.
            EnemyEncounter encounter = GameData.GetInstance().CurrentEnemyEncounter;
            if (encounter == null)
            {
                Debug.Log("Can't set energy when not in an encounter");
                return;
            }

            encounter.CurrentEnergy = energy;

            GameControllerScript.GetInstance().encounterController.UpdateDataUI();
        }

        /// <summary>
        /// Add a new enemy. If an ID is passed, add the enemy from enemy pool, otherwise
        /// clone the first enemy in the current enemy encounter.
        /// </summary>
        /// <param name="parameters">Enemy ID optional</param>
        public void AddEnemy(string[] parameters)
        {
            var gameData = GameData.GetInstance();

            // When an ID is given it is checked against the enemy pool before the encounter check,
            // so a bad ID is reported even outside combat.
            if (parameters.Length > 1 && gameData.EnemyPool.ContainsKey(parameters[1]) == false)
            {
                Debug.Log("Unable to find enemy to add: " + parameters[1]);
                return;
            }

            if (gameData.CurrentEnemyEncounter == null)
            {
                Debug.Log("Can't add an enemy when not in an encounter");
                return;
            }

            Enemy newEnemy = null;
            // With no argument the first current enemy is copied through Enemy's copy constructor;
            // with an ID a new instance is made from the pool template. Tokens after the ID are
            // ignored.
            if (parameters.Length == 1)
            {
                newEnemy = new Enemy(gameData.CurrentEnemyEncounter.Enemies[0]);
            }
            else
            {
                newEnemy = gameData.EnemyPool[parameters[1]].CreateFromTemplate();
            }

            gameData.CurrentEnemyEncounter.Enemies.Add(newEnemy);
            // The enemy is added to the encounter data before the UI call, so the UI call runs
            // with the new enemy already in the list.
            GameControllerScript.GetInstance().encounterController.AddNewEnemyCharacterUI();
        }

        /// <summary>
        /// Add an item to the player inventory or equip it if it goes into another slot
        /// </summary>
        /// <param name="parameters">AddItem {ItemID}</param>
        public void AddItem(string[] parameters)
        {
            if (parameters.Length < 2)
            {
                Debug.Log("Debug Command AddItem needs to provide an Item ID parameter");
                return;
            }

            // Quantity comes from an optional third token and defaults to 1; a third token that
            // does not parse also leaves 1.
            int quantity = 1;
            if (parameters.Length >= 3 && int.TryParse(parameters[2], out int count))
            {
                quantity = count;
            }

            GameData game_data = GameData.GetInstance();

            if (game_data.ItemPool.ContainsKey(parameters[1]) == false)
            {
                Debug.Log("No item of the specified ID found: " + parameters[1]);
                return;
            }

            Item itemToAdd = game_data.ItemPool[parameters[1]];
            // Items with the Inventory slot are stacked by quantity. Every other slot is equipped,
            // and the quantity is ignored on that path.
            if (itemToAdd.Slot == ItemSlot.Inventory)
            {
                game_data.MainPlayer.AddToInventory(itemToAdd, quantity);
            }
            else
            {
                game_data.MainPlayer.Equip(itemToAdd);
            }

            GameControllerScript.GetInstance().characterSheetController.UpdateLoadoutUI();
        }

        /// <summary>
        /// Clear an item from a specific slot, or clear an inventory items by the item ID
        /// </summary>
        /// <param name="parameters">Slot or Item to clear</param>
        public void ClearItem(string[] parameters)
        {
            // The argument is either an equipment slot name or an item ID.
            if (parameters.Length < 2)
            {
                Debug.Log("Debug Command ClearItem needs to provide a Slot parameter");
                return;
            }

            GameData game_data = GameData.GetInstance();
            PlayerCharacter player = game_data.MainPlayer;

            // Slot names are matched after lowercasing, so "Neck" and "NECK" both unequip the neck
            // slot.
            switch(parameters[1].ToLowerInvariant())
            {
                case "neck": player.Unequip(ItemSlot.Neck); break;
                case "wrist": player.Unequip(ItemSlot.Wrist); break;
                case "finger": player.Unequip(ItemSlot.Finger); break;
                case "waist": player.Unequip(ItemSlot.Waist); break;
                case "foot": player.Unequip(ItemSlot.Foot); break;
                case "head": player.Unequip(ItemSlot.Head); break;
                default:
                    // Check to see if we're trying to remove an inventory item
                    if (game_data.ItemPool.ContainsKey(parameters[1]))
                    {
                        Item inventoryItem = game_data.ItemPool[parameters[1]];
                        if (inventoryItem.Slot == ItemSlot.Inventory && player.Inventory.ContainsKey(inventoryItem))
                        {
                            // The inventory is keyed by item, so Remove deletes the item's whole
                            // entry, not one unit of it. A non-inventory item or one the player
                            // does not hold is ignored, and the loadout is still refreshed below.
                            player.Inventory.Remove(inventoryItem);
                        }
                    }
                    break;
            }

            GameControllerScript.GetInstance().characterSheetController.UpdateLoadoutUI();
        }

        /// <summary>
        /// Set all the enemies in a current encounter to a specific health value.
        /// Can be used to test how the encounter plays out with a single enemy, etc.
        /// </summary>
        /// <param name="value">Hit Points value</param>
        public void SetAllEnemyHealth(int value)
        {
            // Used by the "EnemyHealth1" command with a value of 1; outside an encounter it
            // returns without touching the UI.
            EnemyEncounter encounter = GameData.GetInstance().CurrentEnemyEncounter;

            if (encounter == null)
            {
                return;
            }

            foreach (Enemy enemy in encounter.Enemies)
            {
                // Each enemy is capped at its own maximum but there is no lower bound, so a value
                // of 1 sets every enemy to 1 and a value of 0 or less is written as given.
                enemy.HitPoints = Math.Min(value, enemy.MaxHitPoints);
            }

            GameControllerScript.GetInstance().encounterController.UpdateCharactersUI();
        }

        /// <summary>
        /// Apply an effect to the player. If an ID for an enemy is passed, apply it to the
        /// enemy instead.
        /// </summary>
        /// <param name="parameters">Effect ID, Quantity, Player or Enemy ID optional</param>
        public void ApplyEffect(string[] parameters)
        {
            // Arguments are: effect ID, optional application count, optional target ("player" or
            // an enemy ID).
            if (parameters.Length < 2)
            {
                Debug.Log("Debug Command ApplyEffect needs to provide an effect ID parameter");
                return;
            }

            GameData game_data = GameData.GetInstance();

            CharacterEffectID effectID = CharacterEffectID.Lookup(parameters[1]);
            // The pool effect is passed through CharacterEffect's constructor, and that result is
            // what gets attached below.
            CharacterEffect effect = new CharacterEffect(game_data.CharacterEffectPool[effectID]);

            if (parameters.Length >= 3)
            {
                // A count that does not parse becomes 0. When no count is given, the value carried
                // over from the pool entry is kept.
                int.TryParse(parameters[2], out int applicationCount);
                effect.ApplicationCount = applicationCount;
            }

            // This is not robust at all, but maybe no one else will care that we can't use the
            // same name for Plus/Minus effects...
            if (parameters.Length <= 3 || (parameters.Length >= 4 && string.Equals(parameters[3], "player", StringComparison.OrdinalIgnoreCase)))
            {
                if (game_data.MainPlayer.Effects.ContainsKey(effectID))
                {
                    // If the target already has this effect, only its ApplicationCount is
                    // overwritten (not added to), so "ApplyEffect id 3" on an effect at 5 leaves
                    // it at 3.
                    game_data.MainPlayer.Effects[effectID].ApplicationCount = effect.ApplicationCount;
                }
                else
                {
                    game_data.MainPlayer.Effects[effectID] = effect;
                }
            }
            else
            {
                if (game_data.CurrentEnemyEncounter == null)
                {
                    Debug.Log("Can't apply an effect to an enemy when not in an encounter");
                    return;
                }

                // The enemy is found by exact ID; when no enemy matches, the first enemy in the
                // encounter receives the effect instead.
                Enemy enemy = game_data.CurrentEnemyEncounter.Enemies.FirstOrDefault(e => e.ID == parameters[3]);
                if (enemy == null)
                {
                    enemy = game_data.CurrentEnemyEncounter.Enemies[0];
                }

                if (enemy.Effects.ContainsKey(effectID))
                {
                    enemy.Effects[effectID].ApplicationCount = effect.ApplicationCount;
                }
                else
                {
                    enemy.Effects[effectID] = effect;
                }
            }

            GameControllerScript.GetInstance().encounterController.UpdateCharactersUI();
        }

        /// <summary>
        /// Discard a specific card from the current encounter, if it's in the player hand
        /// </summary>
        /// <param name="parameters">Discard {Card Name or Card ID}</param>
        public void Discard(string[] parameters)
        {
            // The flag selects the discard path of the shared helper.
            DiscardOrBurn(parameters, isDiscard: true);
        }

        /// <summary>
        /// Burn a  specific card from the current encounter, if it's in the player hand
        /// </summary>
        /// <param name="parameters">Burn {Card Name or Card ID}</param>
        public void Burn(string[] parameters)
        {
            // The flag selects the burn path of the shared helper.
            DiscardOrBurn(parameters, isDiscard: false);
        }

        /// <summary>
        /// Convenience method to avoid duplication between discard and burn
        /// </summary>
        /// <param name="parameters">Discard or burn parameters without the type specified</param>
        /// <param name="isDiscard">Flag that tells if we're discarding or burning</param>
        private void DiscardOrBurn(string[] parameters, bool isDiscard)
        {
            // The label only makes the log messages name the command that was used.
            string discardOrBurn = isDiscard ? "Discard" : "Burn";
            if (parameters.Length < 2)
            {
                Debug.Log($"{discardOrBurn} command requires a card parameter");
                return;
            }

            GameData game_data = GameData.GetInstance();

            if (game_data.CurrentEnemyEncounter == null)
            {
                Debug.Log($"{discardOrBurn} command only works while there is an active encounter");
                return;
            }

            // Only PlayerCard entries in the current hand are searched, and the first whose ID or
            // Name equals the argument exactly is used. A name with spaces cannot match because
            // the command was split on spaces.
            PlayerCard card = game_data.CurrentEnemyEncounter.Hand.Cards.OfType<PlayerCard>().FirstOrDefault(c => c.ID == parameters[1] || c.Name == parameters[1]);

            if (card == null)
            {
                Debug.Log($"Unable to find the card '{parameters[1]}' in the current hand");
                return;
            }

            // A new CombatManager is built over the shared GameData for each call, so the combat
            // logic acts directly on the current encounter. Discards pass triggerOnDiscard: true,
            // so any on-discard behaviour runs just as in play.
            CombatManager combatManager = new CombatManager(game_data);
            if (isDiscard)
            {
                combatManager.DiscardCard(game_data.CurrentEnemyEncounter, card, triggerOnDiscard: true);
            }
            else
            {
                combatManager.BurnCard(game_data.CurrentEnemyEncounter, card);
            }

            GameControllerScript game_controller = GameControllerScript.GetInstance();
            // The hand, characters and data displays are all redrawn because removing a card can
            // change all three.
            game_controller.encounterController.ResetCardHandUI();
            game_controller.encounterController.UpdateCharactersUI();
            game_controller.encounterController.UpdateDataUI();
        }

        /// <summary>
        /// Save the game with an optional overwrite ID
        /// </summary>
        /// <param name="parameters">SaveGame {ID}</param>
        public void SaveGame(string[] parameters)
        {
            GameData gameData = GameData.GetInstance();
            GameControllerScript gameController = GameControllerScript.GetInstance();

            // An ID given here replaces gameData.ID before saving, so this save and later ones use
            // the new ID.
            if (parameters.Length > 1)
            {
                gameData.ID = parameters[1];
            }

            // The message below reports the ID that was current when SaveGame was called.
            gameController.SaveGame(false);
            Debug.Log($"Game saved with ID {gameData.ID}");
        }

        /// <summary>
        /// Load the game, optionally specifying ID
        /// </summary>
        /// <param name="parameters">LoadGame {ID}</param>
        public void LoadGame(string[] parameters)
        {
            GameData gameData = GameData.GetInstance();
            GameControllerScript gameController = GameControllerScript.GetInstance();

            if (parameters.Length > 1)
            {
                // The expected path is the base path, the ID and "_X.json", so ID "TEST" is looked
                // up as "TEST_X.json" under GetFileBasePath(). The file check runs only when an ID
                // is given.
                if (!new FileInfo(string.Format("{0}{1}_X.json", gameController.GetFileBasePath(), parameters[1])).Exists)
                {
                    Debug.Log("Debug Command 'LoadGame' failed - no save with ID " + parameters[1]);
                    return;
                }
                gameData.ID = parameters[1];
                // The ID is written as the latest save ID before loading, so later loads without
                // an argument use it.
                gameController.WriteLatestSaveID(gameData.ID);
            }

            Debug.Log($"Loading game with ID {gameData.ID}");
            // Without an argument the existing gameData.ID is loaded. The load runs as a coroutine
            // on this component.
            StartCoroutine(gameController.LoadGame(false));
        }

        /// <summary>
        /// View a specific deck - draw, discard, burn, or player deck
        /// </summary>
        /// <param name="parameters">ViewDeck {DeckType}</param>
        public void ViewDeck(string[] parameters)
        {
            if (parameters.Length < 2)
            {
                Debug.Log("ViewDeck requires a deck parameter: Draw, Discard, Burn, or Player");
                return;
            }

            GameData game_data = GameData.GetInstance();
            // The deck name is lowercased, so "Draw", "DRAW" and "draw" all work.
            string deckToShow = parameters[1].ToLower();

            // Draw, discard and burn piles exist only inside an encounter; the player deck can be
            // viewed at any time.
            if (game_data.CurrentEnemyEncounter == null && (deckToShow == "draw" || deckToShow == "discard" || deckToShow == "burn"))
            {
                Debug.Log("ViewDeck " + deckToShow + " only works while there is an active encounter");
                return;
            }

            if (deckToShow == "draw")
            {
                StartCoroutine(this.ViewDeck(game_data.CurrentEnemyEncounter.DrawDeck));
            }
            else if (deckToShow == "discard")
            {
                StartCoroutine(this.ViewDeck(game_data.CurrentEnemyEncounter.DiscardDeck));
            }
            else if (deckToShow == "burn")
            {
                // "burn" shows the encounter's DestroyedCards pile, the same pile AddCard fills
                // for the "burn" destination.
                StartCoroutine(this.ViewDeck(game_data.CurrentEnemyEncounter.DestroyedCards));
            }
            else if (deckToShow == "player")
            {
                StartCoroutine(this.ViewDeck(game_data.MainPlayer.PlayerDeck));
            }
            else
            {
                Debug.Log("ViewDeck requires a deck parameter: Draw, Discard, Burn, or Player");
                return;
            }

        }

        /// <summary>
        /// Wraps the deck dialog so the caller can start it with StartCoroutine; it waits until the
        /// ShowDialog coroutine finishes.
        /// </summary>
        private IEnumerator ViewDeck(Deck deck)
        {
            GameControllerScript game_controller = GameControllerScript.GetInstance();
            yield return StartCoroutine(game_controller.deckDisplayController.ShowDialog(deck, "View Deck"));
        }

        private void CreateDebugCharacter()
        {
            GameData gameData = GameData.GetInstance();
            // Goes through the normal class selection handler with the class in
            // debugStartPlayerClass. The name is set only afterwards, so it applies to the
            // MainPlayer that exists once selection has run.
            GameControllerScript.GetInstance().newGameController.HandleClassSelection(this.debugStartPlayerClass);
            gameData.MainPlayer.Name = "Sample The Debugger";
        }

        /// <summary>
        /// Class given to every debug character; it is private and set only by this initializer, so
        /// each debug start uses Mage.
        /// </summary>
        private PlayerClass debugStartPlayerClass = PlayerClass.Mage;

        /// <summary>
        /// Debug command to add a card (to the player deck and the encounter hand).
        /// If no encounter is running, the card is only added to the deck.
        /// </summary>
        /// <param name="parameters">Split Command for AddCard</param>
        private void AddCard(string[] parameters)
        {
            // Arguments are a card ID and an optional destination pile: hand, draw, discard or
            // burn.
            if(parameters.Length < 2)
            {
                Debug.Log("Debug Command 'AddCard' must specifiy a card ID");
                return;
            }

            GameData game_data = GameData.GetInstance();
            if(game_data.PlayerCardPool.ContainsKey(parameters[1]) == false)
            {
                Debug.Log("Debug Command 'AddCard' failed. Unknown Card ID: " + parameters[1]);
                return;
            }

            // Outside an encounter this logs and carries on, because the card is still added to
            // the player deck below.
            if(game_data.CurrentEnemyEncounter == null)
            {
                Debug.Log("Debug Command 'AddCard' only added to the player deck.");
            }

            PlayerCard playerCard = new PlayerCard(new PlayerCard(game_data.PlayerCardPool[parameters[1]]));
            // The deck gets the card on every successful call, before the destination is checked,
            // so an unknown destination still leaves the card in the deck.
            game_data.MainPlayer.AddToDeck(playerCard);

            // The destination defaults to "Hand" and is matched after lowercasing.
            String destination = (parameters.Length > 2 ? parameters[2]: "Hand");

            if(game_data.CurrentEnemyEncounter != null)
            {
                // The encounter gets its own instance made from the deck card's template, separate
                // from the object stored in the deck, and it is placed on top of the chosen pile.
                Card encounterCard = playerCard.CreateFromTemplate();

                switch (destination.ToLower())
                {
                    case "hand":
                        game_data.CurrentEnemyEncounter.Hand.AddTop(encounterCard);
                        break;
                    case "draw":
                        game_data.CurrentEnemyEncounter.DrawDeck.AddTop(encounterCard);
                        break;
                    case "discard":
                        game_data.CurrentEnemyEncounter.DiscardDeck.AddTop(encounterCard);
                        break;
                    case "burn":
                        game_data.CurrentEnemyEncounter.DestroyedCards.AddTop(encounterCard);
                        break;
                    default:
                        Debug.Log("Debug Command 'AddCard' failed. Unknown destination: " + destination);
                        break;
                }

                // The hand and data displays are refreshed even when the destination was not
                // recognised.
                GameControllerScript.GetInstance().encounterController.ResetCardHandUI();
                GameControllerScript.GetInstance().encounterController.UpdateDataUI();
            }

            // Outside an encounter the message names "player deck"; inside one it repeats the
            // destination as typed.
            Debug.Log(String.Format("Debug Command 'AddCard' successful - {0} ({1}) added to {2}", playerCard.Name, playerCard.ID, game_data.CurrentEnemyEncounter == null ? "player deck" : destination));
            


        }

        private void Start()
        {
            // onEndEdit fires when the field stops being edited, so the current text is run as a
            // command on each submit or loss of focus.
            this.consoleInputField.onEndEdit.AddListener(delegate { HandleDebugCommand(consoleInputField.text); });
            this.hideButton.onClick.AddListener(delegate { HideConsole();  });

        }

        /// <summary>
        /// Process Key Presses that jump to debug console
        /// 
        /// Ctrl + Shift is the shortcut at the moment
        /// </summary>
        void Update()
        {
            // GetKey checks that Left Ctrl is held and GetKeyDown catches the frame Left Shift
            // goes down, so the chord works only with Ctrl pressed first. The flag check skips the
            // frame right after a toggle.
            if(!isProcessingDebugKeys && Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.LeftShift))
            {
                this.isProcessingDebugKeys = true;

                // The shortcut flips the panel's current active state, opening it when hidden and
                // closing it when shown.
                if (this.consolePanel.gameObject.activeSelf == false)
                {
                    ShowConsole();
                }
                else
                {
                    HideConsole();
                }
            } 
            else if(isProcessingDebugKeys)
            {
                // Clearing the flag on the following frame lets the next shortcut press be handled
                // again.
                this.isProcessingDebugKeys = false;
            }
        }
    }
}
