/*
 * Runs a text-driven maze as a story event. A fixed 6 by 6 grid of walls is built once in the
 * static constructor and shared by every instance, while each instance places its own random
 * events, tracks the player's cell and facing, and picks an accessory reward. StartEvent comes
 * first: it picks the accessory and returns the opening dialog with the entry cell's exits. Each
 * later choice returns through HandleDialogChoiceMade as a link ID. MazeMove_ links set Facing and
 * step through HandleMazeMove, which fires whatever event sits on the new cell; other links
 * examine or take items, redescribe the spot or leave at the exit. AddLocationDescription writes
 * the wall text and builds the move choices from the current cell's walls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MINELIX.Tragic.Model.Events
{
    /// <summary>
    /// Event class for the maze event.
    /// </summary>
    public class MazeEvent : IEventWithEncounters
    {
        #region IStoryEvent Implementation
        /// <summary>
        /// This event ID.
        /// </summary>
        public string ID { get { return "MAZE"; } set { } }

        /// <summary>
        /// Title of the event.
        /// </summary>
        public string Title { get { return "Maze"; } set { } }
        #endregion

        #region Maze Specific Members
        /// <summary>
        /// Dictionary containing maze bonus events.
        /// </summary>
        private Dictionary<Point, MazeEventType> MazeEvents;

        /// <summary>
        /// Holds the size of the maze.
        /// </summary>
        private static int MazeDim { get; set; }

        /// <summary>
        /// Array containing the maze west walls.
        /// </summary>
        private static bool[,] WestWalls { get; set; }

        /// <summary>
        /// Holds the maze north walls.
        /// </summary>
        private static bool[,] NorthWalls { get; set; }

        /// <summary>
        /// List of special points int he maze.
        /// </summary>
        private static List<Point> PointsOfInterest { get; set; }

        /// <summary>
        /// Gets the maze entry point.
        /// </summary>
        private static Point EntryPoint { get; set; }

        /// <summary>
        /// Gets the maze exit point.
        /// </summary>
        private static Point ExitPoint { get; set; }

        /// <summary>
        /// Gets or sets the character's current location.
        /// </summary>
        private Point CurrentLocation { get; set; }

        /// <summary>
        /// Gets the player's current direction.
        /// </summary>
        private CardinalDirection Facing { get; set; }

        /// <summary>
        /// Gets or sets the accessory reward.
        /// </summary>
        private Item Accessory { get; set; }

        /// <summary>
        /// Gets or sets whether the repellent has been examined or not.
        /// </summary>
        private bool IsRepellentExamined { get; set; }

        /// <summary>
        /// Performs one time static initialization.
        /// </summary>
        static MazeEvent()
        {
            // Builds the wall arrays, entry, exit and points of interest once, before any instance
            // is used; every MazeEvent reads this same layout, so a change here affects all mazes.
            InitMaze();
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public MazeEvent()
        {
            // Each instance gets its own event dictionary, so taking an item or triggering a
            // one-shot event in one maze run leaves the placement of the next run untouched.
            MazeEvents = new Dictionary<Point, MazeEventType>();
            // Depends on PointsOfInterest from the static constructor; places nine events on nine
            // of its ten points, chosen at random.
            InitMazeEvents();
            // Copies EntryPoint into a new Point because HandleMazeMove changes X and Y of
            // CurrentLocation in place; sharing the static object would shift the entry for every
            // later maze. Those in-place edits through a property compile only because Point is a
            // class, not a struct.
            CurrentLocation = new Point(EntryPoint);
            // The player starts facing north; at the entry (3,5) the north side and the outer
            // south side are walled, so the first description offers exits to the left and to the
            // right.
            Facing = CardinalDirection.North;
        }

        /// <summary>
        /// Call to initialize and get the first result of the event.
        /// </summary>
        /// <returns>A dialog object for the first outcome of the event.</returns>
        public GameEventResult StartEvent()
        {
            // The accessory has to be chosen before any move, because HandleMazeMove reads
            // Accessory on reaching the accessory cell; if none is found it stays null and that
            // cell behaves as empty.
            PickAccessory();

            // The opening text is set first so that AddLocationDescription starts its wall
            // description on a new line after it and adds the first move choices.
            DialogEntry resultDialog = CreateStartDialog();
            AddLocationDescription(resultDialog);
            return new GameEventResult(false, resultDialog);
        }

        /// <summary>
        /// Handles a won encounter inside the maze.
        /// </summary>
        /// <returns>The result holding the victory dialog.</returns>
        public GameEventResult HandleEncounterWin()
        {
            // The essence amount in the victory text comes from the rewards recorded for the
            // current encounter in the shared game history.
            var rewards = GameData.GetInstance().History.CurrentEncounterHistory.Rewards;
            // A dialog for results
            DialogEntry winEntry = new DialogEntry("Encounter_Win")
            {
                ClearScreen = true,
                Speaker = DialogSpeaker.SisterInGame,
                Text = String.Format("As you once again emerge victorious, your foes dissipate into a hazy smoke and {0} soul essence is added to your vial.", rewards.CurrencyAwarded)
            };
            // The only choice is Maze_Look, which redescribes the current cell; the fight does not
            // change CurrentLocation or Facing, so the player resumes where they were.
            winEntry.AddChoice("Maze_Look", "Regain your bearings");

            // return the result
            return new GameEventResult(false, winEntry);
        }

        /// <summary>
        /// Call after the player makes a choice in the reult dialog to get the next dialog.
        /// </summary>
        /// <param name="linkID">The link ID of the option selected by the player.</param>
        /// <param name="responseEntry">The dialog entry to stage for the prompt, if the returned dialog doesn't have choices built it.</param>
        /// <returns>A dialog entry about the outcome of the choice.</returns>
        public GameEventResult HandleDialogChoiceMade(string linkID, DialogEntry responseEntry)
        {
            // Every branch below fills this one entry with text and choices and returns result;
            // only an unknown link returns a different entry.
            DialogEntry resultEntry = new DialogEntry("Maze_Response")
            {
                ClearScreen = true,
                Speaker = DialogSpeaker.SisterInGame
            };
            GameEventResult result = new GameEventResult(false, resultEntry);

            // Move links are 'MazeMove_' followed by a name from GetDirectionName, e.g.
            // 'MazeMove_West'; the remainder is parsed back into a compass direction.
            if(linkID.StartsWith("MazeMove_"))
            {
                // The direction of the move becomes the new facing, so the next description treats
                // the way just walked as forward and the previous cell as behind. An unknown
                // suffix makes ParseDirection throw ArgumentException before anything moves.
                Facing = ParseDirection(linkID.Substring("MazeMove_".Length));
                // HandleMazeMove writes into result, possibly setting encounter, health or
                // character sheet flags, so the same result object is returned.
                HandleMazeMove(result);
                return result;
            }
            // Marks the can as examined so that coming back to this cell later offers to take it
            // directly instead of examining it again; the repellent event stays in MazeEvents
            // until taken.
            if(linkID == "Maze_ExamineCan")
            {
                IsRepellentExamined = true;
                resultEntry.Text = "\"You hold the can up to get a better look. Across the front in large letters is spelled out 'Grue Repellent'.\"";
                resultEntry.AddChoice("Maze_TakeCan", "Take the can");
                resultEntry.AddChoice("Maze_AskGrue", "What's a Grue?");
                resultEntry.AddChoice("Maze_Look", "Put the can back");
                return result;
            }
            // The message is built before Equip so it can still name the item currently in the
            // slot that is about to be replaced.
            if(linkID == "Maze_TakeAccessory")
            {
                var data = GameData.GetInstance();
                PlayerCharacter player = data.MainPlayer;
                if (player.Items.ContainsKey(Accessory.Slot))
                {
                    resultEntry.Text = String.Format("You pick up the {0} and equip it, replacing your {1}.", Accessory.Name, player.Items[Accessory.Slot].Name);
                }
                else
                {
                    resultEntry.Text = String.Format("You pick up the {0} and equip it.", Accessory.Name);
                }
                player.Equip(Accessory);
                // Removing the event ends the accessory on this cell; until then, walking away and
                // back shows it again, since HandleMazeMove never removes Accessory or Repellent
                // events.
                MazeEvents.Remove(CurrentLocation);
                // Equipment changed, so the result asks for the character sheet to be refreshed.
                result.IsCharacterSheetUpdateRequired = true;
                resultEntry.AddChoice("Maze_Look", "Return your attention to the maze");
                return result;
            }
            // Reached from the examine dialog; shows text only and offers to take or leave the
            // can, changing no state.
            if(linkID == "Maze_AskGrue")
            {
                resultEntry.Text = "\"The grue is a sinister, lurking presence in the dark places of the earth. Its favorite diet is adventurers, but its insatiable appetite is tempered by its fear of the light. No grue has ever been see by the light of day, and few have survived its fearsome jaws to tell that tale.\"\n\"Not sure how I know that.\"";
                resultEntry.AddChoice("Maze_TakeCan", "Take the can");
                resultEntry.AddChoice("Maze_Look", "Put the can back");
                return result;
            }
            // Adds one I_GRUE_REPELLENT from the shared item pool to the inventory, then removes
            // the event so the can no longer appears on this cell.
            if(linkID == "Maze_TakeCan")
            {
                resultEntry.Text = "\"You can never be too cautious when it comes to a Grue. You take the Grue Repellent and add it to your inventory.\"";
                resultEntry.AddChoice("Maze_Look", "Return your attention to the maze");
                GameData data = GameData.GetInstance();
                data.MainPlayer.AddToInventory(data.ItemPool["I_GRUE_REPELLENT"], 1);
                MazeEvents.Remove(CurrentLocation);
                return result;
            }
            // Redescribes the current cell with the same facing and no movement; this is how the
            // player resumes after a fight or after taking an item.
            if(linkID == "Maze_Look")
            {
                resultEntry.Text = "\"The light is dim and you can only see a few steps away from your current position.\"";
                AddLocationDescription(resultEntry);
                return result;
            }
            // Offered only on the exit cell; IsGameAdvance marks the maze as finished, and the
            // entry goes back with no text or choices.
            if(linkID == "Maze_Exit")
            {
                result.IsGameAdvance = true;
                return result;
            }
            // Any other link ID returns the caller's staged responseEntry instead of the maze
            // entry built above.
            return new GameEventResult(false, responseEntry);
        }

        /// <summary>
        /// Handles the player moving inside the maze.
        /// </summary>
        /// <param name="result">A reference to the game event result structure.</param>
        private void HandleMazeMove(GameEventResult result)
        {
            // Text and choices are written to result.Entry. The step itself checks no walls: it
            // relies on the move link having come from AddLocationDescription, which offers only
            // open sides.
            DialogEntry entry = result.Entry;
            // move the player
            switch (Facing)
            {
                // Y grows toward the south, so north subtracts 1 from Y and west subtracts 1 from
                // X, matching HasSouthWall and HasEastWall, which look at the next higher index.
                case CardinalDirection.North:
                    CurrentLocation.Y -= 1;
                    break;
                case CardinalDirection.South:
                    CurrentLocation.Y += 1;
                    break;
                case CardinalDirection.West:
                    CurrentLocation.X -= 1;
                    break;
                case CardinalDirection.East:
                    CurrentLocation.X += 1;
                    break;
            }

            // check for exit
            if (CurrentLocation.X == ExitPoint.X && CurrentLocation.Y == ExitPoint.Y)
            {
                // The exit test comes before the event lookup and returns early. At (5,2) the west
                // wall, the south side (north wall of (5,3)) and the outer east wall are all set,
                // so the player can only arrive moving south from (5,1); that is why Go back links
                // to North. The two choices are built by hand instead of through
                // AddLocationDescription.
                entry.Text = "\"You move along the dimply lit passageway a few feet and stop again to get your bearings. As you do an opening appears in the cavern wall to your left. This must be the exit from the Labrynth. The only other way to move is in the direction that you just came from.\"";
                entry.AddChoice("Maze_Exit", "Leave this maze");
                entry.AddChoice("MazeMove_North", "Go back");
                return;
            }

            // check for reward
            if (!MazeEvents.ContainsKey(CurrentLocation) || (MazeEvents[CurrentLocation] == MazeEventType.Accessory && Accessory == null))
            {
                // Empty cells, and the accessory cell when PickAccessory found no accessory, get
                // only the movement text and a fresh description of the exits.
                entry.Text = "\"You move along the dimly lit passageway a few feet and stop again to get your bearings.\"";
                AddLocationDescription(entry);
                return;
            }

            // Handle maze event
            MazeEventType mazeEvent = MazeEvents[CurrentLocation];
            // Fights and the health and essence events fire once and are removed on arrival; the
            // repellent and the accessory stay until taken, so they show again on each visit.
            if(mazeEvent != MazeEventType.Accessory && mazeEvent != MazeEventType.Repellent)
            {
                MazeEvents.Remove(CurrentLocation);
            }

            // Sets only the encounter flag, with no template and no text; HandleEncounterWin
            // provides the way back into the maze after a win.
            if (mazeEvent == MazeEventType.Fight)
            {
                result.IsEnemyEncounterRequired = true;
                return;
            }

            // Unlike the plain Fight case, this passes the MAZE_BOSS encounter from the shared
            // pool as the template.
            if (mazeEvent == MazeEventType.BossFight)
            {
                // Manually select the encounter to pass to the game screen
                result.IsEnemyEncounterRequired = true;
                result.EnemyEncounterTemplate = GameData.GetInstance().EncounterPool["MAZE_BOSS"];
                return;
            }

            // The heal never goes past the maximum: with 25 of 30 hit points hpGain is 5 and the
            // text reports a full restore; with 12 of 30 it is 10 and the text names 10 points; at
            // full health it is 0.
            if (mazeEvent == MazeEventType.HealthGain)
            {
                PlayerCharacter player = GameData.GetInstance().MainPlayer;
                // Award at most 10 hitpoints
                int hpGain = Math.Min(10, player.MaxHitPoints - player.HitPoints);
                player.IncreaseHitPoints(hpGain);
                result.IsCharacterHealthUpdateRequired = true;

                entry.Text = "\"You move along the dimly lit passageway a few feet and stop to get your bearings. As you do a tiny fairy stirs from the cavern floor. Glowing a trail of sparkling dust, the fairy circles around you five times then she zips off in the direction from which you came.";
                // The message is chosen after IncreaseHitPoints, so the full-health test sees the
                // new value.
                if (hpGain == 0)
                {
                    entry.Text += " You feel a warm feeling course through you, but otherwise there seems to be no effect from the fairy's magic.\"";
                }
                else if (player.HitPoints == player.MaxHitPoints)
                {
                    entry.Text += " You feel a warm feeling course through you and your health appears to restore completely.\"";
                }
                else
                {
                    entry.Text += String.Format(" You feel a warm feeling course through you and your health is restored by {0} points.\"", hpGain);
                }

                AddLocationDescription(entry);
                return;
            }

            if (mazeEvent == MazeEventType.HealthLoss)
            {
                PlayerCharacter player = GameData.GetInstance().MainPlayer;
                // Remove at most 8 hitpoints, never the last one
                int hpLoss = Math.Min(8, player.HitPoints - 1);
                player.ReduceHitPoints(hpLoss);
                result.IsCharacterHealthUpdateRequired = true;

                entry.Text = "\"You move along the dimly lit passageway a few feet. As you do, you feel your shin push against a trip wire that you trip and break. A set of circular blades emerge spinning from the wall then recess again.";
                // The message is chosen after ReduceHitPoints, so the HitPoints == 1 test sees the
                // value left after the damage.
                if (hpLoss == 0)
                {
                    entry.Text += " Acting on reflex, you roll out of the way of the blades and avoid any damage they might have caused.\"";
                }
                else if (player.HitPoints == 1)
                {
                    entry.Text += " You roll to one side, trying to avoid the blades, but you are unable to completely avoid them. The damage caused you is nearly fatal, but you are still alive.\"";
                }
                else
                {
                    entry.Text += String.Format(" You roll to one side, trying to avoid the blades, but you are unable to completely avoid them. The damage causes you to lose {0} hit points.\"", hpLoss);
                }

                AddLocationDescription(entry);
                return;
            }

            if (mazeEvent == MazeEventType.EssenceGain)
            {
                PlayerCharacter player = GameData.GetInstance().MainPlayer;
                // essenceGain is the room left in the vial, capped at 10, and decides which
                // message and number are shown: with 95 of 100 it is 5; with a full vial it is 0.
                int essenceGain = Math.Min(10, player.MaxCurrency - player.Currency);
                player.AddCurrency(10);
                result.IsCharacterSheetUpdateRequired = true;

                entry.Text = "\"You move along the dimly lit passageway a few feet and feel a strange crunching under your feet. You stop and see the faint mist of soul essence rising up from the ground.";
                // The message is chosen after AddCurrency, so the full-vial test sees the new
                // balance.
                if (essenceGain == 0)
                {
                    entry.Text += " Having no further room to collect the essence you can only watch as it rises into the room, disapates, and is gone.\"";
                }
                else if (player.Currency == player.MaxCurrency)
                {
                    entry.Text += " As the essence rises, your vial vibrates at your hip and a portion of the essence is drawn in. Your vial now appears to be full.\"";
                }
                else
                {
                    entry.Text += String.Format(" As the essence rises, your fial vibrates at your hip and a portion of the essence is drawn in. You appear to have gained {0} essence.\"", essenceGain);
                }

                AddLocationDescription(entry);
                return;
            }

            if (mazeEvent == MazeEventType.EssenceLoss)
            {
                PlayerCharacter player = GameData.GetInstance().MainPlayer;
                // Remove at most 8 essence
                int essenceLoss = Math.Min(8, player.Currency);
                // Currency is lowered directly; since the loss never exceeds the current amount, a
                // non-negative balance stays at zero or above.
                player.Currency -= essenceLoss;
                result.IsCharacterSheetUpdateRequired = true;

                entry.Text = "\"You move along the dimly lit passageway a few feet. After only a few steps, four tentacle filled appendages reach up from the cavern floor and wrap around your legs to your waist, immobilizing you. Uncomfortably, they probe around you until one settles on your vial of soul essence.";
                if (essenceLoss == 0)
                {
                    entry.Text += " Sensing your complete lack of essence, the coils release you and withdraw back into the floor.\"";
                }
                else if (player.Currency == 0)
                {
                    entry.Text += " Wrapping around your vial, the tentacles suck out the essence, leaving you completely devoid of any further reserves.\"";
                }
                else
                {
                    // The partial-loss text reads the Weapon slot from player.Items, so this
                    // branch expects a weapon to be equipped.
                    entry.Text += String.Format(" Wrapping around your vial, the tentacles begin to suck essence out. You smack the tentacles with your {0} which causes the tentacles to release you and withdraw back into the floor. You check your vial and notice that you have lost {1} hit points.\"", player.Items[ItemSlot.Weapon].Name, essenceLoss);
                }

                AddLocationDescription(entry);
                return;
            }

            if (mazeEvent == MazeEventType.Repellent)
            {
                // IsRepellentExamined belongs to this instance, so the examine step is offered
                // once per maze run.
                if(IsRepellentExamined)
                {
                    entry.Text = "\"You move along the dimly lit passageway a few few and stop again to get your bearings. On the floor of the cavern you see the familiar can of Grue Repellent.\"";
                    entry.AddChoice("Maze_TakeCan", "Take the Grue Repellent");
                }
                else
                {
                    entry.Text = "\"You move along the dimly lit passageway a few feet and stop again to get your bearings. On the floor of the cavern you notice an odd object. It looks like an aerosol spray can of some sort.\"";
                    entry.AddChoice("Maze_ExamineCan", "Examine the can");
                }

                AddLocationDescription(entry);
                return;
            }

            // Only reached with Accessory set, because the earlier check sends the accessory cell
            // down the empty-cell path when Accessory is null.
            if (mazeEvent == MazeEventType.Accessory)
            {
                PlayerCharacter player = GameData.GetInstance().MainPlayer;

                entry.Text = String.Format("\"You move along the dimly lit passageway a few feet and stop again to get your bearings. Much to your surprise, there in the middle of the cavern floor lays a {0} ({1}).\"", Accessory.Name, Item.GetSlotName(Accessory.Slot));
                // The choice label names the item that will be replaced when the accessory's slot
                // is already filled; the link is Maze_TakeAccessory either way.
                if (player.Items.ContainsKey(Accessory.Slot))
                {
                    entry.AddChoice("Maze_TakeAccessory", String.Format("Replace your {0} with the {1}", player.Items[Accessory.Slot].Name, Accessory.Name));
                }
                else
                {
                    entry.AddChoice("Maze_TakeAccessory", String.Format("Take the {0}", Accessory.Name));
                }

                AddLocationDescription(entry);
                return;
            }
        }
        #endregion

        #region Maze Result Support Methods
        /// <summary>
        /// Opening text only; StartEvent appends the location description and the first choices to
        /// it.
        /// </summary>
        private DialogEntry CreateStartDialog()
        {
            return new DialogEntry ("MazeStart") {
                ClearScreen = true,
                Speaker = DialogSpeaker.SisterInGame,
                Text = "\"As you enter the passageway leading into the next room, you notice the wall forming again behind you in the space you just passed through. It continues to fill toward you, forcing you further and further down the passageway. Trying to avoid being encased in rock, you follow the passageway to its end and emerge in a new passageway running perpendicular to the one that just sealed up behind you. The passageway is dimly lit and you can see only a few feet around you.\""
            };
        }

        /// <summary>
        /// Adds a description of the player's surroundings and available movement directions.
        /// </summary>
        /// <param name="entry">The dialog entry to hold this updated description.</param>
        private void AddLocationDescription(DialogEntry entry)
        {
            System.Text.StringBuilder descriptionBuilder = new System.Text.StringBuilder();
            // Puts the description on its own line only when the entry already has text, such as a
            // move or event message; an empty entry starts directly with the opening quote.
            if (!String.IsNullOrEmpty(entry.Text))
            {
                descriptionBuilder.AppendLine();
            }
            // The whole description sits inside one pair of quotes, closed after the facing
            // branch.
            descriptionBuilder.Append("\"");
            // describe surroundings
            if (Facing == CardinalDirection.North)
            {
                // Sides are checked in the order front, left, right, back relative to Facing: a
                // walled side adds a sentence, an open side is collected, and that order sets both
                // the wording and the order of the move choices. Facing north, left is west and
                // right is east.
                var availableDirs = new List<CardinalDirection>();
                if (HasNorthWall())
                {
                    descriptionBuilder.Append("There is a wall directly in front of you with an 'N' carved into it. ");
                }
                else
                {
                    availableDirs.Add(CardinalDirection.North);
                }
                if (HasWestWall())
                {
                    descriptionBuilder.Append("To your left is a wall with a 'W' carved into it. ");
                }
                else
                {
                    availableDirs.Add(CardinalDirection.West);
                }
                if (HasEastWall())
                {
                    descriptionBuilder.Append("To your right is a wall with an 'E' carved into it. ");
                }
                else
                {
                    availableDirs.Add(CardinalDirection.East);
                }
                if (HasSouthWall())
                {
                    descriptionBuilder.Append("Behind you is a wall with an 'S' carved into it. ");
                }
                else
                {
                    availableDirs.Add(CardinalDirection.South);
                }
                // A single open side is described as behind the player: they arrived by moving
                // forward, and the wall between two neighbouring cells is one shared array entry,
                // so the side they came through is open.
                if (availableDirs.Count == 1)
                {
                    descriptionBuilder.Append("The only available exit is behind you.");
                    // Choice links carry the absolute compass direction while the labels are
                    // relative, so ParseDirection receives a direction that does not depend on
                    // Facing.
                    entry.AddChoice("MazeMove_" + GetDirectionName(availableDirs[0]), "Go back");
                }
                else
                {
                    descriptionBuilder.Append("There are exits available ");
                    // Joins the phrases as an English list. Two exits give 'to your left and to
                    // your right': no comma, and ' and ' with its own leading space. Three give
                    // 'directly in front of you, to your left, and to your right', where the comma
                    // supplies the space before 'and '.
                    for (int i = 0; i < availableDirs.Count; i++)
                    {
                        if (i > 0 && availableDirs.Count > 2)
                        {
                            descriptionBuilder.Append(", ");
                        }
                        if (i == availableDirs.Count - 1)
                        {
                            descriptionBuilder.Append(availableDirs.Count > 2 ? "and " : " and ");
                        }
                        // Each open side adds both its phrase and its choice, so the text and the
                        // choices list the same sides in the same order.
                        if (availableDirs[i] == CardinalDirection.North)
                        {
                            descriptionBuilder.Append("directly in front of you");
                            entry.AddChoice("MazeMove_" + GetDirectionName(availableDirs[i]), "Go forward");
                        }
                        else if (availableDirs[i] == CardinalDirection.West)
                        {
                            descriptionBuilder.Append("to your left");
                            entry.AddChoice("MazeMove_" + GetDirectionName(availableDirs[i]), "Go left");
                        }
                        else if (availableDirs[i] == CardinalDirection.East)
                        {
                            descriptionBuilder.Append("to your right");
                            entry.AddChoice("MazeMove_" + GetDirectionName(availableDirs[i]), "Go right");
                        }
                        else
                        {
                            descriptionBuilder.Append("behind you");
                            entry.AddChoice("MazeMove_" + GetDirectionName(availableDirs[i]), "Go back");
                        }
                    }
                    descriptionBuilder.Append(".");
                }
            }
            else if (Facing == CardinalDirection.West)
            {
                // Facing west: front is west, left is south, right is north, back is east.
                var availableDirs = new List<CardinalDirection>();
                if (HasWestWall())
                {
                    descriptionBuilder.Append("There is a wall directly in front of you with a 'W' carved into it. ");
                }
                else
                {
                    availableDirs.Add(CardinalDirection.West);
                }
                if (HasSouthWall())
                {
                    descriptionBuilder.Append("To your left is a wall with an 'S' carved into it. ");
                }
                else
                {
                    availableDirs.Add(CardinalDirection.South);
                }
                if (HasNorthWall())
                {
                    descriptionBuilder.Append("To your right is a wall with an 'N' carved into it. ");
                }
                else
                {
                    availableDirs.Add(CardinalDirection.North);
                }
                if (HasEastWall())
                {
                    descriptionBuilder.Append("Behind you is a wall with an 'E' carved into it. ");
                }
                else
                {
                    availableDirs.Add(CardinalDirection.East);
                }
                if (availableDirs.Count == 1)
                {
                    descriptionBuilder.Append("The only available exit is behind you.");
                    entry.AddChoice("MazeMove_" + GetDirectionName(availableDirs[0]), "Go back");
                }
                else
                {
                    descriptionBuilder.Append("There are exits available ");
                    for (int i = 0; i < availableDirs.Count; i++)
                    {
                        if (i > 0 && availableDirs.Count > 2)
                        {
                            descriptionBuilder.Append(", ");
                        }
                        if (i == availableDirs.Count - 1)
                        {
                            descriptionBuilder.Append(availableDirs.Count > 2 ? "and " : " and ");
                        }
                        if (availableDirs[i] == CardinalDirection.West)
                        {
                            descriptionBuilder.Append("directly in front of you");
                            entry.AddChoice("MazeMove_" + GetDirectionName(availableDirs[i]), "Go forward");
                        }
                        else if (availableDirs[i] == CardinalDirection.South)
                        {
                            descriptionBuilder.Append("to your left");
                            entry.AddChoice("MazeMove_" + GetDirectionName(availableDirs[i]), "Go left");
                        }
                        else if (availableDirs[i] == CardinalDirection.North)
                        {
                            descriptionBuilder.Append("to your right");
                            entry.AddChoice("MazeMove_" + GetDirectionName(availableDirs[i]), "Go right");
                        }
                        else
                        {
                            descriptionBuilder.Append("behind you");
                            entry.AddChoice("MazeMove_" + GetDirectionName(availableDirs[i]), "Go back");
                        }
                    }
                    descriptionBuilder.Append(".");
                }
            }
            else if (Facing == CardinalDirection.South)
            {
                // Facing south: front is south, left is east, right is west, back is north.
                var availableDirs = new List<CardinalDirection>();
                if (HasSouthWall())
                {
                    descriptionBuilder.Append("There is a wall directly in front of you with an 'S' carved into it. ");
                }
                else
                {
                    availableDirs.Add(CardinalDirection.South);
                }
                if (HasEastWall())
                {
                    descriptionBuilder.Append("To your left is a wall with an 'E' carved into it. ");
                }
                else
                {
                    availableDirs.Add(CardinalDirection.East);
                }
                if (HasWestWall())
                {
                    descriptionBuilder.Append("To your right is a wall with a 'W' carved into it. ");
                }
                else
                {
                    availableDirs.Add(CardinalDirection.West);
                }
                if (HasNorthWall())
                {
                    descriptionBuilder.Append("Behind you is a wall with an 'N' carved into it. ");
                }
                else
                {
                    availableDirs.Add(CardinalDirection.North);
                }
                if (availableDirs.Count == 1)
                {
                    descriptionBuilder.Append("The only available exit is behind you.");
                    entry.AddChoice("MazeMove_" + GetDirectionName(availableDirs[0]), "Go back");
                }
                else
                {
                    descriptionBuilder.Append("There are exits available ");
                    for (int i = 0; i < availableDirs.Count; i++)
                    {
                        if (i > 0 && availableDirs.Count > 2)
                        {
                            descriptionBuilder.Append(", ");
                        }
                        if (i == availableDirs.Count - 1)
                        {
                            descriptionBuilder.Append(availableDirs.Count > 2 ? "and " : " and ");
                        }
                        if (availableDirs[i] == CardinalDirection.South)
                        {
                            descriptionBuilder.Append("directly in front of you");
                            entry.AddChoice("MazeMove_" + GetDirectionName(availableDirs[i]), "Go forward");
                        }
                        else if (availableDirs[i] == CardinalDirection.East)
                        {
                            descriptionBuilder.Append("to your left");
                            entry.AddChoice("MazeMove_" + GetDirectionName(availableDirs[i]), "Go left");
                        }
                        else if (availableDirs[i] == CardinalDirection.West)
                        {
                            descriptionBuilder.Append("to your right");
                            entry.AddChoice("MazeMove_" + GetDirectionName(availableDirs[i]), "Go right");
                        }
                        else
                        {
                            descriptionBuilder.Append("behind you");
                            entry.AddChoice("MazeMove_" + GetDirectionName(availableDirs[i]), "Go back");
                        }
                    }
                    descriptionBuilder.Append(".");
                }
            }
            else if (Facing == CardinalDirection.East)
            {
                // Facing east: front is east, left is north, right is south, back is west.
                var availableDirs = new List<CardinalDirection>();
                if (HasEastWall())
                {
                    descriptionBuilder.Append("There is a wall directly in front of you with an 'E' carved into it. ");
                }
                else
                {
                    availableDirs.Add(CardinalDirection.East);
                }
                if (HasNorthWall())
                {
                    descriptionBuilder.Append("To your left is a wall with an 'N' carved into it. ");
                }
                else
                {
                    availableDirs.Add(CardinalDirection.North);
                }
                if (HasSouthWall())
                {
                    descriptionBuilder.Append("To your right is a wall with an 'S' carved into it. ");
                }
                else
                {
                    availableDirs.Add(CardinalDirection.South);
                }
                if (HasWestWall())
                {
                    descriptionBuilder.Append("Behind you is a wall with a 'W' carved into it. ");
                }
                else
                {
                    availableDirs.Add(CardinalDirection.West);
                }
                if (availableDirs.Count == 1)
                {
                    descriptionBuilder.Append("The only available exit is behind you");
                    entry.AddChoice("MazeMove_" + GetDirectionName(availableDirs[0]), "Go back");
                }
                else
                {
                    descriptionBuilder.Append("There are exits available ");
                    for (int i = 0; i < availableDirs.Count; i++)
                    {
                        if (i > 0 && availableDirs.Count > 2)
                        {
                            descriptionBuilder.Append(", ");
                        }
                        if (i == availableDirs.Count - 1)
                        {
                            descriptionBuilder.Append(availableDirs.Count > 2 ? "and " : " and ");
                        }
                        if (availableDirs[i] == CardinalDirection.East)
                        {
                            descriptionBuilder.Append("directly in front of you");
                            entry.AddChoice("MazeMove_" + GetDirectionName(availableDirs[i]), "Go forward");
                        }
                        else if (availableDirs[i] == CardinalDirection.North)
                        {
                            descriptionBuilder.Append("to your left");
                            entry.AddChoice("MazeMove_" + GetDirectionName(availableDirs[i]), "Go left");
                        }
                        else if (availableDirs[i] == CardinalDirection.South)
                        {
                            descriptionBuilder.Append("to your right");
                            entry.AddChoice("MazeMove_" + GetDirectionName(availableDirs[i]), "Go right");
                        }
                        else
                        {
                            descriptionBuilder.Append("behind you");
                            entry.AddChoice("MazeMove_" + GetDirectionName(availableDirs[i]), "Go back");
                        }
                    }
                    descriptionBuilder.Append(".");
                }
            }
            descriptionBuilder.Append("\"");
            // Appends rather than replaces, so event or movement text set earlier stays in front
            // of the description.
            entry.Text += descriptionBuilder.ToString();
        }

        /// <summary>
        /// Produces the suffix of MazeMove_ links; ParseDirection reverses it, so the two have to
        /// stay in step.
        /// </summary>
        private string GetDirectionName(CardinalDirection direction)
        {
            switch(direction)
            {
                case CardinalDirection.North: return "North";
                case CardinalDirection.South: return "South";
                case CardinalDirection.West: return "West";
                case CardinalDirection.East: return "East";
                default: return "??"; // this shoudn't happen
            }
        }

        private CardinalDirection ParseDirection(string source)
        {
            // Lower-cases the input, so 'West' from GetDirectionName and 'west' both parse; any
            // other text throws ArgumentException, which HandleDialogChoiceMade does not catch.
            switch(source.ToLower())
            {
                case "north": return CardinalDirection.North;
                case "south": return CardinalDirection.South;
                case "west": return CardinalDirection.West;
                case "east": return CardinalDirection.East;
                default: throw new ArgumentException("Bad cardinal direction: " + source);
            }
        }


        #region Wall Check Methods
        /// <summary>
        /// The overloads without an argument check CurrentLocation; the Point overloads take any
        /// cell.
        /// </summary>
        private bool HasWestWall()
        {
            return HasWestWall(CurrentLocation);
        }

        private bool HasWestWall(Point p)
        {
            // WestWalls[x, y] is the wall on the west side of cell (x, y), which is also the east
            // side of (x - 1, y).
            return WestWalls[p.X, p.Y];
        }

        private bool HasNorthWall()
        {
            return HasNorthWall(CurrentLocation);
        }

        private bool HasNorthWall(Point p)
        {
            // NorthWalls[x, y] is the north side of cell (x, y) and the south side of (x, y - 1).
            return NorthWalls[p.X, p.Y];
        }

        private bool HasSouthWall()
        {
            return HasSouthWall(CurrentLocation);
        }

        /// <summary>
        /// For the bottom row y = 5 this reads NorthWalls[x, 6], the outer south wall, which is why
        /// the arrays are sized MazeDim + 1.
        /// </summary>
        private bool HasSouthWall(Point p)
        {
            // There is no South Wall structure so use the north wall of the next cell
            return NorthWalls[p.X, p.Y + 1];
        }

        private bool HasEastWall()
        {
            return HasEastWall(CurrentLocation);
        }

        /// <summary>
        /// For x = 5 this reads WestWalls[6, y], the outer east wall, which stays inside the 7-wide
        /// array.
        /// </summary>
        private bool HasEastWall(Point p)
        {
            // There is no East Wall structure so use the west wall of the next cell
            return WestWalls[p.X + 1, p.Y];
        }
        #endregion
        #endregion

        #region Support Methods
        /// <summary>
        /// Selects the accessory reward for the maze.
        /// </summary>
        private void PickAccessory()
        {
            // The player's equipped items and the shared random generator both come from the
            // GameData singleton.
            GameData data = GameData.GetInstance();
            // get the player
            PlayerCharacter player = data.MainPlayer;
            // get a list of empty accessory slots
            List<ItemSlot> slots = Item.AccessorySlots.Where(s => !data.MainPlayer.Items.ContainsKey(s)).ToList();
            // slots first holds only the accessory slots with nothing equipped; when every
            // accessory slot is filled it falls back to all of them, so the reward will then
            // replace an equipped item.
            if(slots.Count == 0)
            {
                // no empty slots? add all the slots
                slots = Item.AccessorySlots.ToList();
            }
            List<Item> accessories = new List<Item>();
            // Look for an accessory in the available slots
            while(slots.Count > 0 && accessories.Count == 0)
            {
                // Tries slots in random order without repeats: each pass removes one slot and
                // collects the non-legendary accessories available for it, stopping at the first
                // slot that yields any. If no slot yields one, Accessory is never set.
                ItemSlot slot = slots[data.GameRandom.Next(slots.Count)];
                slots.Remove(slot);
                accessories.AddRange(data.GetAvailableAccessoriesForPlayer()
                    .Where(i => i.Slot == slot && i.Rarity != Rarity.Legendary));
            }
            // select one randomly
            if(accessories.Count > 0)
            {
                // Picks uniformly among the accessories found for the chosen slot.
                Accessory = accessories[data.GameRandom.Next(accessories.Count)];
            }
        }

        /// <summary>
        /// Sets up random contents of the maze.
        /// </summary>
        private void InitMazeEvents()
        {
            var rand = GameData.GetInstance().GameRandom;
            // Works on a copy of PointsOfInterest, so removing chosen points leaves the static
            // list intact for later mazes.
            var possibleCoords = PointsOfInterest.ToList();
            // 3 fight spots
            for (int i = 0; i < 3; i++)
            {
                // GetRandomPoint removes each point it returns, so no two events share a cell;
                // nine events over ten points leave one point empty in each run.
                MazeEvents[GetRandomPoint(possibleCoords, rand)] = MazeEventType.Fight;
            }
            MazeEvents[GetRandomPoint(possibleCoords, rand)] = MazeEventType.HealthGain;
            MazeEvents[GetRandomPoint(possibleCoords, rand)] = MazeEventType.HealthLoss;
            MazeEvents[GetRandomPoint(possibleCoords, rand)] = MazeEventType.EssenceGain;
            MazeEvents[GetRandomPoint(possibleCoords, rand)] = MazeEventType.EssenceLoss;
            MazeEvents[GetRandomPoint(possibleCoords, rand)] = MazeEventType.Repellent;
            // The accessory cell is placed even if PickAccessory later finds no accessory;
            // HandleMazeMove then treats that cell as empty.
            MazeEvents[GetRandomPoint(possibleCoords, rand)] = MazeEventType.Accessory;
        }

        /// <summary>
        /// Picks a random point from the point list and removes it from the available point list.
        /// </summary>
        /// <param name="points">The set of available points.</param>
        /// <param name="rand">Random number generator.</param>
        /// <returns>The selected point.</returns>
        private Point GetRandomPoint(List<Point> points, Random rand)
        {
            // rand.Next(n) returns a value from 0 to n - 1, so index is valid while points is
            // non-empty; with an empty list Next(0) returns 0 and points[0] throws.
            int index = rand.Next(points.Count);
            Point result = points[index];
            // Removing the chosen point is what keeps later picks from landing on the same cell.
            points.RemoveAt(index);
            return result;
        }

        /// <summary>
        /// Builds the fixed maze layout shared by all maze events.
        /// </summary>
        private static void InitMaze()
        {
            // The grid is 6 by 6 cells, indexed x = 0..5 left to right and y = 0..5 top to bottom;
            // the arrays have one extra column and row to hold the outer east and south walls.
            MazeDim = 6;
            WestWalls = new bool[MazeDim + 1, MazeDim + 1];
            NorthWalls = new bool[MazeDim + 1, MazeDim + 1];
            // The entry (3,5) is in the bottom row; the exit (5,2) is on the east edge and
            // reachable only from (5,1) above it.
            EntryPoint = new Point(3, 5);
            ExitPoint = new Point(5, 2);

            // outer walls
            for (int i = 0; i <= MazeDim; i++)
            {
                // Each pass sets one cell of all four borders: index 0 holds the west and north
                // edges, and index MazeDim holds the east and south edges read through HasEastWall
                // and HasSouthWall.
                WestWalls[0, i] = true;
                WestWalls[MazeDim, i] = true;
                NorthWalls[i, 0] = true;
                NorthWalls[i, MazeDim] = true;
            }

            // inner west walls
            WestWalls[3, 0] = true;
            // WestWalls[x, y] separates (x - 1, y) from (x, y); e.g. WestWalls[4, 1] blocks moves
            // between (3,1) and (4,1).
            WestWalls[4, 1] = true;
            WestWalls[5, 1] = true;
            WestWalls[1, 2] = true;
            WestWalls[2, 2] = true;
            WestWalls[3, 2] = true;
            WestWalls[4, 2] = true;
            WestWalls[5, 2] = true;
            WestWalls[1, 4] = true;
            WestWalls[5, 4] = true;

            // inner north walls
            NorthWalls[0, 1] = true;
            // NorthWalls[x, y] separates (x, y - 1) from (x, y); e.g. NorthWalls[3, 5] closes the
            // entry (3,5) off from (3,4), so there is no way north at the start.
            NorthWalls[1, 1] = true;
            NorthWalls[3, 1] = true;
            NorthWalls[0, 3] = true;
            NorthWalls[2, 3] = true;
            NorthWalls[3, 3] = true;
            NorthWalls[5, 3] = true;
            NorthWalls[0, 4] = true;
            NorthWalls[1, 4] = true;
            NorthWalls[2, 4] = true;
            NorthWalls[3, 4] = true;
            NorthWalls[5, 4] = true;
            NorthWalls[1, 5] = true;
            NorthWalls[3, 5] = true;
            NorthWalls[4, 5] = true;

            // spots that may hold a maze event
            PointsOfInterest = new List<Point>
            {
                new Point(0, 0),
                new Point(3, 0),
                new Point(0, 2),
                new Point(2, 2),
                new Point(3, 2),
                new Point(0, 3),
                new Point(5, 3),
                new Point(1, 4),
                new Point(5, 4),
                new Point(0, 4)
            };
        }
        #endregion
    }
}
