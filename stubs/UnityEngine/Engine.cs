// Stand-in for the Unity engine (UnityEngine), not the engine itself: objects, components,
// transforms and the frame loop that Unity runs, with only the members the game's scripts call.
// The host (example/) builds the scenes and runs the frames through Host.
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
        private string objectName;
        [NonSerialized] internal bool destroyed;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        public static implicit operator bool(Object o)
        {
            // Only the bool test sees destruction here; Unity also overloads ==, but here a
            // destroyed object still compares unequal to null.
            return !ReferenceEquals(o, null) && !o.destroyed;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Host.Clone(original);
        }

        public static void Destroy(Object o)
        {
            if (o) Host.destroyQueue.Add(o);
        }

        public static void DontDestroyOnLoad(Object o)
        {
            (o as GameObject ?? ((Component)o).gameObject).kept = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return Host.LiveObjects().SelectMany(g => g.components).OfType<T>().FirstOrDefault();
        }
    }

    public sealed class GameObject : Object
    {
        /// <summary>
        /// Any string is accepted as a tag here, whereas Unity throws for a tag that is not defined
        /// in the project.
        /// </summary>
        public string tag = "Untagged";
        public int layer;
        private bool isActive = true;
        [NonSerialized] internal bool kept, asset;
        internal List<Component> components = new List<Component>();
        internal Transform tf;

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
            Host.objects.Add(this);
        }

        public Transform transform { get { return tf; } }

        public bool activeInHierarchy
        {
            get { return isActive && (tf.parent == null || tf.parent.gameObject.activeInHierarchy); }
        }

        public bool activeSelf { get { return isActive; } }
        public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

        public void SetActive(bool value)
        {
            if (isActive == value) return;
            List<GameObject> wasActive = Host.Subtree(this).Where(g => g.activeInHierarchy).ToList();
            isActive = value;
            // Deactivation only stops coroutines here; Unity also calls OnDisable on the
            // behaviours that go inactive.
            if (value) Host.Wake(Host.Subtree(this));
            else foreach (GameObject g in wasActive) Host.StopRoutines(g);
        }

        public T GetComponent<T>() where T : Component
        {
            return (T)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            return components.Find(c => type.IsInstanceOfType(c));
        }

        public T[] GetComponents<T>() where T : Component
        {
            return components.OfType<T>().ToArray();
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            Host.constructing = true;
            Component c;
            try { c = (Component)Activator.CreateInstance(type, true); }
            finally { Host.constructing = false; }
            c.go = this;
            if (c is Transform t)
            {
                // A RectTransform replaces the plain Transform, as UI objects have in Unity.
                if (tf != null)
                {
                    t.SetParent(tf.parent);
                    t.localPosition = tf.localPosition;
                    t.localScale = tf.localScale;
                    foreach (Transform child in tf.children.ToList()) child.parentTf = t;
                    t.children = tf.children;
                    tf.SetParent(null);
                    components.Remove(tf);
                }
                tf = t;
                components.Insert(0, t);
                return t;
            }
            if (c.IsUI && !(tf is RectTransform)) AddComponent<RectTransform>();
            components.Add(c);
            Host.Wake(new List<GameObject> { this }, c);
            return c;
        }

        public void SendMessage(string methodName)
        {
            // A method that no component has is skipped silently here, whereas Unity's default
            // SendMessage logs an error for a missing receiver.
            foreach (Component c in components.ToList()) Host.Call(c, methodName);
        }

        public static GameObject Find(string name)
        {
            return Host.LiveObjects().FirstOrDefault(g => g.name == name);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Host.LiveObjects().Where(g => g.tag == tag).ToArray();
        }
    }

    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.transform; } }
        public override string name { get { return go.name; } set { go.name = value; } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public bool active { get { return go.active; } set { go.active = value; } }
        internal virtual bool IsUI { get { return false; } }

        public T GetComponent<T>() where T : Component
        {
            return go.GetComponent<T>();
        }
    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;
        [NonSerialized] internal bool awoken, started;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                // Only enabling sends a message here; Unity also calls OnDisable when a behaviour
                // is disabled.
                if (value && awoken && go.activeInHierarchy) Host.Call(this, "OnEnable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal List<Host.Routine> routines;

        /// <summary>
        /// Returns nothing here, whereas Unity's StartCoroutine returns a Coroutine that can be
        /// yielded on or stopped.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            Host.Routine r = new Host.Routine { body = routine };
            (routines ??= new List<Host.Routine>()).Add(r);
            Host.Advance(this, r);
        }

        public void StopAllCoroutines()
        {
            routines?.Clear();
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }

    public class Transform : Component
    {
        internal Vector3 localPos;
        internal Quaternion localRot = Quaternion.identity;
        internal Vector3 scale = Vector3.one;
        internal Transform parentTf;
        internal List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
        public Quaternion localRotation { get { return localRot; } set { localRot = value; } }
        public Vector3 localScale { get { return scale; } set { scale = value; } }
        public Transform parent { get { return parentTf; } set { SetParent(value); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 right { get { return rotation * Vector3.right; } }

        public Vector3 position
        {
            // The world position ignores the parents' scale here; Unity's includes it.
            get { return parentTf == null ? localPos : parentTf.position + parentTf.rotation * localPos; }
            set { localPos = parentTf == null ? value : Quaternion.Inverse(parentTf.rotation) * (value - parentTf.position); }
        }

        public Quaternion rotation
        {
            get { return parentTf == null ? localRot : parentTf.rotation * localRot; }
            set { localRot = parentTf == null ? value : Quaternion.Inverse(parentTf.rotation) * value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

        /// <summary>Keeps the world position and rotation, as Unity's default does.</summary>
        public void SetParent(Transform newParent)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            parentTf?.children.Remove(this);
            parentTf = newParent;
            newParent?.children.Add(this);
            position = pos;
            rotation = rot;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100, 100);

        public Vector2 anchoredPosition
        {
            // Equal to the local position here, with no anchors or pivot, which Unity measures
            // anchoredPosition from.
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }
    }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>
    /// The host's side of the stand-in: what Unity itself does between the scripts' calls. The
    /// host builds levels through buildLevel, runs frames and reads what was drawn and logged.
    /// </summary>
    public static class Host
    {
        internal class Routine
        {
            public IEnumerator body;
            public int frame;
            public float time;
        }

        /// <summary>Set while a component's constructor and field initializers run.</summary>
        internal static bool constructing;
        public static List<GameObject> objects = new List<GameObject>();
        public static Dictionary<string, GameObject> resources = new Dictionary<string, GameObject>();
        public static Action<int> buildLevel;
        public static int level;
        public static int frameCount;
        /// <summary>What OnGUI drew in the last frame, as "label: text" and "button: text".</summary>
        public static List<string> gui = new List<string>();
        internal static List<string> taps = new List<string>(), tapsNow = new List<string>();
        internal static List<Object> destroyQueue = new List<Object>();
        internal static bool loading;
        internal static int pendingLevel = -1;
        private static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>
        /// Makes the prefabs, which never wake, then loads the first level, which gets no
        /// OnLevelWasLoaded, as in Unity.
        /// </summary>
        public static void Boot(Action makePrefabs, Action<int> builder)
        {
            loading = true;
            makePrefabs();
            loading = false;
            buildLevel = builder;
            Load(0, false);
        }

        /// <summary>Makes a hierarchy an asset: it never wakes or updates and Find doesn't see it.</summary>
        public static GameObject Prefab(GameObject root, string resourceName = null)
        {
            foreach (GameObject g in Subtree(root))
            {
                g.asset = true;
                objects.Remove(g);
            }
            if (resourceName != null) resources[resourceName] = root;
            return root;
        }

        /// <summary>Queues a tap on the OnGUI button with this text for the next frame.</summary>
        public static void Tap(string text)
        {
            taps.Add(text);
        }

        public static void Run(float seconds, float step = 1 / 60f)
        {
            for (float t = 0; t < seconds - step / 2; t += step) Frame(step);
        }

        public static void Frame(float step)
        {
            Time.deltaTime = step * Time.timeScale;
            Time.time += Time.deltaTime;
            frameCount++;
            GL.lines.Clear();
            foreach (Behaviour b in Live())
            {
                if (!b.started && Alive(b))
                {
                    b.started = true;
                    Call(b, "Start");
                }
            }
            Send("Update");
            foreach (MonoBehaviour m in LiveObjects().SelectMany(g => g.components).OfType<MonoBehaviour>().ToList())
            {
                if (m.routines == null) continue;
                foreach (Routine r in m.routines.ToList())
                {
                    if (m.routines.Contains(r) && frameCount >= r.frame && Time.time >= r.time) Advance(m, r);
                }
            }
            Send("LateUpdate");
            foreach (Behaviour b in Live())
            {
                Camera cam = b.GetComponent<Camera>();
                if (cam && cam.enabled && Alive(b)) Call(b, "OnPostRender");
            }
            gui.Clear();
            tapsNow = taps;
            taps = new List<string>();
            // OnGUI runs once per frame here, whereas Unity calls it for each GUI event in a
            // frame, at least once for layout and once for repaint.
            Send("OnGUI");
            while (destroyQueue.Count > 0)
            {
                List<Object> dead = destroyQueue.ToList();
                destroyQueue.Clear();
                dead.ForEach(Kill);
            }
            if (pendingLevel >= 0)
            {
                int next = pendingLevel;
                pendingLevel = -1;
                Load(next, true);
            }
        }

        /// <summary>Calls a message on every live, enabled behaviour, as Photon's callbacks go.</summary>
        public static void Send(string method, params object[] args)
        {
            foreach (Behaviour b in Live())
            {
                if (Alive(b)) Call(b, method, args);
            }
        }

        internal static bool Tapped(string text)
        {
            return tapsNow.Remove(text);
        }

        internal static IEnumerable<GameObject> LiveObjects()
        {
            return objects.Where(g => !g.destroyed && g.activeInHierarchy).ToList();
        }

        private static List<Behaviour> Live()
        {
            return LiveObjects().SelectMany(g => g.components).OfType<Behaviour>().Where(b => b.enabled).ToList();
        }

        private static bool Alive(Behaviour b)
        {
            return !b.destroyed && b.enabled && b.go.activeInHierarchy;
        }

        internal static List<GameObject> Subtree(GameObject root)
        {
            List<GameObject> all = new List<GameObject> { root };
            for (int i = 0; i < all.Count; i++) all.AddRange(all[i].transform.children.Select(c => c.gameObject));
            return all;
        }

        /// <summary>Awake (once) and OnEnable for behaviours of live objects that are switched on.</summary>
        internal static void Wake(List<GameObject> gos, Component only = null)
        {
            foreach (GameObject g in gos)
            {
                if (loading || g.asset || g.destroyed || !g.activeInHierarchy) continue;
                foreach (Behaviour b in g.components.OfType<Behaviour>().ToList())
                {
                    if (only != null && b != only) continue;
                    if (!b.awoken)
                    {
                        b.awoken = true;
                        Call(b, "Awake");
                    }
                    if (b.enabled) Call(b, "OnEnable");
                }
            }
        }

        internal static void StopRoutines(GameObject g)
        {
            foreach (MonoBehaviour m in g.components.OfType<MonoBehaviour>()) m.routines?.Clear();
        }

        internal static void Advance(MonoBehaviour m, Routine r)
        {
            bool more;
            try
            {
                more = r.body.MoveNext();
            }
            catch (Exception e)
            {
                LogException(e);
                more = false;
            }
            if (!more)
            {
                m.routines?.Remove(r);
                return;
            }
            r.frame = frameCount + 1;
            // Any yielded value other than WaitForSeconds, a nested coroutine included, waits just
            // one frame here; Unity waits for a nested coroutine to finish.
            r.time = r.body.Current is WaitForSeconds w ? Time.time + w.seconds : 0;
        }

        /// <summary>Calls a message by name, private ones too, as Unity does.</summary>
        internal static void Call(Component c, string name, params object[] args)
        {
            MethodInfo mi;
            if (!methods.TryGetValue((c.GetType(), name), out mi))
            {
                for (Type t = c.GetType(); t != null && mi == null; t = t.BaseType)
                {
                    mi = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name);
                }
                methods[(c.GetType(), name)] = mi;
            }
            if (mi == null) return;
            try
            {
                mi.Invoke(c, mi.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException);
            }
        }

        private static void LogException(Exception e)
        {
            Debug.Log("Exception: " + e.GetType().Name + ": " + e.Message + " " + e.StackTrace?.Split('\n')[0].Trim());
        }

        private static void Kill(Object o)
        {
            // Destroying calls no OnDisable or OnDestroy here, whereas Unity calls both on the
            // destroyed behaviours.
            if (o.destroyed) return;
            if (o is GameObject g)
            {
                foreach (GameObject x in Subtree(g))
                {
                    x.destroyed = true;
                    x.components.ForEach(c => c.destroyed = true);
                    StopRoutines(x);
                    objects.Remove(x);
                }
                g.transform.SetParent(null);
            }
            else
            {
                o.destroyed = true;
                (o as Component)?.go.components.Remove((Component)o);
            }
        }

        private static void Load(int index, bool message)
        {
            foreach (GameObject g in objects.ToList())
            {
                Transform root = g.transform;
                while (root.parent != null) root = root.parent;
                if (!root.gameObject.kept) Kill(g);
            }
            level = index;
            int first = objects.Count;
            loading = true;
            buildLevel(index);
            loading = false;
            Wake(objects.Skip(first).ToList());
            if (message) Send("OnLevelWasLoaded", index);
        }

        /// <summary>
        /// Copies a hierarchy with its components' fields; references into the original hierarchy
        /// point at their copies.
        /// </summary>
        internal static T Clone<T>(T original) where T : Object
        {
            GameObject root = original as GameObject ?? ((Component)(Object)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<GameObject> gos = Subtree(root);
            foreach (GameObject g in gos)
            {
                map[g] = (Object)RuntimeHelpers.GetUninitializedObject(typeof(GameObject));
                foreach (Component c in g.components) map[c] = (Object)RuntimeHelpers.GetUninitializedObject(c.GetType());
            }
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                for (Type t = pair.Key.GetType(); t != null; t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        // Private fields are copied too, since only NonSerialized ones are
                        // skipped, and no initializer runs; Unity's Instantiate copies only
                        // serialized fields and gives the rest their initial values.
                        if ((f.Attributes & FieldAttributes.NotSerialized) == 0) f.SetValue(pair.Value, Copy(f.GetValue(pair.Key), map));
                    }
                }
            }
            GameObject copy = (GameObject)map[root];
            copy.name = root.name + "(Clone)";
            copy.transform.parentTf = null;
            List<GameObject> copies = gos.Select(g => (GameObject)map[g]).ToList();
            objects.AddRange(copies);
            Wake(copies);
            return (T)map[original];
        }

        private static object Copy(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case Array a:
                    Array b = (Array)a.Clone();
                    for (int i = 0; i < a.Length; i++) b.SetValue(Copy(a.GetValue(i), map), i);
                    return b;
                case IList list when value.GetType().IsGenericType:
                    IList l = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object x in list) l.Add(Copy(x, map));
                    return l;
                case ICloneable c when !(value is string):
                    return c.Clone();
                default:
                    return value;
            }
        }
    }
}
