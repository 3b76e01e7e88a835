using System;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The start: `host tarot` or `host tragic` builds that game's scene and runs it, reading input lines from
    /// standard input (see Session.Help) and printing what changes on screen. `--log` shows the game's Debug.Log lines
    /// (on standard error).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string game = args.Length > 0 ? args[0] : "";
            Debug.Quiet = Array.IndexOf(args, "--log") < 0;
            if (!Session.Knows(game))
            {
                Console.WriteLine("usage: host tarot|tragic [--log] < input lines\n" + Session.Help);
                return 1;
            }
            Session session = Session.Start(game);
            session.Changes().ForEach(Console.WriteLine);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                Console.WriteLine("> " + line.Trim());
                session.Feed(line).ForEach(Console.WriteLine);
            }
            return 0;
        }
    }
}
