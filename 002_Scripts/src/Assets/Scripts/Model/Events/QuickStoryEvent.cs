/*
 * Runs a fixed set of short text events, each a dialog message with choices whose outcomes change
 * the main player's hit points, soul essence, deck or equipped items, or start a fight. The static
 * constructor builds a shared placeholder and a catalogue of stories keyed by ID; starting the
 * placeholder draws a random story that is not yet placed and marks it placed. StartEvent shows
 * the story's message and adds one choice per option, disabled when IsValidChoice rejects it. The
 * static handlers look a story up by ID and switch on that ID to reach per-story handlers. Those
 * handlers either apply an outcome and return narrative, or return a card or item choice request
 * whose answer comes back through the matching selection handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MINELIX.Tragic.Controller;
using MINELIX.Tragic.Model.Component;
using MINELIX.Tragic.View;
using Newtonsoft.Json;

namespace MINELIX.Tragic.Model.Events
{
    /// <summary>
    /// A story is data (ID, message, choices) plus per-ID branches in the methods below. The ID
    /// string ties together the catalogue key, the rules in IsValidChoice and every dispatch
    /// switch, so renaming a story means changing all of these together.
    /// </summary>
    public class QuickStoryEvent : IStoryEvent
    {
        /// <summary>
        /// Shared entry point for a random story. Its ID "PLACEHOLDER_STORY" is what makes
        /// StartEvent divert to StartFromPlaceholder. It is never put into AllQuickStories, so it
        /// can never be drawn as a story itself.
        /// </summary>
        public static QuickStoryEvent PlaceholderStoryEvent;

        /// <summary>
        /// Catalogue of every story keyed by ID, filled by the static constructor. The static
        /// handlers index it directly, so an ID that is not a key throws KeyNotFoundException from
        /// the dictionary lookup. That includes "PLACEHOLDER_STORY".
        /// </summary>
        public static Dictionary<string, QuickStoryEvent> AllQuickStories { get; set; }

        /// <summary>
        /// Must match the dictionary key, the case labels in the dispatch switches and the string
        /// checks in IsValidChoice, because all of these compare against this exact text.
        /// </summary>
        public string ID { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Shown as the body of the dialog, with the in-game sister as the speaker, when the story
        /// starts.
        /// </summary>
        public string DialogMessage { get; set; }

        /// <summary>
        /// Options in display order. Each option's LinkID becomes the suffix of the dialog link ID
        /// and is the string the handlers compare against.
        /// </summary>
        public List<QuickStoryEventOption> Choices { get; set; }

        //! whether or not this event has been encountered yet on the path
        public bool IsPlaced { get; set; }

        /// <summary>
        /// Runs once, before the type is first used. The placeholder is created first and the
        /// catalogue second. IsPlaced lives on these shared instances, so a story marked placed
        /// stays placed while the catalogue exists; nothing in this class resets the flag.
        /// </summary>
        static QuickStoryEvent()
        {
            PlaceholderStoryEvent = new QuickStoryEvent("PLACEHOLDER_STORY");

            GenerateAllQuickStories();
        }

        /// <summary>
        /// Gives every instance an empty choice list and an unplaced state. This lets StartEvent
        /// loop over Choices even on an instance whose choices were never set, such as the
        /// placeholder.
        /// </summary>
        public QuickStoryEvent()
        {
            Choices = new List<QuickStoryEventOption>();
            IsPlaced = false;
        }

        /// <summary>
        /// Chains to the default constructor, so an instance built with only an ID still gets the
        /// empty list and IsPlaced set to false.
        /// </summary>
        public QuickStoryEvent(string id) : this()
        {
            ID = id;
        }

        /// <summary>
        /// Either hands off to a random story (for the placeholder) or shows this story's message
        /// with one dialog choice per option. The result it returns carries nothing. Outcomes are
        /// produced later, when a choice is made and its story ID and link ID reach the static
        /// HandleChoice.
        /// </summary>
        public GameEventResult StartEvent()
        {
            // The placeholder is detected by its ID rather than by reference, so any instance with
            // this ID behaves as the placeholder.
            if (ID == "PLACEHOLDER_STORY")
            {
                return StartFromPlaceholder();
            }

            // Start the dialog
            DialogControllerScript dialog = GameControllerScript.GetInstance().dialogController;
            dialog.ShowDialog(DialogMessage, DialogSpeaker.SisterInGame, true);

            // Add options
            foreach (QuickStoryEventOption option in Choices)
            {
                // The link ID combines the story and the option. For example, story POET_LIFE with
                // option HEAL gives "[QuickStory]POET_LIFE.HEAL".
                DialogChoice choice = new DialogChoice()
                {
                    LinkID = string.Format("[QuickStory]{0}.{1}", ID, option.LinkID),
                    UserText = option.UserText
                };

                // A rejected option is still shown, only disabled, so the player always sees every
                // option the story has.
                if (IsValidChoice(option))
                {
                    dialog.AddChoice(choice);
                }
                else
                {
                    dialog.AddDisabledChoice(choice);
                }
            }

            return new GameEventResult();
        }

        /// <summary>
        /// Returns a new result built from false and the given response entry.
        /// </summary>
        public GameEventResult HandleDialogChoiceMade(string linkID, DialogEntry responseEntry)
        {
            return new GameEventResult(false, responseEntry);
        }

        /// <summary>
        /// Gates a few options on the current main player's state. Any story and option pair not
        /// listed here falls through to true and is always enabled.
        /// </summary>
        private bool IsValidChoice(QuickStoryEventOption option)
        {
            PlayerCharacter player = GameData.GetInstance().MainPlayer;

            // The poet has various rational conditional for his choices.
            if (ID == "POET_LIFE" && option.LinkID == "HEAL")
            {
                // HEAL is enabled only while at least one hit point is missing: 30 of 50 enables
                // it, 50 of 50 disables it. Essence is not checked here, and the heal handler
                // separately covers the case where the player has no essence to pay.
                return player.HitPoints < player.MaxHitPoints;
            }

            if (ID == "POET_LIFE" && option.LinkID == "FORTIFY")
            {
                // FORTIFY needs more than 10 hit points, that is at least 11. Losing 10 in the
                // handler then leaves at least 1; for example, 11 drops to 1.
                return player.HitPoints > 10;
            }

            // All thugs will take as much as possible.
            if (ID == "AMBUSH" && option.LinkID == "PAY")
            {
                // PAY is enabled only with more than 5 essence. With 0 to 5 essence PAY is
                // disabled, and since AMBUSH has no LEAVE option, FIGHT is then the only enabled
                // choice.
                return player.Currency > 5;
            }

            // Every resellable can be sold
            if (ID == "TRINKETS" && option.LinkID == "SELL_NECK")
            {
                // The sell handlers read the item in the slot by key. These slot checks keep each
                // sale option disabled unless that slot actually holds an item.
                return player.Items.ContainsKey(ItemSlot.Neck);
            }

            if (ID == "TRINKETS" && option.LinkID == "SELL_WRIST")
            {
                return player.Items.ContainsKey(ItemSlot.Wrist);
            }

            if (ID == "TRINKETS" && option.LinkID == "SELL_FINGER")
            {
                return player.Items.ContainsKey(ItemSlot.Finger);
            }

            // The headmaster will not persuade you if you aren't a mage
            if (ID == "APPRENTICE" && option.LinkID == "MAGE_ONLY")
            {
                // MAGE_ONLY is offered only to the Mage class; VOLUNTEER and LEAVE stay open to
                // every class.
                return player.Class == PlayerClass.Mage;
            }

            return true;
        }

        /// <summary>
        /// Determines an event from a list of non-user selected events
        /// </summary>
        /// <returns></returns>
        private GameEventResult StartFromPlaceholder()
        {
            // Find the remaining list of non-user selected story events
            List<QuickStoryEvent> possibleStories
                = AllQuickStories.Values.Where(s => s.IsPlaced == false).ToList();

            // Select a new event
            int index = GameData.GetInstance().GameRandom.Next(possibleStories.Count);
            // At least one story must still be unplaced. If every story is placed, the filtered
            // list is empty and indexing it fails. The random index picks within the dictionary's
            // own ordering of Values.
            QuickStoryEvent option = possibleStories[index];
            // The story is marked before it starts, so a later placeholder cannot draw it again.
            // StartEvent then runs with the story's real ID, so it shows that story and does not
            // come back here.
            option.IsPlaced = true;

            return option.StartEvent();
        }

        /// <summary>
        /// Entry point for a dialog choice. storyID selects the catalogue entry and linkID is
        /// passed on to the instance's HandleChoice, which sends anything ending in LEAVE to
        /// HandleLeave.
        /// </summary>
        public static GameEventResult HandleChoice(string storyID, string linkID)
        {
            return QuickStoryEvent.AllQuickStories[storyID].HandleChoice(linkID);
        }

        /// <summary>
        /// Entry point for the answer to a card choice request. Only MIRRORS, CARD_TRANSFORM, ALTAR
        /// and POET_PATH accept it; any other story throws. Every card request here sets the
        /// minimum to 0, so selectedCards may be null or empty when nothing was chosen.
        /// </summary>
        public static GameEventResult HandleCardSelection(string storyID, string linkID, List<PlayerCard> selectedCards)
        {
            return QuickStoryEvent.AllQuickStories[storyID].HandleCardSelection(linkID, selectedCards);
        }

        /// <summary>
        /// Entry point for the answer to an item choice request. Only POET_PATH accepts it, and
        /// selectedItem is null when the player skipped.
        /// </summary>
        public static GameEventResult HandleItemSelection(string storyID, string linkID, Item selectedItem)
        {
            return QuickStoryEvent.AllQuickStories[storyID].HandleItemSelection(linkID, selectedItem);
        }

        /// <summary>
        /// Builds all eleven stories and stores each under its own ID. A fresh dictionary replaces
        /// any earlier one. Storing through the indexer means a repeated ID silently replaces the
        /// earlier entry instead of throwing.
        /// </summary>
        private static void GenerateAllQuickStories()
        {
            AllQuickStories = new Dictionary<string, QuickStoryEvent>();

            // The Poet from Life is Earnest
            QuickStoryEvent poetLife = new QuickStoryEvent("POET_LIFE")
                {
                    Title = "The Poet",
                    DialogMessage = "\"The room you enter is bare but for a single table and a solitary man sitting behind it, reading from a book.\"\n\nLife is real! Life is earnest!\nAnd the grave is not its goal.\nDust thou art, to dust returnest,\nWas not spoken of the soul.\n\n\"The man looks up at you. 'And what value to you lend your life and soul?'\"",
                    Choices = new List<QuickStoryEventOption>
                {
                    new QuickStoryEventOption("HEAL", "Heal: Pay 1 Soul Essence per Hit Point healed"),
                    new QuickStoryEventOption("FORTIFY", "Fortify: Lose 10 Hit Points, Gain 5 Max Hit Points"),
                    new QuickStoryEventOption("LEAVE", "Leave: Continue on your journey"),
                }
                };

            // The card names in this option text must stay in step with the pool IDs used in
            // HandleChoice_PoetCard, because the text is only shown and never read back.
            QuickStoryEvent poetCard = new QuickStoryEvent("POET_CARD")
            {
                Title = "The Poet",
                DialogMessage = "\"The room you enter is bare but for a single table and a solitary man sitting behind it, reading from a book.\"\n\nIf you can dream — and not make dreams your master;\nIf you can think — and not make thoughts your aim;\nIf you can meet with Triumph and Disaster\nAnd treat those two impostors just the same;.\n\n\"The man looks up at you. 'Are you willing to take a chance and bear it's consequence or is the steady path for you?'\"",
                Choices = new List<QuickStoryEventOption>
                {
                    new QuickStoryEventOption("CARD", "Add a Rainy Day to your Deck"),
                    new QuickStoryEventOption("CHANCE", "50/50: Add a Reinforcements or a Flesh Wound to your Deck"),
                    new QuickStoryEventOption("LEAVE", "Leave: Continue on your journey"),
                }
            };

            // The three path options return a choice request rather than an outcome. The answer
            // comes back through HandleCardSelection for the two card paths and through
            // HandleItemSelection for the accessory path.
            QuickStoryEvent poetPath = new QuickStoryEvent("POET_PATH")
            {
                Title = "The Poet",
                DialogMessage = "\"The room you enter is bare but for a single table and a solitary man sitting behind it, reading from a book.\"\n\nIn leaves no step had trodden black.\nOh, I kept the first for another day!\nYet knowing how way leads on to way\nI doubted if I should ever come back.\n\n\"The man looks up at you. 'What path do you pursue?'\"",
                Choices = new List<QuickStoryEventOption>
                {
                    new QuickStoryEventOption("ATTACK_PATH", "The Path of Action: Choose an Attack Card"),
                    new QuickStoryEventOption("EFFECT_PATH", "The Path of Mastery: Choose an Effect Card"),
                    new QuickStoryEventOption("ITEM_PATH", "The Path of Preparation: Choose an Accessory"),
                    new QuickStoryEventOption("LEAVE", "The Path to the Door: Continue on your journey"),
                }
            };

            // MIRROR offers only deck cards that support damage-type reversal. The choice dialog
            // is skipped when there are zero or one such cards.
            QuickStoryEvent mirrors = new QuickStoryEvent("MIRRORS")
                {
                    Title = "Mirrors",
                    DialogMessage = "\"You enter a room with a winding path. The sides of the walls are polished and reflective, and as you walk along the path, the curving sides of the walls show you strange reflections of yourself.\"\n\"In the middle of the path sits a symetric statute with hands outraised.\"",
                    Choices = new List<QuickStoryEventOption>
                {
                    new QuickStoryEventOption("MIRROR", "Choose a card from your Deck - Reverse it's physical and arcane properties"),
                    new QuickStoryEventOption("LEAVE", "Leave: Continue on your journey")
                }
                };

            // There is no LEAVE option, so entering this story always adds its curse card.
            QuickStoryEvent exhaustion = new QuickStoryEvent("EXHAUSTION")
            {
                Title = "Exhaustion",
                DialogMessage = "\"The room you enter seems completely bare, with a single exit directly across from you.\"\n\"As you make your way across the room your legs grow heavier and heavier. Your vision darkens around its periphery, and your breathing becomes labored. Pulling on all the reserves of your strength, you are able to crawl your way toward the exit.\"",
                Choices = new List<QuickStoryEventOption>
                {
                    new QuickStoryEventOption("ADD_EXHAUSTION", "Crawl: Push on to the exit"),
                }
            };

            // TRANSFORM opens a choice over the whole deck; the chosen card is swapped for a
            // random available card.
            QuickStoryEvent cardTransform = new QuickStoryEvent("CARD_TRANSFORM")
            {
                Title = "The Director",
                DialogMessage = "\"You walk into the next room.\"\n\"'Oh No... No. No. No! Not like this. There was not passion. There was not connection. You are a wary traveler. You must be the character. You must believe the character.'\"\n\"You look around for the source of these confusing instructions and find an older woman off to your right sitting on a strange, tall chair, her head envolvoped by unnaturally colored curls.\"\n\"'Again. Again! But this time we add something new.'\"",
                Choices = new List<QuickStoryEventOption>
                {
                    new QuickStoryEventOption("TRANSFORM", "Choose a card from your Deck - It will be transformed into a random card"),
                    new QuickStoryEventOption("LEAVE", "Leave: Continue on your journey"),
                }
            };

            // There is no LEAVE option. FIGHT returns a TWO_STRIKERS encounter; PAY empties the
            // player's essence.
            QuickStoryEvent ambush = new QuickStoryEvent("AMBUSH")
                {
                    Title = "Ambush",
                    DialogMessage = "\"As you pass into the next room, the senses you have developed through a lifetime of adventuring immediately alert you that something is wrong.\"\n\"A pair of thieves emerge from the shadows. One of them, likely the leader, grins at you and says, 'Classic choice, friend. Your souls or your life. Don't matter to us.'\"",
                    Choices = new List<QuickStoryEventOption>
                {
                    new QuickStoryEventOption("PAY", "Give the bandits all your Soul Essence and continue on your journey"),
                    new QuickStoryEventOption("FIGHT", "Fight back"),
                }
                };

            // The prices in this text (50, 35 and 25) must match the AddCurrency amounts in
            // HandleChoice_Trinkets. Each sale option is enabled only while its slot holds an
            // item.
            QuickStoryEvent trinkets = new QuickStoryEvent("TRINKETS")
                {
                    Title = "Trinkets",
                    DialogMessage = "\"You walk into a room covered in piles of obvious junk. Small, furry figures carrying backpacks twice their size rummage through the piles. You watch as the figures spend a few minutes on a pile then wander on to another, giving and taking from the piles.\nAs you watch, one of the rummagers walks up to you chittering expectantly and waiving at you a vial that looks much like your own.",
                    Choices = new List<QuickStoryEventOption>
                {
                    new QuickStoryEventOption("SELL_NECK", "Sell the item on your neck for 50 Soul Essence"),
                    new QuickStoryEventOption("SELL_WRIST", "Sell the item on your wrist for 35 Soul Essence"),
                    new QuickStoryEventOption("SELL_FINGER", "Sell the item on your finger for 25 Soul Essence"),
                    new QuickStoryEventOption("LEAVE", "Leave: Continue on your journey"),
                }
                };

            // The outcome of an offering depends first on the card's classification and then on
            // its rarity; see HandleCardSelection_Altar.
            QuickStoryEvent altar = new QuickStoryEvent("ALTAR")
                {
                    Title = "Altar",
                    DialogMessage = "\"The room you walk into is empty of inhabitants and yet you hear the echoing sound of chanting that seems to come from all directions. The room is round in shape. Robed figures are carved into the walls at regular intervals.\"\n\"In the middle of the round room there is an altar. On the altar is a rectangular plate. A feeling of peace washes over you the closer you come to the Altar.\"",
                    Choices = new List<QuickStoryEventOption>
                {
                    new QuickStoryEventOption("CARD", "Choose a card to place on the altar"),
                    new QuickStoryEventOption("LEAVE", "Leave: Continue on your journey"),
                }
                };

            // There is no LEAVE option. Taking the curse adds a card, and refusing starts the
            // EXORCISM encounter.
            QuickStoryEvent exorcism = new QuickStoryEvent("EXORCISM")
                {
                    Title = "The Exorcist",
                    DialogMessage = "\"The room you enter is small. There are two figures in the room. One lays prone on the floor. A robed figure kneels over the prone body chanting loudly, raising and lowering a book in the air.\"\n\"The chanting man notices you and proclaims, 'Finally! A vessel. Stranger, will you help heal this man and cleanse him of his demons by harboring his curse?'\"",
                    Choices = new List<QuickStoryEventOption>
                    {
                        new QuickStoryEventOption("CURSE", "Yes - Save the possesed and take a Curse"),
                        new QuickStoryEventOption("FIGHT", "No - Let him fend for himself"),
                    }
                };

            // MAGE_ONLY is gated to the Mage class in IsValidChoice. Both volunteer options grant
            // 5 essence.
            QuickStoryEvent apprentice = new QuickStoryEvent("APPRENTICE")
                {
                    Title = "The Arcanist Apprentice",
                    DialogMessage = "\"You walk into a classroom setting. At the front of the class stands an ancient wizard with a flowing white beard. A blackboard behind him has the word 'ENCHANTMENTS' written on it in chalk.\n'Wonderful, wonderful. Please come up front my friend. We have been looking for a volunteer to work with our students. Of course you will be compensated for your time from the endowment of the Academy.\"",
                    Choices = new List<QuickStoryEventOption>
                    {
                        new QuickStoryEventOption("VOLUNTEER", "Volunteer - Go to the front of the class to accept a student's enchantment"),
                        new QuickStoryEventOption("MAGE_ONLY", "Volunteer - But prepare a counter spell as you approach"),
                        new QuickStoryEventOption("LEAVE", "Leave: Student Magicians? Leave immediately"),
                     }
                };

            // Add the Stories to our dictionary
            AllQuickStories[poetLife.ID] = poetLife;
            AllQuickStories[poetCard.ID] = poetCard;
            AllQuickStories[poetPath.ID] = poetPath;
            AllQuickStories[mirrors.ID] = mirrors;
            AllQuickStories[exhaustion.ID] = exhaustion;
            AllQuickStories[cardTransform.ID] = cardTransform;
            AllQuickStories[ambush.ID] = ambush;
            AllQuickStories[trinkets.ID] = trinkets;
            AllQuickStories[altar.ID] = altar;
            AllQuickStories[exorcism.ID] = exorcism;
            AllQuickStories[apprentice.ID] = apprentice;
        }

        /// <summary>
        /// The leave check runs before the switch, so every story's LEAVE option bypasses its story
        /// handler. Because the test is EndsWith, both "LEAVE" and "[QuickStory]POET_LIFE.LEAVE"
        /// match. The handlers for MIRRORS, CARD_TRANSFORM and ALTAR never compare the link ID, so
        /// any other option of those stories opens their card choice.
        /// </summary>
        private GameEventResult HandleChoice(string linkID)
        {
            // Leave is always leave.  Meaning the player decides they are not interested in the story.
            if (linkID.EndsWith("LEAVE"))
            {
                return HandleLeave();
            }

            // dispatch our options
            switch (ID)
            {
                case "POET_LIFE":
                    return HandleChoice_PoetLife(linkID);

                case "POET_CARD":
                    return HandleChoice_PoetCard(linkID);

                case "POET_PATH":
                    return HandleChoice_PoetPath(linkID);

                case "MIRRORS":
                    return HandleChoice_Mirrors(linkID);

                case "EXHAUSTION":
                    return HandleChoice_Exhaustion(linkID);

                case "CARD_TRANSFORM":
                    return HandleChoice_CardTransform(linkID);

                case "AMBUSH":
                    return HandleChoice_Ambush(linkID);

                case "TRINKETS":
                    return HandleChoice_Trinkets(linkID);

                case "ALTAR":
                    return HandleChoice_Altar(linkID);

                case "EXORCISM":
                    return HandleChoice_Exorcism(linkID);

                case "APPRENTICE":
                    return HandleChoice_Apprentice(linkID);

                default:
                    // Reached only when a catalogue story has no case here. A new story therefore
                    // needs a case in this switch as well as an entry in GenerateAllQuickStories.
                    throw new Exception(string.Format("QuickStoryEvent {0} encountered unknown option {1}", ID, linkID));
            }
        }

        /// <summary>
        /// Only stories that issue a card choice request appear here. The link ID is passed on but
        /// is not part of the dispatch.
        /// </summary>
        private GameEventResult HandleCardSelection(string linkID, List<PlayerCard> selectedCards)
        {
            // dispatch our options
            switch (ID)
            {
                case "MIRRORS":
                    return HandleCardSelection_Mirrors(linkID, selectedCards);

                case "CARD_TRANSFORM":
                    return HandleCardSelection_CardTransform(linkID, selectedCards);

                case "ALTAR":
                    return HandleCardSelection_Altar(linkID, selectedCards);

                case "POET_PATH":
                    return HandleCardSelection_PoetPath(linkID, selectedCards);

                default:
                    throw new Exception(
                        string.Format("QuickStoryEvent {0} encountered unknown card selection option: {1}", ID, linkID));
            }
        }

        /// <summary>
        /// POET_PATH is the only story that issues an item choice request, so every other ID
        /// throws.
        /// </summary>
        private GameEventResult HandleItemSelection(string linkID, Item selectedItem)
        {
            // dispatch our options
            switch (ID)
            {
                case "POET_PATH":
                    return HandleItemSelection_PoetPath(linkID, selectedItem);

                default:
                    throw new Exception(
                        string.Format("QuickStoryEvent {0} encountered unknown item selection option: {1}", ID, linkID));
            }
        }

        private GameEventResult HandleLeave()
        {
            GameControllerScript controller = GameControllerScript.GetInstance();

            // The location is advanced before StartCurrentEvent is called, so the event that
            // starts is the one at the new location. Swapping the two calls would start an event
            // before the move.
            controller.AdvanceGameLocation();
            controller.StartCurrentEvent();

            return new GameEventResult();
        }

        #region POET_LIFE

        /// <summary>
        /// HEAL pays one essence per hit point, capped by what the player holds. FORTIFY trades 10
        /// current hit points for 5 maximum hit points. Any other non-leave link ID throws.
        /// </summary>
        private GameEventResult HandleChoice_PoetLife(string linkID)
        {
            PlayerCharacter player = GameData.GetInstance().MainPlayer;

            GameEventResult result = new GameEventResult();

            if (linkID == "HEAL")
            {
                // Missing hit points, capped to the essence the player holds. Example with max 50,
                // HP 30 and 12 essence: 20 missing, capped to 12; essence falls to 0, HP rises to
                // 42, and the partial-heal text reports 12. With 25 essence the heal is 20, HP
                // reaches 50, and the full-health text is used instead.
                int healing = player.MaxHitPoints - player.HitPoints;

                healing = Math.Min(healing, player.Currency);
                player.AddCurrency(-healing);
                player.IncreaseHitPoints(healing);

                // Zero healing has two causes, told apart by whether HP is already full: nothing
                // was missing, or there was no essence to pay with.
                if (healing == 0)
                {
                    if (player.MaxHitPoints == player.HitPoints)
                    {
                        result.AddNarrative("\"You choose to heal, however seeing as you are already fully healed, nothing happens. The poet shakes his head and turns back to his reading.\"");
                    }
                    else
                    {
                        result.AddNarrative("\"You choose to heal, but you do not have any essence to pay the price. Nothing happens. The poet shakes his head and turns back to his reading.\"");
                    }
                }
                else
                {
                    // After a nonzero heal, full HP means the missing amount was the limit rather
                    // than the essence.
                    if (player.MaxHitPoints == player.HitPoints)
                    {
                        result.AddNarrative(string.Format("\"You heal to full health, though at a cost of {0} soul essence. A nod of thanks comes from the poet then he turns back to his reading.\"", healing));
                    }
                    else
                    {
                        result.AddNarrative(string.Format("\"You lose {0} soul essence to the poet and heal for the same amount of hit points. A nod of thanks comes from the poet then he turns back to his reading.\"", healing));
                    }
                }

                // Both refresh flags are set for every heal outcome, including a heal of zero.
                result.IsCharacterSheetUpdateRequired = true;
                result.IsCharacterHealthUpdateRequired = true;
            }
            else if (linkID == "FORTIFY")
            {
                // The maximum is raised before the loss. A player at 11 of 50 ends at 1 of 55.
                player.IncreaseMaxHitPoints(5);
                player.ReduceHitPoints(10);
                result.IsCharacterHealthUpdateRequired = true;
                result.AddNarrative("\"The poet smiles. An odd sensation washes through you as you gain 5 to your maximum hit points but lose 10 health.\"");
            }
            else
            {
                throw new System.NotSupportedException("Unknown LinkID for Event POET_LIFE: " + linkID);
            }

            return result;
        }

        #endregion

        #region POET_CARD

        /// <summary>
        /// CARD always adds the same pool card. CHANCE makes one draw: NextDouble at or below 0.5
        /// gives S_RANDOM_ATTACKS, anything higher gives C_WOUND.
        /// </summary>
        private GameEventResult HandleChoice_PoetCard(string linkID)
        {
            GameData data = GameData.GetInstance();

            GameEventResult result = new GameEventResult();

            if (linkID == "CARD")
            {
                PlayerCard card = data.PlayerCardPool["S_CHILL_ENERGY"];
                // A new PlayerCard is built from the pool entry, so the deck receives its own
                // object rather than the pool's instance.
                data.MainPlayer.AddToDeck(new PlayerCard(card));
                result.AddNarrative(string.Format("\"You choose the safe road and a {0} is added to your deck.\"", card.Name));
            }
            else if( linkID == "CHANCE")
            {
                PlayerCard card = null;

                if( data.GameRandom.NextDouble() <= 0.5 )
                {
                    card = data.PlayerCardPool["S_RANDOM_ATTACKS"];
                }
                else
                {
                    card = data.PlayerCardPool["C_WOUND"];
                }

                data.MainPlayer.AddToDeck(new PlayerCard(card));

                // The narrative is chosen from the ID of the card that was drawn, so it always
                // matches the draw above.
                if (card.ID == "C_WOUND")
                {
                    result.AddNarrative(string.Format("\"You choose to tempt fate and it seems fate is not in a helpful mood today. A {0} is added to your deck.\"", card.Name));
                }
                else
                {
                    result.AddNarrative(string.Format("\"Your gamble pays off. A {0} is added to your deck.\"", card.Name));
                }
            }
            else
            {
                throw new System.NotSupportedException("Unknown LinkID for Event POET_CARD: " + linkID);
            }

            return result;
        }

        #endregion

        #region POET_PATH

        /// <summary>
        /// Each path picks random entries by removing every pick from its working list, so no entry
        /// is offered twice. The card paths need at least 4 matching cards and the item path at
        /// least 3 accessories; with fewer, the loop indexes an empty list and throws.
        /// </summary>
        private GameEventResult HandleChoice_PoetPath(string linkID)
        {
            GameData data = GameData.GetInstance();

            if (linkID == "ATTACK_PATH")
            {
                // ToList produces a separate list, so the RemoveAt calls below shrink only this
                // list and not the one returned by GetAvailableCardsForPlayer.
                List<PlayerCard> available = data.GetAvailableCardsForPlayer().Where(c => c.Classification == CardType.Attack).ToList();

                List<PlayerCard> selection = new List<PlayerCard>();

                for (int i = 0; i < 4; ++i)
                {
                    int index = data.GameRandom.Next(available.Count);
                    selection.Add(available[index]);
                    available.RemoveAt(index);
                }

                // A minimum of 0 and a maximum of 1 let the player take one card or none. The
                // answer is handled by HandleCardSelection_PoetPath.
                return new GameEventResult()
                {
                    IsCardChoiceRequired = true,
                    CardChoiceMin = 0,
                    CardChoiceMax = 1,
                    CardChoiceTitle = "Select a Card",
                    CardChoices = selection,
                };
            }
            else if (linkID == "EFFECT_PATH")
            {
                List<PlayerCard> available = data.GetAvailableCardsForPlayer().Where(c => c.Classification == CardType.Effect).ToList();

                List<PlayerCard> selection = new List<PlayerCard>();

                for (int i = 0; i < 4; ++i)
                {
                    int index = data.GameRandom.Next(available.Count);
                    selection.Add(available[index]);
                    available.RemoveAt(index);
                }

                return new GameEventResult()
                {
                    IsCardChoiceRequired = true,
                    CardChoiceMin = 0,
                    CardChoiceMax = 1,
                    CardChoiceTitle = "Select a Card",
                    CardChoices = selection,
                };
            }
            else if (linkID == "ITEM_PATH")
            {
                List<Item> available = data.GetAvailableAccessoriesForPlayer();

                List<Item> selection = new List<Item>();

                for (int i = 0; i < 3; ++i)
                {
                    int index = data.GameRandom.Next(available.Count);
                    selection.Add(available[index]);
                    available.RemoveAt(index);
                }

                // With ItemChoiceRequiresChoice false and a decline text, the player can skip.
                // HandleItemSelection_PoetPath receives null in that case.
                return new GameEventResult()
                {
                    IsItemChoiceRequired = true,
                    ItemChoiceDeclineText = "Skip Selection",
                    ItemChoiceIsPurchase = false,
                    ItemChoiceIsTrade = false,
                    ItemChoiceRequiresChoice = false,
                    ItemChoiceTitle = "Select an Accessory",
                    ItemChoices = selection,
                    IsCharacterSheetUpdateRequired = true,
                };
            }
            else
            {
                throw new System.NotSupportedException("Unknown LinkID for Event POET_PATH: " + linkID);
            }
        }

        #endregion

        /// <summary>
        /// Collects the deck cards that have an IDamageTypeReversable component reporting true.
        /// With none, only narrative is returned. With exactly one, that card is reversed at once
        /// without asking. With two or more, a choice request is returned and answered in
        /// HandleCardSelection_Mirrors.
        /// </summary>
        private GameEventResult HandleChoice_Mirrors(string linkID)
        {
            // OfType keeps only PlayerCard entries, so no other kind of deck entry is ever offered
            // or reversed.
            List<PlayerCard> reversable = GameData.GetInstance().MainPlayer.PlayerDeck.Cards
                .OfType<PlayerCard>().Where(c =>
                    c.HasComponent<IDamageTypeReversable>() &&
                    c.GetComponent<IDamageTypeReversable>().IsDamageTypeReversable).ToList();

            GameEventResult ret = new GameEventResult();


            if (reversable.Count == 0)
            {
                ret.AddNarrative(
                    "\"You try placing each card of your deck on the statue, but nothing seems to happen. In futility, you decide to move on.\"");
                return ret;
            }
            else if (reversable.Count == 1)
            {
                ret.AddNarrative(string.Format("\"You try placing each card of your deck on the statue one at a time. As you place your {0} on its outraised hand, a brilliant flash of white errupts in the room, intensified by all the reflective surfaces. When your vision recovers your notice the change of your card. Tucking it back into your deck, you continue on your journey.\"", reversable[0].Name));
                reversable[0].ReverseDamageType();
                return ret;
            }
            else
            {
                ret.IsCardChoiceRequired = true;
                ret.CardChoiceMin = 0;
                ret.CardChoiceMax = 1;
                ret.CardChoiceTitle = "Select one card to reverse.";
                ret.CardChoices = reversable;
                return ret;
            }
        }

        /// <summary>
        /// A null item means the player skipped, and only narrative is returned.
        /// </summary>
        private GameEventResult HandleItemSelection_PoetPath(string linkID, Item selectedItem)
        {
            GameEventResult ret = new GameEventResult();

            if (selectedItem == null)
            {
                ret.AddNarrative(
                    "\"Not seeing an accessory worth equiping, you locate the exit to the room and continue on your journey.\"");
            }
            else
            {
                GameData data = GameData.GetInstance();

                // The item already in the chosen item's slot is captured before Equip, so the
                // narrative can name what was replaced. Choosing a wrist accessory while wearing
                // one produces the text that names both items.
                Item unequip = null;
                if (data.MainPlayer.Items.ContainsKey(selectedItem.Slot))
                {
                    unequip = data.MainPlayer.Items[selectedItem.Slot];
                }

                data.MainPlayer.Equip(selectedItem);

                if (unequip == null)
                {
                    ret.AddNarrative(
                        string.Format(
                            "The {0} you selected materializes and floats in the air before you. You take it and equip it for your journey. Waving your thanks to the strange poet, you exit the room and continue your journey.",
                            selectedItem.Name));
                }
                else
                {
                    ret.AddNarrative(
                        string.Format(
                            "As soon as you make your selection, your equipped {0} begins to fade and in its place materializes the {1}. Waving your thanks to the strange poet, you exit the room and continue on your journey.",
                            unequip.Name, selectedItem.Name));
                }
            }

            return ret;
        }

        /// <summary>
        /// Only the first selected card is added, because the request capped the choice at one. A
        /// new PlayerCard is built from it, so the offered entry is not placed in the deck
        /// directly.
        /// </summary>
        private GameEventResult HandleCardSelection_PoetPath(string linkID, List<PlayerCard> selectedCards)
        {
            GameEventResult ret = new GameEventResult();

            if (selectedCards == null || selectedCards.Count == 0)
            {
                ret.AddNarrative(
                    "\"Not seeing a card worth adding to your collection, you locate the exit to the room and continue on your journey.\"");
            }
            else
            {
                GameData data = GameData.GetInstance();

                data.MainPlayer.AddToDeck(new PlayerCard(selectedCards[0]));

                ret.AddNarrative(
                    string.Format(
                        "The poet pushes to the side a stack of papers on his table, revealing your card. You place it in your Deck and gratefully make your exit."));
            }

            return ret;
        }

        /// <summary>
        /// Reverses the chosen card in place. It came from the player's own deck in
        /// HandleChoice_Mirrors, so no card is added or removed.
        /// </summary>
        private GameEventResult HandleCardSelection_Mirrors(string linkID, List<PlayerCard> selectedCards)
        {
            GameEventResult ret = new GameEventResult();

            if (selectedCards == null || selectedCards.Count == 0)
            {
                ret.AddNarrative("\"Having changed your mind about interacting with the statue, you locate the exit to the room and continue on your journey.\"");
            }
            else
            {
                selectedCards[0].ReverseDamageType();
                ret.AddNarrative(string.Format("\"As you place your {0} on its outraised hand, a brilliant flash of white errupts in the room, intensified by all the reflective surfaces. When your vision recovers your notice the change of your card. Tucking it back into your deck, you continue on your journey.\"", selectedCards[0].Name));
            }

            return ret;
        }

        #region EXHAUSTION

        /// <summary>
        /// The only valid link ID adds a C_LOSE_ENERGY card; any other throws.
        /// </summary>
        private GameEventResult HandleChoice_Exhaustion(string linkID)
        {
            GameData data = GameData.GetInstance();
            if (linkID == "ADD_EXHAUSTION")
            {
                PlayerCard card = data.PlayerCardPool["C_LOSE_ENERGY"];

                data.MainPlayer.AddToDeck(new PlayerCard(card));

                GameEventResult result = new GameEventResult();
                result.AddNarrative("\"Wave after debilitating wave of exhaustion washes over you as you finally inch your way to the exit. An Exhaustion Curse is added to your deck while you wrap your fingers around the frame of the exit and pull yourself free of the room.\"");

                return result;
            }
            else
            {
                throw new System.NotSupportedException("Unknown LinkID for Event EXHAUSTION: " + linkID);
            }
        }

        #endregion

        #region CARD_TRANSFORM

        /// <summary>
        /// Offers every PlayerCard in the deck whatever the link ID. A minimum of 0 lets the player
        /// back out without losing a card.
        /// </summary>
        private GameEventResult HandleChoice_CardTransform(string linkID)
        {
            GameEventResult result = new GameEventResult();

            result.IsCardChoiceRequired = true;
            result.CardChoices = GameData.GetInstance().MainPlayer.PlayerDeck.Cards.OfType<PlayerCard>().ToList();
            result.CardChoiceTitle = "Select a card to transform";
            result.CardChoiceMin = 0;
            result.CardChoiceMax = 1;

            return result;
        }

        /// <summary>
        /// The replacement comes from one random index into GetAvailableCardsForPlayer, so that
        /// list must not be empty when a card is chosen.
        /// </summary>
        private GameEventResult HandleCardSelection_CardTransform(string linkID, List<PlayerCard> selectedCards)
        {
            GameData data = GameData.GetInstance();

            GameEventResult result = new GameEventResult();

            if( selectedCards == null || selectedCards.Count == 0)
            {
                result.AddNarrative("\"You approach the strange old woman, but the thought of turning any cards over to her makes you recoil. Putting on your best display of bravery, you quickly make your way to the exit.\"");
            }
            else
            {
                List<PlayerCard> cardPool = data.GetAvailableCardsForPlayer();

                PlayerCard selectedCard = selectedCards[0];
                PlayerCard added = cardPool[data.GameRandom.Next(cardPool.Count)];

                // One card is removed and one new card built from the pool entry is added, so the
                // deck size stays the same. The removed card's name is still read for the
                // narrative below.
                data.MainPlayer.RemoveFromDeck(selectedCard);
                data.MainPlayer.AddToDeck(new PlayerCard(added));

                result.AddNarrative(string.Format(
                    "\"You hand a {0} card to the strange old woman. She looks it over, crumples it up, and yells, 'No. No! It will not do.' Then pulling a new card from the depths of her hair, she hands a {1} card to you and says, 'Again! Action!'\"\n\"You decide to dance an improvised jig while slowly making your way to the exit.\"",
                    selectedCard.Name, added.Name));
            }

            return result;
        }

        #endregion

        #region AMBUSH

        /// <summary>
        /// PAY zeroes the player's essence in both of its branches. FIGHT changes nothing and
        /// returns a request for the TWO_STRIKERS encounter.
        /// </summary>
        private GameEventResult HandleChoice_Ambush(string linkID)
        {
            GameData data = GameData.GetInstance();

            GameEventResult result = new GameEventResult();

            if (linkID == "PAY")
            {
                if (data.MainPlayer.Currency == 0)
                {
                    result.AddNarrative("\"You show the thugs your empty vial, then not waiting for an angry response, you run out the exit on the far side of the cavern room.\"");
                }
                else
                {
                    // Currency is read for this text before it is zeroed below. Reversing the two
                    // steps would always report 0.
                    result.AddNarrative(string.Format(
                        "\"Not wanting to make a scene, you hand over the {0} soul essence in your vial. The thugs grin and one hooks a thumb toward the exit. Following his advice, you quickly exit the cavern room.\"",
                        data.MainPlayer.Currency));
                }

                // Set directly to 0 rather than through AddCurrency.
                data.MainPlayer.Currency = 0;
                result.IsCharacterSheetUpdateRequired = true;

                return result;
            }
            else if (linkID == "FIGHT")
            {
                result.IsEnemyEncounterRequired = true;
                result.EnemyEncounterTemplate = data.EncounterPool["TWO_STRIKERS"];

                return result;
            }
            else
            {
                throw new NotSupportedException("Unknown LinkID for Event AMBUSH: " + linkID);
            }
        }

        #endregion

        #region TRINKETS

        /// <summary>
        /// Each sale reads the slotted item's name for the narrative before Unequip removes the
        /// item, then pays the price shown in the option text. IsValidChoice enables a sale only
        /// while that slot is filled.
        /// </summary>
        private GameEventResult HandleChoice_Trinkets(string linkID)
        {
            PlayerCharacter player = GameData.GetInstance().MainPlayer;

            GameEventResult result = new GameEventResult();

            if (linkID == "SELL_NECK")
            {
                result.IsCharacterSheetUpdateRequired = true;
                result.AddNarrative(string.Format(
                    "\"You remove the {0} from your neck and hand it to the smiling creature who in turn places its hand on your vial and watches it fill.\"",
                    player.Items[ItemSlot.Neck].Name));

                player.Unequip(ItemSlot.Neck);
                player.AddCurrency(50);
            }
            else if (linkID == "SELL_WRIST")
            {
                result.IsCharacterSheetUpdateRequired = true;
                result.AddNarrative(string.Format(
                    "\"You remove the {0} from your wrist and hand it to the smiling creature who in turn places its hand on your vial and watches it fill.\"",
                    player.Items[ItemSlot.Wrist].Name));

                player.Unequip(ItemSlot.Wrist);
                player.AddCurrency(35);
            }
            else if (linkID == "SELL_FINGER")
            {
                result.IsCharacterSheetUpdateRequired = true;
                result.AddNarrative(string.Format(
                    "\"You remove the {0} from your finger and hand it to the smiling creature who in turn places its hand on your vial and watches it fill.\"",
                    player.Items[ItemSlot.Finger].Name));

                player.Unequip(ItemSlot.Finger);
                player.AddCurrency(25);
            }
            else
            {
                throw new System.NotSupportedException("Unknown LinkID for Event TRINKETS: " + linkID);
            }

            return result;
        }

        #endregion

        #region ALTAR

        /// <summary>
        /// Like CARD_TRANSFORM, this offers the whole deck whatever the link ID, with a minimum of
        /// 0 so nothing has to be offered.
        /// </summary>
        private GameEventResult HandleChoice_Altar(string linkID)
        {
            GameEventResult result = new GameEventResult();

            result.IsCardChoiceRequired = true;
            result.CardChoices = GameData.GetInstance().MainPlayer.PlayerDeck.Cards.OfType<PlayerCard>().ToList();
            result.CardChoiceTitle = "Choose a card to offer on the altar";
            result.CardChoiceMin = 0;
            result.CardChoiceMax = 1;

            return result;
        }

        /// <summary>
        /// The offered card leaves the deck first, and then the outcome is chosen in this order:
        /// curse, Normal rarity, Epic rarity, anything else. The first three return early; any
        /// other rarity falls through to the final return with a finger item equipped.
        /// </summary>
        private GameEventResult HandleCardSelection_Altar(string linkID, List<PlayerCard> selectedCards)
        {
            GameData data = GameData.GetInstance();
            PlayerCharacter player = data.MainPlayer;

            GameEventResult result = new GameEventResult();

            if (selectedCards == null || selectedCards.Count == 0)
            {
                result.AddNarrative("\"As you approach the altar your mind fills with doubt and you decide against making any sort of offering. Instead you turn to leave.\"");
            }
            else
            {
                PlayerCard selectedCard = selectedCards[0];

                player.RemoveFromDeck(selectedCard);

                if (selectedCard.Classification == CardType.Curse)
                {
                    result.AddNarrative(string.Format("\"You place your {0} on the altar and take a step back. The card stands on end and then erupts into a blaze of red fire. The eyes of the statutes in the walls also turn red as if in anger. I sharp woosh sounds in the air and you feel yourself struck by a small dart.\"", selectedCard.Name));

                    // The dart never brings the player below 1 hit point: damage is Math.Min(5, HP
                    // - 1). At HP 1 there is no damage, HP 3 takes 2 and ends at 1, and HP 20
                    // takes 5.
                    if (player.HitPoints == 1)
                    {
                        result.AddNarrative("\"You pull the dart from your neck, but you are unsure of what if any effect it had on you. You place the dart in your inventory and decide to move on, one curse lighter than you were before.\"");
                    }
                    else
                    {
                        int damage = Math.Min(5, player.HitPoints - 1);
                        result.AddNarrative(string.Format("\"You pull the dart from your neck. It wounded you for {0}. You place the dart in your inventory and decide to move on, one curse lighter.\"", damage));
                        player.ReduceHitPoints(damage);
                    }

                    // The dart item is added to the inventory in both curse cases, whether or not
                    // damage was dealt.
                    player.AddToInventory(data.ItemPool["I_POISON_DART"], 1);

                    return result;
                }
                else if (selectedCard.Rarity == Rarity.Normal)
                {
                    // A Normal card is simply destroyed, with no reward.
                    result.AddNarrative(string.Format("\"You place your {0} on the altar. It bounces and shakes for a few seconds as a web of cracks appear on its surface. The card fragments along the lines of the cracks then each piece burns in a yellow flame.\"\n\"You wait a moment, but nothing else seems to happen. The altar appears lifeless now that it has destroyed one of your cards. You decide to leave the strange room.\"", selectedCard.Name));
                    return result;
                }
                else if (selectedCard.Rarity == Rarity.Epic)
                {
                    result.AddNarrative(string.Format("\"You place your {0} on the altar. The eyes of the figures around the room begin to glow in a purple light. The card raises in the air and begins spinning, first slowly, then faster and faster. As the spinning becomes so fast that you can no longer make out the card it erupts in a purple flame.\"\n\"The card is gone and the eyes no longer glow, but you look to your vial which seems heavier at your side and find that it is now full.\"\n\"The figures on the wall must have been pleased with your offering. You turn to go.\"", selectedCard.Name));
                    // Epic: essence is set to the maximum whatever the current amount.
                    player.Currency = player.MaxCurrency;
                    result.IsCharacterSheetUpdateRequired = true;
                    return result;
                }
                else
                {
                    // Any other rarity: the S_COMBAT_START_ADD_EFFECT item is equipped. The
                    // narrative below describes it appearing on a finger.
                    Item item = data.ItemPool["S_COMBAT_START_ADD_EFFECT"];

                    result.AddNarrative(string.Format("\"You place your {0} on the altar. The arms of the stone figures around the room raise in front of them as though they were carrying an invisible load. The figures all begin to glow in an brilliant light.\"\n\"Looking back to the altar you notice that your card too is glowing in this light. The card raises and zips around the room, a copy of itself being added to the outstretched hands of each figure. The cards grow in size then burst into flames, and the hands are again lowered.\"", selectedCard.Name));

                    // The Finger slot is read before Equip, so an item already there can be named
                    // as the one being replaced.
                    if (player.Items.ContainsKey(ItemSlot.Finger))
                    {
                        result.AddNarrative(string.Format("\"You feel a burning sensation on your finger and watch as your {0} also erupts in flame to be replaced by a {1}.\"", player.Items[ItemSlot.Finger].Name, item.Name));
                    }
                    else
                    {
                        result.AddNarrative(string.Format("\"You feel a burning sensation on one of your fingers and watch as a {0} forms itself where once there was nothing.\"", item.Name));
                    }
                    
                    result.AddNarrative("\"The activity in the room soon dies down, and you decide to leave.\"");
                    // Equip runs after every narrative step, so the slot check and the item name
                    // above still see the previous item.
                    player.Equip(item);
                    result.IsCharacterSheetUpdateRequired = true;
                }
            }

            return result;
        }

        #endregion

        #region EXORCISM

        /// <summary>
        /// CURSE adds a C_EXPLOSION card; FIGHT changes nothing and returns a request for the
        /// EXORCISM encounter.
        /// </summary>
        private GameEventResult HandleChoice_Exorcism(string linkID)
        {
            GameEventResult result = new GameEventResult();

            if (linkID == "CURSE")
            {
                PlayerCard card = GameData.GetInstance().PlayerCardPool["C_EXPLOSION"];
                GameData.GetInstance().MainPlayer.AddToDeck(new PlayerCard(card));

                result.AddNarrative(string.Format(
                    "\"You offer your strength in the struggle against the possessing demon. The robed man lifts his arms in the air, chanting loudly. The image of the demon raises forth out man on the floor. As the robed figure cups his hands into a ball, the demon figure collapses into a flat rectangular figure and is thrust into your chest. An {0} curse forms in your deck and the robed figure collapses to the ground.\"\n\"Having done your part, you decide to leave the two to recover on their own.\"",
                    card.Name));

                return result;
            }
            else if (linkID == "FIGHT")
            {
                result.IsEnemyEncounterRequired = true;
                result.EnemyEncounterTemplate = GameData.GetInstance().EncounterPool["EXORCISM"];

                return result;
            }
            else
            {
                throw new NotSupportedException("Unknown LinkID for Event EXORCISM: " + linkID);
            }
        }

        #endregion

        #region APPRENTICE

        /// <summary>
        /// Chooses between "a" and "an" in narrative: true for a leading ASCII vowel in either
        /// case. "Ice Shard" gives true, and the format "a{0}" becomes "an Ice Shard"; "Fireball"
        /// gives false and stays "a Fireball". The source string must have at least one character.
        /// </summary>
        private bool StartsWithVowel(string source)
        {
            switch (source[0])
            {
                case 'a':
                case 'A':
                case 'e':
                case 'E':
                case 'i':
                case 'I':
                case 'o':
                case 'O':
                case 'u':
                case 'U':
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// The opening narrative is added before the link ID is checked, so both volunteer options
        /// start with the same text. The pronoun in it comes from IsMale.
        /// </summary>
        private GameEventResult HandleChoice_Apprentice(string linkID)
        {
            GameData data = GameData.GetInstance();
            PlayerCharacter player = data.MainPlayer;

            GameEventResult result = new GameEventResult();

            result.AddNarrative(string.Format(
                "\"'Wonderful. Wonderful. All right, Geoffrey. You see our volunteer. Please cast your best enchantment on {0}.'\"\n\"A lanky student rises from his seat and points a staff that looks more like an overgrown dowl at you. He mutters something unintelligible and a small zap of light arcs from the staff to you.\"",
                player.IsMale ? "him" : "her"));

            if (linkID == "VOLUNTEER")
            {
                // One deck entry is chosen by a random index below the deck count. Any card can be
                // lost this way, curses included.
                PlayerCard lost = player.PlayerDeck.Cards[data.GameRandom.Next(data.MainPlayer.PlayerDeck.Count)] as PlayerCard;

                data.MainPlayer.RemoveFromDeck(lost);
                // The 5 essence is granted whichever card was lost.
                data.MainPlayer.AddCurrency(5);

                result.AddNarrative(string.Format(
                    "\"The light strikes you and a{0} {1} card jumps out of your deck and bursts into flames. The wizard at the front frowns. 'Well, we will have to keep working on that now, won't we. Um, yes. Something for your trouble.' The wizard points at your vial and 5 soul essence is added. You decide it is time to go.\"", StartsWithVowel(lost.Name) == true ? "n" : string.Empty, lost.Name));
            }
            else if (linkID == "MAGE_ONLY")
            {
                // MAGE_ONLY removes one random curse when the deck has any, and removes nothing
                // otherwise. The 5 essence at the end is granted in both cases.
                List<PlayerCard> curses = data.MainPlayer.PlayerDeck.Cards.OfType<PlayerCard>().Where(c => c.Classification == CardType.Curse).ToList();

                if (curses.Count > 0)
                {
                    PlayerCard lost = curses[data.GameRandom.Next(curses.Count)];
                    data.MainPlayer.RemoveFromDeck(lost);

                    result.AddNarrative(string.Format("\"Reacting quickly, you swirl your staff in a motion to direct the spell. The light strikes you and a{0} {1} curse jumps out of your deck and bursts into flames. The wizard at the front smiles. 'Instructive! Class, did you see the redirection of that card destruction spell. Most impressive. Here. A little something for that display.'\"\n\"The wizard points at your vial and 5 soul essence is added. You decide it is time to go.\"", StartsWithVowel(lost.Name) == true ? "n" : string.Empty, lost.Name));
                }
                else
                {
                    result.AddNarrative("\"Reacting quickly, you bring your own staff forward to intercept the spell. 'Oh, impressive. Class did you see that? I think our traveller just saved himself from a card desctruction spell. Thank you for that display. Here's a little something for you.'\"\n\"The wizard points at your vial and 5 soul essence is added. You decide it is time to go.\"");
                }

                data.MainPlayer.AddCurrency(5);
            }
            else
            {
                throw new NotSupportedException("Unknown LinkID for Event APPRENTICE: " + linkID);
            }

            return result;
        }

        #endregion APPRENTICE
    }
}
