/*
 * Builds the tarot table's objects in code and wires them together. Build adds, in order, the
 * initializer, a camera under a jib with the movement and reading components, a trigger box for
 * the table, and a canvas holding the reading text, a blocking menu and a hidden full-description
 * panel. It then adds, per reading position, a trigger box, a fader with a description text and a
 * CardExplorer, followed by the loose cards with physics and a finger sphere. Private serialized
 * fields are filled through Set by reflection. Build ends by centring the mouse and giving the
 * session a Watch that reports each card, the jib's tilt and the full description's picture.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Host.Session;

namespace Host
{
    /// <summary>
    /// The tarot table (001_1Scripts), as its scene would hold it. The view looks straight down: a world point (x, z)
    /// is at screen pixel (960 + 1000 x, 540 + 1000 z). The table spans x -0.6..0.6, z -0.35..0.35; four reading
    /// positions sit at PosTop (-0.1, 0.1), PosLeft (-0.3, -0.1), PosMiddle (0.1, -0.1), PosRight (0.3, -0.1); the
    /// cards lie loose along the back and the front edge; a "UIBlocker" menu covers the card at (0.45, -0.27).
    /// </summary>
    public static class TarotScene
    {
        /// <summary>
        /// Parallel to positions: index i names positions[i] in object names, UI names and Watch's
        /// "on PosX" text.
        /// </summary>
        public static readonly string[] PositionNames = { "PosTop", "PosLeft", "PosMiddle", "PosRight" };
        static readonly Vector3[] positions = { new Vector3(-0.1f, 0, 0.1f), new Vector3(-0.3f, 0, -0.1f), new Vector3(0.1f, 0, -0.1f), new Vector3(0.3f, 0, -0.1f) };

        // The cards, where they lie (x, z) and whether face up.
        static readonly (string name, float x, float z, bool up)[] cards =
        {
            ("TheFool", -0.45f, 0.25f, true), ("TheMagician", -0.25f, 0.25f, false), ("TheHighPriestess", 0.15f, 0.25f, true),
            ("TheEmpress", 0.45f, 0.25f, false), ("TheEmperor", -0.45f, -0.27f, true), ("TheTower", 0.45f, -0.27f, true),
        };

        public static void Build(Session session)
        {
            new GameObject("GameInitializer").AddComponent<GameInitializer>(); // first, so it awakes first

            GameObject jib = new GameObject("CameraJib");
            GameObject camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.transform.SetParent(jib.transform, false);
            // The camera sits 1 above the jib and 0.156 behind it, so turning the jib, whose
            // rotation Watch reports as the tilt, swings the camera with it.
            camera.transform.localPosition = new Vector3(0, 1, -0.156f);
            camera.AddComponent<Camera>();
            Set(camera.AddComponent<CameraMovement>(), "cameraJib", jib);
            ReadingManager reading = camera.AddComponent<ReadingManager>();

            // A trigger, so the table reports overlaps but does not physically block the cards;
            // its box runs y -0.1..0.5, around the cards' y 0.001.
            Box(new GameObject("Table") { tag = "Table" }, new Vector3(0, 0.2f, 0), new Vector3(1.2f, 0.6f, 0.7f), true);

            GameObject canvas = Ui("Canvas", null, 960, 540, 1920, 1080);
            canvas.AddComponent<Canvas>();
            canvas.AddComponent<CanvasRenderer>();
            CanvasMaterial canvasMaterial = canvas.AddComponent<CanvasMaterial>();
            Set(canvasMaterial, "canvasMaterial", new Material { name = "CanvasMaterial" });
            Set(canvasMaterial, "testTexture", new Texture { name = "TestTexture" });

            TextMeshProUGUI readingText = Ui("ReadingText", canvas, 960, 1040, 1800, 60).AddComponent<TextMeshProUGUI>();
            readingText.gameObject.SetActive(false);
            Set(reading, "readingText", readingText);

            GameObject menu = Ui("Menu", canvas, 1410, 270, 160, 200);
            // TheTower at (0.45, -0.27) maps to pixel (1410, 270), the menu's own centre, and the
            // 160 x 200 menu spans 1330..1490 by 170..370.
            menu.tag = "UIBlocker";
            menu.AddComponent<Image>();
            Ui("MenuLabel", menu, 1410, 330, 160, 40).AddComponent<Text>().text = "Menu";

            // One panel, title, text and picture are shared by all four CardExplorers below; the
            // panel starts hidden.
            GameObject panel = Ui("FullDescriptionPanel", canvas, 960, 540, 1400, 900);
            panel.AddComponent<Image>();
            Text title = Ui("FullDescriptionTitle", panel, 960, 940, 1200, 60).AddComponent<Text>();
            TextMeshProUGUI fullText = Ui("FullDescriptionText", panel, 1160, 540, 700, 600).AddComponent<TextMeshProUGUI>();
            Image picture = Ui("FullDescriptionImage", panel, 560, 540, 350, 600).AddComponent<Image>();
            Button goToTable = Ui("GoToTable", panel, 960, 160, 300, 80).AddComponent<Button>();
            goToTable.gameObject.AddComponent<Image>();
            Ui("GoToTableLabel", goToTable.gameObject, 960, 160, 300, 80).AddComponent<Text>().text = "Back to the table";
            panel.SetActive(false);

            new GameObject("EventSystem").AddComponent<EventSystem>();

            for (int i = 0; i < positions.Length; i++)
            {
                GameObject pos = new GameObject(PositionNames[i]) { tag = "Pos" };
                pos.transform.position = positions[i];
                // The box's half-widths, 0.08 in x and 0.12 in z, are the same tolerances Watch
                // uses to say a card lies on this position.
                Box(pos, new Vector3(0, 0.1f, 0), new Vector3(0.16f, 0.3f, 0.24f), true);

                // Texts go above or below the table by the position's z: PosTop (z 0.1) gets y
                // 980, the others y 100; PosLeft's x -0.3 gives pixel x 660.
                float x = 960 + positions[i].x * 1000, y = positions[i].z >= 0 ? 980 : 100;
                GameObject fader = Ui(PositionNames[i] + "Fader", canvas, x, y, 190, 60);
                fader.AddComponent<UI_Fader>();
                GameObject description = Ui(PositionNames[i] + "Description", fader, x, y, 190, 60);
                TextMeshProUGUI descriptionText = description.AddComponent<TextMeshProUGUI>();

                // Each explorer has its own description text but writes the full description into
                // the shared panel widgets.
                CardExplorer explorer = pos.AddComponent<CardExplorer>();
                Set(explorer, "descriptionText", descriptionText);
                Set(explorer, "fullDescriptionText", fullText);
                Set(explorer, "fullDescriptionTitleText", title);
                Set(explorer, "fullDescriptionCardImage", picture);
                description.AddComponent<TMP_TextEventHandler>().onLinkSelection.AddListener(explorer.LoadFullCardFromTMPLink);
                // Only PosTop's explorer handles the shared button, so a click runs GoToTable once
                // instead of once per position.
                if (i == 0)
                {
                    goToTable.onClick.AddListener(explorer.GoToTable);
                }
            }

            foreach ((string name, float x, float z, bool up) in cards)
            {
                GameObject card = new GameObject(name) { tag = "Card" };
                // Just above the table plane; Watch treats y above 0.02 as in the air.
                card.transform.position = new Vector3(x, 0.001f, z);
                card.transform.rotation = Quaternion.Euler(0, 0, up ? 0 : 180);
                Box(card, Vector3.zero, new Vector3(0.07f, 0.002f, 0.12f), false);
                card.AddComponent<Rigidbody>();
                card.AddComponent<CardFlip>();
            }

            // Layer 2 is skipped by default raycasts, so they pass through the finger's sphere.
            GameObject finger = new GameObject("Finger") { layer = 2 }; // Ignore Raycast
            finger.AddComponent<SphereCollider>().radius = 0.06f;
            finger.AddComponent<Finger>();

            Input.mousePosition = new Vector3(960, 540, 0);
            session.Watch = () => Watch(jib, picture);
        }

        // The cards (face, place, which position they lie on), the camera's tilt and the full description's picture.
        static IEnumerable<KeyValuePair<string, string>> Watch(GameObject jib, Image picture)
        {
            foreach (GameObject card in GameObject.FindGameObjectsWithTag("Card"))
            {
                Vector3 p = card.transform.position;
                string state = (card.GetComponent<CardFlip>().FacingUp() ? "face up" : "face down")
                    + string.Format(CultureInfo.InvariantCulture, " at ({0:F2}, {1:F2})", p.x, p.z) + (p.y > 0.02f ? " in the air" : "");
                for (int i = 0; i < positions.Length; i++)
                {
                    // Resting and within 0.08 in x and 0.12 in z: a card at (0.12, -0.05) is on
                    // PosMiddle. The positions lie at least 0.2 apart in x, so a card matches at
                    // most one.
                    if (p.y <= 0.02f && Mathf.Abs(p.x - positions[i].x) < 0.08f && Mathf.Abs(p.z - positions[i].z) < 0.12f)
                    {
                        state += " on " + PositionNames[i];
                    }
                }
                yield return new KeyValuePair<string, string>("card " + card.name, state);
            }
            // eulerAngles come back in 0..360, so Signed turns them into signed tilts.
            Vector3 tilt = jib.transform.rotation.eulerAngles;
            yield return new KeyValuePair<string, string>("camera tilt", string.Format(CultureInfo.InvariantCulture, "x {0:F1} z {1:F1}", Signed(tilt.x), Signed(tilt.z)));
            if (picture.gameObject.activeInHierarchy)
            {
                yield return new KeyValuePair<string, string>("picture", picture.sprite == null ? "none" : picture.sprite.name + " (blank placeholder)");
            }
        }

        /// <summary>
        /// Maps 0..360 to -180..180 and snaps values within 0.05 of zero to 0: 350 gives -10,
        /// 359.98 gives 0, 180 stays 180.
        /// </summary>
        static float Signed(float degrees)
        {
            float signed = degrees > 180 ? degrees - 360 : degrees;
            return Mathf.Abs(signed) < 0.05f ? 0 : signed;
        }

        static void Box(GameObject go, Vector3 center, Vector3 size, bool trigger)
        {
            BoxCollider box = go.AddComponent<BoxCollider>();
            box.center = center;
            box.size = size;
            box.isTrigger = trigger;
        }

        // Sets a private [SerializeField] field, as Unity's serializer does from the scene file.
        static void Set(object target, string field, object value)
        {
            // GetField searches public and non-public instance fields, but private fields of base
            // classes are not found; a missing field leaves GetField null, so the call throws.
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
        }
    }
}
