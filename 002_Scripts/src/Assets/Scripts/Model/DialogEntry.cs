using System.Collections.Generic;

namespace MINELIX.Tragic.Model
{
    /// <summary>
    /// A piece of dialog: who says it, the text, and the choices offered after it (in the order added).
    /// </summary>
    public class DialogEntry
    {
        public string InternalID { get; set; }
        public string Text { get; set; }
        public DialogSpeaker Speaker { get; set; }
        public bool ClearScreen { get; set; }

        // True if the game builds the entry's content before showing it.
        public bool Preprocess { get; set; }

        // ID of an entry shown straight after this one, without animation.
        public string Instant { get; set; }
        /// <summary>
        /// Keyed by LinkID, so two choices leading to the same link cannot coexist.
        /// </summary>
        public Dictionary<string, DialogChoice> Choices { get; private set; }

        public DialogEntry(string internalID)
        {
            InternalID = internalID;
            // Default speaker when only an ID is given. The other constructors overwrite it.
            Speaker = DialogSpeaker.SisterInGame;
            Choices = new Dictionary<string, DialogChoice>();
        }

        public DialogEntry(string internalID, DialogSpeaker speaker, string text)
            : this(internalID, speaker, text, false)
        {
        }

        public DialogEntry(string internalID, DialogSpeaker speaker, string text, bool clearScreen)
            : this(internalID)
        {
            Speaker = speaker;
            Text = text;
            ClearScreen = clearScreen;
        }

        /// <summary>
        /// Choices are copied as new objects, visit counts included, so visiting a choice in the
        /// copy leaves the original's counts unchanged.
        /// </summary>
        public DialogEntry(DialogEntry other)
            : this(other.InternalID, other.Speaker, other.Text, other.ClearScreen)
        {
            Preprocess = other.Preprocess;
            Instant = other.Instant;
            foreach (var choice in other.Choices.Values)
            {
                // Re-keyed by each choice's LinkID, not by its key in the source dictionary.
                Choices[choice.LinkID] = new DialogChoice()
                {
                    UserText = choice.UserText,
                    LinkID = choice.LinkID,
                    InitialLinkID = choice.InitialLinkID,
                    VisitCount = choice.VisitCount,
                    OnlyShowOnce = choice.OnlyShowOnce
                };
            }
        }

        public void AddChoice(string linkID, string userText)
        {
            // Adding a choice for a link already present replaces it, which resets its VisitCount
            // and OnlyShowOnce.
            Choices[linkID] = new DialogChoice() { LinkID = linkID, UserText = userText };
        }
    }
}
