/*
 * Drives a headless scene from text commands and reports what the screen shows that has changed.
 * Start picks the scene builder by game name, resets the SceneRunner and builds inside BeginLoad
 * and EndLoad, then steps the first frame. Feed splits a line into words and Do maps the verb to
 * simulated mouse, key or UI events, most of which step one frame. Changes then compares a fresh
 * Screen snapshot with the shown dictionary, which keeps the last reported name and text per
 * element. The hovered object is kept across calls so a later hover can send the matching exit.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// A running game: builds a scene, turns input lines into what a mouse and keyboard would give, runs the frames,
    /// and tells what the screen shows that changed (the texts of active Text and TMP elements, by object name, and
    /// whatever else the scene watches).
    /// </summary>
    public class Session
    {
        // The scenes, each one static builder method in its own file.
        static readonly Dictionary<string, Action<Session>> scenes = new Dictionary<string, Action<Session>>
        {
            ["tarot"] = TarotScene.Build,
            ["tragic"] = TragicScene.Build,
        };

        /// <summary>
        /// Feed returns this text without a change listing, and Program prints it on usage errors.
        /// </summary>
        public const string Help =
            "help                 this list\n" +
            "mouse X Y            move the pointer (screen pixels; 0 0 is bottom left)\n" +
            "down N / up N        press / release mouse button N (0 left, 1 right, 2 middle)\n" +
            "key NAME...          press keys this frame (KeyCode names, e.g. key LeftControl LeftShift)\n" +
            "click NAME           click the active button or toggle NAME\n" +
            "link [NAME] ID       click the <link=ID> in an active TMP text (in text NAME if given)\n" +
            "type NAME TEXT       type TEXT into the input field NAME and end the edit\n" +
            "drag FROM TO         drag the UI object FROM and drop it on TO\n" +
            "hover NAME           move the pointer onto the UI object NAME\n" +
            "wait N               let N frames pass (60 a second)\n" +
            "Each line is one frame (wait: N frames); then the changes on screen are printed.";

        /// <summary>
        /// Keyed by the Text or TMP component, or by the Watch key string; each value is [object
        /// name, text].
        /// </summary>
        readonly Dictionary<object, string[]> shown = new Dictionary<object, string[]>();
        /// <summary>
        /// The object that last received a pointer enter from Hover.
        /// </summary>
        GameObject hovered;

        /// <summary>Extra things the scene shows besides texts: a key and what it shows now.</summary>
        public Func<IEnumerable<KeyValuePair<string, string>>> Watch;

        /// <summary>Builds the named game's scene and runs its first frame; null if there is no such game.</summary>
        public static Session Start(string game)
        {
            // A null name is looked up as the empty string, which no scene uses.
            if (!scenes.TryGetValue(game ?? "", out Action<Session> build))
            {
                return null;
            }
            Session session = new Session();
            SceneRunner.Reset();
            SceneRunner.BeginLoad();
            build(session);
            SceneRunner.EndLoad();
            // One frame runs after building, so Start-time work is done before the first Changes
            // call.
            SceneRunner.Step();
            return session;
        }

        public static bool Knows(string game) { return scenes.ContainsKey(game ?? ""); }

        /// <summary>The texts on screen now: active Text and TMP elements, by object name.</summary>
        public Dictionary<string, string> Texts()
        {
            // If two elements share an object name, the later one in Screen order wins.
            Dictionary<string, string> texts = new Dictionary<string, string>();
            foreach (KeyValuePair<object, string[]> item in Screen())
            {
                texts[item.Value[0]] = item.Value[1];
            }
            return texts;
        }

        /// <summary>What the screen shows that changed since the last call, one line each.</summary>
        public List<string> Changes()
        {
            // Elements are listed when new, renamed or with changed text; newlines in text are
            // shown as " | ".
            List<string> lines = new List<string>();
            List<KeyValuePair<object, string[]>> now = Screen();
            HashSet<object> keys = new HashSet<object>();
            List<string> gone = new List<string>();
            foreach (KeyValuePair<object, string[]> item in now)
            {
                keys.Add(item.Key);
                // A text renamed (a panel taking a destroyed one's place) shows under its new name, and leaves its old one.
                if (!shown.TryGetValue(item.Key, out string[] before) || before[0] != item.Value[0] || before[1] != item.Value[1])
                {
                    lines.Add(item.Value[0] + ": " + item.Value[1].Replace("\n", " | "));
                }
                if (before != null && before[0] != item.Value[0])
                {
                    gone.Add(before[0]);
                }
                shown[item.Key] = item.Value;
            }
            // Keys are copied to a list because entries are removed inside the loop.
            foreach (object key in shown.Keys.ToList())
            {
                if (!keys.Contains(key))
                {
                    gone.Add(shown[key][0]);
                    shown.Remove(key);
                }
            }
            // A rebuilt panel shows its texts again under the same names: those are not hidden.
            foreach (string name in gone.Distinct().Where(n => !now.Any(i => i.Value[0] == n)))
            {
                // Hidden lines come after all changed lines, one for each distinct name.
                lines.Add(name + " (hidden)");
            }
            return lines;
        }

        /// <summary>
        /// Walks every root object depth-first, then appends the Watch pairs, so scene texts come
        /// before watched values.
        /// </summary>
        List<KeyValuePair<object, string[]>> Screen()
        {
            List<KeyValuePair<object, string[]>> items = new List<KeyValuePair<object, string[]>>();
            foreach (GameObject go in SceneRunner.Objects.Where(o => o.transform.parent == null).ToList())
            {
                AddTexts(go, items);
            }
            if (Watch != null)
            {
                foreach (KeyValuePair<string, string> pair in Watch())
                {
                    items.Add(new KeyValuePair<object, string[]>(pair.Key, new[] { pair.Key, pair.Value }));
                }
            }
            return items;
        }

        static void AddTexts(GameObject go, List<KeyValuePair<object, string[]>> items)
        {
            // An inactive object ends the walk for its whole subtree, since its children are
            // inactive in the hierarchy too.
            if (!go.activeInHierarchy)
            {
                return;
            }
            Text text = go.GetComponent<Text>();
            TMP_Text tmp = go.GetComponent<TMP_Text>();
            // An object with both an enabled Text and an enabled TMP text yields two entries under
            // one name.
            if (text != null && text.enabled)
            {
                items.Add(new KeyValuePair<object, string[]>(text, new[] { go.name, text.text ?? "" }));
            }
            if (tmp != null && tmp.enabled)
            {
                items.Add(new KeyValuePair<object, string[]>(tmp, new[] { go.name, tmp.text ?? "" }));
            }
            foreach (Transform child in go.transform)
            {
                AddTexts(child.gameObject, items);
            }
        }

        /// <summary>Carries out one input line and returns what it prints.</summary>
        public List<string> Feed(string line)
        {
            // Splits on any whitespace, dropping empty entries.
            string[] words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines starting with # do nothing: no frame runs and no changes are
            // printed.
            if (words.Length == 0 || words[0].StartsWith("#"))
            {
                return new List<string>();
            }
            string error = null;
            try
            {
                error = Do(words[0], words.Skip(1).ToArray(), line);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is OverflowException)
            {
                error = "? " + line.Trim() + " (try help)";
            }
            List<string> lines = error == null ? new List<string>() : new List<string> { error };
            // Help is printed alone; every other result is followed by the changes.
            if (error != Help)
            {
                lines.AddRange(Changes());
            }
            return lines;
        }

        string Do(string verb, string[] args, string line)
        {
            switch (verb)
            {
                case "help":
                    return Help;
                case "mouse":
                    // Moves the pointer and runs one frame so scripts reading Input see the new
                    // position.
                    Input.mousePosition = new Vector3(Number(args[0]), Number(args[1]), 0);
                    SceneRunner.Step();
                    return null;
                case "down":
                case "up":
                    Input.SetMouseButton(int.Parse(args[0], CultureInfo.InvariantCulture), verb == "down");
                    SceneRunner.Step();
                    return null;
                case "key":
                    // Key names are matched without regard to case; an unknown name throws and is
                    // reported as an error.
                    KeyCode[] keys = args.Select(a => (KeyCode)Enum.Parse(typeof(KeyCode), a, true)).ToArray();
                    foreach (KeyCode k in keys)
                    {
                        // Keys are held for exactly one frame and released after it.
                        Input.SetKey(k, true);
                    }
                    SceneRunner.Step();
                    foreach (KeyCode k in keys)
                    {
                        Input.SetKey(k, false);
                    }
                    return null;
                case "wait":
                    // Runs N frames in one go, e.g. wait 60 gives one second.
                    SceneRunner.Step(int.Parse(args[0], CultureInfo.InvariantCulture));
                    return null;
                case "click":
                    return Click(args[0]);
                case "link":
                    // `link [TEXT] ID`: the first word names a text only where such a text is shown; ids may hold spaces
                    bool named = args.Length > 1 && Find<TMP_Text>(args[0]) != null;
                    return Link(named ? args[0] : null, string.Join(" ", args.Skip(named ? 1 : 0)));
                case "type":
                    // Splitting into at most three parts keeps the spaces in the typed text, e.g.
                    // "type Name hello world" types "hello world"; a missing text types an empty
                    // string.
                    string[] parts = line.Trim().Split((char[])null, 3, StringSplitOptions.RemoveEmptyEntries);
                    return Type(parts[1], parts.Length > 2 ? parts[2].Trim() : "");
                case "drag":
                    return Drag(args[0], args[1]);
                case "hover":
                    return Hover(args[0]);
                default:
                    return "? " + line.Trim() + " (try help)";
            }
        }

        /// <summary>
        /// Invariant culture, so "1.5" parses the same under any locale.
        /// </summary>
        static float Number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

        /// <summary>
        /// The first active object with that name that carries a T component.
        /// </summary>
        static GameObject Find<T>(string name)
        {
            return SceneRunner.Objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy && o.GetComponent<T>() != null);
        }

        static Vector2 Center(GameObject go)
        {
            // An object without a RectTransform falls back to the current pointer position.
            return go.transform is RectTransform rt ? rt.ScreenRect().center : new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        }

        // A UI object for a scene: a RectTransform centred on screen pixel (x, y), w by h pixels, under parent.
        public static GameObject Ui(string name, GameObject parent, float x, float y, float w, float h)
        {
            GameObject go = new GameObject(name);
            RectTransform rt = go.AddComponent<RectTransform>();
            if (parent != null)
            {
                // Parenting before positioning keeps the given screen coordinates as the final
                // position.
                rt.SetParent(parent.transform, false);
            }
            rt.position = new Vector3(x, y, 0);
            rt.sizeDelta = new Vector2(w, h);
            return go;
        }

        PointerEventData Pointer(Vector2 position)
        {
            Input.mousePosition = new Vector3(position.x, position.y, 0);
            // Also moves the Input pointer so that frame logic sees the same position as the
            // event.
            return new PointerEventData(EventSystem.current) { position = position };
        }

        // As Unity's ExecuteEvents.ExecuteHierarchy: the first object from go upwards with a handler gets the event.
        static void Send<T>(GameObject go, Action<T> call) where T : IEventSystemHandler
        {
            // Walks upward from go; components that are not Behaviours count as handlers even when
            // their object is disabled.
            for (Transform t = go == null ? null : go.transform; t != null; t = t.parent)
            {
                // Only the first level that has handlers is used, and every handler on it receives
                // the event.
                List<T> handlers = t.gameObject.GetComponents<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToList();
                if (handlers.Count > 0)
                {
                    handlers.ForEach(call);
                    return;
                }
            }
        }

        static void Press(GameObject go, PointerEventData data)
        {
            // Down, up and click are all sent before the frame step, as one quick press at a
            // single position.
            data.pointerPress = go;
            Send<IPointerDownHandler>(go, h => h.OnPointerDown(data));
            Send<IPointerUpHandler>(go, h => h.OnPointerUp(data));
            Send<IPointerClickHandler>(go, h => h.OnPointerClick(data));
        }

        string Click(string name)
        {
            // Only Selectables, i.e. buttons, toggles and the like, can be clicked by name.
            GameObject go = Find<Selectable>(name);
            if (go == null)
            {
                return "no active button or toggle " + name;
            }
            Press(go, Pointer(Center(go)));
            SceneRunner.Step();
            return null;
        }

        string Link(string name, string id)
        {
            foreach (GameObject go in SceneRunner.Objects.Where(o => o.activeInHierarchy && (name == null || o.name == name)).ToList())
            {
                TMP_Text text = go.GetComponent<TMP_Text>();
                if (text == null || !(go.transform is RectTransform rt))
                {
                    continue;
                }
                TMP_TextInfo info = text.textInfo;
                for (int i = 0; i < info.linkCount; i++)
                {
                    // The first active text holding a link with that ID is used, in SceneRunner
                    // order.
                    if (info.linkInfo[i].GetLinkID() == id)
                    {
                        // The middle of the link's characters, laid out as TMP_TextUtilities lays them out.
                        Rect r = rt.ScreenRect();
                        // The link's middle character index mapped evenly across the rect, e.g.
                        // first index 10 and length 4 give 12, which on a 400-pixel rect starting
                        // at 0 with 40 characters gives x = 120.
                        float middle = info.linkInfo[i].linkTextfirstCharacterIndex + info.linkInfo[i].linkTextLength / 2f;
                        Press(go, Pointer(new Vector2(r.xMin + r.width * middle / info.characterCount, r.center.y)));
                        SceneRunner.Step();
                        return null;
                    }
                }
            }
            return "no active link " + id;
        }

        string Type(string name, string text)
        {
            GameObject go = Find<InputField>(name);
            if (go == null)
            {
                return "no active input field " + name;
            }
            InputField field = go.GetComponent<InputField>();
            field.text = text;
            // Setting text does not end the edit by itself, so onEndEdit is invoked to run the
            // listeners.
            field.onEndEdit.Invoke(field.text);
            SceneRunner.Step();
            return null;
        }

        string Hover(string name)
        {
            GameObject go = SceneRunner.Objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy && o.transform is RectTransform);
            if (go == null)
            {
                return "no active UI object " + name;
            }
            PointerEventData data = Pointer(Center(go));
            // Exit goes to the previous object only when the pointer moves to a different one, and
            // before the new enter.
            if (hovered != null && hovered != go)
            {
                Send<IPointerExitHandler>(hovered, h => h.OnPointerExit(data));
            }
            data.pointerEnter = go;
            Send<IPointerEnterHandler>(go, h => h.OnPointerEnter(data));
            hovered = go;
            SceneRunner.Step();
            return null;
        }

        // Three frames: press and begin the drag on FROM; move onto TO; release there (drop, end of drag).
        string Drag(string from, string to)
        {
            // Both ends must be active UI objects; the error names the first missing one.
            GameObject source = SceneRunner.Objects.FirstOrDefault(o => o.name == from && o.activeInHierarchy && o.transform is RectTransform);
            GameObject target = SceneRunner.Objects.FirstOrDefault(o => o.name == to && o.activeInHierarchy && o.transform is RectTransform);
            if (source == null || target == null)
            {
                return "no active UI object " + (source == null ? from : to);
            }
            PointerEventData data = Pointer(Center(source));
            data.pointerPress = data.pointerDrag = source;
            Send<IPointerDownHandler>(source, h => h.OnPointerDown(data));
            Send<IBeginDragHandler>(source, h => h.OnBeginDrag(data));
            SceneRunner.Step();

            Vector2 end = Center(target);
            
            data.position = end;
            Input.mousePosition = new Vector3(end.x, end.y, 0);
            List<RaycastResult> hits = new List<RaycastResult>();
            EventSystem.current.RaycastAll(data, hits);
            // Takes the first raycast hit inside the target's subtree, or the target itself if
            // nothing is hit there, as the drop object.
            RaycastResult over = hits.FirstOrDefault(h => h.gameObject.transform.IsChildOf(target.transform));
            data.pointerCurrentRaycast = over.gameObject != null ? over : new RaycastResult { gameObject = target };
            data.pointerEnter = data.pointerCurrentRaycast.gameObject;
            Send<IDragHandler>(source, h => h.OnDrag(data));
            SceneRunner.Step();


            // Release order follows a real drop: up on the source, drop on the hovered object,
            // then end of drag on the source.
            Send<IPointerUpHandler>(source, h => h.OnPointerUp(data));
            Send<IDropHandler>(data.pointerEnter, h => h.OnDrop(data));
            Send<IEndDragHandler>(source, h => h.OnEndDrag(data));
            SceneRunner.Step();
            return null;
        }
    }
}
