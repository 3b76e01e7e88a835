/*
 * Runs Tragic's scripts in a started session and drives them with text commands fed to it. Each
 * test first assigns the inherited session field. The first test clicks the links of a hand-built
 * two-choice entry and checks which entry becomes current and which link IDs reach the loaded game
 * event. The second adds a card, runs a quick story, opens the deck view and reads the shown card
 * texts by their keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using MINELIX.Tragic.Controller;
using MINELIX.Tragic.Model;
using MINELIX.Tragic.Model.Events;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Tragic's view scripts: a click on a dialog link, the deck display's card texts, through the scene the start builds.
    /// </summary>
    [Collection("World")]
    public class TragicViewTests : TragicScreen
    {
        // An event that notes the links it is handed and answers with an entry of the chapter.
        class NotingEvent : IGameEvent
        {
            /// <summary>
            /// Link IDs in the order the dialog handed them in.
            /// </summary>
            public readonly List<string> Links = new List<string>();

            public GameEventResult StartEvent() { return new GameEventResult(); }

            public GameEventResult HandleDialogChoiceMade(string linkID, DialogEntry responseEntry)
            {
                Links.Add(linkID);
                // The assertions expect the dialog to show this entry after a click that reaches
                // the event.
                return new GameEventResult { EntryID = "TutorialStory_01" };
            }
        }

        [Fact]
        public void AClickedLinkGoesToTheFirstVisitLinkThenTheChaptersEntryThenTheEvent()
        {
            session = Session.Start("tragic");
            DialogControllerScript dialog = GameControllerScript.GetInstance().dialogController;
            dialog.LoadDialogSequence("Prologue");
            NotingEvent gameEvent = new NotingEvent();
            dialog.LoadGameEvent(gameEvent, null);
            DialogEntry fork = new DialogEntry("Fork", DialogSpeaker.SisterInGame, "Two passages.");
            // Only this choice has an InitialLinkID, so the first click on it should lead to that
            // entry and later clicks to its LinkID.
            fork.Choices["TutorialStory_02"] = new DialogChoice { LinkID = "TutorialStory_02", UserText = "Left", InitialLinkID = "Prologue_Yes" };
            fork.Choices["Right"] = new DialogChoice { LinkID = "Right", UserText = "Right" };

            string Click(string id)
            {
                // Showing the fork before each click makes every click start from the same entry.
                dialog.ShowDialogEntry(fork);
                // Fails if any output line of the link command starts with "no ".
                Assert.DoesNotContain(session.Feed("link " + id), l => l.StartsWith("no "));
                return dialog.CurrentEntry.InternalID;
            }

            Assert.Equal("Prologue_Yes", Click("TutorialStory_02"));
            Assert.Equal("TutorialStory_02", Click("TutorialStory_02"));
            // Neither click on the chapter link reached the event.
            Assert.Empty(gameEvent.Links);
            Assert.Equal("TutorialStory_01", Click("Right"));
            Assert.Equal(new[] { "Right" }, gameEvent.Links);
            Assert.Empty(SceneRunner.Errors);
        }

        [Fact]
        public void TheDeckShowsACardsTextFromItsComponentsAfterMirrorsReversesIt()
        {
            session = Session.Start("tragic");
            Run("key LeftControl LeftShift");
            Console("JumpTo Dungeon1", "AddCard SH_QUICK_STAB", "StartQuickStory MIRRORS");
            Run("link [QuickStory]MIRRORS.MIRROR", "wait 40");
            Console("ViewDeck player");
            Dictionary<string, string> texts = session.Texts();
            // Finds the first DeckCard key whose value is the card name, then replaces "Name" with
            // "Text" in that key to read the card text; First throws if no key matches.
            string CardText(string name) { return texts[texts.First(t => t.Key.StartsWith("DeckCard") && t.Value == name).Key.Replace("Name", "Text")]; }

            Assert.Equal("Deal 6 arcane damage", CardText("Quick Stab"));
            Assert.Equal("Attack with your Weapon", CardText("Strike"));
        }
    }
}
