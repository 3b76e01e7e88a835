/*
 * Runs the prismatic pool event as a chain of dialog steps. StartEvent describes the pool and, if
 * the player carries any currency, offers to make an offering; HandleDialogChoiceAction then
 * routes each later choice to the next step. Making the offering spends up to 100 currency and
 * rolls a quality and a reward category from the shared game random. Both are stored on the
 * controller, where the later steps read them. Collecting the reward dispatches on category to a
 * health, maximum hit point, card or accessory reward, and the card and accessory paths pause in
 * coroutines for the player's pick. Each reward path ends by offering a Continue choice, and
 * PoolUseCount decides when the extra Kevin lines appear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MINELIX.Tragic.Model;

namespace MINELIX.Tragic.Controller
{
    public class PrismaticPoolControllerScript : MonoBehaviour
    {
        /// <summary>
        /// Counts offerings made through UsePool and is never reset in this class. The Kevin lines
        /// in UsePool and AddPostRewardDialog therefore appear only when the very first offering
        /// happens in Chapter 1.
        /// </summary>
        public int PoolUseCount { get; private set; }
        /// <summary>
        /// Rolled in UsePool and read by the reward, color and post-reward steps, so it must be set
        /// before GetPoolReward, ChooseCard or ChooseItem is handled.
        /// </summary>
        public PoolQuality CurrentQuality { get; set; }
        public PoolCatgeory CurrentCategory { get; set; }

        /// <summary>
        /// Unity creates MonoBehaviours itself; this only starts the offering count at zero.
        /// </summary>
        public PrismaticPoolControllerScript()
        {
            PoolUseCount = 0;
        }

        /// <summary>
        /// Builds and shows the opening pool dialog, with text and choices that depend on the
        /// dungeon section and the player's currency. Only the empty-vial case skips straight to
        /// the next chapter.
        /// </summary>
        public void StartEvent()
        {
            var game = GameData.GetInstance();
            var dialogController = GameControllerScript.GetInstance().dialogController;
            var entry = new DialogEntry("Pool_Start")
            {
                ClearScreen = true,
                Speaker = DialogSpeaker.SisterInGame,
                Text = "\"Your journey next takes you to the welcome sight of another prismatic pool.\"\n"
            };

            // Banjola
            if (game.CurrentLocation.Section == DungeonSection.Third)
            {
                entry.Text += "\"Hovering in the air next to the pool you see a banjola. The chords of a sweet, folksy tune ring out from the instrument. You watch as the instrument and the tune fade away, and you feel somewhat rejuvenated.\"\n";
                // Heals 35% of maximum hit points, rounded with Math.Round; for example, a maximum
                // of 80 gives 28. The UI refresh follows so that the change shows.
                game.MainPlayer.IncreaseHitPoints((int)Math.Round(game.MainPlayer.MaxHitPoints * 0.35));
                GameControllerScript.GetInstance().encounterController.UpdatePlayerCharacterUI();
            }

            var player = GameData.GetInstance().MainPlayer;
            // A player with no currency cannot make an offering, so only the next-chapter choice
            // is offered and the method returns before the offering choices are added.
            if (player.Currency == 0)
            {
                entry.Text += "\"Unfortunately, the vial at your hip hangs there light and empty. You will not be able to offer any souls at this pool. You approach the pool empty handed, and as you approach the pool begins to fade away like a desert mirage.";
                entry.AddChoice("[Pool]NextChapter", "Look for the next set of passage carvings");
                dialogController.ShowDialogEntry(entry);
                return;
            }
            else if (player.Currency < 50)
            {
                // The texts tell apart 1–49, 100 or more, and 50–99. UsePool later caps the
                // offering at 100, so currency above 100 buys nothing extra.
                entry.Text += string.Format("\"You heft the vial of soul essence in your hand and weigh your options. With only {0} essence to offer you carry the risk of angering the pools.\"", player.Currency);
            }
            else if (player.Currency >= 100)
            {
                entry.Text += string.Format("\"You walk confidently to the pool, knowing that your vial is full and a rich reward would result from making an offering now.\"");
            }
            else
            {
                entry.Text += string.Format("\"You glance down at your vial. {0} soul essence. You should be rewarded for that amount, but you consider whether waiting for a full vial would be the right choice.\"", player.Currency);
            }

            // Both choices come back through HandleDialogChoiceAction. UsePrismaticPool spends the
            // currency, while Continue leaves the pool untouched.
            entry.AddChoice("[Pool]UsePrismaticPool", "Make the offering");
            entry.AddChoice("[Pool]Continue", "Not this time");
            dialogController.ShowDialogEntry(entry);
        }

        /// <summary>
        /// Coroutine entry for this controller's dialog actions. Most IDs are compared
        /// case-insensitively, but ChooseItem uses StartsWith, which is case- and culture-sensitive
        /// and also matches longer IDs. The card and item branches wait for their picker coroutines
        /// to finish, and an unrecognised ID does nothing.
        /// </summary>
        public System.Collections.IEnumerator HandleDialogChoiceAction(string actionID)
        {
            if (String.Equals(actionID, "UsePrismaticPool", StringComparison.OrdinalIgnoreCase))
            {
                UsePool();
            }
            else if (String.Equals(actionID, "GetPoolReward", StringComparison.OrdinalIgnoreCase))
            {
                StartReward();
            }
            else if (String.Equals(actionID, "ChooseCard", StringComparison.OrdinalIgnoreCase))
            {
                yield return StartCoroutine(FinishCardReward());
            }
            else if (actionID.StartsWith("ChooseItem"))
            {
                yield return StartCoroutine(FinishItemReward());
            }
            else if (String.Equals(actionID, "Continue", StringComparison.OrdinalIgnoreCase))
            {
                GameControllerScript.GetInstance().dialogController.ShowDialogForPoolCompletion();
            }
            else if (String.Equals(actionID, "NextChapter", StringComparison.OrdinalIgnoreCase))
            {
                var controller = GameControllerScript.GetInstance();
                // The location advances before the event starts, so the event started is the one
                // at the new location.
                controller.AdvanceGameLocation();
                controller.StartCurrentEvent();
            }
        }

        /// <summary>
        /// Spends the offering and rolls the outcome, then shows the result text with a single
        /// GetPoolReward choice.
        /// </summary>
        private void UsePool()
        {
            var game = GameData.GetInstance();
            var gameController = GameControllerScript.GetInstance();
            var dialogController = gameController.dialogController;

            // Caps the offering at 0–100. Any currency above 100 is lost, since the whole purse is
            // zeroed on the next line.
            var offeringCurrent = Math.Max(0, Math.Min(game.MainPlayer.Currency, 100));
            game.MainPlayer.Currency = 0;
            gameController.characterSheetController.UpdateLoadoutUI();
            this.PoolUseCount += 1;
            // Quality is rolled before category from the same GameRandom, so the order of these
            // two calls decides which random values each one consumes. The category is rolled
            // before any health change, so GenerateRandomCategory sees the player's current hit
            // points.
            this.CurrentQuality = GenerateRandomQuality(game.GameRandom,  offeringCurrent);
            this.CurrentCategory = GenerateRandomCategory(game.GameRandom);

            dialogController.ClearDialog();
            // Shown only on the first offering, and only while in Chapter 1.
            if (this.PoolUseCount == 1 && game.CurrentLocation.Chapter == GameChapter.Chapter1)
            {
                AddFirstKevinDialog(dialogController);
            }
            AddPoolResultDialog(dialogController);
        }

        private string GetPoolColorForCategory()
        {
            return GetPoolColorForCategory(this.CurrentCategory);
        }

        /// <summary>
        /// Maps each category to the color word woven into the pool text; any other value yields
        /// "??".
        /// </summary>
        private string GetPoolColorForCategory(PoolCatgeory category)
        {
            switch (category)
            {
                case PoolCatgeory.AttackCard:
                    return "orange";
                case PoolCatgeory.MaxHitPoints:
                    return "green";
                case PoolCatgeory.EffectCard:
                    return "purple";
                case PoolCatgeory.Health:
                    return "red";
                case PoolCatgeory.Item:
                    return "blue";
                default:
                    return "??";
            }
        }

        /// <summary>
        /// Dispatches the stored category to its reward. Both card categories share
        /// StartCardReward, told apart by the attack flag. An unmatched category leaves the cleared
        /// dialog with no choices.
        /// </summary>
        private void StartReward()
        {
            var dialogController = GameControllerScript.GetInstance().dialogController;
            dialogController.ClearDialog();

            if (this.CurrentCategory == PoolCatgeory.AttackCard)
            {
                StartCardReward(dialogController, true);
            }
            else if (this.CurrentCategory == PoolCatgeory.MaxHitPoints)
            {
                StartMaxHitPointsReward(dialogController);
            }
            else if (this.CurrentCategory == PoolCatgeory.EffectCard)
            {
                StartCardReward(dialogController, false);
            }
            else if (this.CurrentCategory == PoolCatgeory.Health)
            {
                StartHealthReward(dialogController);
            }
            else if (this.CurrentCategory == PoolCatgeory.Item)
            {
                StartItemReward(dialogController);
            }
        }

        /// <summary>
        /// Adds Kevin's reaction to the stored quality. It uses the same
        /// first-offering-in-Chapter-1 test as UsePool, so it appears exactly when the earlier
        /// Kevin line did.
        /// </summary>
        private void AddPostRewardDialog()
        {
            var dialogController = GameControllerScript.GetInstance().dialogController;
            if (this.PoolUseCount == 1 && GameData.GetInstance().CurrentLocation.Chapter == GameChapter.Chapter1)
            {
                if (this.CurrentQuality == PoolQuality.Bad)
                {
                    dialogController.AddSisterInGameDialog("Kevin looks genuinely concerned. \"Sorry about that, bro.\"");
                }
                else if (this.CurrentQuality == PoolQuality.Good)
                {
                    dialogController.AddSisterInGameDialog("Kevin raises one hand in the air, palm toward you, and looks at you expectantly... After a moment he lowers it again. Finally he says, \"Well, nicely done, bro.\"");
                }
                else if (this.CurrentQuality == PoolQuality.Great)
                {
                    dialogController.AddSisterInGameDialog("Kevin gives a little holler and jumps in the air. \"That was sooo good. Can I roll 'em or can I roll 'em? Well played!\"");
                }
            }
        }

        /// <summary>
        /// Applies the health reward. Example with a maximum of 60 and 50 hit points (10 missing):
        /// Bad loses 50/3 = 16. Good rolls 20, heals the 10 missing and returns the other 10 as
        /// currency. Great heals the 10 and returns min(MaxCurrency, 25) as currency.
        /// </summary>
        private void StartHealthReward(DialogControllerScript dialogController)
        {
            var player = GameData.GetInstance().MainPlayer;
            var changeAmount = 0;
            var currencyBonus = 0;
            var potentialHealthIncrease = player.MaxHitPoints - player.HitPoints;
            if (this.CurrentQuality == PoolQuality.Bad)
            {
                // Integer division, so a player with 1 or 2 hit points loses nothing.
                changeAmount = -1 * (player.HitPoints / 3);
            }
            else if (this.CurrentQuality == PoolQuality.Good)
            {
                changeAmount = player.MaxHitPoints / 3;
                currencyBonus = Math.Max(0, changeAmount - potentialHealthIncrease);
            }
            else if (this.CurrentQuality == PoolQuality.Great)
            {
                changeAmount = player.MaxHitPoints;
                // Uses hit points from before the heal is applied.
                currencyBonus = Math.Min(player.MaxCurrency, player.HitPoints / 2);
            }

            // Caps a gain at the missing health; negative Bad amounts pass through unchanged.
            changeAmount = Math.Min(changeAmount, potentialHealthIncrease);
            player.IncreaseHitPoints(changeAmount);
            // Overwrites rather than adds. UsePool already zeroed the currency, so this is the
            // whole new balance, and it is 0 for Bad.
            player.Currency = currencyBonus;

            var gameController = GameControllerScript.GetInstance();
            gameController.characterSheetController.UpdateLoadoutUI();
            gameController.encounterController.UpdatePlayerCharacterUI();
            var colorName = GetPoolColorForCategory();
            if (this.CurrentQuality == PoolQuality.Bad)
            {
                dialogController.AddSisterInGameDialog(string.Format("\"A dark and foreboding figure made of {0} mist emerges from the pool. It reaches an ephemeral hand toward you, piercing your chest, then yanks it back. You hear a malevolent laugh as the figure drops back into the pool.\"", colorName));
                dialogController.AddSisterInGameDialog(string.Format("\"You have lost {0} health.\"", -1 * changeAmount));
            }
            else if (this.CurrentQuality == PoolQuality.Good)
            {
                dialogController.AddSisterInGameDialog(string.Format("\"A misty {0} figure emerges from the pool. It raises a hand and a sphere of the mist hovers above the hand. The ball of mist shoots forward, striking you in the chest, and the figure disappears back into the pool.\"", colorName));
                // This is zero only when the player was already at full health.
                if (changeAmount == 0)
                {
                    dialogController.AddSisterInGameDialog(string.Format("\"You feel healthy and invigorated, but otherwise unchanged.\""));
                }
                else
                {
                    dialogController.AddSisterInGameDialog(string.Format("\"You have gained {0} health.\"", changeAmount));
                }
                if (currencyBonus > 0)
                {
                    dialogController.AddSisterInGameDialog(string.Format("\"The pools have been generous and returned some of your gift. {0} essence has been restored to your vial.\"", currencyBonus));
                }
            }
            else if (this.CurrentQuality == PoolQuality.Great)
            {
                dialogController.AddSisterInGameDialog(string.Format("\"A misty {0} figure emerges from the pool. It lifts a hand and you are lifted from the ground, the {0} mists surrounding you. You feel energy course through you before you are gently lowered to the ground. When the mists fade, the figure is gone.\"", colorName));
                dialogController.AddSisterInGameDialog(string.Format("\"You have been restored to maximum health. You glance and your vial and see {0} essence remains.\"", currencyBonus));
            }

            // Kevin's line comes after the reward text. Old choices are cleared so that only
            // Continue remains.
            AddPostRewardDialog();
            var success = new DialogChoice()
            {
                LinkID = "[Pool]Continue",
                UserText = "Continue your journey"
            };
            dialogController.ClearChoices();
            dialogController.AddChoice(success);
        }

        /// <summary>
        /// Bad quality ignores isAttack and curses the deck at once with a C_OFF_GUARD card. Other
        /// qualities only describe the cards and offer ChooseCard, whose handler runs
        /// FinishCardReward.
        /// </summary>
        private void StartCardReward(DialogControllerScript dialogController, bool isAttack)
        {
            var colorName = GetPoolColorForCategory();
            if (this.CurrentQuality == PoolQuality.Bad)
            {
                var gameData = GameData.GetInstance();
                var card = new PlayerCard(gameData.PlayerCardPool["C_OFF_GUARD"]);
                dialogController.AddSisterInGameDialog(String.Format("\"From the depths of the dark {0} waters rises skeletal hand holding what appears to be large glass sphere pulsing internally with some sort of void energy. The hand crushes the sphere and the vile contents streak towards you then seep into your body despite your attempts to avoid them.\"", colorName));
                dialogController.AddSisterInGameDialog(String.Format("\"You have been cursed. A {0} has been added to your deck.\"", card.Name));                
                gameData.MainPlayer.AddToDeck(new PlayerCard(card));
                AddPostRewardDialog();
                var badSuccess = new DialogChoice()
                {
                    LinkID = "[Pool]Continue",
                    UserText = "Continue your journey"
                };
                dialogController.ClearChoices();
                dialogController.AddChoice(badSuccess);
            }
            else
            {
                if (isAttack)
                {
                    dialogController.AddSisterInGameDialog(string.Format("\"From the depths of the pool three plant stems rise, the buds opening to reveal beautiful {0} flowers. With a puff, the flowers release a mist that coalesces into the shape of three cards.\"", colorName));
                }
                else
                {
                    dialogController.AddSisterInGameDialog(string.Format("\"From the depths of the pool emerge three pristine daggers, each with a {0} gem on its hilt. The gems flare leaving the misty outline of three cards in the air.", colorName));
                }

                var choice = new DialogChoice()
                {
                    LinkID = "[Pool]ChooseCard",
                    UserText = "Choose a card"
                };
                dialogController.ClearChoices();
                dialogController.AddChoice(choice);
            }
        }

        /// <summary>
        /// Opens the card picker filtered to the stored category's card type and waits for it. It
        /// then adds the first selected card to the deck, or notes the refusal. Great quality
        /// restricts the pick to Legendary; other qualities pass a null rarity.
        /// </summary>
        private System.Collections.IEnumerator FinishCardReward()
        {
            var gameController = GameControllerScript.GetInstance();
            var dialogController = gameController.dialogController;
            var cardPicker = gameController.deckDisplayController;
            PlayerCard pickedCard = null;

            Rarity? pickRarity = null;
            if (this.CurrentQuality == PoolQuality.Great)
            {
                pickRarity = Rarity.Legendary;
            }
            yield return StartCoroutine(cardPicker.ShowStandardCardPickDialog(this.CurrentCategory == PoolCatgeory.AttackCard ? CardType.Attack: CardType.Effect, pickRarity));
            // An empty selection queue counts as declining the gift.
            pickedCard = cardPicker.SelectedCards.Count > 0 ? cardPicker.SelectedCards.Dequeue() : null;
            if (pickedCard == null)
            {
                dialogController.AddSisterInGameDialog("You choose to forego the opportunity to add to your deck. The apparitions of the pool sink slowly back into the pool's depths.");
            }
            else
            {
                var game = GameData.GetInstance();
                game.MainPlayer.AddToDeck(new PlayerCard(pickedCard));
                dialogController.AddSisterInGameDialog(String.Format("The {0} is added to your deck. The apparitions of the pool explode into a glitter of lights and are soon gone.", pickedCard.Name));
            }

            AddPostRewardDialog();
            var choice = new DialogChoice()
            {
                LinkID = "[Pool]Continue",
                UserText = "Continue your journey"
            };
            dialogController.ClearChoices();
            dialogController.AddChoice(choice);
        }

        /// <summary>
        /// Item counterpart of StartCardReward. Bad quality applies the same C_OFF_GUARD curse, and
        /// other qualities offer ChooseItem, which is handled by FinishItemReward.
        /// </summary>
        private void StartItemReward(DialogControllerScript dialogController)
        {
            var gameData = GameData.GetInstance();
            var colorName = GetPoolColorForCategory();
            if (this.CurrentQuality == PoolQuality.Bad)
            {
                var card = new PlayerCard(gameData.PlayerCardPool["C_OFF_GUARD"]);
                dialogController.AddSisterInGameDialog(String.Format("\"From the depths of the dark {0} waters rises skeletal hand holding what appears to be large glass sphere pulsing internally with some sort of void energy. The hand crushes the sphere and the vile contents streak towards you then seep into your body despite your attempts to avoid them.\"", colorName));
                dialogController.AddSisterInGameDialog(String.Format("\"You have been cursed. A {0} has been added to your deck.\"", card.Name));
                gameData.MainPlayer.AddToDeck(new PlayerCard(card));
                AddPostRewardDialog();
                var badSuccess = new DialogChoice()
                {
                    LinkID = "[Pool]Continue",
                    UserText = "Continue your journey"
                };
                dialogController.AddChoice(badSuccess);
            }
            else
            {
                dialogController.AddSisterInGameDialog(string.Format("\"The {0} waters rise and form into a shape that mirrors your own. The form breaks apart into metalic shards which reform into the images of items to help you on your journey:\"", colorName));
                var choice = new DialogChoice()
                {
                    UserText = "Choose an Accessory",
                    LinkID = "[Pool]ChooseItem"
                };
                dialogController.AddChoice(choice);
            }
        }

        /// <summary>
        /// Draws three accessories for the picker and waits for the choice. The picked item is then
        /// equipped in its slot.
        /// </summary>
        private System.Collections.IEnumerator FinishItemReward()
        {
            var data = GameData.GetInstance();
            var gameController = GameControllerScript.GetInstance();
            var dialogController = gameController.dialogController;

            var availableItems = data.GetAvailableAccessoriesForPlayer();
            if (this.CurrentQuality == PoolQuality.Great)
            {
                // Great quality narrows the draw to Legendary accessories.
                availableItems = availableItems.Where(i => i.Rarity == Rarity.Legendary).ToList();
            }

            var choices = new List<Item>();
            // Each pick is removed from the list, so the three offered items are distinct entries.
            // This needs at least three candidates in the list.
            for (var i = 0; i < 3; i++)
            {
                var itemIndex = data.GameRandom.Next(availableItems.Count);
                
                choices.Add(availableItems[itemIndex]);
                availableItems.RemoveAt(itemIndex);
            }
            yield return StartCoroutine(gameController.itemChoiceController.ShowDialog(choices, "Choose an Accessory", "Decline the Gift", false));

            var chosenItem = gameController.itemChoiceController.SelectedItem;
            if (chosenItem != null)
            {
                // Assigns by the item's own slot, replacing any item already equipped there. A
                // declined gift leaves SelectedItem null and changes nothing.
                data.MainPlayer.Items[chosenItem.Slot] = chosenItem;
                gameController.characterSheetController.UpdateLoadoutUI();
            }

            AddPostRewardDialog();
            var choice = new DialogChoice()
            {
                LinkID = "[Pool]Continue",
                UserText = "Continue your journey"
            };
            dialogController.ClearChoices();
            dialogController.AddChoice(choice);
        }

        /// <summary>
        /// Changes maximum hit points by -5, +5 or +15 for Bad, Good and Great. A loss only trims
        /// current hit points that now exceed the new maximum, while a gain raises current hit
        /// points by the same amount. Example with a maximum of 40 and 38 hit points: Bad gives max
        /// 35 and HP 35; Good gives max 45 and HP 43.
        /// </summary>
        private void StartMaxHitPointsReward(DialogControllerScript dialogController)
        {
            var player = GameData.GetInstance().MainPlayer;
            var changeAmount = 0;
            if (this.CurrentQuality == PoolQuality.Bad)
            {
                changeAmount = -5;
            }
            else if (this.CurrentQuality == PoolQuality.Good)
            {
                changeAmount = 5;
            }
            else if (this.CurrentQuality == PoolQuality.Great)
            {
                changeAmount = 15;
            }

            player.MaxHitPoints = player.MaxHitPoints + changeAmount;
            if (changeAmount < 0 && player.HitPoints > player.MaxHitPoints)
            {
                player.HitPoints = player.MaxHitPoints;
            }
            else if (changeAmount > 0)
            {
                player.HitPoints = player.HitPoints + changeAmount;
            }
            GameControllerScript.GetInstance().encounterController.UpdatePlayerCharacterUI();

            var colorName = GetPoolColorForCategory();
            if (this.CurrentQuality == PoolQuality.Bad)
            {
                dialogController.AddSisterInGameDialog(string.Format("\"A dark and foreboding figure made of {0} mist emerges from the pool. It reaches an ephemeral hand toward you, piercing your chest, then yanks it back. You hear a malevolent laugh as the figure drops back into the pool.\"", colorName));
                dialogController.AddSisterInGameDialog(string.Format("\"You have lost {0} from your Maximum Hit Points.\"", -1 * changeAmount));
            }
            else if (this.CurrentQuality == PoolQuality.Good)
            {
                dialogController.AddSisterInGameDialog(string.Format("\"A misty {0} figure emerges from the pool. It raises a hand and a sphere of the mist hovers above the hand. The ball of mist shoots forward, striking you in the chest, and the figure disappears back into the pool.\"", colorName));
                dialogController.AddSisterInGameDialog(string.Format("\"You have gained {0} to your Maximum Hit Points and health.\"", changeAmount));
            }
            else if (this.CurrentQuality == PoolQuality.Great)
            {
                dialogController.AddSisterInGameDialog(string.Format("\"A misty {0} figure emerges from the pool. It lifts a hand and you are lifted from the ground, the {0} mists surrounding you. You feel energy course through you before you are gently lowered to the ground. When the mists fade, the figure is gone.\"", colorName));
                dialogController.AddSisterInGameDialog(string.Format("\"You have gained {0} to your Maximum Hit Points and health.\"", changeAmount));
            }

            AddPostRewardDialog();
            var success = new DialogChoice(){
                LinkID = "[Pool]Continue",
                UserText = "Continue your journey"
            };
            dialogController.AddChoice(success);
        }

        private void AddFirstKevinDialog(DialogControllerScript dialogController)
        {
            dialogController.AddSisterInGameDialog("Kevin looks a little nervous. \"Oh man, this part's complicated.\" He fishes around in his pocket and pulls out a many sided die. Covering a portion of the table with his manual, you hear him roll the die twice.");
        }

        /// <summary>
        /// Shows the color reveal and the verdict for the stored quality. Every branch adds one
        /// GetPoolReward choice, differing only in its label.
        /// </summary>
        private void AddPoolResultDialog(DialogControllerScript dialogController)
        {
            var colorName = GetPoolColorForCategory(this.CurrentCategory);
            dialogController.AddSisterInGameDialog(string.Format("\"You drain the contents of your vial into the pool. The colors swirl with a renewed intensity, with new colors fading in and out. As the motion reaches a peak, a dot of {0} forms in the center of the pool then ripples outward until filling the entirety of the waters.\"", colorName));
            if (this.CurrentQuality == PoolQuality.Bad)
            {
                dialogController.AddSisterInGameDialog(string.Format("\"The {0} waters take on an ominous and dark hue and you are taken back by an intense scream that erupts from the pool surface. Your gift of souls has been found lacking and you will pay the consequence.\"", colorName));
                var badChoice = new DialogChoice()
                {
                    LinkID = "[Pool]GetPoolReward",
                    UserText = "Learn of your fate"
                };
                dialogController.AddChoice(badChoice);
            }
            else
            {
                if (this.CurrentQuality == PoolQuality.Great)
                {
                    dialogController.AddSisterInGameDialog(string.Format("\"The {0} waters begin to sparkle and glow brightly. You feel a warmth growing around you. Your offering of souls has greatly pleased the Keeper of the Pools and you will be richly rewarded.\"", colorName));
                    var rewardChoice = new DialogChoice()
                    {
                        LinkID = "[Pool]GetPoolReward",
                        UserText = "Welcome your reward"
                    };
                    dialogController.AddChoice(rewardChoice);
                }
                else
                {
                    dialogController.AddSisterInGameDialog(string.Format("\"The {0} waters stop their swirl, but you can still see a small rippling and hear a gentle hum. Your offering of souls has been accepted and you will be rewarded.\"", colorName));
                    var otherRewardChoice = new DialogChoice()
                    {
                        LinkID = "[Pool]GetPoolReward",
                        UserText = "Take your reward"
                    };
                    dialogController.AddChoice(otherRewardChoice);
                }
            }
        }

        /// <summary>
        /// Offerings of exactly 0, 50 and 100 give fixed results. Other amounts draw 0–99: draws up
        /// to badPercent give Bad, draws up to badPercent + goodPercent give Great, and the rest
        /// give Good. Example with 20: badPercent is 10 and goodPercent is 10, so 0–10 is Bad,
        /// 11–20 is Great and 21–99 is Good. From 25 up badPercent is 0, yet a draw of 0 still
        /// gives Bad.
        /// </summary>
        private PoolQuality GenerateRandomQuality(System.Random rand, int currency)
        {
            if (currency == 0)
            {
                return PoolQuality.Bad;
            }
            else if (currency == 100)
            {
                return PoolQuality.Great;
            }
            else if (currency == 50)
            {
                return PoolQuality.Good;
            }

            var badPercent = Math.Max(0, 50 - currency*2);
            var goodPercent = currency / 2;
            var lucky = rand.Next(100);
            if (lucky <= badPercent)
            {
                return PoolQuality.Bad;
            }
            else if (lucky <= (badPercent + goodPercent))
            {
                return PoolQuality.Great;
            }
            else
            {
                return PoolQuality.Good;
            }
        }

        /// <summary>
        /// Draws a category value from 0–4. If hit points are above the floored 90% of the maximum,
        /// it draws again from 1–4, so the value 0 cannot come up; for example, a maximum of 50
        /// needs more than 45 hit points. The first draw still advances GameRandom.
        /// </summary>
        private PoolCatgeory GenerateRandomCategory(System.Random rand)
        {
            var game = GameData.GetInstance();
            var category = (PoolCatgeory)rand.Next(5);
            if (game.MainPlayer.HitPoints > Math.Floor(game.MainPlayer.MaxHitPoints * 0.9))
            {
                category = (PoolCatgeory)rand.Next(1,5);
            }
            return category;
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
