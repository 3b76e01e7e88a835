/*
 * Drives the game's text dialog: it loads dialog sequences through DialogIO, shows entries either
 * as in-game text lines in a panel or as out-of-game speech bubbles, and turns clicked link IDs
 * back into game behaviour. A chapter sequence must be loaded before any entry is shown. An
 * optional event sequence, loaded together with the current game event, is searched only after the
 * chapter sequence. HandleDialogChoiceSelection routes each link ID to another entry, a
 * quick-story handler, a named game action, the prismatic pool controller or the current event,
 * whose result may open card or item pickers, start an encounter or advance the location.
 * ShowDialogEntry sets CurrentEntry, and AddChoice and the next selection both read it.
 */
using MINELIX.Tragic.IO;
using MINELIX.Tragic.Model;
using MINELIX.Tragic.Model.Events;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MINELIX.Tragic.Controller
{
    /// <summary>
    /// Methods dereference the panel, bubble and prefab fields below without null checks, so each
    /// must be assigned before dialog is shown.
    /// </summary>
    public class DialogControllerScript : MonoBehaviour
    {
        /// <summary>
        /// Hub for reaching the other controllers (deck display, item choice, character sheet,
        /// encounter, animation, new game, tutorial, prismatic pool, game end) that dialog choices
        /// hand work to.
        /// </summary>
        public GameControllerScript gameController = null;
        
        /// <summary>
        /// Parent of the in-game text lines; ClearDialog destroys all of its children.
        /// </summary>
        public RectTransform dialogPanel = null;
        /// <summary>
        /// Parent of the clickable in-game choice lines; ClearChoices destroys all of its children.
        /// </summary>
        public RectTransform choicesPanel = null;
        /// <summary>
        /// Reused bubble objects: ShowSpeechBubbleDialog sets their text, position and active
        /// state, and IsSpeechBubbleShowing reads that state.
        /// </summary>
        public RectTransform speechBubbleBrother = null;
        public RectTransform speechBubbleSister = null;

        /// <summary>
        /// Each in-game line clones one of these prefabs, so brother and sister lines take their
        /// look from separate prefabs.
        /// </summary>
        public TextMeshProUGUI brotherGameTextPrefab = null;
        public TextMeshProUGUI sisterGameTextPrefab = null;
        /// <summary>
        /// Cloned once per in-game choice; its text carries the choice's LinkID in the same form
        /// HandleDialogChoiceSelection parses.
        /// </summary>
        public TextMeshProUGUI inGameChoiceTextPrefab = null;
        /// <summary>
        /// Single next link shown under the speech bubbles; only the first choice of an out-of-game
        /// entry is rendered here.
        /// </summary>
        public TextMeshProUGUI speechBubbleNext = null;

        /// <summary>
        /// Bubble layout in anchored UI units: the top slot sits 15 right of and 100 below the
        /// anchor, and a lower bubble sits a further 15 below the bottom edge of the bubble above
        /// it.
        /// </summary>
        private const float speechBubbleLeftPadding = 15;
        private const float speechBubbleTopPadding = 100;
        /// <summary>
        /// Separation reuses the left padding, so both are 15.
        /// </summary>
        private const float speechBubbleSeparation = speechBubbleLeftPadding;

        /// <summary>
        /// Null until LoadDialogSequence runs; lookups here take precedence over the event sequence
        /// everywhere in this class.
        /// </summary>
        private DialogSequence chapterSequence { get; set; }
        /// <summary>
        /// Set by LoadGameEvent only when a sequence ID is given, and reset to null by
        /// ClearGameEvent.
        /// </summary>
        private DialogSequence eventSequence { get; set; }

        /// <summary>
        /// Last entry passed to ShowDialogEntry; HandleDialogChoiceSelection reads its Choices, and
        /// AddChoice writes into them.
        /// </summary>
        public DialogEntry CurrentEntry { get; private set; }
        /// <summary>
        /// Receives link IDs that match neither the chapter sequence nor any of the bracketed
        /// prefixes.
        /// </summary>
        public IGameEvent CurrentEvent { get; set; }

        /// <summary>
        ///     Loads the dialog sequence with the given ID into this controller. 
        ///     Sequences are specified by name and located in the 
        ///         Resources/Data folder in the Unity Project. 
        ///     A sequence must be loadded before dislog can be shown.
        /// </summary>
        /// <param name="sequenceID">The sequence to load</param>
        public void LoadDialogSequence(string sequenceID)
        {
            // Replaces only the chapter sequence; the event sequence and CurrentEntry keep
            // whatever they held.
            chapterSequence = DialogIO.ReadDialogSequence(sequenceID);
        }

        /// <summary>
        ///     Loads the dialog for the currently selected chapter.
        /// </summary>
        public void LoadDialogSequenceForCurrentLocation()
        {
            // Maps each chapter to a resource name; Chapter1 loads the sequence named Dungeon1,
            // the other chapters load sequences named after them.
            switch (GameData.GetInstance().CurrentLocation.Chapter)
            {
                case GameChapter.Chapter1:
                    LoadDialogSequence("Dungeon1");
                    break;

                case GameChapter.Chapter2:
                    LoadDialogSequence("Chapter2");
                    break;

                case GameChapter.Chapter3:
                    LoadDialogSequence("Chapter3");
                    break;

                case GameChapter.Finale:
                    LoadDialogSequence("Finale");
                    break;

                default:
                    // Any chapter not listed throws instead of leaving the previous sequence
                    // loaded.
                    throw new Exception("Tried to load the dialog seqeunce for an unsupported location.");
            }
        }

        /// <summary>
        ///     Loads a game event into this controller.
        ///     This will allow all dialog related to the event to be handled.
        /// </summary>
        /// <param name="gameEvent">Game event.</param>
        /// <param name="sequenceID">Sequence identifier.</param>
        public void LoadGameEvent(IGameEvent gameEvent, string sequenceID)
        {
            // The event is replaced even when the sequence ID is null or empty, and in that case
            // an event sequence loaded earlier stays in place.
            this.CurrentEvent = gameEvent;
            if (!String.IsNullOrEmpty(sequenceID))
            {
                this.eventSequence = DialogIO.ReadDialogSequence(sequenceID);
            }
        }
        /// <summary>
        /// Drops both the event and its sequence, so later lookups see the chapter sequence alone.
        /// </summary>
        public void ClearGameEvent()
        {
            this.CurrentEvent = null;
            this.eventSequence = null;
        }

        /// <summary>
        /// Coroutine that resolves one clicked link ID. The order of checks sets precedence: a
        /// choice's initial link first, then the chapter sequence, then the [QuickStory], [Action]
        /// and [Pool] prefixes, and only then the current event. Pickers opened along the way are
        /// awaited with yield return, so the event sees the player's selection before it decides
        /// what comes next. An ID that matches nothing while no event is loaded throws.
        /// </summary>
        public IEnumerator HandleDialogChoiceSelection(string linkID)
        {
            // Whitespace-only IDs are rejected along with null and empty ones.
            if (String.IsNullOrWhiteSpace(linkID))
            {
                throw new ArgumentException("Empty link ID sent to dialog choice selection handler");
            }

            // A loaded chapter sequence is required even for IDs that would be routed by prefix.
            if (chapterSequence == null)
            {
                throw new Exception("Received a dialog choice selection when no sequence was loadded");
            }

            // First, check if this was a specific choice. 
            // If so, and it has an initial link, visit that link instead
            // Otherwise, show expected dialog.
            if (CurrentEntry.Choices.ContainsKey(linkID))
            {
                // VisitCount is raised before the check, so ShouldVisitInitialLink sees a count
                // that already includes this click.
                var choice = CurrentEntry.Choices[linkID];
                choice.VisitCount++;
                if (choice.ShouldVisitInitialLink())
                {
                    // InitialLinkID is looked up only in the chapter sequence, with no ContainsKey
                    // check beforehand.
                    var initialEntry = chapterSequence.Entries[choice.InitialLinkID];
                    ShowDialogEntry(initialEntry);
                    // Ends the coroutine so none of the routing below runs for this click.
                    yield break;
                }
            }

            // Next, check the chapter sequence,
            // this will always "win" over the event sequence. 
            // This allows us to override events, like prism pool "Leave" options.
            if (chapterSequence.Entries.ContainsKey(linkID))
            {
                // Passing the entry object skips ShowDialogEntry's ID lookup, so a chapter entry
                // shadows any event entry that has the same ID.
                var newEntry = chapterSequence.Entries[linkID];
                ShowDialogEntry(newEntry);
            }
            else if (linkID.StartsWith("[QuickStory]"))
            {
                // Storylike events can be handled by the framework
                var storyLinkID = linkID.Substring("[QuickStory]".Length);
                // Example: '[QuickStory]Story.Opt' gives storyID 'Story' and link 'Opt'; only the
                // first dot splits, so 'A.B.C' gives 'A' and 'B.C'.
                if (storyLinkID.Contains('.')) 
                {
                    // The dot separates storylike events with multiple choices
                    var storyLinkRemainder = storyLinkID.Substring(storyLinkID.IndexOf('.') + 1);
                    var storyID = storyLinkID.Substring(0, storyLinkID.IndexOf('.'));
                    // Awaited, so this coroutine finishes only after any picker the quick story
                    // opens has closed.
                    yield return StartCoroutine(HandleQuickStoryChoice(storyID, storyLinkRemainder));
                }
                else
                {
                    // No dot means single-choice storylike events, or multiple
                    // choices with no extra information
                    yield return StartCoroutine(HandleQuickStoryChoice(null, storyLinkID));
                }
            }
            else if (linkID.StartsWith("[Action]"))
            {
                // Game Actions don't show dialog. 
                // They are like triggers that send the game off in a different direction entirely.
                var actionName = linkID.Substring("[Action]".Length);
                // Runs synchronously; an action name it does not know throws inside
                // HandleDialogChoiceAction.
                HandleDialogChoiceAction(actionName);
            }
            else if (linkID.StartsWith("[Pool]"))
            {
                // Special case for the Prismatic Pool
                var actionName = linkID.Substring("[Pool]".Length);
                // Started without yield return, so this coroutine can end while the pool handler
                // is still running.
                StartCoroutine(gameController.prismaticPoolController.HandleDialogChoiceAction(actionName));
            }
            else if (CurrentEvent != null)
            {
                // The event is given the matching event-sequence entry when one exists, otherwise
                // null, and decides itself what the link means.
                var eventEntry = (eventSequence != null && eventSequence.Entries.ContainsKey(linkID) ? eventSequence.Entries[linkID] : null);
                var result = CurrentEvent.HandleDialogChoiceMade(linkID, eventEntry);
                // A card picker opens only if the result asks for one and the event also
                // implements ICardSelectionEvent; otherwise the request flag is not acted on here.
                if (result.IsCardChoiceRequired && CurrentEvent is ICardSelectionEvent)
                {
                    var cardSelectionEvent = CurrentEvent as ICardSelectionEvent;
                    yield return StartCoroutine(
                        gameController.deckDisplayController.ShowDialog(
                            result.CardChoices, 
                            result.CardChoiceTitle,
                            result.CardChoiceMin,
                            result.CardChoiceMax));
                    // The result is replaced by the one from HandleCardSelection, so the item
                    // check and every check after it read the post-selection result.
                    result = cardSelectionEvent.HandleCardSelection(linkID, 
                        gameController.deckDisplayController.SelectedCards.ToList());
                }
                // Checked after the card step, so one click can run a card picker and then an item
                // picker in turn.
                if (result.IsItemChoiceRequired && CurrentEvent is IItemSelectionEvent)
                {
                    var itemSelectionEvent = CurrentEvent as IItemSelectionEvent;

                    // Mode starts as ChooseOne; purchase wins over trade when both flags are set,
                    // because trade is only tested in the else branch.
                    gameController.itemChoiceController.ChoiceMode = ItemChoiceMode.ChooseOne;
                    if (result.ItemChoiceIsPurchase)
                    {
                        gameController.itemChoiceController.ChoiceMode = ItemChoiceMode.BuyOne;
                    }
                    else if (result.ItemChoiceIsTrade)
                    {
                        gameController.itemChoiceController.ChoiceMode = ItemChoiceMode.TradeOne;
                    }
                    
                    yield return StartCoroutine(
                            gameController.itemChoiceController.ShowDialog(
                                result.ItemChoices,
                                result.ItemChoiceTitle,
                                result.ItemChoiceDeclineText,
                                result.ItemChoiceRequiresChoice));
                    // SelectedItem is read only after the picker coroutine has finished, so it
                    // reflects the player's choice in that dialog.
                    result = itemSelectionEvent.HandleItemSelection(linkID, gameController.itemChoiceController.SelectedItem);
                }

                // UI refreshes run before the outcome branch below, so the loadout and health
                // display are current when an encounter starts or the location advances.
                if (result.IsCharacterSheetUpdateRequired)
                {
                    gameController.characterSheetController.UpdateLoadoutUI();
                }
                if (result.IsCharacterHealthUpdateRequired)
                {
                    gameController.encounterController.UpdatePlayerCharacterUI();
                }
                // The outcomes are exclusive: an encounter takes precedence over advancing, and
                // either one skips the dialog fallback.
                if (result.IsEnemyEncounterRequired)
                {
                    StartEncounterForGameEventResult(result);
                }
                else if (result.IsGameAdvance)
                {
                    // Advance first, then start: StartCurrentEvent runs for the location just
                    // moved to.
                    gameController.AdvanceGameLocation();
                    gameController.StartCurrentEvent();
                }
                else if (!result.IsHandled)
                {
                    // When the event did not handle the link itself it must supply an entry or an
                    // entry ID; an entry object is shown directly and an ID goes through the
                    // routing again.
                    if (result.Entry != null)
                    {
                        ShowDialogEntry(result.Entry);
                    }
                    else if (!String.IsNullOrEmpty(result.EntryID))
                    {
                        // Recursive call: the ID passes through the full routing, so an event can
                        // redirect to a chapter entry, an action or a quick story, and this
                        // coroutine waits for that to finish.
                        yield return StartCoroutine(HandleDialogChoiceSelection(result.EntryID));
                    }
                    else
                    {
                        // Reaching here would leave the screen with no new text or choices for
                        // this click.
                        throw new Exception("No dialog entry shown after event dialog choice. LinkID: " + linkID);
                    }
                }
            }
            else 
            {
                // Reached only when no event is loaded and neither the sequences nor any prefix
                // matched.
                throw new Exception("Unable to handle Dialog Choice selection: " + linkID);
            }
        }

        /// <summary>
        /// Looks up an entry without showing it, chapter sequence first. Unlike ShowDialogEntry,
        /// the event sequence is searched only while an event is loaded, and a miss returns null
        /// instead of throwing. The chapter sequence must already be loaded, since it is read
        /// without a null check.
        /// </summary>
        public DialogEntry FindEntry(string linkID)
        {
            if (chapterSequence.Entries.ContainsKey(linkID))
            {
                return chapterSequence.Entries[linkID];
            }
            else if (CurrentEvent != null && eventSequence != null && eventSequence.Entries.ContainsKey(linkID))
            {
                return eventSequence.Entries[linkID];
            }

            return null;
        }

        /// <summary>
        /// The first section of Chapter1 gets its own scripted entry; everywhere else a fixed
        /// narration is shown with a single choice whose [Pool] link hands control to the prismatic
        /// pool controller.
        /// </summary>
        public void ShowDialogForPoolCompletion()
        {
            // Special dialog for the first pool usage within the Dungeon
            var location = GameData.GetInstance().CurrentLocation;
            if (location.Chapter == GameChapter.Chapter1 && location.Section == DungeonSection.First) {
                ShowDialogEntry("Dungeon_FirstPoolUsed");
                return;
            }

            // Passing true clears earlier text and choices before the narration, and the choice is
            // added afterward so it stays on screen.
            ShowDialog("\"The waters of the prismatic pool seep into the rocky floor until there is no sign that they had been there at all.\"", DialogSpeaker.SisterInGame, true);
            // The link goes through the [Pool] branch of HandleDialogChoiceSelection with the
            // action name NextChapter.
            var nextSection = new DialogChoice() { UserText = "Look for exit carvings", LinkID = "[Pool]NextChapter" };
            // AddChoice also records the choice on CurrentEntry, which at this point is the Custom
            // entry that ShowDialog just built.
            AddChoice(nextSection);
        }

        /// <summary>
        /// A null collection is ignored. Event lines are shown before the standalone narratives,
        /// all appended without clearing the screen, and the collection is emptied afterward so the
        /// same events are not shown again on a later call.
        /// </summary>
        public void ShowDialogForTriggeredEvents(TriggeredEventCollection events)
        {
            if (events == null)
            {
                return;
            }

            foreach (var triggeredEvent in events.Events)
            {
                ShowDialogForTriggeredEvent(triggeredEvent);
            }
            foreach (var narrative in events.Narratives)
            {
                ShowDialog(narrative, DialogSpeaker.SisterInGame, false);
            }
            events.ClearNarratives();        
            events.Clear();
        }
        /// <summary>
        /// Builds one sentence describing what fired the trigger, choosing the wording by which of
        /// ItemSource, CharacterSource and CardSource are set, tested in a fixed order per trigger;
        /// the main player is recognised by reference, not by value. The sentence is followed by
        /// the event's narrative. Use triggers produce no line, and any trigger without a case
        /// throws.
        /// </summary>
        public void ShowDialogForTriggeredEvent(TriggeredEvent triggeredEvent)
        {
            GameData gameData = GameData.GetInstance();
            StringBuilder buff = new StringBuilder();
            switch (triggeredEvent.Trigger)
            {
                // Item source is tested first, so an item effect names the item even when a
                // character is also set. Every branch reads CardSource.Name, so card triggers rely
                // on CardSource being set.
                case ComponentTrigger.CardDestroyed:
                case ComponentTrigger.CardDestroyedCurse:
                    if (triggeredEvent.ItemSource != null)
                    {
                        // Example: card Fireball with item Staff gives 'The destruction of your
                        // Fireball card triggers an effect on your Staff.'
                        buff.Append(String.Format("The destruction of your {0} card triggers an effect on your {1}.",
                            triggeredEvent.CardSource.Name,
                            triggeredEvent.ItemSource.Name));
                    }
                    else if (triggeredEvent.CharacterSource != null && ReferenceEquals(triggeredEvent.CharacterSource, gameData.MainPlayer))
                    {
                        buff.Append(String.Format("Your {0} card is destroyed.",
                            triggeredEvent.CardSource.Name));
                    }
                    else if (triggeredEvent.CharacterSource != null)
                    {
                        buff.Append(String.Format("The destruction of your {0} card causes the {1} to react.",
                            triggeredEvent.CardSource.Name,
                            triggeredEvent.CharacterSource.Name));
                    }
                    else
                    {
                        buff.Append(String.Format("The destruction of your {0} card triggers one of its effects.",
                            triggeredEvent.CardSource.Name));
                    }
                    break;
                // Same source order as destruction: item, then the main player, then another
                // character, then the card alone.
                case ComponentTrigger.CardDiscarded:
                    if (triggeredEvent.ItemSource != null)
                    {
                        buff.Append(String.Format("Discarding your {0} card triggers an effect on your {1}.",
                            triggeredEvent.CardSource.Name,
                            triggeredEvent.ItemSource.Name));
                    }
                    else if (triggeredEvent.CharacterSource != null && ReferenceEquals(triggeredEvent.CharacterSource, gameData.MainPlayer))
                    {
                        buff.Append(String.Format("Your {0} card is discarded.",
                            triggeredEvent.CardSource.Name));
                    }
                    else if (triggeredEvent.CharacterSource != null)
                    {
                        buff.Append(String.Format("Discarding your {0} card causes the {1} to react.",
                            triggeredEvent.CardSource.Name,
                            triggeredEvent.CharacterSource.Name));
                    }
                    else
                    {
                        buff.Append(String.Format("Discarding of your {0} card triggers one of its effects.",
                            triggeredEvent.CardSource.Name));
                    }
                    break;
                // Drawing uses the same source order, with the main-player branch worded as the
                // player drawing the card.
                case ComponentTrigger.CardDraw:
                case ComponentTrigger.CardDrawCurse:
                    if (triggeredEvent.ItemSource != null)
                    {
                        buff.Append(String.Format("Drawing a {0} card triggers an effect on your {1}.",
                            triggeredEvent.CardSource.Name,
                            triggeredEvent.ItemSource.Name));
                    }
                    else if (triggeredEvent.CharacterSource != null && ReferenceEquals(triggeredEvent.CharacterSource, gameData.MainPlayer))
                    {
                        buff.Append(String.Format("You draw a {0} card.",
                            triggeredEvent.CardSource.Name));
                    }
                    else if (triggeredEvent.CharacterSource != null)
                    {
                        buff.Append(String.Format("Drawing a {0} card causes the {1} to react.",
                            triggeredEvent.CardSource.Name,
                            triggeredEvent.CharacterSource.Name));
                    }
                    else
                    {
                        buff.Append(String.Format("Drawing a {0} card triggers one of its effects.",
                            triggeredEvent.CardSource.Name));
                    }
                    break;
                // All four play variants share one message set and the same source order.
                case ComponentTrigger.CardPlay:
                case ComponentTrigger.CardPlayAttack:
                case ComponentTrigger.CardPlayCurse:
                case ComponentTrigger.CardPlayEffect:
                    if (triggeredEvent.ItemSource != null)
                    {
                        buff.Append(String.Format("Playing your {0} card triggers an effect on your {1}.",
                            triggeredEvent.CardSource.Name,
                            triggeredEvent.ItemSource.Name));
                    }
                    else if (triggeredEvent.CharacterSource != null && ReferenceEquals(triggeredEvent.CharacterSource, gameData.MainPlayer))
                    {
                        buff.Append(String.Format("You play your {0} card.",
                            triggeredEvent.CardSource.Name));
                    }
                    else if (triggeredEvent.CharacterSource != null)
                    {
                        buff.Append(String.Format("Playing your {0} card causes the {1} to react.",
                            triggeredEvent.CardSource.Name,
                            triggeredEvent.CharacterSource.Name));
                    }
                    else
                    {
                        buff.Append(String.Format("Playing your {0} card triggers one of its effects.",
                            triggeredEvent.CardSource.Name));
                    }
                    break;
                // Damage text is built in two parts: a subject naming who damaged whom, then a
                // clause naming the reacting item or card, else a full stop. Example: source the
                // main player, target a Goblin and item Shield give 'Your damage to the Goblin
                // triggers an effect on your Shield.'
                case ComponentTrigger.DamageCaused:
                case ComponentTrigger.DamageCausedArcane:
                case ComponentTrigger.DamageCausedPhysical:
                case ComponentTrigger.DamageTaken:
                case ComponentTrigger.DamageTakenArcane:
                case ComponentTrigger.DamageTakenPhysical:
                    if (ReferenceEquals(triggeredEvent.CharacterSource, gameData.MainPlayer))
                    {
                        if (ReferenceEquals(triggeredEvent.CharacterTarget, gameData.MainPlayer))
                        {
                            buff.Append("Your damage to yourself");
                        }
                        else
                        {
                            buff.Append(String.Format("Your damage to the {0}", triggeredEvent.CharacterTarget.Name));
                        }
                    }
                    else
                    {
                        // A null source lands here and is worded as damage to the player, whatever
                        // the target.
                        if (triggeredEvent.CharacterSource == null)
                        {
                            buff.Append("The damage to you");
                        }
                        else if (ReferenceEquals(triggeredEvent.CharacterTarget, gameData.MainPlayer))
                        {
                            buff.Append(String.Format("The {0}'s damage to you", triggeredEvent.CharacterSource.Name));
                        }
                        else
                        {
                            buff.Append(String.Format("The {0}'s damage to the {1}", 
                                triggeredEvent.CharacterSource.Name,
                                triggeredEvent.CharacterTarget.Name));
                        }
                    }
                    // Item beats card for the trailing clause; with neither set, the subject alone
                    // is closed with a full stop.
                    if (triggeredEvent.ItemSource != null)
                    {
                        buff.Append(String.Format(" triggers an effect on your {0}.",
                            triggeredEvent.ItemSource.Name));
                    }
                    else if (triggeredEvent.CardSource != null)
                    {
                        buff.Append(String.Format(" triggers an effect on your {0} card.",
                            triggeredEvent.CardSource.Name));
                    } 
                    else
                    {
                        buff.Append('.');
                    }
                    break;
                // Deck additions never mention a character; item beats card, and with neither set
                // a plain sentence is used.
                case ComponentTrigger.DeckAddition:
                case ComponentTrigger.DeckAdditionAttack:
                case ComponentTrigger.DeckAdditionCurse:
                case ComponentTrigger.DeckAdditionEffect:
                    if (triggeredEvent.ItemSource != null)
                    {
                        buff.Append(String.Format("Adding a card to your deck triggers an effect on your {0}.",
                            triggeredEvent.ItemSource.Name));
                    }
                    else if (triggeredEvent.CardSource != null)
                    {
                        buff.Append(String.Format("Adding the {0} card to your deck triggers an effect on the card.",
                            triggeredEvent.CardSource.Name));
                    }
                    else
                    {
                        buff.Append(String.Format("You add a card to your deck."));
                    }
                    break;
                // The main-player test comes before the card test, so a gain sourced from the main
                // player never names a card.
                case ComponentTrigger.DefenseGain:
                case ComponentTrigger.DefenseGainArcane:
                case ComponentTrigger.DefenseGainPhysical:
                    if (triggeredEvent.ItemSource != null)
                    {
                        buff.Append(String.Format("Your defense gain triggers an effect on your {0}.",
                            triggeredEvent.ItemSource.Name));
                    }
                    else if (triggeredEvent.CharacterSource != null && ReferenceEquals(triggeredEvent.CharacterSource, gameData.MainPlayer))
                    {
                        buff.Append("You gain defense.");
                    }
                    else if (triggeredEvent.CardSource != null)
                    {
                        buff.Append(String.Format("Your defense gain triggers an effect on your {0} card.",
                            triggeredEvent.CardSource.Name));
                    }
                    else
                    {
                        buff.Append("You gain defense.");
                    }
                    break;
                // End of combat names the item, then the card, with a plain sentence when neither
                // is set.
                case ComponentTrigger.EndOfMatch:
                    if (triggeredEvent.ItemSource != null)
                    {
                        buff.Append(String.Format("The end of combat triggers an effect on your {0}.",
                            triggeredEvent.ItemSource.Name));
                    }
                    else if (triggeredEvent.CardSource != null)
                    {
                        buff.Append(String.Format("The end of combat triggers an effect on your {0} card.",
                            triggeredEvent.CardSource.Name));
                    }
                    else
                    {
                        buff.Append("Combat ends.");
                    }
                    break;
                // Five-way order: item, main player, other character, card, then fallback; the
                // main-player branch and the fallback print the same sentence.
                case ComponentTrigger.EndOfTurn:
                    if (triggeredEvent.ItemSource != null)
                    {
                        buff.Append(String.Format("The end of the turn triggers an effect on your {0}.",
                            triggeredEvent.ItemSource.Name));
                    }
                    else if (triggeredEvent.CharacterSource != null && ReferenceEquals(triggeredEvent.CharacterSource, gameData.MainPlayer))
                    {
                        buff.Append("The turn ends.");
                    }
                    else if (triggeredEvent.CharacterSource != null)
                    {
                        buff.Append(String.Format("The end of the turn triggers an effect on the {0}.",
                            triggeredEvent.CharacterSource.Name));
                    }
                    else if (triggeredEvent.CardSource != null)
                    {
                        buff.Append(String.Format("The end of the turn triggers an effect on your {0} card.",
                            triggeredEvent.CardSource.Name));
                    }
                    else
                    {
                        buff.Append("The turn ends.");
                    }
                    break;
                // The item and card branches read CharacterSource.Name, so those wordings rely on
                // CharacterSource being set; a main-player source gets the generic sentence
                // instead.
                case ComponentTrigger.EnemyDeath:
                    if (triggeredEvent.ItemSource != null)
                    {
                        buff.Append(String.Format("The death of the {0} triggers an effect on your {1}.",
                            triggeredEvent.CharacterSource.Name,
                            triggeredEvent.ItemSource.Name));
                    }
                    else if (triggeredEvent.CharacterSource != null && ReferenceEquals(triggeredEvent.CharacterSource, gameData.MainPlayer))
                    {
                        buff.Append("An enemy dies.");
                    }
                    else if (triggeredEvent.CardSource != null)
                    {
                        buff.Append(String.Format("The death of the {0} triggers an effect on your {1} card.",
                            triggeredEvent.CharacterSource.Name,
                            triggeredEvent.CardSource.Name));
                    }
                    else if (triggeredEvent.CharacterSource!= null)
                    {
                        buff.Append(String.Format("The death of the {0} triggers its effects.",
                            triggeredEvent.CharacterSource.Name));
                    }
                    else
                    {
                        buff.Append("An enemy dies.");
                    }
                    break;
                // Same shape and order as EnemyDeath, with debuff wording.
                case ComponentTrigger.EnemyDebuff:
                    if (triggeredEvent.ItemSource != null)
                    {
                        buff.Append(String.Format("The debuff of the {0} triggers an effect on your {1}.",
                            triggeredEvent.CharacterSource.Name,
                            triggeredEvent.ItemSource.Name));
                    }
                    else if (triggeredEvent.CharacterSource != null && ReferenceEquals(triggeredEvent.CharacterSource, gameData.MainPlayer))
                    {
                        buff.Append("An enemy is debuffed.");
                    }
                    else if (triggeredEvent.CardSource != null)
                    {
                        buff.Append(String.Format("The debuff of the {0} triggers an effect on your {1} card.",
                            triggeredEvent.CharacterSource.Name,
                            triggeredEvent.CardSource.Name));
                    }
                    else if (triggeredEvent.CharacterSource!= null)
                    {
                        buff.Append(String.Format("The debuff of the {0} triggers its effects.",
                            triggeredEvent.CharacterSource.Name));
                    }
                    else
                    {
                        buff.Append("An enemy is debuffed.");
                    }
                    break;
                // Same shape and order as EnemyDeath, with wounding wording.
                case ComponentTrigger.EnemyDebuffWound:
                    if (triggeredEvent.ItemSource != null)
                    {
                        buff.Append(String.Format("Wounding the {0} triggers an effect on your {1}.",
                            triggeredEvent.CharacterSource.Name,
                            triggeredEvent.ItemSource.Name));
                    }
                    else if (triggeredEvent.CharacterSource != null && ReferenceEquals(triggeredEvent.CharacterSource, gameData.MainPlayer))
                    {
                        buff.Append("An enemy is wounded.");
                    }
                    else if (triggeredEvent.CardSource != null)
                    {
                        buff.Append(String.Format("Wounding the {0} triggers an effect on your {1} card.",
                            triggeredEvent.CharacterSource.Name,
                            triggeredEvent.CardSource.Name));
                    }
                    else if (triggeredEvent.CharacterSource!= null)
                    {
                        buff.Append(String.Format("Wounding the {0} triggers its effects.",
                            triggeredEvent.CharacterSource.Name));
                    }
                    else
                    {
                        buff.Append("An enemy is wounded.");
                    }
                    break;
                // Obtain tests the card first, and that branch also reads ItemSource.Name, so a
                // card-targeted obtain relies on the item being set.
                case ComponentTrigger.Obtain:
                    if (triggeredEvent.CardSource != null)
                    {
                        buff.Append(String.Format("Equipping the {0} triggers an effect on your {1} card.",
                            triggeredEvent.ItemSource.Name,
                            triggeredEvent.CardSource.Name));
                    }
                    else if (triggeredEvent.ItemSource != null)
                    {
                        buff.Append(string.Format("Equipping the {0} triggers an effect on it.",
                            triggeredEvent.ItemSource.Name));
                    }
                    else
                    {
                        buff.Append("The match ends.");
                    }
                    break;
                // Start of combat tests any character before the card and does not single out the
                // main player.
                case ComponentTrigger.StartOfMatch:
                    if (triggeredEvent.ItemSource != null)
                    {
                        buff.Append(String.Format("The start of combat triggers an effect on your {0}.",
                            triggeredEvent.ItemSource.Name));
                    }
                    else if (triggeredEvent.CharacterSource != null)
                    {
                        buff.Append(String.Format("The start of combat triggers an effect on the {0}.",
                            triggeredEvent.CharacterSource.Name));
                    }
                    else if (triggeredEvent.CardSource != null)
                    {
                        buff.Append(String.Format("The start of combat triggers an effect on your {0} card.",
                            triggeredEvent.CardSource.Name));
                    }
                    else
                    {
                        buff.Append("Combat starts.");
                    }
                    break;
                // Same order as EndOfTurn, with start-of-turn wording for both the main-player
                // branch and the fallback.
                case ComponentTrigger.StartOfTurn:
                    if (triggeredEvent.ItemSource != null)
                    {
                        buff.Append(String.Format("The start of a new turn triggers an effect on your {0}.",
                            triggeredEvent.ItemSource.Name));
                    }
                    else if (triggeredEvent.CharacterSource != null && ReferenceEquals(triggeredEvent.CharacterSource, gameData.MainPlayer))
                    {
                        buff.Append("A new turn starts.");
                    }
                    else if (triggeredEvent.CharacterSource != null)
                    {
                        buff.Append(String.Format("The start of a new turn triggers an effect on the {0}.",
                            triggeredEvent.CharacterSource.Name));
                    }
                    else if (triggeredEvent.CardSource != null)
                    {
                        buff.Append(String.Format("The start of a new turn triggers an effect on your {0} card.",
                            triggeredEvent.CardSource.Name));
                    }
                    else
                    {
                        buff.Append("A new turn starts.");
                    }
                    break;
                default:
                    // Use triggers return before anything is shown, so they add no dialog line.
                    if (triggeredEvent.Trigger == ComponentTrigger.Use)
                    {
                        return;
                    }

                    throw new Exception("Unexpected component trigger");
            }
            // The private overload appends the narrative and shows the finished line.
            ShowDialogForTriggeredEvent(buff, triggeredEvent);
        }
        /// <summary>
        /// Each narrative string is appended after a single space, and the whole line becomes
        /// sister in-game text without clearing the screen. Example: 'You play your Strike card.'
        /// with narrative 'Deal 5 damage.' shows 'You play your Strike card. Deal 5 damage.'
        /// </summary>
        private void ShowDialogForTriggeredEvent(StringBuilder buff, TriggeredEvent triggeredEvent)
        {
            foreach (var text in triggeredEvent.EventResult.Narrative)
            {
                buff.Append(' ');
                buff.Append(text);
            }

            ShowDialog(buff.ToString(), DialogSpeaker.SisterInGame, false);
        }

        /// <summary>
        /// Maps an action name, the text after [Action], to a game-controller call. Tests run in
        /// source order; the StartsWith tests accept any suffix. Unknown names throw.
        /// </summary>
        private void HandleDialogChoiceAction(string actionID)
        {
            if (actionID == "Start_Tutorial")
            {
                gameController.tutorialController.StartTutorial();
            }
            else if (actionID == "Start_Chapter1")
            {
                gameController.StartChapter1();
            }
            else if (actionID == "Start_Registration")
            {
                gameController.StartRegistration();
            }
            else if (actionID.StartsWith("SelectClass_"))
            {
                // Example: 'SelectClass_Rogue' selects class name 'Rogue' and then shows entry
                // 'Selected_Rogue', which must exist in a loaded sequence or ShowDialogEntry
                // throws.
                var playerClassName = actionID.Substring("SelectClass_".Length);
                var playerClass = gameController.newGameController.GetClassFromName(playerClassName);
                gameController.newGameController.HandleClassSelection(playerClass);
                ShowDialogEntry("Selected_" + playerClassName);
            }
            else if (actionID.StartsWith("NameSelected_"))
            {
                // The whole suffix after NameSelected_ is passed on as the chosen name.
                gameController.newGameController.HandleNameSelection(actionID.Substring("NameSelected_".Length));
            }
            else if (actionID == "SelectStartingGear")
            {
                // Started but not awaited; this method returns at once.
                StartCoroutine(gameController.newGameController.SelectStartingGear());
            }
            else if (actionID == "ViewDeck")
            {
                // Shows the player's whole deck, passing 0 as both the minimum and maximum card
                // count.
                StartCoroutine(
                    gameController.deckDisplayController.ShowDialog(
                        GameData.GetInstance().MainPlayer.PlayerDeck,
                        "Starting Deck", 0, 0));
            }
            else if (actionID == "StartFirstDungeon")
            {
                gameController.StartDungeon1(true);
            }
            else if (actionID == "StartFirstDungeonNoStory") 
            {
                gameController.StartDungeon1(false);
            }
            else if (actionID == "StartDungeon2") 
            {
                gameController.StartDungeon2();
            }
            else if (actionID == "StartDungeon3")
            {
                gameController.StartDungeon3();
            }
            else if (actionID.StartsWith("StartEncounter"))
            {
                // Matched by StartsWith, so any action beginning with StartEncounter starts the
                // current location's encounter and the suffix is ignored.
                StartCoroutine(gameController.StartEncounterForCurrentLocation());
            }
            else if (actionID == "RecklessAndFill")
            {
                // First pool special case
                var player = GameData.GetInstance().MainPlayer;
                // Both first-pool actions set currency to half of MaxCurrency, refresh the loadout
                // display, then show different follow-up entries.
                player.Currency = player.MaxCurrency / 2;
                gameController.characterSheetController.UpdateLoadoutUI();
                ShowDialogEntry("Dungeon_FirstPoolReckless");
            }
            else if (actionID == "IgnoreAndFill")
            {
                var player = GameData.GetInstance().MainPlayer;
                player.Currency = player.MaxCurrency / 2;
                gameController.characterSheetController.UpdateLoadoutUI();
                ShowDialogEntry("Dungeon_FirstPoolIgnore");
            }
            else if (actionID == "StartCurrentEvent")
            {
                gameController.StartCurrentEvent();
            }
            else if (actionID.StartsWith("EnterGameMapLocation_"))
            {
                // The location ID is the suffix after EnterGameMapLocation_; it is selected before
                // StartCurrentEvent so the event started belongs to the new location.
                var locationID = actionID.Substring("EnterGameMapLocation_".Length);
                gameController.SelectGameMapLocation(locationID);
                gameController.StartCurrentEvent();
            }
            else if (actionID == "EnterFinalBoss")
            {
                StartCoroutine(gameController.StartEncounterForCurrentLocation(isBoss: true));
            }
            else if (actionID == "Advance" || actionID == "Leave")
            {
                // Advance and Leave behave the same; the Leave choice added by quick-story results
                // reaches this branch.
                gameController.AdvanceGameLocation();
                gameController.StartCurrentEvent();
            }
            else if (actionID == "NewGame")
            {
                gameController.newGameController.StartNewGameUI();
            }
            else if (actionID == "RestoreLatest")
            {
                // Every restore action passes withPerks true; RestoreLatest gives no chapter, the
                // others name one.
                StartCoroutine(gameController.LoadGame(withPerks: true));
            }
            else if (actionID == "RestoreChapter1")
            {
                StartCoroutine(gameController.LoadGame(GameChapter.Chapter1, withPerks: true));
            }
            else if (actionID == "RestoreChapter2")
            {
                StartCoroutine(gameController.LoadGame(GameChapter.Chapter2, withPerks: true));
            }
            else if (actionID == "RestoreChapter3")
            {
                StartCoroutine(gameController.LoadGame(GameChapter.Chapter3, withPerks: true));
            }
            else if (actionID == "EndGame")
            {
                // Dialog is cleared and the latest save removed before the end screen is shown.
                ClearDialog();
                gameController.ClearLatestSave();
                StartCoroutine(gameController.gameEndController.ShowDialog());
            }
            else
            {
                throw new Exception("Unable to handle Dialog Choice action: " + actionID);
            }
        }
        /// <summary>
        /// Runs a quick-story choice as a pipeline: card picker, then either item picker or
        /// encounter, then UI refreshes, then narrative. Each picker step replaces result with the
        /// selection handler's result. storyID is null for link IDs that had no dot.
        /// </summary>
        private IEnumerator HandleQuickStoryChoice(string storyID, string storyLinkID)
        {
            var result = QuickStoryEvent.HandleChoice(storyID, storyLinkID);
            if (result.IsCardChoiceRequired)
            {
                yield return StartCoroutine(
                    gameController.deckDisplayController.ShowDialog(
                        result.CardChoices,
                        result.CardChoiceTitle,
                        result.CardChoiceMin,
                        result.CardChoiceMax));
                result = QuickStoryEvent.HandleCardSelection(storyID, storyLinkID, 
                    gameController.deckDisplayController.SelectedCards.ToList());
            }
            // Item and encounter are exclusive through else: when the item step runs, the
            // encounter flag is not tested.
            if (result.IsItemChoiceRequired)
            {
                yield return StartCoroutine(
                    gameController.itemChoiceController.ShowDialog(
                        result.ItemChoices,
                        result.ItemChoiceTitle,
                        result.ItemChoiceDeclineText,
                        result.ItemChoiceRequiresChoice));
                result = QuickStoryEvent.HandleItemSelection(storyID, storyLinkID, 
                    gameController.itemChoiceController.SelectedItem);
            }
            else if (result.IsEnemyEncounterRequired)
            {
                // An encounter ends the coroutine at once, with no UI refresh and no narrative.
                StartEncounterForGameEventResult(result);
                yield break;
            }

            if (result.IsCharacterSheetUpdateRequired)
            {
                gameController.characterSheetController.UpdateLoadoutUI();
            }
            if (result.IsCharacterHealthUpdateRequired)
            {
                // Unlike the event path, health changes here are awaited as an animation before
                // any narrative appears.
                yield return StartCoroutine(gameController.encounterController.RunHealthBarAnimations());
            }
            // Only a non-empty narrative replaces the dialog: each line becomes sister in-game
            // text, followed by a single Leave choice that the [Action] branch turns into
            // advancing the location.
            if (result.Narrative.Count > 0)
            {
                ClearDialog();
                foreach (var narrative in result.Narrative)
                {
                    AddSisterInGameDialog(narrative);
                }
                var leaveChoice = new DialogChoice() { LinkID = "[Action]Leave", UserText = "Leave" };
                AddChoice(leaveChoice);

                // Class, loadout and health displays are refreshed after the narrative is on
                // screen.
                gameController.characterSheetController.UpdateClassInfoUI();
                gameController.characterSheetController.UpdateLoadoutUI();
                gameController.encounterController.UpdatePlayerCharacterUI();
            }
        }
        /// <summary>
        /// A null template means the encounter for the current location; otherwise the result's
        /// template is used. Both coroutines are started without being awaited.
        /// </summary>
        private void StartEncounterForGameEventResult(GameEventResult result)
        {
            if (result.EnemyEncounterTemplate == null)
            {
                StartCoroutine(gameController.StartEncounterForCurrentLocation());
            }
            else
            {
                StartCoroutine(gameController.StartEnemyEncounter(result.EnemyEncounterTemplate));
            }
        }
        /// <summary>
        /// Runs for entries flagged Preprocess, before they are shown, and changes game state or
        /// the entry itself based on InternalID. Edits go to the entry object held by the sequence,
        /// so they persist for later visits. A flagged entry with no matching case throws.
        /// </summary>
        private void HandleDialogEntryPreprocess(DialogEntry entry)
        {
            GameData gameData = GameData.GetInstance();

            // Matched by StartsWith, so every entry whose ID begins with SelectAName goes to the
            // new-game controller.
            if (entry.InternalID.StartsWith("SelectAName"))
            {
                gameController.newGameController.PreprocessSelectANameDialog(entry);
            }
            else if (entry.InternalID == "CharacterSheet")
            {
                gameController.characterSheetController.UpdateClassInfoUI();
                gameController.characterSheetController.ShowCharacterSheet();
                gameController.encounterController.ShowEncounterUI();
                // Started without being awaited, so the entry is shown while the encounter UI is
                // still collapsing.
                StartCoroutine(gameController.encounterController.CollapseEncounterUI());

                // Dev only option
                if (gameData.Mode != GameplayMode.Story)
                {
                    // Adds the skip choice in every mode other than Story.
                    entry.AddChoice("SkipToEnd", "Let's skip ahead a bit");
                }
            }
            else if (entry.InternalID.StartsWith("Chapter2"))
            {
                GameData data = GameData.GetInstance();
                // Records the Chapter2 choice in History by substrings of the entry ID, tested in
                // order; an ID containing none of them leaves History unchanged.
                if (entry.InternalID.Contains("Kevin")) {
                    data.History.Chapter2 = Chapter2Choice.TalkToKevin;
                } else if (entry.InternalID.Contains("Alone")) {
                    data.History.Chapter2 = Chapter2Choice.SitAlone;
                } else if (entry.InternalID.Contains("Ali")) {
                    data.History.Chapter2 = Chapter2Choice.TalkToAli;
                }
            }
            else if (entry.InternalID == "Chapter3_VendingCandyThirdTry")
            {
                GameData data = GameData.GetInstance();
                // Reads the history recorded during Chapter2 preprocessing; for that one choice
                // the entry's text and choices are replaced by a single continuation.
                if (data.History.Chapter2 == Chapter2Choice.TalkToAli)
                {
                    entry.Text = "You turn to the stranger to thank him and notice that it is no stranger at all, but Ali, your friend from lunch.";
                    entry.Choices.Clear();
                    entry.AddChoice("Chapter3_Ali1", "Ali!");
                }
            }
            else if (entry.InternalID == "Defeat_RestoreGame")
            {
                // This local hides the gameController field and is fetched through the static
                // accessor instead.
                var gameController = GameControllerScript.GetInstance();
                // Restore choices are added only for chapters that have a save.
                if (gameController.HasSave(GameChapter.Chapter2))
                {
                    entry.AddChoice("[Action]RestoreChapter2", "Restore from the start of the second dungeon");
                }
                if (gameController.HasSave(GameChapter.Chapter3))
                {
                    entry.AddChoice("[Action]RestoreChapter3", "Restore from the start of the third dungeon");
                }
            }
            else if (entry.InternalID == "Finale_OneMoreThing")
            {
                var data = GameData.GetInstance();
                // One question is added for each listed item the player holds, in the fixed order
                // below, using ItemPool to map item IDs to item objects.
                if (data.MainPlayer.Inventory.ContainsKey(data.ItemPool["I_GRUE_REPELLENT"]))
                {
                    entry.AddChoice("Finale_Grue", "What exactly is a Grue?");
                }
                if (data.MainPlayer.Inventory.ContainsKey(data.ItemPool["I_GRIND_MINERAL"]))
                {
                    entry.AddChoice("Finale_Grind", "What was the mineral for?");
                }
                if (data.MainPlayer.Inventory.ContainsKey(data.ItemPool["I_CRYSTAL_CUP"]))
                {
                    entry.AddChoice("Finale_Gamble", "How do you win that other game?");
                }
                if (data.MainPlayer.Inventory.ContainsKey(data.ItemPool["I_ARENA_BELT"]))
                {
                    entry.AddChoice("Finale_Arena", "Think you could make me a belt?");
                }
                if (data.MainPlayer.Inventory.ContainsKey(data.ItemPool["I_INFINITY_CHARM"]))
                {
                    entry.AddChoice("Finale_Math", "So... infinity equals one?");
                }
                if (data.MainPlayer.Inventory.ContainsKey(data.ItemPool["I_OMEGA_CHARM"]))
                {
                    entry.AddChoice("Finale_Philosophy", "What is the nature of a bridge?");
                }
                if (data.MainPlayer.Inventory.ContainsKey(data.ItemPool["I_HEART_CHARM"]))
                {
                    entry.AddChoice("Finale_Love", "I just wanted to make sure you are ok");
                }
                if (data.MainPlayer.Inventory.ContainsKey(data.ItemPool["I_ANKH_CHARM"]))
                {
                    entry.AddChoice("Finale_God", "Did you mean that stuff about God?");
                }
                if (data.MainPlayer.Inventory.ContainsKey(data.ItemPool["I_BANJOLA_STRING"]))
                {
                    entry.AddChoice("Finale_Song", "What does 'prime the pump' actually mean?");
                }
                if (data.MainPlayer.Inventory.ContainsKey(data.ItemPool["I_WOLF_TOOTH"]))
                {
                    entry.AddChoice("Finale_Story", "Why are campfire stories so dark?");
                }
            }
            else {
                throw new Exception("Expected to preprocess a dialog entry, but no handler case found: " + entry.InternalID);
            }
        }

        /// <summary>
        /// Wraps free text in a new entry with ID Custom and shows it; the entry becomes
        /// CurrentEntry, so choices added right after, as ShowDialogForPoolCompletion does, are
        /// recorded on it.
        /// </summary>
        public void ShowDialog(string textToDisplay, DialogSpeaker speaker, bool clearScreen)
        {
            DialogEntry entry = new DialogEntry("Custom");
            entry.Text = textToDisplay;
            entry.Speaker = speaker;
            entry.ClearScreen = clearScreen;
            ShowDialogEntry(entry);
        }
        /// <summary>
        /// Shows the chapter sequence's starting entry; throws if no chapter sequence is loaded.
        /// </summary>
        public void ShowInitialDialogEntry()
        {
            if (chapterSequence == null)
            {
                throw new Exception("Tried to show dialog when no DialogSequence was loadded");
            }

            ShowDialogEntry(chapterSequence.InitialEntryID);
        }

        public void ShowDialogEntry(string id)
        {
            ShowDialogEntry(id, false);
        }
        /// <summary>
        /// Resolves an ID to an entry, chapter sequence first, and throws KeyNotFoundException when
        /// neither sequence has it. ignoreScreenClear is passed through so instant chains can
        /// append instead of clearing.
        /// </summary>
        public void ShowDialogEntry(string id, bool ignoreScreenClear)
        {
            if (String.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException("id");
            }

            bool inChapterSeqeunce = chapterSequence.Entries.ContainsKey(id);
            // Unlike FindEntry, the event sequence is searched whether or not an event is loaded.
            bool inEventSequence = eventSequence != null && eventSequence.Entries.ContainsKey(id);
            DialogEntry entry = null;
            if (inChapterSeqeunce)
            {
                entry = chapterSequence.Entries[id];
            }
            else if (inEventSequence)
            {
                entry = eventSequence.Entries[id];
            }
            else
            {
                throw new KeyNotFoundException("Tried to show dialog entry for an ID not currently in the loaded DialogSequence(s): " + id);
            }
            ShowDialogEntry(entry, ignoreScreenClear);
        }

        public void ShowDialogEntry(DialogEntry entry)
        {
            ShowDialogEntry(entry, false);
        }
        /// <summary>
        /// Shows one entry in a fixed order: preprocess, set CurrentEntry, optionally clear,
        /// resolve placeholders, render by speaker, then either follow the Instant link or add the
        /// choices.
        /// </summary>
        public void ShowDialogEntry(DialogEntry entry, bool ignoreScreenClear)
        {
            if (entry == null)
            {
                throw new ArgumentNullException("entry");
            }
            if (chapterSequence == null)
            {
                throw new Exception("Tried to show dialog when no DialogSequence was loadded");
            }

            // Preprocessing runs before text is resolved, so changes it makes to Text and Choices
            // appear in this display.
            if (entry.Preprocess)
            {
                HandleDialogEntryPreprocess(entry);
            }

            // Set before rendering so AddChoice, called below, records choices on this entry.
            CurrentEntry = entry;
            // ignoreScreenClear lets an instant follow-up keep the lines of the entry that chained
            // to it.
            if (entry.ClearScreen && !ignoreScreenClear)
            {
                ClearDialog();
            }

            // Replace returns a new string, so entry.Text keeps its placeholders for later visits.
            string toDisplay = ResolveDialogText(entry);

            if (entry.Speaker == DialogSpeaker.BrotherInGame)
            {
                AddBrotherInGameDialog(toDisplay);
            }
            else if (entry.Speaker == DialogSpeaker.SisterInGame)
            {
                AddSisterInGameDialog(toDisplay);
            }
            else if (entry.Speaker == DialogSpeaker.BrotherOutOfGame)
            {
                ShowBrotherOutOfGameDialog(toDisplay);
            }
            else if (entry.Speaker == DialogSpeaker.SisterOutOfGame)
            {
                ShowSisterOutOfGameDialog(toDisplay);
            }
            else
            {
                throw new Exception("Unknown speaker given to dialog presenter");
            }

            // Instant links recurse with ignoreScreenClear true, so a chain A to B to C shows all
            // three texts together and only C's choices; the choices of A and B are never added.
            if (!String.IsNullOrEmpty(entry.Instant))
            {
                // Instant transition, without interaction
                ShowDialogEntry(entry.Instant, true);
            }
            else
            {
                // Allow for interaction
                ClearChoices();
                // Existing choice lines are cleared first, so only this entry's choices remain
                // even when its text was appended.
                AddChoices(entry);
            }
        }

        /// <summary>
        /// Replaces fixed placeholders with current player and dungeon master data. Example:
        /// 'Welcome, {PlayerName} the {Class}' with name Sam and class Rogue becomes 'Welcome, Sam
        /// the Rogue'. Braces not listed here are left as they are.
        /// </summary>
        private string ResolveDialogText(DialogEntry entry)
        {
            if (entry == null) 
            {
                return String.Empty;
            }

            GameData gameData = GameData.GetInstance();
            return entry.Text
                .Replace("{PlayerName}", gameData.MainPlayer.Name)
                .Replace("{Class}", gameData.MainPlayer.ClassName)
                .Replace("{DungeonMasterName}", gameData.DungeonMaster.Name)
                .Replace("{SirOrMadam}", gameData.MainPlayer.IsMale ? "sir" : "madam");
        }

        /// <summary>
        /// Same placeholders as ResolveDialogText except {SirOrMadam}, which stays literal in
        /// choice text; an empty label yields an empty string.
        /// </summary>
        private string ResolveDialogChoiceText(DialogChoice choice)
        {
            if (choice == null || String.IsNullOrEmpty(choice.UserText))
            {
                return String.Empty;
            }

            GameData gameData = GameData.GetInstance();
            return choice.UserText
                .Replace("{PlayerName}", gameData.MainPlayer.Name)
                .Replace("{Class}", gameData.MainPlayer.ClassName)
                .Replace("{DungeonMasterName}", gameData.DungeonMaster.Name);
        }

        /// <summary>
        /// Out-of-game speakers show only the first choice, as the bubble's next link, and First
        /// throws if the entry has no choices. In-game entries get one line per visible choice.
        /// </summary>
        public void AddChoices(DialogEntry entry)
        {
            if (entry.Speaker == DialogSpeaker.BrotherOutOfGame 
                || entry.Speaker == DialogSpeaker.SisterOutOfGame)
            {
                // Handle speech bubbles
                var choice = entry.Choices.Values.First();
                string userText = ResolveDialogChoiceText(choice);
                // Wraps the label in a Link-styled TextMeshPro link whose ID is the choice's
                // LinkID.
                speechBubbleNext.text = string.Format("<style=Link><link={0}>{1}</link></style>", choice.LinkID, userText);
                speechBubbleNext.gameObject.SetActive(true);
            }
            else
            {
                // Handle in-game conversation
                foreach (var choice in entry.Choices.Values)
                {
                    AddChoice(choice);
                }
            }
        }
        /// <summary>
        /// Hidden choices are skipped and not recorded. A visible choice is stored on CurrentEntry
        /// only if its LinkID is new there, so an existing choice with that ID keeps its
        /// VisitCount. The label goes into a Link-styled TextMeshPro link whose ID is LinkID.
        /// </summary>
        public void AddChoice(DialogChoice choice)
        {
            if (!choice.ShouldShowChoice())
            {
                return;
            }

            if (!CurrentEntry.Choices.ContainsKey(choice.LinkID))
            {
                CurrentEntry.Choices[choice.LinkID] = choice;
            }
            string userText = ResolveDialogChoiceText(choice);
            TextMeshProUGUI queryText = Instantiate(inGameChoiceTextPrefab, choicesPanel.transform,
                false);
            queryText.text = string.Format("<style=Link><link={0}>{1}</link></style>", choice.LinkID, userText);
        }
        /// <summary>
        /// Recorded the same way as AddChoice, but the label gets the DisabledLink style and no
        /// link tag, so it is shown without a link ID.
        /// </summary>
        public void AddDisabledChoice(DialogChoice choice)
        {
            if (!choice.ShouldShowChoice())
            {
                return;
            }

            if (!CurrentEntry.Choices.ContainsKey(choice.LinkID))
            {
                CurrentEntry.Choices[choice.LinkID] = choice;
            }

            string userText = ResolveDialogChoiceText(choice);
            TextMeshProUGUI queryText = Instantiate(inGameChoiceTextPrefab, choicesPanel.transform,
                false);
            queryText.text = string.Format("<style=DisabledLink>{1}</style>", choice.LinkID, userText);

        }

        /// <summary>
        /// Each child is detached before being destroyed: Destroy only takes effect at the end of
        /// the frame, so without SetParent(null) childCount would not drop and the loop would not
        /// end.
        /// </summary>
        public void ClearDialog()
        {
            RectTransform rectTransform = dialogPanel.GetComponent<RectTransform>();
            while (rectTransform.childCount > 0)
            {
                var child = rectTransform.GetChild(0);
                child.SetParent(null);
                Destroy(child.gameObject);
            }
            // Bubbles are hidden, not destroyed, because ShowSpeechBubbleDialog reuses them.
            speechBubbleSister.gameObject.SetActive(false);
            speechBubbleBrother.gameObject.SetActive(false);
            ClearChoices();
        }
        public void ClearChoices()
        {
            RectTransform rectTransform  = choicesPanel.GetComponent<RectTransform>();
            while (rectTransform.childCount > 0)
            {
                var child = rectTransform.GetChild(0);
                child.SetParent(null);
                Destroy(child.gameObject);
            }
            // The bubble next link is hidden along with the choice lines.
            speechBubbleNext.gameObject.SetActive(false);
        }

        /// <summary>
        /// Passes the sister bubble as the one to fill and the brother bubble as the other; the
        /// layout runs as a coroutine, so this returns before any move finishes.
        /// </summary>
        public void ShowSisterOutOfGameDialog(string text)
        {
            RectTransform brotherRect = speechBubbleBrother.GetComponent<RectTransform>();
            RectTransform sisterRect = speechBubbleSister.GetComponent<RectTransform>();

            StartCoroutine(ShowSpeechBubbleDialog(text, sisterRect, brotherRect));
        }
        /// <summary>
        /// Mirror of the sister version with the two bubbles swapped.
        /// </summary>
        public void ShowBrotherOutOfGameDialog(string text)
        {
            RectTransform brotherRect = speechBubbleBrother.GetComponent<RectTransform>();
            RectTransform sisterRect = speechBubbleSister.GetComponent<RectTransform>();

            StartCoroutine(ShowSpeechBubbleDialog(text, brotherRect, sisterRect));
        }

        public void AddBrotherInGameDialog(string text)
        {
            TextMeshProUGUI queryText = Instantiate(brotherGameTextPrefab, dialogPanel.transform,
                false);
            // Sets the new line as the last child, after the lines already in the panel.
            queryText.transform.SetSiblingIndex(dialogPanel.childCount - 1);
            queryText.text = text;
        }
        public void AddSisterInGameDialog(string text)
        {
            TextMeshProUGUI queryText = Instantiate(sisterGameTextPrefab, dialogPanel.transform,
                false);
            queryText.transform.SetSiblingIndex(dialogPanel.childCount - 1);
            queryText.text = text;
        }

        /// <summary>
        /// True while either bubble is active; ShowSpeechBubbleDialog uses it to choose a layout.
        /// </summary>
        public bool IsSpeechBubbleShowing()
        {
            return speechBubbleSister.gameObject.activeSelf || speechBubbleBrother.gameObject.activeSelf;
        }

        /// <summary>
        /// Sets the bubble's text, then places it by which bubbles are active: left in place if
        /// alone, put in the top slot if neither shows, put below the other if only the other
        /// shows, or rearranged with an animation if both show. The next link is hidden during the
        /// animation and shown again afterward. oldText is kept for the case where the bubble being
        /// updated is the lower one.
        /// </summary>
        private IEnumerator ShowSpeechBubbleDialog(string text, RectTransform bubbleRect, RectTransform otherRect)
        {
            var bubbleText = bubbleRect.GetComponentInChildren<TextMeshProUGUI>();
            var oldText = bubbleText.text;
            bubbleText.text = text;

            // Set position of the bubble, based on which are showing
            var bubbleAnchoredPosition = new Vector2(speechBubbleLeftPadding, -1 * speechBubbleTopPadding);
            // The first test catches a bubble that is already showing alone, so only its text
            // changes and nothing moves.
            if (bubbleRect.gameObject.activeSelf && !otherRect.gameObject.activeSelf)
            {
                // Nothing to do, already showing 
                yield break;
            }
            else if (!IsSpeechBubbleShowing())
            {
                // Just showing this one, don't need to change anything
                bubbleRect.anchoredPosition = bubbleAnchoredPosition;
                // Neither bubble was active, so this one goes to the top slot at (15, -100).
                bubbleRect.gameObject.SetActive(true);
                yield break;
            }
            else if (!bubbleRect.gameObject.activeSelf && otherRect.gameObject.activeSelf)
            {
                // Both showing, already this one on the bottom
                bubbleAnchoredPosition.y -= otherRect.rect.height + speechBubbleSeparation;
                // Example: other bubble height 80 gives y = -100 - (80 + 15) = -195, 15 below the
                // other's bottom edge while the other sits in the top slot.
                bubbleRect.anchoredPosition = bubbleAnchoredPosition;
                bubbleRect.gameObject.SetActive(true);
                yield break;
            }
            else
            {
                // Both showing, need to move the other one down
                float duration = 0.3f;

                // Turn off the next button while things move about
                speechBubbleNext.gameObject.SetActive(false);

                // A larger y is higher in anchored space, so this branch is the updated bubble
                // sitting on top: it is hidden, the other slides to the top slot with duration
                // 0.3, and this one reappears below it with the new text.
                if (bubbleRect.anchoredPosition.y > otherRect.anchoredPosition.y)
                {
                    // Hide the speech bubble, we'll reshow it in a moment after moving other down
                    bubbleRect.gameObject.SetActive(false);

                    // Move current position to the bottom
                    yield return StartCoroutine(
                        gameController.animationController.MoveAnchoredPosition(otherRect, 
                        bubbleAnchoredPosition, duration));

                    // Move the new position
                    bubbleAnchoredPosition.y = otherRect.anchoredPosition.y - otherRect.rect.height - speechBubbleSeparation;
                    // Placed relative to the other bubble's final position, read after its move
                    // has finished.
                    bubbleRect.anchoredPosition = bubbleAnchoredPosition;

                    bubbleRect.gameObject.SetActive(true);

                    // Restore the next button 
                    speechBubbleNext.gameObject.SetActive(true);
                }
                else
                {
                    // Set the bottom text back to its original, so we don't see it change into the text for the top position
                    bubbleText.text = oldText;
                    // Here the updated bubble is the lower one: its old text is shown during the
                    // move, the other bubble is hidden, and this one slides to the top slot before
                    // its new text is set.
                    otherRect.gameObject.SetActive(false);

                    // Move this one down
                    yield return StartCoroutine(
                        gameController.animationController.MoveAnchoredPosition(bubbleRect, 
                        bubbleAnchoredPosition, duration));

                    // Set the text again, now in the proper place
                    bubbleText.text = text;
                    // Position is also set directly after the animation, so the bubble ends
                    // exactly on the top slot.
                    bubbleRect.anchoredPosition = bubbleAnchoredPosition;

                    bubbleRect.gameObject.SetActive(true);

                    // Restore the next button 
                    speechBubbleNext.gameObject.SetActive(true);
                }

            }

        }

        private RectTransform GetSpeechBubbleParent()
        {
            // Returns the RectTransform of the sister bubble's parent object.
            return speechBubbleSister.transform.parent.GetComponent<RectTransform>();
        }

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
