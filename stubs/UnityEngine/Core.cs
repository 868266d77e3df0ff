// Stand-in for the Unity engine's object model (not Unity's code): objects and components, their
// lifecycle (Awake, OnEnable, Start, Update, OnDisable), Invoke, coroutines, Instantiate, Destroy,
// scenes, and the frame loop that the start program drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed;
            bool bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull)
                return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return RuntimeHelpers.GetHashCode(this);
        }

        internal Object CopyOf()
        {
            return (Object)MemberwiseClone();
        }

        public static Object Instantiate(Object original)
        {
            return Engine.Clone(original);
        }

        /// <summary>
        /// Destroys at once here, calling OnDisable and marking the whole tree destroyed in this
        /// call; Unity delays the actual destruction until after the current Update loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            Engine.DestroyNow(obj);
        }

        public static void Destroy(Object obj, float t)
        {
            Engine.DestroyLater(obj, t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? ((Component)target).gameObject;
            // Climbs to the root and keeps that, so calling it on a child keeps the child's whole
            // hierarchy; Unity applies DontDestroyOnLoad only to root objects or components on
            // root objects.
            while (go.transform.parent != null)
                go = go.transform.parent.gameObject;
            go.kept = true;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Engine.LiveObjects().Where(o => o.activeInHierarchy)
                .SelectMany(o => o.components.OfType<T>()).ToArray();
        }
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public int layer;
        internal bool active = true;
        internal bool kept;
        internal List<Component> components = new List<Component>();

        public Transform transform { get; private set; }

        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            transform = types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            components.Add(transform);
            Engine.objects.Add(this);
            foreach (Type t in types.Where(t => !typeof(Transform).IsAssignableFrom(t)))
                AddComponent(t);
        }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (active == value)
                return;
            bool was = activeInHierarchy;
            active = value;
            if (was != activeInHierarchy && !Engine.loading)
                Engine.Activate(this, value);
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T[] GetComponents<T>()
        {
            return components.OfType<T>().ToArray();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return Engine.Tree(this).Where(o => includeInactive || o.activeInHierarchy)
                .SelectMany(o => o.components.OfType<T>()).ToArray();
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type);
            Engine.SetDefaults(c);
            c.gameObject = this;
            components.Add(c);
            if (activeInHierarchy && !Engine.loading)
                Engine.Wake(c);
            return c;
        }

        /// <summary>
        /// Compares the strings only, so a tag that is not defined just gives false here, unlike
        /// Unity, which reports an error for an undefined tag.
        /// </summary>
        public bool CompareTag(string value)
        {
            return tag == value;
        }

        public void SendMessage(string methodName)
        {
            // A method name that no component has is silently skipped here; Unity's SendMessage by
            // default requires a receiver and logs an error when none is found.
            foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
                Engine.Call(mb, methodName);
        }

        public static GameObject[] FindGameObjectsWithTag(string value)
        {
            return Engine.LiveObjects().Where(o => o.tag == value && o.activeInHierarchy).ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return gameObject.GetComponents<T>();
        }

        public bool CompareTag(string value)
        {
            return gameObject.CompareTag(value);
        }

        public void SendMessage(string methodName)
        {
            gameObject.SendMessage(methodName);
        }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value)
                    return;
                isEnabled = value;
                MonoBehaviour mb = this as MonoBehaviour;
                if (mb != null && mb.awoken && gameObject.activeInHierarchy)
                    Engine.Call(mb, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal int wakeFrame;
        internal float wakeTime;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        public void Invoke(string methodName, float time)
        {
            Engine.timers.Add(new Engine.Timer { owner = this, method = methodName, due = Time.time + time });
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // The coroutine is started and stepped even when the object is inactive; Unity refuses
            // to start a coroutine on an inactive object and logs an error.
            Coroutine c = new Coroutine { owner = this, routine = routine };
            if (Engine.Step(c))
                Engine.routines.Add(c);
            return c;
        }

        public Coroutine StartCoroutine(string methodName)
        {
            return StartCoroutine((IEnumerator)Engine.Call(this, methodName));
        }
    }

    public class Transform : Component
    {
        Transform parentTransform;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;

        public Transform parent
        {
            get { return parentTransform; }
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 p = position;
            Quaternion r = rotation;
            if (parentTransform != null)
                parentTransform.children.Remove(this);
            parentTransform = newParent;
            if (newParent != null)
                newParent.children.Add(this);
            if (worldPositionStays)
            {
                position = p;
                rotation = r;
            }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public Vector3 position
        {
            // World position and rotation ignore scale, since this Transform has none; Unity's
            // world position also applies the parents' scale.
            get { return parent == null ? localPosition : parent.position + parent.rotation * localPosition; }
            set { localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position); }
        }

        public Quaternion rotation
        {
            get { return parent == null ? localRotation : parent.rotation * localRotation; }
            set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
        }

        public Vector3 localEulerAngles
        {
            get { return localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }
    }

    public class RectTransform : Transform
    {
    }

    /// <summary>Stand-in only: the engine's frame loop and scene list, driven by the start program.</summary>
    public static class Engine
    {
        internal class Timer
        {
            public Object owner;
            public string method;
            public float due;
        }

        public static event Action PreUpdate;
        public static event Action LevelLoaded;

        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Timer> timers = new List<Timer>();
        internal static List<Coroutine> routines = new List<Coroutine>();
        internal static bool loading;
        static List<string> sceneNames = new List<string>();
        static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static string pendingLevel;
        static Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

        public static bool quit;

        public static void AddScene(string name, Action build)
        {
            sceneNames.Add(name);
            scenes[name] = build;
        }

        internal static string SceneName(int index)
        {
            return sceneNames[index];
        }

        internal static void RequestLoad(string name)
        {
            pendingLevel = name;
        }

        internal static IEnumerable<GameObject> LiveObjects()
        {
            return objects.Where(o => !o.destroyed).ToArray();
        }

        internal static IEnumerable<GameObject> Tree(GameObject root)
        {
            yield return root;
            foreach (Transform child in root.transform.children.ToArray())
                foreach (GameObject go in Tree(child.gameObject))
                    yield return go;
        }

        /// <summary>Runs one frame: network, Start, Update, Invoke timers, coroutines, delayed destroys, a pending level load.</summary>
        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.frameCount++;
            PreUpdate?.Invoke();
            MonoBehaviour[] all = LiveObjects().SelectMany(o => o.components.OfType<MonoBehaviour>()).ToArray();
            foreach (MonoBehaviour mb in all)
            {
                if (Running(mb) && !mb.started)
                {
                    mb.started = true;
                    Call(mb, "Start");
                }
            }
            foreach (MonoBehaviour mb in all)
            {
                if (Running(mb) && mb.started)
                    Call(mb, "Update");
            }
            foreach (Timer t in timers.Where(t => t.due <= Time.time).ToArray())
            {
                timers.Remove(t);
                if (t.method == null)
                    DestroyNow(t.owner);
                else if (t.owner != null)
                    Call(t.owner, t.method);
            }
            foreach (Coroutine c in routines.ToArray())
            {
                if (c.owner == null || !c.owner.gameObject.activeInHierarchy)
                    routines.Remove(c);
                else if (Time.frameCount >= c.wakeFrame && Time.time >= c.wakeTime && !Step(c))
                    routines.Remove(c);
            }
            Input.EndFrame();
            if (pendingLevel != null)
                LoadNow();
        }

        static bool Running(MonoBehaviour mb)
        {
            return !mb.destroyed && mb.awoken && mb.enabled && mb.gameObject.activeInHierarchy;
        }

        internal static bool Step(Coroutine c)
        {
            bool more;
            try
            {
                more = c.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return false;
            }
            object y = more ? c.routine.Current : null;
            c.wakeFrame = Time.frameCount + (y is WaitForEndOfFrame ? 0 : 1);
            c.wakeTime = Time.time + (y is WaitForSeconds ? ((WaitForSeconds)y).seconds : 0);
            return more;
        }

        static void LoadNow()
        {
            string name = pendingLevel;
            pendingLevel = null;
            foreach (GameObject go in LiveObjects().Where(o => o.transform.parent == null && !o.kept))
                DestroyNow(go);
            int first = objects.Count;
            loading = true;
            Application.loadedLevelName = name;
            scenes[name]();
            loading = false;
            foreach (GameObject go in objects.Skip(first).ToArray())
                WakeObject(go);
            LevelLoaded?.Invoke();
        }

        static void WakeObject(GameObject go)
        {
            if (!go.activeInHierarchy)
                return;
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour && !((MonoBehaviour)c).awoken && !c.destroyed)
                    Wake(c);
            }
        }

        internal static void Wake(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null)
                return;
            mb.awoken = true;
            Call(mb, "Awake");
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy)
                Call(mb, "OnEnable");
        }

        internal static void Activate(GameObject go, bool on)
        {
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToArray())
            {
                if (on && !mb.awoken)
                    Wake(mb);
                else if (mb.awoken && mb.enabled && !mb.destroyed)
                    Call(mb, on ? "OnEnable" : "OnDisable");
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.gameObject.active)
                    Activate(child.gameObject, on);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null)
                return;
            GameObject go = obj as GameObject;
            if (go == null)
            {
                Component c = obj as Component;
                if (c == null)
                {
                    obj.destroyed = true;
                    return;
                }
                if (c is MonoBehaviour && ((MonoBehaviour)c).awoken && ((MonoBehaviour)c).enabled && c.gameObject.activeInHierarchy)
                    Call(c, "OnDisable");
                c.gameObject.components.Remove(c);
                c.destroyed = true;
                return;
            }
            if (go.activeInHierarchy)
                Activate(go, false);
            foreach (GameObject o in Tree(go).ToArray())
            {
                o.destroyed = true;
                foreach (Component c in o.components)
                    c.destroyed = true;
                objects.Remove(o);
            }
            go.transform.SetParent(null, false);
        }

        internal static void DestroyLater(Object obj, float t)
        {
            timers.Add(new Timer { owner = obj, due = Time.time + t });
        }

        /// <summary>Calls a method by name (private too, searching base types) with the given arguments; an exception in it is logged.</summary>
        internal static object Call(Object target, string methodName, params object[] args)
        {
            string key = target.GetType().FullName + "." + methodName + "/" + args.Length;
            MethodInfo m;
            if (!methods.TryGetValue(key, out m))
            {
                for (Type t = target.GetType(); t != null && m == null; t = t.BaseType)
                {
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == methodName && x.GetParameters().Length == args.Length);
                }
                methods[key] = m;
            }
            if (m == null)
                return null;
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
                return null;
            }
        }

        internal static void SetDefaults(object c)
        {
            foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (f.GetValue(c) != null)
                    continue;
                if (f.FieldType == typeof(string))
                    f.SetValue(c, string.Empty);
                else if (f.FieldType.IsArray)
                    f.SetValue(c, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>))
                    f.SetValue(c, Activator.CreateInstance(f.FieldType));
            }
        }

        internal static Object Clone(Object original)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            bool wasLoading = loading;
            loading = true;
            GameObject copy = CopyTree(source, map);
            foreach (Component c in map.Values.OfType<Component>().Where(c => !(c is Transform)).ToArray())
            {
                for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        f.SetValue(c, Remap(f.GetValue(c), map));
                }
            }
            loading = wasLoading;
            if (!loading)
            {
                foreach (GameObject go in Tree(copy).ToArray())
                    WakeObject(go);
            }
            return (Object)map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<object, object> map)
        {
            GameObject go = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
            go.tag = source.tag;
            go.layer = source.layer;
            go.active = source.active;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (Component c in source.components.Where(c => !(c is Transform)))
            {
                Component copy = (Component)c.CopyOf();
                copy.gameObject = go;
                MonoBehaviour mb = copy as MonoBehaviour;
                if (mb != null)
                    mb.awoken = mb.started = false;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children)
                CopyTree(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }

        static object Remap(object value, Dictionary<object, object> map)
        {
            if (value == null || value is string || value.GetType().IsValueType)
                return value;
            object mapped;
            if (map.TryGetValue(value, out mapped))
                return mapped;
            if (value is Material)
                return new Material { mainTexture = ((Material)value).mainTexture, color = ((Material)value).color };
            if (value is Object)
                return value;
            Array array = value as Array;
            if (array != null)
            {
                Array a = (Array)array.Clone();
                for (int i = 0; i < a.Length; i++)
                    a.SetValue(Remap(a.GetValue(i), map), i);
                return a;
            }
            IList list = value as IList;
            if (list != null && value.GetType().IsGenericType)
            {
                IList l = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                    l.Add(Remap(item, map));
                return l;
            }
            if (value.GetType().IsDefined(typeof(SerializableAttribute), false))
            {
                object copy = RuntimeHelpers.GetUninitializedObject(value.GetType());
                map[value] = copy;
                for (Type t = value.GetType(); t != null; t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        f.SetValue(copy, Remap(f.GetValue(value), map));
                }
                return copy;
            }
            return value;
        }
    }
}
