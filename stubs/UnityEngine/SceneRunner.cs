// A stand-in for the Unity engine: the loaded scene and its frame loop, which the start program drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The scene and the player loop. A start program builds a scene between BeginLoad and EndLoad (EndLoad calls Awake
    /// and OnEnable on every active script in creation order, as loading a scene does), then calls Step once a frame:
    /// Start (before a script's first Update), the physics step and its trigger messages, the mouse messages, Update,
    /// the coroutines, LateUpdate, then the destroys of the frame. Reset empties the world.
    /// </summary>
    public static class SceneRunner
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static bool loading;

        /// <summary>Exceptions thrown by scripts (logged, as Unity logs them, and kept here).</summary>
        public static readonly List<Exception> Errors = new List<Exception>();

        /// <summary>The scene's GameObjects in creation order.</summary>
        public static IReadOnlyList<GameObject> Objects { get { return objects; } }

        public static void Reset()
        {
            foreach (GameObject go in objects)
            {
                go.destroyed = true;
            }
            objects.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            Errors.Clear();
            loading = false;
            Time.Reset();
            Input.Reset();
            Physics.Reset();
            EventSystems.EventSystem.current = null;
        }

        public static void BeginLoad() { loading = true; }

        public static void EndLoad()
        {
            loading = false;
            foreach (GameObject go in new List<GameObject>(objects))
            {
                if (go.activeInHierarchy)
                {
                    foreach (Component c in new List<Component>(go.components))
                    {
                        Awaken(c);
                    }
                }
            }
        }

        /// <summary>Takes a hierarchy out of the scene: it is a prefab, an asset that Instantiate copies into the scene.</summary>
        public static T AsPrefab<T>(T obj) where T : Object
        {
            GameObject go = obj as GameObject ?? ((Component)(Object)obj).gameObject;
            foreach (GameObject member in Hierarchy(go))
            {
                member.isAsset = true;
                objects.Remove(member);
            }
            return obj;
        }

        public static void Step(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                Step();
            }
        }

        public static void Step()
        {
            Time.NextFrame();
            foreach (MonoBehaviour mb in Scripts())
            {
                if (!mb.started && mb.awoken && mb.isActiveAndEnabled)
                {
                    mb.started = true;
                    if (Call(mb, "Start", null) is IEnumerator routine)
                    {
                        StartCoroutine(mb, routine);
                    }
                }
            }
            // Physics runs exactly once per frame with that frame's time step, and FixedUpdate is
            // never called; Unity steps physics and calls FixedUpdate on a fixed timestep, zero or
            // more times a frame.
            Physics.Simulate();
            Physics.SendMouseEvents();
            Run("Update");
            foreach (Coroutine c in new List<Coroutine>(coroutines))
            {
                if (c.lastFrame != Time.frameCount && c.Ready)
                {
                    c.Advance();
                }
            }
            coroutines.RemoveAll(c => c.done);
            Run("LateUpdate");
            foreach (Object obj in new List<Object>(destroyQueue))
            {
                DestroyNow(obj);
            }
            destroyQueue.Clear();
            Input.EndFrame();
        }

        static void Run(string method)
        {
            foreach (MonoBehaviour mb in Scripts())
            {
                if (mb.started && !mb.destroyed && mb.isActiveAndEnabled)
                {
                    Call(mb, method, null);
                }
            }
        }

        static List<MonoBehaviour> Scripts()
        {
            List<MonoBehaviour> scripts = new List<MonoBehaviour>();
            foreach (GameObject go in objects)
            {
                if (go.activeInHierarchy)
                {
                    foreach (Component c in go.components)
                    {
                        if (c is MonoBehaviour mb)
                        {
                            scripts.Add(mb);
                        }
                    }
                }
            }
            return scripts;
        }

        internal static IEnumerable<Component> ActiveComponents()
        {
            foreach (GameObject go in new List<GameObject>(objects))
            {
                if (go.activeInHierarchy)
                {
                    foreach (Component c in go.components)
                    {
                        yield return c;
                    }
                }
            }
        }

        internal static IEnumerable<GameObject> Hierarchy(GameObject go)
        {
            yield return go;
            foreach (Transform child in go.transformComponent.children)
            {
                foreach (GameObject member in Hierarchy(child.gameObject))
                {
                    yield return member;
                }
            }
        }

        internal static void Register(GameObject go) { objects.Add(go); }

        static bool Live(GameObject go) { return !go.isAsset && !loading && go.activeInHierarchy; }

        internal static void ComponentAdded(Component c)
        {
            if (Live(c.gameObject))
            {
                Awaken(c);
            }
        }

        static void Awaken(Component c)
        {
            if (c is MonoBehaviour mb && !mb.awoken && !mb.destroyed)
            {
                mb.awoken = true;
                Call(mb, "Awake", null);
                if (mb.enabled)
                {
                    Call(mb, "OnEnable", null);
                }
            }
        }

        // After a GameObject's own active flag or its parent changed: wakes, enables or disables the scripts below it.
        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            if (go.isAsset || loading || wasActive == go.activeInHierarchy)
            {
                return;
            }
            Propagate(go, go, wasActive);
        }

        static void Propagate(GameObject root, GameObject member, bool deactivating)
        {
            if (member != root && !member.activeSelf)
            {
                return;
            }
            foreach (Component c in new List<Component>(member.components))
            {
                if (!(c is MonoBehaviour mb))
                {
                    continue;
                }
                if (deactivating)
                {
                    StopCoroutines(mb);
                    if (mb.enabled && mb.awoken)
                    {
                        Call(mb, "OnDisable", null);
                    }
                }
                else if (!mb.awoken)
                {
                    Awaken(mb);
                }
                else if (mb.enabled)
                {
                    Call(mb, "OnEnable", null);
                }
            }
            foreach (Transform child in new List<Transform>(member.transformComponent.children))
            {
                Propagate(root, child.gameObject, deactivating);
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b is MonoBehaviour mb && mb.awoken && Live(mb.gameObject))
            {
                Call(mb, mb.enabled ? "OnEnable" : "OnDisable", null);
            }
        }

        /// <summary>Calls a message such as "OnTriggerEnter" on every script of a GameObject that has it.</summary>
        internal static void Send(GameObject go, string method, object argument)
        {
            foreach (Component c in new List<Component>(go.components))
            {
                if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed)
                {
                    Call(mb, method, argument);
                }
            }
        }

        static object Call(MonoBehaviour mb, string name, object argument)
        {
            MethodInfo method = FindMethod(mb.GetType(), name);
            if (method == null)
            {
                return null;
            }
            try
            {
                return method.Invoke(mb, method.GetParameters().Length == 1 ? new[] { argument } : null);
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException);
                return null;
            }
        }

        static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethod)
                    {
                        found = m;
                        break;
                    }
                }
                if (found != null)
                {
                    break;
                }
            }
            methods[(type, name)] = found;
            return found;
        }

        internal static void Report(Exception e)
        {
            Errors.Add(e);
            Debug.LogException(e);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine(owner, routine);
            coroutines.Add(c);
            c.Advance();
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines)
            {
                if (c.owner == owner)
                {
                    c.done = true;
                }
            }
        }

        internal static void QueueDestroy(Object obj)
        {
            if (!(obj is null) && !destroyQueue.Contains(obj))
            {
                destroyQueue.Add(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy && !go.isAsset)
                {
                    go.SetActive(false);
                }
                if (go.transformComponent.parentValue != null)
                {
                    go.transformComponent.parentValue.children.Remove(go.transformComponent);
                }
                foreach (GameObject member in new List<GameObject>(Hierarchy(go)))
                {
                    foreach (Component c in member.components)
                    {
                        if (c is MonoBehaviour mb && mb.awoken)
                        {
                            Call(mb, "OnDestroy", null);
                        }
                        c.destroyed = true;
                    }
                    member.destroyed = true;
                    objects.Remove(member);
                }
            }
            else if (obj is Component c && !(c is Transform))
            {
                if (c is MonoBehaviour mb)
                {
                    StopCoroutines(mb);
                    if (mb.awoken && mb.enabled && mb.gameObject.activeInHierarchy)
                    {
                        Call(mb, "OnDisable", null);
                    }
                    if (mb.awoken)
                    {
                        Call(mb, "OnDestroy", null);
                    }
                }
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else
            {
                obj.destroyed = true;
            }
        }

        // Copies a GameObject hierarchy with its components, then points the copies' references to objects inside the
        // copied hierarchy at their copies (as Unity's serializer copies public and [SerializeField] fields).
        internal static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source, map);
            copy.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component c && !(c is Transform))
                {
                    CopyFields(c, pair.Value, map, 0);
                }
            }
            Transform t = copy.transformComponent;
            t.SetParent(parent, worldPositionStays);
            if (worldPositionStays)
            {
                t.position = source.transform.position;
                t.rotation = source.transform.rotation;
            }
            foreach (GameObject member in Hierarchy(copy))
            {
                if (Live(member))
                {
                    foreach (Component c in new List<Component>(member.components))
                    {
                        Awaken(c);
                    }
                }
            }
            return (T)map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name);
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.activeSelfValue = source.activeSelfValue;
            map[source] = copy;
            foreach (Component c in source.components)
            {
                if (c is Transform t)
                {
                    Transform tc = t.GetType() == typeof(Transform) ? copy.transformComponent : (Transform)Activator.CreateInstance(t.GetType(), true);
                    if (tc != copy.transformComponent)
                    {
                        copy.Attach(tc);
                    }
                    CopyFields(t, tc, map, 0);
                    map[t] = tc;
                }
                else
                {
                    Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                    copy.Attach(cc);
                    map[c] = cc;
                }
            }
            foreach (Transform child in source.transformComponent.children)
            {
                GameObject childCopy = CopyTree(child.gameObject, map);
                childCopy.transformComponent.parentValue = copy.transformComponent;
                copy.transformComponent.children.Add(childCopy.transformComponent);
            }
            return copy;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly;
                    if (serialized && Copyable(f.FieldType))
                    {
                        f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
                    }
                }
            }
        }

        static bool Copyable(Type type)
        {
            // Any struct counts as copyable here, while Unity's serializer copies a custom struct
            // only if it is marked [Serializable].
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type) || type.IsValueType)
            {
                return true;
            }
            if (type.IsArray)
            {
                return Copyable(type.GetElementType());
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Copyable(type.GetGenericArguments()[0]);
            }
            return type.IsDefined(typeof(SerializableAttribute), false) && type.Namespace != "System.Collections.Generic" && !typeof(Delegate).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface;
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            // A null field of a custom [Serializable] class stays null in the copy, whereas
            // Unity's serializer gives such a field a new default instance.
            if (value == null || value is string || value.GetType().IsValueType)
            {
                return value;
            }
            if (value is Object obj)
            {
                return map.TryGetValue(obj, out Object copy) ? copy : obj;
            }
            if (value is Array array)
            {
                Array arrayCopy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    arrayCopy.SetValue(CopyValue(array.GetValue(i), map, depth), i);
                }
                return arrayCopy;
            }
            if (value is IList list)
            {
                IList listCopy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                {
                    listCopy.Add(CopyValue(item, map, depth));
                }
                return listCopy;
            }
            if (depth > 7)
            {
                return null;
            }
            // The copy keeps the value's runtime type, while Unity's serializer, without
            // [SerializeReference], rebuilds a plain class field as its declared type and drops a
            // derived type's extra fields.
            object plain = Activator.CreateInstance(value.GetType(), true);
            CopyFields(value, plain, map, depth + 1);
            return plain;
        }
    }
}
