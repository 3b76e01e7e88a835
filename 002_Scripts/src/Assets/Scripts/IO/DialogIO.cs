using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;
using MINELIX.Tragic.Model;

namespace MINELIX.Tragic.IO 
{
    /// <summary>
    /// For loading / saving dialog sequences
    /// </summary>
    [Serializable]
    public class DialogChoiceJson
    {
        // Public fields
        public string UserText;                                 // The "pretty" text displayed to the user
        /// <summary>
        /// Also the key in DialogEntry.Choices, so two choices with the same LinkID keep only the
        /// last.
        /// </summary>
        public string LinkID;                                   // ID of the destination dialog
        public string InitialLinkID;                            // Destination dialog if this is the first time visiting the dialog sequence
        public bool OnlyOnce;                                   // True if this choice disappears on subsequent visits

        // Turns this object back into a proper DialogChoice
        public DialogChoice ConvertToDialogChoice()
        {
            // VisitCount is not stored in JSON and restarts at 0 on every load.
            return new DialogChoice()
            {
                UserText = this.UserText,
                LinkID = this.LinkID,
                InitialLinkID = this.InitialLinkID,
                VisitCount = 0,
                OnlyShowOnce = this.OnlyOnce
            };
        }

        public DialogChoiceJson() 
        { 
            InitialLinkID = null;
            OnlyOnce = false;
        }

        /// <summary>
        /// Copies everything except VisitCount, so visit progress is not serialized.
        /// </summary>
        public DialogChoiceJson(DialogChoice choice) 
        {
            // Just copy the fields directly
            UserText = choice.UserText;                                 // The "pretty" text displayed to the user
            LinkID = choice.LinkID;                                     // ID of the destination dialog
            InitialLinkID = choice.InitialLinkID;                       // ID of the destination dialog for the first visit
            OnlyOnce = choice.OnlyShowOnce;                             // True if this choice disappears on subsequent visits
        }
    }

    public class DialogEntryJson
    {
        // Public fields
        public string InternalID;                                   // This is the unique ID that other dialogs use to reference this 
        public bool ClearScreen;                                    // True if this dialog clears the dialog screen first
        public bool Preprocess;                                     // True if the game should run the processing methods first to produce a
                                                                    //          different dialog for this content
        public string Speaker;                                      // Who is the dialog from?
        public string Text;                                         // The dialog text
        public string Instant;                                      // Allows a dialog to be inlined instantly, and not be animated "typewriter style" like normal dialog
        public List<DialogChoiceJson> Choices;                      // And the linked options available after this dialog is complete

        public DialogEntryJson() 
        { 
            Preprocess = false;
            ClearScreen = false;
            Choices = new List<DialogChoiceJson>();
        }

        /// <summary>
        /// The speaker strings here must match the switch in ConvertToDialogEntry, or a saved
        /// sequence will not read back.
        /// </summary>
        public DialogEntryJson(DialogEntry source) 
        { 
            // Scalar values
            InternalID = source.InternalID;
            ClearScreen = source.ClearScreen;
            Text = source.Text;
            Instant = source.Instant;

            // Subclasses
            Choices = new List<DialogChoiceJson>();
            Preprocess = source.Preprocess;
            switch(source.Speaker) {
                case DialogSpeaker.BrotherInGame:
                    Speaker = "BrotherInGame";
                    break;
                case DialogSpeaker.SisterInGame:
                    Speaker = "SisterInGame";
                    break;
                case DialogSpeaker.BrotherOutOfGame:
                    Speaker = "BrotherOutOfGame";
                    break;
                case DialogSpeaker.SisterOutOfGame:
                    Speaker = "SisterOutOfGame";
                    break;
                case DialogSpeaker.Tutorial:
                    Speaker = "Tutorial";
                    break;
                default:
                    throw new Exception("Unknown Dialog Speaker enumeration value provided.");
            }
                
            // Choice order follows the dictionary's enumeration, not any order stored in the
            // model.
            foreach (DialogChoice c in source.Choices.Values) 
            {
                Choices.Add(new DialogChoiceJson(c));
            }

            
        }

        public DialogEntry ConvertToDialogEntry() 
        {
            DialogEntry cvt = new DialogEntry(InternalID);
            cvt.ClearScreen = this.ClearScreen;
            cvt.Preprocess = this.Preprocess;
            cvt.Text = this.Text;
            // An empty Instant is normalized to null, so empty and missing behave the same.
            cvt.Instant = string.IsNullOrEmpty(this.Instant) ? null : this.Instant;

            switch(Speaker) {
                case "BrotherInGame":
                    cvt.Speaker = DialogSpeaker.BrotherInGame;
                    break;
                case "SisterInGame":
                    cvt.Speaker = DialogSpeaker.SisterInGame;
                    break;
                case "BrotherOutOfGame":
                    cvt.Speaker = DialogSpeaker.BrotherOutOfGame;
                    break;
                case "SisterOutOfGame":
                    cvt.Speaker = DialogSpeaker.SisterOutOfGame;
                    break;
                case "Tutorial":
                    cvt.Speaker = DialogSpeaker.Tutorial;
                    break;
                default:
                    throw new Exception("Unknown Dialog Speaker provided: " + Speaker);
            }
            foreach (DialogChoiceJson c in this.Choices) 
            {
                // Keyed by LinkID, so a later choice with the same LinkID replaces an earlier one.
                cvt.Choices[c.LinkID] = c.ConvertToDialogChoice();
            }
            



            return cvt;
        }
    }

    public class DialogIO
    {
        // Public methods

        public static DialogSequence ReadDialogSequence(string sequenceID)
        {
            // Attempt to load the config file
            var configAsset = Resources.Load<TextAsset>("Dialog/" + sequenceID);
            // The path is relative to a Resources folder, without a file extension.
            var json = JsonConvert.DeserializeObject<DialogSequenceJson>(configAsset.text);

            return json.ConvertToDialogSequence();
        }

        public static string CreateDialogSequenceJson(DialogSequence sequence)
        {
            return JsonConvert.SerializeObject(new DialogSequenceJson(sequence));
        }
    }

    public class DialogSequenceJson
    {
        // Public fields
        public string InternalID;                                  // This is how we'll initially get to the dialog
        public List<DialogEntryJson> Entries;

        public DialogSequenceJson() 
        {
            Entries = new List<DialogEntryJson>();
        }

        public DialogSequence ConvertToDialogSequence()
        {
            // Rejected because Entries[0] is needed for the initial entry.
            if (Entries.Count == 0)
            {
                throw new Exception("Can't create a DialogSequence from empty data");
            }

            DialogSequence cvt = new DialogSequence();            
            cvt.InternalID = InternalID;
            foreach (DialogEntryJson d in Entries) 
            {
                // A later entry with the same InternalID replaces an earlier one.
                cvt.Entries[d.InternalID] = d.ConvertToDialogEntry();
            }
            // Make sure to also convert the initial entry loaded
            cvt.InitialEntryID = Entries[0].InternalID;

            return cvt;
        }

        public DialogSequenceJson(DialogSequence source) 
        { 
            Entries = new List<DialogEntryJson>();
            
            // We can deep copy the "easy mode" values:
            InternalID = source.InternalID;

                // Subclasses
            foreach (DialogEntry e in source.Entries.Values) {
                Entries.Add(new DialogEntryJson(e));
            }
            
        }
    }
}
