// A stand-in for the Unity engine: time, input, screen, log, application paths and resources.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>A fixed frame step of 1/60 s; Time.time is the time at the start of the frame.</summary>
    public static class Time
    {
        internal static double timeDouble;

        /// <summary>
        /// The step is fixed at 1/60 s here, unlike Unity, where deltaTime is the measured length
        /// of the last frame.
        /// </summary>
        public static float deltaTime { get { return 1f / 60f; } }
        public static float time { get { return (float)timeDouble; } }
        public static int frameCount { get; private set; }

        internal static void NextFrame()
        {
            frameCount++;
            timeDouble += deltaTime;
        }

        internal static void Reset()
        {
            frameCount = 0;
            timeDouble = 0;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// These are plain fields that tests may assign, unlike Unity, where width and height
        /// report the real screen and cannot be set.
        /// </summary>
        public static int width = 1920;
        public static int height = 1080;
    }

    /// <summary>The mouse and keys as the start program sets them, one frame at a time: a Down or Up is seen only in
    /// the frame of the change. Fire1, Fire2 and Fire3 are the left, right and middle mouse buttons.</summary>
    public static class Input
    {
        static readonly HashSet<int> buttons = new HashSet<int>(), buttonsDown = new HashSet<int>(), buttonsUp = new HashSet<int>();
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>(), keysUp = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; set; }

        public static void SetMouseButton(int button, bool held) { Set(buttons, buttonsDown, buttonsUp, button, held); }

        public static void SetKey(KeyCode key, bool held) { Set(keys, keysDown, keysUp, key, held); }

        static void Set<T>(HashSet<T> held, HashSet<T> down, HashSet<T> up, T item, bool value)
        {
            if (value && held.Add(item))
            {
                down.Add(item);
            }
            else if (!value && held.Remove(item))
            {
                up.Add(item);
            }
        }

        internal static void EndFrame()
        {
            buttonsDown.Clear();
            buttonsUp.Clear();
            keysDown.Clear();
            keysUp.Clear();
        }

        internal static void Reset()
        {
            buttons.Clear();
            keys.Clear();
            EndFrame();
            mousePosition = Vector3.zero;
        }

        public static bool GetMouseButton(int button) { return buttons.Contains(button); }
        public static bool GetMouseButtonDown(int button) { return buttonsDown.Contains(button); }
        public static bool GetMouseButtonUp(int button) { return buttonsUp.Contains(button); }

        public static bool GetButton(string buttonName) { return buttons.Contains(Button(buttonName)); }
        public static bool GetButtonDown(string buttonName) { return buttonsDown.Contains(Button(buttonName)); }
        public static bool GetButtonUp(string buttonName) { return buttonsUp.Contains(Button(buttonName)); }

        static int Button(string name)
        {
            switch (name)
            {
                case "Fire1": return 0;
                case "Fire2": return 1;
                case "Fire3": return 2;
                default: throw new ArgumentException("Input Button " + name + " is not setup.");
            }
        }

        public static bool GetKey(KeyCode key) { return keys.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Quote = 39, Comma = 44, Minus = 45,
        Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2
    }

    /// <summary>Log lines go to standard error. Quiet silences Log; errors always show.</summary>
    public static class Debug
    {
        public static bool Quiet;

        public static void Log(object message)
        {
            if (!Quiet)
            {
                Console.Error.WriteLine(message);
            }
        }

        public static void LogError(object message) { Console.Error.WriteLine("error: " + message); }
        public static void LogException(Exception exception) { Console.Error.WriteLine("exception: " + exception); }
        /// <summary>
        /// An empty body: Unity draws the ray in the Scene view, while here nothing happens.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir) { }
    }

    /// <summary>The paths and version are settings; the defaults are the StreamingAssets folder beside the running
    /// program and a data folder under the user's local application data, outside the repository.</summary>
    public static class Application
    {
        public static string streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static string version = "1.0";

        static string persistent;

        public static string persistentDataPath
        {
            get
            {
                if (persistent == null)
                {
                    string home = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    persistent = Path.Combine(string.IsNullOrEmpty(home) ? Path.GetTempPath() : home, "MINELIX", "Tragic");
                }
                Directory.CreateDirectory(persistent);
                return persistent;
            }
            // Settable here, unlike Unity, where persistentDataPath is read-only.
            set { persistent = value; }
        }
    }

    /// <summary>Reads assets from the files under Root (default: the Resources folder beside the running program).
    /// Text assets are .json, .txt or .csv files; the art is missing, so a Sprite is a blank placeholder.</summary>
    public static class Resources
    {
        public static string Root = Path.Combine(AppContext.BaseDirectory, "Resources");

        static readonly string[] textExtensions = { ".json", ".txt", ".csv" };

        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T) == typeof(Sprite))
            {
                // A placeholder Sprite is made for any path, even one with no file, unlike Unity,
                // which returns null for an asset it cannot find.
                return (T)(Object)new Sprite(Path.GetFileName(path));
            }
            if (typeof(T) == typeof(TextAsset) || typeof(T) == typeof(Object))
            {
                foreach (string extension in textExtensions)
                {
                    string file = Path.Combine(Root, path + extension);
                    if (File.Exists(file))
                    {
                        return (T)(Object)new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
                    }
                }
            }
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            List<T> found = new List<T>();
            if (typeof(T) == typeof(Sprite))
            {
                // Always 16 placeholders whatever the path, unlike Unity, which returns only the
                // sprites stored there.
                for (int i = 0; i < 16; i++)
                {
                    found.Add((T)(Object)new Sprite(Path.GetFileName(path) + "_" + i));
                }
            }
            else if (Directory.Exists(Path.Combine(Root, path)))
            {
                foreach (string file in Directory.GetFiles(Path.Combine(Root, path)))
                {
                    T asset = Load<T>(Path.Combine(path, Path.GetFileNameWithoutExtension(file)));
                    if (asset != null)
                    {
                        found.Add(asset);
                    }
                }
            }
            return found.ToArray();
        }
    }

    public class TextAsset : Object
    {
        readonly string textValue;

        public TextAsset(string text) { textValue = text; }

        public string text { get { return textValue; } }
    }

    public class Sprite : Object
    {
        internal Sprite(string name) { this.name = name; }
    }

    public class Texture : Object { }

    public class Material : Object { }
}
