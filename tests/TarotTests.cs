/*
 * Drives the tarot scene by feeding input lines to a "tarot" session, then checks where named
 * objects lie and which texts are on screen. Input lines set the pointer, press and release
 * buttons, wait frames, follow a link or click a control. The constructor empties the static
 * GameManager.Positions list before Session.Start, so the list holds only the positions of the new
 * scene. After each batch of lines, Run checks that SceneRunner.Errors is empty. The last three
 * tests call CardData and CardFlip directly; two of them point Application.streamingAssetsPath at
 * another folder and restore it in finally.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The tarot table, driven through the scene the start builds and its input lines. Screen pixel
    /// (960 + 1000 x, 540 + 1000 z) is over world point (x, z): TheFool lies at (510, 790), TheMagician (face down) at
    /// (710, 790), TheHighPriestess at (1110, 790), TheEmpress at (1410, 790), TheEmperor at (510, 270), TheTower under
    /// the "UIBlocker" menu at (1410, 270); positions PosTop (860, 640), PosLeft (660, 440), PosMiddle (1060, 440),
    /// PosRight (1260, 440).
    /// </summary>
    [Collection("World")]
    public class TarotTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts its own session.
        /// </summary>
        Session session;

        public TarotTests()
        {
            Debug.Quiet = true;
            // Positions is static and still holds the previous test's entries; without the clear,
            // the four-name check in the first test would fail.
            GameManager.Positions.Clear();
            session = Session.Start("tarot");
        }

        /// <summary>
        /// Errors are checked once, after the whole batch, so an error raised by any of the lines
        /// fails the test.
        /// </summary>
        void Run(params string[] lines)
        {
            foreach (string line in lines)
            {
                session.Feed(line);
            }
            Assert.Empty(SceneRunner.Errors);
        }

        // Drags the card under the pointer at `from` to `to` with the left button and lets go.
        void Drag(string from, string to, int wait = 90) { Run("mouse " + from, "down 0", "mouse " + to, "up 0", "wait " + wait); }

        static GameObject Card(string name) { return GameObject.Find(name); }

        /// <summary>
        /// A card counts as lying on a position when it is within 0.03 of it in x and z and less
        /// than 0.02 high, that is, down on the table rather than in the air.
        /// </summary>
        static bool On(string card, string position)
        {
            Vector3 c = Card(card).transform.position, p = GameObject.Find(position).transform.position;
            return Mathf.Abs(c.x - p.x) < 0.03f && Mathf.Abs(c.z - p.z) < 0.03f && c.y < 0.02f;
        }

        /// <summary>
        /// Null means the text is not on screen, and the tests use that to check that a text is
        /// hidden or has faded.
        /// </summary>
        string Text(string name) { return session.Texts().TryGetValue(name, out string text) ? text : null; }

        [Fact]
        public void TheTableStartsWithTheCardDataAndThePositionsInReadingOrder()
        {
            // Each CardName value must have exactly one description entry.
            Assert.Equal(System.Enum.GetValues(typeof(CardName)).Length, CardDataUtility.CardDescriptions.Count);
            Assert.StartsWith("The past:", CardDataUtility.CardDescriptions[CardName.TheFool][1]);
            Assert.Equal(new[] { "PosTop", "PosLeft", "PosMiddle", "PosRight" }, GameManager.Positions.Select(p => p.name));
        }

        [Fact]
        public void RightClickFlipsACard()
        {
            // Button 1 is the right button; 60 frames is one second at the stub's fixed step
            // before FacingUp is read.
            Run("mouse 710 790", "down 1", "up 1", "wait 60");
            Assert.True(Card("TheMagician").GetComponent<CardFlip>().FacingUp());
            Run("down 1", "up 1", "wait 60");
            Assert.False(Card("TheMagician").GetComponent<CardFlip>().FacingUp());
        }

        [Fact]
        public void APositionDescribesItsFaceUpCardAndFadesWhenItIsTurnedDown()
        {
            Drag("510 790", "860 640", 110);
            Assert.Equal("The past: a new beginning, \"The Fool\". <link=card>Read more</link>", Text("PosTopDescription"));
            // The pointer is still at 860 640 after the drag, over TheFool on PosTop, so this
            // right click turns that card face down.
            Run("down 1", "up 1", "wait 90");
            Assert.Null(Text("PosTopDescription"));
        }

        [Fact]
        public void FourFaceUpCardsShowTheWholeReadingAndRemovingOneHidesIt()
        {
            // Pixel 860 640 is world point (-0.1, 0.1), since 960 + 1000 × -0.1 = 860 and 540 +
            // 1000 × 0.1 = 640. A wait of 1 frame starts the next drag almost at once.
            Drag("510 790", "860 640", 1);
            Drag("1110 790", "660 440", 1);
            Drag("510 270", "1060 440", 1);
            // TheMagician lies face down, so with four cards down the reading stays hidden until
            // the right click below turns it up under the pointer at 1260 440.
            Drag("710 790", "1260 440");
            Assert.Null(Text("ReadingText"));
            Run("down 1", "up 1", "wait 90");
            string reading = Text("ReadingText");
            Assert.Contains("your past was shaped by a new beginning", reading);
            Assert.Contains("today you are met by hidden knowledge", reading);
            Assert.Contains("order stands in your way.", reading);
            Assert.EndsWith("skill and will waits ahead.", reading);
            // Pixel 960 in y is world z 0.42, well beyond the row of positions at z -0.1.
            Drag("1260 440", "1260 960"); // off the table
            Assert.Null(Text("ReadingText"));
        }

        [Fact]
        public void TheCardsLinkOpensItsFullDescriptionAndGoToTableClosesIt()
        {
            Drag("510 790", "860 640");
            // Follows the <link=card> in the position's description text.
            Run("link card");
            Assert.Equal("THE FOOL", Text("FullDescriptionTitle"));
            Assert.StartsWith("A traveller at the edge of a cliff", Text("FullDescriptionText"));
            Assert.Equal("UI_TheFool", GameObject.Find("FullDescriptionImage").GetComponent<UnityEngine.UI.Image>().sprite.name);
            Run("click GoToTable");
            Assert.Null(Text("FullDescriptionTitle"));
        }

        [Fact]
        public void TheMiddleButtonGathersLooseCardsAndDealsThemOntoTheNearestPosition()
        {
            // Button 2 is the middle button. Dropped at (0.45, 0.25), the cards go to PosRight at
            // (0.3, -0.1), about 0.38 away, which is nearer than PosMiddle (about 0.49) or PosTop
            // (about 0.57).
            Run("mouse 1110 790", "down 2", "wait 2", "mouse 1410 790", "wait 2", "up 2", "wait 90");
            Assert.True(On("TheHighPriestess", "PosRight"));
            Assert.True(On("TheEmpress", "PosRight"));
        }

        [Fact]
        public void MovingTheMouseTiltsTheCamera()
        {
            // Moves the pointer to the far corner of the 1920 by 1080 screen.
            Run("mouse 1920 1080", "wait 60");
            Vector3 tilt = GameObject.Find("CameraJib").transform.rotation.eulerAngles;
            Assert.InRange(tilt.x, 1, 10);
            // eulerAngles wraps into 0 to 360, so 350 to 359 is a roll of 1 to 10 degrees the
            // other way.
            Assert.InRange(tilt.z, 350, 359);
            Assert.True(GameObject.Find("Main Camera").transform.localPosition.y < 1);
        }

        [Fact]
        public void AClickOverAUIBlockerNeitherMovesNorFlipsACard()
        {
            Run("mouse 1410 270", "down 0", "up 0", "down 1", "up 1", "wait 90");
            // Pixel 1410 270 is world (0.45, -0.27), so an unchanged position shows that neither
            // the left click nor the right click moved or flipped the card.
            Assert.Equal(new Vector3(0.45f, 0.001f, -0.27f), Card("TheTower").transform.position);
            Assert.True(Card("TheTower").GetComponent<CardFlip>().FacingUp());
        }

        // The rules the jobs rest on.

        [Fact]
        public void CardDataSplitsQuotedFieldsOnlyAtCommasOutsideQuotes()
        {
            // streamingAssetsPath is static and shared by other tests, hence the saved value and
            // the restore in finally.
            string folder = Directory.CreateTempSubdirectory().FullName, saved = Application.streamingAssetsPath;
            // The assertions below expect row 0 to name the cards by column, rows 1 to 5 to give
            // CardDescriptions, rows 6 to 9 to give CardReadDescriptions and the last four rows to
            // give bridge0. Quoted fields keep their commas, and a doubled quote becomes one
            // quote.
            string[] rows =
            {
                "TheFool,TheTower",
                "\"Leap, then look\",\"Say \"\"no\"\" twice\"",
                "\"a, b\",c", "d,e", "f,g", "h,i",
                "r1,r2", "r3,r4", "r5,r6", "r7,r8",
                "\"Open, wide\",Two", "and,", "but,", "end,",
            };
            File.WriteAllLines(Path.Combine(folder, "CardValues2.csv"), rows);
            try
            {
                Application.streamingAssetsPath = folder;
                CardData data = new CardData();
                Assert.Equal(new[] { "Leap, then look", "a, b", "d", "f", "h" }, data.CardDescriptions[CardName.TheFool]);
                Assert.Equal("Say \"no\" twice", data.CardDescriptions[CardName.TheTower][0]);
                Assert.Equal(new[] { "r2", "r4", "r6", "r8" }, data.CardReadDescriptions[CardName.TheTower]);
                Assert.Equal(new[] { "Open, wide", "Two" }, data.Bridges["bridge0"]);
            }
            finally
            {
                Application.streamingAssetsPath = saved;
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void WithoutItsCsvCardDataIsEmpty()
        {
            string saved = Application.streamingAssetsPath;
            // A folder that does not exist: the constructor is expected to give empty dictionaries
            // rather than throw.
            Application.streamingAssetsPath = Path.Combine(Path.GetTempPath(), "no-such-folder");
            try
            {
                CardData data = new CardData();
                Assert.Empty(data.CardDescriptions);
                Assert.Empty(data.Bridges);
            }
            finally
            {
                Application.streamingAssetsPath = saved;
            }
        }

        [Fact]
        public void ThereIsNoClosestPositionWithoutPositions()
        {
            CardFlip flip = Card("TheEmpress").GetComponent<CardFlip>();
            // With an empty list of candidates the result is null.
            Assert.Null(flip.GetClosestPosition(new List<GameObject>()));
        }
    }
}
