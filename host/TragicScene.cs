/*
 * Builds the Tragic game's scene in code: every controller on its own object, the links between
 * them, the canvases, panels and templates each controller fills or copies, and the layout rows
 * that place the copies. Build creates and links the controllers, then builds each screen, partly
 * through BuildEncounter, BuildCharacterSheet, BuildDeckDisplay and BuildItemChoice. It loads
 * sprites with Blank, registers TragicLayout rows and gives the session a Watch. Helpers such as
 * Tmp, Btn, Tgl, Icon, Slot and Pile create children in a fixed order, and the child indexes used
 * later by Label, Watch and the layout's lead and trail counts depend on that order. Each frame
 * TragicLayout's LateUpdate places and renames the children of each registered row and then the
 * effects on each character.
 */
using System.Collections.Generic;
using System.Linq;
using MINELIX.Tragic.Controller;
using MINELIX.Tragic.Scripts;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Host.Session;

namespace Host
{
    /// <summary>
    /// The Tragic game (002_Scripts), as its scene would hold it: the controllers, each on its own object (the game
    /// controller first, so that its Start reads the config and builds the map before the new game controller's Start
    /// resets the game: the scene's script order); the game canvas with the dialog, the speech bubbles, the encounter
    /// and the character sheet; the title screen; the tutorial, deck, item choice, game end, console, tooltip and drag
    /// overlays; the prefabs the controllers copy, with the child order they look up; an EventSystem.
    /// Screen pixels: 1920 x 1080, 0 0 bottom left. The copies the controllers make get plain names by their place:
    /// hand cards Card1.. (Card1Name, Card1Text ..), enemy panels Enemy1.. (Enemy1Name, Enemy1HitPoints ..), effects
    /// PlayerEffect1.., dialog texts Brother1/Sister2.., choices Choice1.., deck cards DeckCard1.., offered items Item1..
    /// (Item1Choose ..). Besides the texts the screen shows the mode toggles and Continue on the title screen, the
    /// equipment on the character sheet and which hand cards can be played.
    /// </summary>
    public static class TragicScene
    {
        public static void Build(Session session)
        {
            GameControllerScript game = new GameObject("GameController").AddComponent<GameControllerScript>();
            NewGameControllerScript newGame = new GameObject("NewGameController").AddComponent<NewGameControllerScript>();
            DialogControllerScript dialog = new GameObject("DialogController").AddComponent<DialogControllerScript>();
            TooltipControllerScript tooltip = new GameObject("TooltipController").AddComponent<TooltipControllerScript>();
            TutorialControllerScript tutorial = new GameObject("TutorialController").AddComponent<TutorialControllerScript>();
            DragControllerScript drag = new GameObject("DragController").AddComponent<DragControllerScript>();
            EncounterControllerScript encounter = new GameObject("EncounterController").AddComponent<EncounterControllerScript>();
            AnimationControllerScript animation = new GameObject("AnimationController").AddComponent<AnimationControllerScript>();
            CharacterSheetControllerScript sheet = new GameObject("CharacterSheetController").AddComponent<CharacterSheetControllerScript>();
            DeckDisplayControllerScript deck = new GameObject("DeckDisplayController").AddComponent<DeckDisplayControllerScript>();
            PrismaticPoolControllerScript pool = new GameObject("PrismaticPoolController").AddComponent<PrismaticPoolControllerScript>();
            ItemChoiceControllerScript items = new GameObject("ItemChoiceController").AddComponent<ItemChoiceControllerScript>();
            DebugConsoleControllerScript console = new GameObject("DebugConsoleController").AddComponent<DebugConsoleControllerScript>();
            GameEndControllerScript gameEnd = new GameObject("GameEndController").AddComponent<GameEndControllerScript>();
            // The layout object gets its rows only at the end of Build, after every container it
            // arranges exists.
            TragicLayout layout = new GameObject("Layout").AddComponent<TragicLayout>();

            // The links are public fields, so they are assigned directly: the game controller gets
            // every other controller, and only the new game, dialog, tutorial and encounter
            // controllers get links back.
            game.newGameController = newGame;
            game.dialogController = dialog;
            game.tooltipController = tooltip;
            game.tutorialController = tutorial;
            game.dragController = drag;
            game.encounterController = encounter;
            game.animationController = animation;
            game.characterSheetController = sheet;
            game.deckDisplayController = deck;
            game.prismaticPoolController = pool;
            game.itemChoiceController = items;
            game.debugConsoleController = console;
            game.gameEndController = gameEnd;
            newGame.gameController = game;
            dialog.gameController = game;
            tutorial.gameController = game;
            tutorial.dialogController = dialog;
            tutorial.encounterController = encounter;
            encounter.gameController = game;

            GameObject canvas = Ui("GameCanvas", null, 960, 540, 1920, 1080);
            canvas.AddComponent<Canvas>();
            game.gameCanvas = canvas.transform;

            // Dialog: the story texts down the left, the choices under them; the speech bubbles on the right.
            GameObject dialogPanel = Ui("DialogPanel", canvas, 480, 780, 900, 560);
            // The choices panel is the dialog panel's sibling on the canvas, not its child, so the
            // two are arranged as separate rows.
            GameObject choicesPanel = Ui("ChoicesPanel", canvas, 480, 440, 900, 120);
            dialog.dialogPanel = RT(dialogPanel);
            dialog.choicesPanel = RT(choicesPanel);
            // The text templates are built without a parent and passed through Prefab before
            // assignment.
            dialog.brotherGameTextPrefab = Prefab(Tmp("Brother", null, 0, 0, 880, 50));
            dialog.sisterGameTextPrefab = Prefab(Tmp("Sister", null, 0, 0, 880, 50));
            TextMeshProUGUI choice = Tmp("Choice", null, 0, 0, 880, 36);
            // Added to the template, so every copy of a choice carries its own
            // DialogLinkHandlerScript.
            choice.gameObject.AddComponent<DialogLinkHandlerScript>();
            dialog.inGameChoiceTextPrefab = Prefab(choice);

            GameObject speech = Ui("SpeechArea", canvas, 1440, 780, 900, 560);
            dialog.speechBubbleBrother = RT(Bubble("BrotherBubble", speech));
            dialog.speechBubbleSister = RT(Bubble("SisterBubble", speech));
            // The continue prompt sits under the bubbles, has its own link handler and starts
            // hidden.
            dialog.speechBubbleNext = Tmp("SpeechNext", speech, 1440, 520, 600, 40);
            dialog.speechBubbleNext.gameObject.AddComponent<DialogLinkHandlerScript>();
            dialog.speechBubbleNext.gameObject.SetActive(false);

            BuildEncounter(encounter, canvas);
            BuildCharacterSheet(sheet, canvas);

            // The title screen.
            GameObject title = Ui("NewGameCanvas", null, 960, 540, 1920, 1080);
            // The title screen is a separate root with its own Canvas; the controller gets the
            // Canvas component, not the object.
            newGame.newGameCanvas = title.AddComponent<Canvas>();
            title.AddComponent<Image>();
            newGame.versionText = Tmp("VersionText", title, 1840, 30, 120, 40);
            GameObject modes = Ui("NewGameDialogPanel", title, 960, 540, 600, 500);
            newGame.newGameDialogPanel = RT(modes);
            // Four toggles stacked 60 pixels apart, from y 740 down to 560, above the buttons at
            // 440 and 370.
            newGame.storyModeToggle = Tgl("StoryToggle", modes, 960, 740, "Story");
            newGame.casualToggle = Tgl("CasualToggle", modes, 960, 680, "Casual");
            newGame.rogueToggle = Tgl("RogueToggle", modes, 960, 620, "Rogue");
            newGame.hardModeToggle = Tgl("HardToggle", modes, 960, 560, "Hard");
            newGame.newGameButton = Btn("NewGameButton", modes, 960, 440, "New Game");
            newGame.continueGameButton = Btn("ContinueButton", modes, 960, 370, "Continue");
            // The confirm panel is a sibling of the mode panel under the title root and starts
            // hidden.
            GameObject confirm = Ui("ContinueGameDialogPanel", title, 960, 540, 600, 300);
            newGame.continueGameDialogPanel = RT(confirm);
            Tmp("ConfirmText", confirm, 960, 600, 560, 80, "A saved game exists. Start a new game in its place?");
            newGame.yesButton = Btn("YesButton", confirm, 860, 480, "Yes");
            newGame.noButton = Btn("NoButton", confirm, 1060, 480, "No");
            confirm.SetActive(false);

            // The tutorial's overlay.
            GameObject tutorialCanvas = Ui("TutorialCanvas", null, 960, 540, 1920, 1080);
            tutorial.tutorialCanvas = tutorialCanvas.AddComponent<Canvas>();
            GameObject blocking = Ui("BackgroundBlockingPanel", tutorialCanvas, 960, 540, 1920, 1080);
            blocking.AddComponent<Image>();
            tutorial.backgroundBlockingPanel = RT(blocking);
            GameObject tutorialPanel = Ui("TutorialPanel", tutorialCanvas, 1440, 900, 900, 260);
            tutorialPanel.AddComponent<Image>();
            tutorial.tutorialPanel = RT(tutorialPanel);
            tutorial.tutorialBodyText = Tmp("TutorialText", tutorialPanel, 1440, 920, 860, 200);
            // The continue text holds one TMP link whose id is Continue, and it carries its own
            // DialogLinkHandlerScript.
            tutorial.tutorialContinueText = Tmp("TutorialContinue", tutorialPanel, 1440, 800, 300, 40, "<link=Continue>Continue</link>");
            tutorial.tutorialContinueText.gameObject.AddComponent<DialogLinkHandlerScript>();
            // The whole tutorial overlay starts hidden, canvas included.
            tutorialCanvas.SetActive(false);

            BuildDeckDisplay(deck);
            BuildItemChoice(items);

            // The end of a game.
            GameObject endMask = Ui("GameEndPanel", null, 960, 540, 1920, 1080);
            // End screen: a full-screen mask holding a smaller border panel with the header and
            // close button; it starts hidden.
            endMask.AddComponent<Image>();
            endMask.AddComponent<VerticalLayoutGroup>();
            gameEnd.maskPanel = RT(endMask);
            GameObject endBorder = Ui("GameEndBorder", endMask, 960, 540, 800, 400);
            gameEnd.borderPanel = RT(endBorder);
            gameEnd.headerText = Tmp("GameEndHeader", endBorder, 960, 680, 760, 60, "Thank you for playing");
            gameEnd.closeButton = Btn("GameEndClose", endBorder, 960, 420, "Close");
            gameEnd.buttonText = Label(gameEnd.closeButton);
            endMask.SetActive(false);

            // The debug console (Ctrl+Shift).
            GameObject consolePanel = Ui("ConsolePanel", null, 960, 60, 1920, 120);
            // Console strip across the bottom 120 pixels, input on the left and Hide on the right,
            // hidden at start.
            consolePanel.AddComponent<Image>();
            console.consolePanel = RT(consolePanel);
            console.consoleInputField = Ui("ConsoleInput", consolePanel, 860, 60, 1600, 50).AddComponent<InputField>();
            console.consoleInputField.gameObject.AddComponent<Image>();
            console.hideButton = Btn("ConsoleHide", consolePanel, 1800, 60, "Hide");
            consolePanel.SetActive(false);

            // The tooltip and the drag triangle, over everything.
            GameObject tooltipCanvas = Ui("TooltipCanvas", null, 960, 540, 1920, 1080);
            tooltipCanvas.AddComponent<Canvas>();
            tooltip.tooltipCanvas = tooltipCanvas.transform;
            GameObject tooltipPanel = Ui("TooltipPanel", tooltipCanvas, 960, 540, 400, 200);
            tooltip.tooltipPanel = tooltipPanel.transform;
            tooltip.tooltipImage = Ui("TooltipImage", tooltipPanel, 800, 590, 60, 60).AddComponent<Image>();
            tooltip.tooltipTitleText = Tmp("TooltipTitle", tooltipPanel, 990, 600, 320, 40);
            tooltip.tooltipMessageText = Tmp("TooltipMessage", tooltipPanel, 960, 500, 380, 120);
            // Tooltip parts are not raycast targets, so a tooltip drawn over an element does not
            // take the pointer's hits itself.
            tooltip.tooltipImage.raycastTarget = tooltip.tooltipTitleText.raycastTarget = tooltip.tooltipMessageText.raycastTarget = false;

            GameObject dragCanvas = Ui("DragCanvas", null, 960, 540, 1920, 1080);
            drag.dragCanvas = dragCanvas.AddComponent<Canvas>();
            GameObject triangle = Ui("DragTriangle", dragCanvas, 960, 540, 100, 100);
            // Likewise the drag triangle never takes pointer hits.
            triangle.AddComponent<Image>().raycastTarget = false;
            drag.dragTriangle = triangle.AddComponent<DragTriangleScript>();
            triangle.SetActive(false);

            // Blank loads the named sprite from Resources/Images; Resources.Load returns null when
            // none exists.
            animation.shieldSprite = Blank("Shield");
            animation.splatSprite = Blank("Splat");
            animation.physicalColor = new Color(0.8f, 0.2f, 0.2f);
            animation.arcaneColor = new Color(0.6f, 0.2f, 0.9f);
            animation.bothColor = new Color(0.3f, 0.3f, 0.9f);
            animation.physicalAttackColor = new Color(1f, 0.3f, 0.3f);
            animation.arcaneAttackColor = new Color(0.8f, 0.4f, 1f);
            animation.bothAttackColor = new Color(0.5f, 0.5f, 1f);

            new GameObject("EventSystem").AddComponent<EventSystem>();

            // Dialog texts keep their own names, numbered, and stack downward 50 apart from y 250:
            // the first at 250, the second at 200.
            layout.Rows.Add(new TragicLayout.Row(dialogPanel.transform, null, 0, 0, new Vector2(0, 250), new Vector2(0, -50)));
            // Choices are named Choice1 and onward and stack 40 apart from y 40.
            layout.Rows.Add(new TragicLayout.Row(choicesPanel.transform, "Choice", 0, 0, new Vector2(0, 40), new Vector2(0, -40)));
            // The hand skips its last child, HandEnd as built; Card1 lies at x -700, Card2 at
            // -480, each 220 to the right.
            layout.Rows.Add(new TragicLayout.Row(encounter.cardActionsPanel, "Card", 0, 1, new Vector2(-700, 0), new Vector2(220, 0)));
            // Lead 2 skips the player's panel and the divider, trail 1 the CharactersEnd marker:
            // Enemy1 at x -360, Enemy2 at -100, Enemy3 at 160.
            layout.Rows.Add(new TragicLayout.Row(encounter.charactersPanel, "Enemy", 2, 1, new Vector2(-360, 0), new Vector2(260, 0)));
            layout.Rows.Add(new TragicLayout.Row(deck.deckScrollContent, "DeckCard", 0, 0, new Vector2(-750, 300), new Vector2(300, 0)) { PerLine = 6, LineStep = new Vector2(0, -310) });
            // Offered items at x -450, 0 and 450 when there are three.
            layout.Rows.Add(new TragicLayout.Row(items.itemDisplayPanel, "Item", 0, 0, new Vector2(-450, 0), new Vector2(450, 0)));
            // LateUpdate also needs the characters panel to lay out each character's effects.
            layout.Characters = encounter.charactersPanel;

            // Watch reads the three controllers' fields on each call, so it relies on them being
            // built as above.
            session.Watch = () => Watch(newGame, sheet, encounter);
        }

        // The encounter, along the bottom of the game canvas: the characters (the player's panel, a divider, the enemies'
        // copies of it, an end), the hand (the cards, an end), energy, draw and discard piles, End Turn.
        static void BuildEncounter(EncounterControllerScript encounter, GameObject canvas)
        {
            GameObject panel = Ui("EncounterPanel", canvas, 960, 200, 1920, 400);
            panel.AddComponent<LayoutElement>();
            encounter.encounterPanel = RT(panel);

            GameObject characters = Ui("CharactersPanel", panel, 960, 260, 1900, 260);
            encounter.charactersPanel = RT(characters);
            // Child order of the characters panel as built: player's panel (0), divider (1), end
            // (2); the layout's lead 2 and trail 1 and LateUpdate's skip of index 1 depend on it.
            encounter.playerCharacterPanel = RT(CharacterPanel("Player", characters, 180, 260));
            Ui("CharactersDivider", characters, 420, 260, 10, 240);
            Ui("CharactersEnd", characters, 1900, 260, 10, 240);

            GameObject hand = Ui("CardActionsPanel", panel, 960, 70, 1600, 140);
            encounter.cardActionsPanel = RT(hand);
            // HandEnd is the hand's last child as built; the layout row and Watch both leave the
            // last child out.
            Ui("HandEnd", hand, 1750, 70, 10, 140);

            encounter.energyDisplayPanel = RT(Ui("EnergyDisplay", panel, 80, 70, 120, 80));
            // The energy text is a child of the energy panel, with no field of its own.
            Tmp("Energy", encounter.energyDisplayPanel.gameObject, 80, 70, 100, 60);
            encounter.drawPanel = Pile("DrawPile", panel, 1780, 120);
            encounter.discardPanel = Pile("DiscardPile", panel, 1860, 120);
            encounter.endTurnButton = Btn("EndTurnButton", panel, 1820, 40, "End Turn");
            GameObject evenOdd = Ui("EvenOdd", panel, 1780, 360, 60, 60);
            evenOdd.AddComponent<Image>();
            encounter.evenOddPanel = RT(evenOdd);
            encounter.playerNameText = Tmp("PlayerNameText", panel, 180, 390, 300, 30);
            encounter.playerNameText.gameObject.SetActive(false); // the name shows on the player's panel
            // Victory and defeat texts hang on the game canvas, not the encounter panel, and start
            // hidden.
            encounter.victoryText = Tmp("VictoryText", canvas, 960, 600, 600, 120, "Victory!");
            encounter.victoryText.gameObject.SetActive(false);
            encounter.defeatText = Tmp("DefeatText", canvas, 960, 600, 600, 120, "Defeat");
            encounter.defeatText.gameObject.SetActive(false);

            // The hand card: (0) top image with (0)(0) energy, (1)(0) name + tooltip, (1)(1) effect, (2) back image.
            GameObject card = Ui("Card", null, 0, 0, 200, 130);
            card.AddComponent<Image>();
            card.AddComponent<CardActionPanelScript>();
            // CardTop is child 0, and its children come in the order CardEnergyBox, CardInfo,
            // CardBack; Watch reads CardBack as GetChild(0).GetChild(2), so adding a child before
            // it shifts that index.
            GameObject top = Ui("CardTop", card, 0, 0, 200, 130);
            // Only the card's Image and its name take pointer hits; the top, energy, effect text
            // and back are not raycast targets, and the name keeps its hits for its tooltip.
            top.AddComponent<Image>().raycastTarget = false;
            Tmp("CardEnergy", Ui("CardEnergyBox", top, -80, 45, 40, 40), -80, 45, 40, 40).raycastTarget = false;
            GameObject info = Ui("CardInfo", top, 10, 0, 180, 120);
            TextMeshProUGUI cardName = Tmp("CardName", info, 10, 45, 150, 30);
            cardName.gameObject.AddComponent<TooltipElementScript>();
            Tmp("CardText", info, 0, -15, 180, 80).raycastTarget = false;
            Ui("CardBack", top, 80, -50, 30, 30).AddComponent<Image>().raycastTarget = false;
            encounter.cardActionPanel = Prefab(RT(card));

            // An effect on a character: icon and stack count, with a tooltip.
            GameObject effect = Ui("Effect", null, 0, 0, 30, 30);
            // The effect's outer Image takes hover for the tooltip, while its icon and stack count
            // do not.
            effect.AddComponent<Image>();
            effect.AddComponent<TooltipElementScript>();
            Ui("EffectIcon", effect, 0, 0, 30, 30).AddComponent<Image>().raycastTarget = false;
            Ui("EffectStack", effect, 10, -10, 20, 20).AddComponent<Text>().raycastTarget = false;
            encounter.effectPanel = Prefab(RT(effect));

            encounter.damageSplatSprite = Blank("DamageSplat");
            encounter.defenseSprite = Blank("Defense");
            encounter.defenseBreakSprite = Blank("DefenseBreak");
            encounter.healSprite = Blank("Heal");
            encounter.evenSprite = Blank("Even");
            encounter.oddSprite = Blank("Odd");
            encounter.physicalDamageColor = new Color(0.8f, 0.2f, 0.2f);
            encounter.arcaneDamageColor = new Color(0.6f, 0.2f, 0.9f);
            encounter.generalDamageColor = Color.white;
        }

        // A character's panel (240 x 240 around x, y): (0) status: (0) name + tooltip, (1) effects (a start, the effects,
        // an end); (1) bars: (0) health: (0) fill, (1) hit points; (1) defenses: (0) physical icon, (1) physical,
        // (2) arcane icon, (3) arcane; (2) intent: image + tooltip, (0) value; (3..5) animation left, centre, right.
        static GameObject CharacterPanel(string name, GameObject parent, float x, float y)
        {
            // Positions are absolute screen pixels offset from x, y; the player's panel (x 180, y
            // 260) puts its status row at y 360 and its intent at y 190.
            GameObject panel = Ui(name, parent, x, y, 240, 240);
            panel.AddComponent<Image>();
            panel.AddComponent<CharacterPanelScript>();
            GameObject status = Ui(name + "Status", panel, x, y + 100, 240, 40);
            Tmp(name + "Name", status, x - 50, y + 100, 140, 40).gameObject.AddComponent<TooltipElementScript>();
            GameObject effects = Ui(name + "Effects", status, x + 70, y + 100, 100, 40);
            // EffectsStart and EffectsEnd bracket the effects: LateUpdate's effect row skips one
            // child at each end and places copies from local x -40, 32 apart.
            Ui(name + "EffectsStart", effects, x + 20, y + 100, 2, 40);
            Ui(name + "EffectsEnd", effects, x + 120, y + 100, 2, 40);
            GameObject bars = Ui(name + "Bars", panel, x, y + 20, 240, 80);
            GameObject health = Ui(name + "Health", bars, x, y + 40, 220, 30);
            Ui(name + "HealthFill", health, x, y + 40, 220, 30).AddComponent<Image>();
            Tmp(name + "HitPoints", health, x, y + 40, 120, 30);
            GameObject defenses = Ui(name + "Defenses", bars, x, y, 220, 30);
            Icon(name + "PhysicalIcon", defenses, x - 90, y);
            Tmp(name + "Physical", defenses, x - 50, y, 50, 30);
            Icon(name + "ArcaneIcon", defenses, x + 30, y);
            Tmp(name + "Arcane", defenses, x + 70, y, 50, 30);
            GameObject intent = Ui(name + "Intent", panel, x, y - 70, 100, 50);
            intent.AddComponent<Image>();
            intent.AddComponent<TooltipElementScript>();
            Tmp(name + "IntentValue", intent, x + 30, y - 70, 40, 40);
            intent.SetActive(false);
            // Three animation panels at dx -70, 0 and 70 become the panel's children 3, 4 and 5,
            // after status, bars and intent.
            foreach ((string side, float dx) in new[] { ("Left", -70f), ("Center", 0f), ("Right", 70f) })
            {
                GameObject animationPanel = Ui(name + "Animation" + side, panel, x + dx, y, 50, 50);
                animationPanel.AddComponent<Image>().raycastTarget = false;
                // Neither the animation images nor their values take pointer hits.
                Tmp(name + "Animation" + side + "Value", animationPanel, x + dx, y, 50, 50).raycastTarget = false;
                animationPanel.SetActive(false);
            }
            return panel;
        }

        // The character sheet, top right: name, class, the equipment (each an image with a tooltip and the item's
        // picture as its child), the essence vial and the inventory.
        static void BuildCharacterSheet(CharacterSheetControllerScript sheet, GameObject canvas)
        {
            GameObject panel = Ui("CharacterSheet", canvas, 1700, 800, 420, 460);
            panel.AddComponent<Image>();
            sheet.characterSheetPanel = RT(panel);
            sheet.characterNameText = Tmp("SheetName", panel, 1700, 1000, 400, 40);
            sheet.classNameText = Tmp("SheetClass", panel, 1700, 960, 400, 30);
            // Slot gives each equipment image an 80 x 80 size and an item picture as child 0,
            // which Watch reads.
            sheet.armorImage = Slot("ArmorSlot", panel, 1570, 880);
            sheet.weaponImage = Slot("WeaponSlot", panel, 1830, 880);
            GameObject accessories = Ui("AccessoriesPanel", panel, 1700, 740, 400, 160);
            sheet.accessoriesPanel = RT(accessories);
            // Accessory slots: four on the row at y 780, 90 apart from x 1560, and two more on the
            // row at y 690.
            sheet.headImage = Slot("HeadSlot", accessories, 1560, 780);
            sheet.neckImage = Slot("NeckSlot", accessories, 1650, 780);
            sheet.waistImage = Slot("WaistSlot", accessories, 1740, 780);
            sheet.wristImage = Slot("WristSlot", accessories, 1830, 780);
            sheet.fingerImage = Slot("FingerSlot", accessories, 1560, 690);
            sheet.footImage = Slot("FootSlot", accessories, 1650, 690);
            GameObject currency = Ui("CurrencyPanel", panel, 1790, 620, 220, 80);
            sheet.currencyPanel = RT(currency);
            sheet.vialImage = Icon("Vial", currency, 1740, 620);
            sheet.inventoryImage = Icon("Inventory", currency, 1840, 620);
            // The item template is a bare 80 x 80 UI object with no components added here.
            sheet.itemPanelTemplate = Prefab(RT(Ui("SheetItem", null, 0, 0, 80, 80)));
            sheet.tokenDefaultSprite = Blank("TokenDefault");
            sheet.tokenNormalSprite = Blank("TokenNormal");
            sheet.tokenEpicSprite = Blank("TokenEpic");
            sheet.tokenLegendarySprite = Blank("TokenLegendary");
        }

        // The deck display: a card template (Image + CardDisplayScript; (0) flair: (0)(0) energy, (1)(0) name + tooltip,
        // (1)(1) description, (2) type image with (2)(0) type) copied into the scroll content.
        static void BuildDeckDisplay(DeckDisplayControllerScript deck)
        {
            GameObject mask = Ui("DeckDisplayMask", null, 960, 540, 1920, 1080);
            mask.AddComponent<Image>();
            mask.AddComponent<VerticalLayoutGroup>();
            deck.maskPanel = RT(mask);
            GameObject panel = Ui("DeckDisplayPanel", mask, 960, 540, 1880, 1040);
            deck.deckDisplayPanel = RT(panel);
            deck.headerText = Tmp("DeckHeader", panel, 960, 1020, 1200, 50);
            deck.deckScrollContent = RT(Ui("DeckScrollContent", panel, 960, 540, 1840, 900));
            deck.closeButton = Btn("DeckClose", panel, 960, 50, "Close");
            deck.buttonText = Label(deck.closeButton);
            // The whole deck display starts hidden; the card template below is built without a
            // parent.
            mask.SetActive(false);

            GameObject card = Ui("DeckCard", null, 0, 0, 200, 280);
            card.AddComponent<Image>();
            card.AddComponent<Button>(); // a click on the card selects it (CardDisplayScript)
            card.AddComponent<CardDisplayScript>();
            // Flair is child 0; within it come the energy box (0), info (1) and type (2), with the
            // energy, name, text and type name as their children.
            GameObject flair = Ui("DeckCardFlair", card, 0, 0, 190, 270);
            flair.AddComponent<Image>().raycastTarget = false;
            Tmp("DeckCardEnergy", Ui("DeckCardEnergyBox", flair, -75, 115, 40, 40), -75, 115, 40, 40).raycastTarget = false;
            GameObject info = Ui("DeckCardInfo", flair, 0, 20, 180, 200);
            // The name keeps pointer hits for its tooltip; the card's other texts and images do
            // not, leaving hits to the card's Image and Button.
            Tmp("DeckCardName", info, 10, 100, 150, 30).gameObject.AddComponent<TooltipElementScript>();
            Tmp("DeckCardText", info, 0, 0, 180, 160).raycastTarget = false;
            GameObject type = Ui("DeckCardType", flair, 0, -115, 180, 30);
            type.AddComponent<Image>().raycastTarget = false;
            Tmp("DeckCardTypeName", type, 0, -115, 180, 30).raycastTarget = false;
            deck.cardPanelTemplate = Prefab(RT(card));
        }

        // The item choice: an item template ((0) frame with (0)(0) picture; (1) texts with a tooltip: name, slot,
        // effect; (2) Choose button with its label) copied into the item display panel.
        static void BuildItemChoice(ItemChoiceControllerScript items)
        {
            GameObject mask = Ui("ItemChoiceMask", null, 960, 540, 1920, 1080);
            mask.AddComponent<Image>();
            mask.AddComponent<VerticalLayoutGroup>();
            items.maskPanel = RT(mask);
            GameObject border = Ui("ItemChoiceBorder", mask, 960, 540, 1500, 700);
            items.borderPanel = RT(border);
            items.headerText = Tmp("ItemChoiceHeader", border, 960, 850, 1200, 50);
            items.itemDisplayPanel = RT(Ui("ItemDisplayPanel", border, 960, 540, 1400, 500));
            // The close button is built with an empty label, and buttonText exposes that label
            // text.
            items.closeButton = Btn("ItemChoiceClose", border, 960, 230, "");
            items.buttonText = Label(items.closeButton);
            mask.SetActive(false);

            GameObject item = Ui("Item", null, 0, 0, 400, 460);
            // Item template children: frame (0) with its picture, info (1) with name, slot and
            // text, and the Choose button (2).
            GameObject frame = Ui("ItemFrame", item, 0, 150, 120, 120);
            frame.AddComponent<Image>();
            Ui("ItemPicture", frame, 0, 150, 100, 100).AddComponent<Image>();
            GameObject info = Ui("ItemInfo", item, 0, -20, 380, 200);
            // The tooltip sits on the info panel, whose texts keep their default raycast setting.
            info.AddComponent<TooltipElementScript>();
            Tmp("ItemName", info, 0, 60, 380, 40);
            Tmp("ItemSlot", info, 0, 20, 380, 30);
            Tmp("ItemText", info, 0, -50, 380, 100);
            // The returned Button is not kept; the layout renames the copies' buttons to
            // Item1Choose and onward.
            Btn("ItemChoose", item, 0, -190, "Choose");
            items.itemPanelTemplate = Prefab(RT(item));
        }

        // What the screen shows besides texts: the title screen's mode toggles and Continue, the equipment on the
        // character sheet (each slot's item picture, a blank placeholder named by the item) and the hand cards that can
        // be played (their back shows).
        static IEnumerable<KeyValuePair<string, string>> Watch(NewGameControllerScript newGame, CharacterSheetControllerScript sheet, EncounterControllerScript encounter)
        {
            // Each group is reported only while its panel is active in the hierarchy, so a hidden
            // screen adds no entries.
            if (newGame.newGameDialogPanel.gameObject.activeInHierarchy)
            {
                Toggle[] toggles = { newGame.storyModeToggle, newGame.casualToggle, newGame.rogueToggle, newGame.hardModeToggle };
                // One entry per toggle by object name, for example "StoryToggle on | CasualToggle
                // | RogueToggle locked" for on, off and non-interactable.
                yield return Pair("modes", string.Join(" | ", toggles.Select(t => t.name + (t.isOn ? " on" : "") + (t.interactable ? "" : " locked"))));
                yield return Pair("continue", newGame.continueGameButton.interactable ? "can continue" : "locked");
            }
            if (sheet.characterSheetPanel.gameObject.activeInHierarchy)
            {
                Image[] slots = { sheet.armorImage, sheet.weaponImage, sheet.headImage, sheet.neckImage, sheet.waistImage, sheet.wristImage, sheet.fingerImage, sheet.footImage };
                yield return Pair("gear", string.Join(" | ", slots.Select(s =>
                {
                    // Child 0 is the item picture Slot created; WeaponSlot with an inactive
                    // picture or no sprite gives "Weapon none".
                    Transform picture = s.transform.GetChild(0);
                    Sprite sprite = picture.GetComponent<Image>().sprite;
                    return s.name.Replace("Slot", "") + " " + (picture.gameObject.activeSelf && sprite != null ? sprite.name : "none");
                })));
            }
            // More than one child means at least one card besides the last child.
            if (encounter.cardActionsPanel.gameObject.activeInHierarchy && encounter.cardActionsPanel.childCount > 1)
            {
                List<string> cards = new List<string>();
                // The last child is left out, as in the hand's layout row, and inactive cards are
                // skipped.
                for (int i = 0; i < encounter.cardActionsPanel.childCount - 1; i++)
                {
                    Transform card = encounter.cardActionsPanel.GetChild(i);
                    if (card.gameObject.activeSelf)
                    {
                        // A card counts as playable while its back image is active: "Card1
                        // playable | Card2 not playable".
                        cards.Add(card.name + (card.GetChild(0).GetChild(2).gameObject.activeSelf ? " playable" : " not playable"));
                    }
                }
                yield return Pair("hand", string.Join(" | ", cards));
            }
        }

        static KeyValuePair<string, string> Pair(string key, string value) { return new KeyValuePair<string, string>(key, value); }

        static RectTransform RT(GameObject go) { return (RectTransform)go.transform; }

        static TextMeshProUGUI Tmp(string name, GameObject parent, float x, float y, float w, float h, string text = "")
        {
            TextMeshProUGUI tmp = Ui(name, parent, x, y, w, h).AddComponent<TextMeshProUGUI>();
            tmp.text = text;
            return tmp;
        }

        /// <summary>
        /// A 240 x 50 image with its label as child 0 and the Button added last; the label is no
        /// raycast target, so hits land on the button's image.
        /// </summary>
        static Button Btn(string name, GameObject parent, float x, float y, string label)
        {
            GameObject go = Ui(name, parent, x, y, 240, 50);
            go.AddComponent<Image>();
            Tmp(name + "Label", go, x, y, 220, 40, label).raycastTarget = false;
            return go.AddComponent<Button>();
        }

        /// <summary>
        /// Depends on Btn's order: the label text is the button's first child.
        /// </summary>
        static TextMeshProUGUI Label(Button button) { return button.transform.GetChild(0).GetComponent<TextMeshProUGUI>(); }

        /// <summary>
        /// Like Btn, but the label's name swaps Toggle for Label (StoryToggle gives StoryLabel),
        /// and the label sits 20 pixels right of centre.
        /// </summary>
        static Toggle Tgl(string name, GameObject parent, float x, float y, string label)
        {
            GameObject go = Ui(name, parent, x, y, 240, 50);
            go.AddComponent<Image>();
            Tmp(name.Replace("Toggle", "Label"), go, x + 20, y, 180, 40, label).raycastTarget = false;
            return go.AddComponent<Toggle>();
        }

        // An image with a tooltip (defense icons, vial, inventory).
        static Image Icon(string name, GameObject parent, float x, float y)
        {
            GameObject go = Ui(name, parent, x, y, 40, 40);
            // Icon adds the tooltip before the Image, and returns only the Image.
            go.AddComponent<TooltipElementScript>();
            return go.AddComponent<Image>();
        }

        // An equipment slot: the slot's token image with a tooltip, the item's picture as its child.
        static Image Slot(string name, GameObject parent, float x, float y)
        {
            // Icon makes a 40 x 40 image, which is enlarged to 80 x 80; the item picture, named
            // with Item for Slot (ArmorSlot gives ArmorItem), is not a raycast target, so hover
            // reaches the slot's tooltip.
            Image slot = Icon(name, parent, x, y);
            ((RectTransform)slot.transform).sizeDelta = new Vector2(80, 80);
            Ui(name.Replace("Slot", "Item"), slot.gameObject, x, y, 70, 70).AddComponent<Image>().raycastTarget = false;
            return slot;
        }

        // A speech bubble, shown when a speaker talks out of the game: the text itself, which the dialog controller
        // finds with GetComponentInChildren while the bubble is still hidden (the object itself is always searched).
        static GameObject Bubble(string name, GameObject parent)
        {
            GameObject bubble = Tmp(name, parent, 1440, 780, 860, 160).gameObject;
            bubble.SetActive(false);
            return bubble;
        }

        // A draw or discard pile: the pile with a tooltip and its count as the child.
        static RectTransform Pile(string name, GameObject parent, float x, float y)
        {
            // The count text's name swaps Pile for Count: DrawPile gives DrawCount.
            GameObject pile = Ui(name, parent, x, y, 70, 90);
            pile.AddComponent<Image>();
            pile.AddComponent<TooltipElementScript>();
            Tmp(name.Replace("Pile", "Count"), pile, x, y, 60, 40).raycastTarget = false;
            return RT(pile);
        }

        static Sprite Blank(string name) { return Resources.Load<Sprite>("Images/" + name); }

        static T Prefab<T>(T obj) where T : Object { return SceneRunner.AsPrefab(obj); }
    }

    /// <summary>
    /// Stands in for the scene's layout groups: each frame it places the copies the controllers put into a row (hand
    /// cards, enemy panels, dialog texts, choices, deck cards, offered items, effects) side by side, and names each by
    /// its place (Card1, Enemy2, Choice3 ...; their children's names follow, Card1Name ...), so that the player can
    /// click, drag and hover them by name.
    /// </summary>
    public class TragicLayout : MonoBehaviour
    {
        public class Row
        {
            /// <summary>
            /// Lead and Trail count the children left unplaced at the start and end of Parent;
            /// Start is the first child's local position and Step the offset between neighbours.
            /// </summary>
            public readonly Transform Parent;
            public readonly string Prefix;
            public readonly int Lead, Trail;
            public readonly Vector2 Start, Step;
            /// <summary>
            /// With the default PerLine, n % PerLine is n and n / PerLine is 0, so every copy stays
            /// on one line and LineStep is never applied.
            /// </summary>
            public int PerLine = int.MaxValue;
            public Vector2 LineStep;

            // prefix null: the copies keep their prefab's name, numbered (Brother1, Sister2 ...).
            public Row(Transform parent, string prefix, int lead, int trail, Vector2 start, Vector2 step)
            {
                Parent = parent;
                Prefix = prefix;
                Lead = lead;
                Trail = trail;
                Start = start;
                Step = step;
            }
        }

        public readonly List<Row> Rows = new List<Row>();
        /// <summary>
        /// Read every LateUpdate, so it is assigned together with the rows.
        /// </summary>
        public Transform Characters;

        void LateUpdate()
        {
            // Rows run first, so enemy panels already carry their Enemy names when their effects
            // are named below, as Enemy2Effect1 and onward.
            foreach (Row row in Rows)
            {
                Arrange(row);
            }
            // The effects on each character: (0)(1) of the panel, between a start and an end.
            for (int i = 0; i < Characters.childCount - 1; i++)
            {
                // The loop skips the last child (CharactersEnd) and index 1, the divider; index 0
                // is the player's panel, giving PlayerEffect1 and onward.
                Transform panel = Characters.GetChild(i);
                if (i != 1)
                {
                    // A fresh row each frame that skips EffectsStart and EffectsEnd and starts at
                    // local x -40, 32 apart.
                    Arrange(new Row(panel.GetChild(0).GetChild(1), panel.name + "Effect", 1, 1, new Vector2(-40, 0), new Vector2(32, 0)));
                }
            }
        }

        static void Arrange(Row row)
        {
            int n = 0;
            // n counts only placed children from 0, so names start at 1 whatever Lead is; a parent
            // with no more children than Lead plus Trail places nothing.
            for (int i = row.Lead; i < row.Parent.childCount - row.Trail; i++)
            {
                Transform child = row.Parent.GetChild(i);
                // With no prefix the child's own base name is numbered: Brother(Clone) first
                // becomes Brother1, and Sister2 moved to the front becomes Sister1.
                Rename(child, (row.Prefix ?? Base(child.name)) + (n + 1));
                // Only x and y come from the row; local z is always set to 0.
                child.localPosition = new Vector3(
                    row.Start.x + row.Step.x * (n % row.PerLine) + row.LineStep.x * (n / row.PerLine),
                    row.Start.y + row.Step.y * (n % row.PerLine) + row.LineStep.y * (n / row.PerLine), 0);
                n++;
            }
        }

        // The name without "(Clone)".
        static string StripClone(string name)
        {
            // Unity appends (Clone) to the names of instantiated copies.
            return name.EndsWith("(Clone)") ? name.Substring(0, name.Length - "(Clone)".Length) : name;
        }

        // The name without "(Clone)" and a trailing number.
        static string Base(string name)
        {
            // All trailing digits go, so a template name ending in a digit loses it too.
            return StripClone(name).TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9');
        }

        static void Rename(Transform root, string name)
        {
            // An already correct name returns early, so a stable row costs one comparison per
            // child each frame.
            if (root.name == name)
            {
                return;
            }
            // Descendants named with the root's old base get the new name in its place: renaming
            // Card(Clone) to Card1 turns CardName into Card1Name, and a later move to Card2 turns
            // Card1Name into Card2Name. Names that do not start with the old base stay as they
            // are.
            string old = StripClone(root.name);
            foreach (Transform t in Descendants(root))
            {
                if (t.name.StartsWith(old))
                {
                    t.name = name + t.name.Substring(old.Length);
                }
            }
            root.name = name;
        }

        /// <summary>
        /// Depth-first, each child before its own descendants; the root itself is not included.
        /// </summary>
        static IEnumerable<Transform> Descendants(Transform root)
        {
            foreach (Transform child in root)
            {
                yield return child;
                foreach (Transform t in Descendants(child))
                {
                    yield return t;
                }
            }
        }
    }
}
