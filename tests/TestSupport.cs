using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Host;
using MINELIX.Tragic.Model;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The tests that use the Unity stand-in's one world (or the game's static state) run in this collection,
    /// one at a time.</summary>
    [CollectionDefinition("World", DisableParallelization = true)]
    public class WorldCollection { }

    /// <summary>Tragic played from the screen the start builds; the saves go to a temp folder.</summary>
    public abstract class TragicScreen : IDisposable
    {
        /// <summary>
        /// A fresh folder per test instance keeps one test's saves away from another's.
        /// </summary>
        protected readonly string saves = Path.Combine(Path.GetTempPath(), "tragic-" + Guid.NewGuid().ToString("N"));
        protected Session session;

        protected TragicScreen()
        {
            Debug.Quiet = true;
            Directory.CreateDirectory(saves);
            // Set before any session starts, so no save reaches the user's real data folder.
            Application.persistentDataPath = saves;
        }

        public void Dispose()
        {
            // Null makes the getter rebuild the default path for the next user of Application.
            Application.persistentDataPath = null;
            Directory.Delete(saves, true);
        }

        protected static GameData Data { get { return GameData.GetInstance(); } }

        // Feeds the input lines: none may be refused, and no script may throw.
        protected void Run(params string[] lines)
        {
            foreach (string line in lines)
            {
                // Replies that start with "no " or "? " are the session refusing a line.
                Assert.DoesNotContain(session.Feed(line), l => l.StartsWith("no ") || l.StartsWith("? "));
            }
            Assert.Empty(SceneRunner.Errors);
        }

        // Debug console commands (the console is open), each with time for the screen to settle.
        protected void Console(params string[] commands)
        {
            foreach (string command in commands)
            {
                // Forty frames at the fixed 1/60 s step.
                Run("type ConsoleInput " + command, "wait 40");
            }
        }

        protected string Text(string name) { return session.Texts().TryGetValue(name, out string text) ? text : null; }

        // The link ids of the choices on screen.
        protected List<string> Links()
        {
            // Keys are sorted by the number after "Choice", so Choice10 comes after Choice2. A key
            // with no number after it makes int.Parse throw.
            return session.Texts().Where(t => t.Key.StartsWith("Choice")).OrderBy(t => int.Parse(t.Key.Substring(6)))
                .Select(t => Regex.Match(t.Value, "<link=([^>]*)>").Groups[1].Value).ToList();
        }
    }
}
