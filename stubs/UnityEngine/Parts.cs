// Stand-in for the Unity engine's services (UnityEngine), not the engine itself: time, screen,
// touches, prefs, level loading, box physics, camera projection, NavMeshAgent, animation and
// audio bookkeeping, and GL / GUI calls kept for the host to read. Nothing is rendered or heard.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Static fields that the host sets or reads each frame stand in for engine state; scene
    /// queries go through Host (live objects, registered prefabs, queued taps), and drawing, GUI
    /// and sound calls record into lists such as GL.lines, Host.gui and AudioSource.played.
    /// </summary>
    public static class Time
    {
        public static float deltaTime;
        public static float timeScale = 1;
        /// <summary>Scaled time since the host started.</summary>
        public static float time;
    }

    public static class Screen
    {
        private static int screenWidth = 1280;

        /// <summary>As in Unity, it may not be read from a component's constructor or field initializer.</summary>
        public static int width
        {
            get
            {
                if (Host.constructing) throw new InvalidOperationException("get_width is not allowed to be called from a MonoBehaviour constructor (or instance field initializer), call it in Awake or Start instead.");
                return screenWidth;
            }
            set { screenWidth = value; }
        }
        /// <summary>
        /// Unlike width, height is a plain field, so reading it from a component constructor is not
        /// refused here, while Unity refuses both.
        /// </summary>
        public static int height = 720;
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
    }

    public static class Input
    {
        /// <summary>Set by the host for each frame.</summary>
        public static Touch[] touches = new Touch[0];
    }

    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>Loads the level at the end of the frame.</summary>
        public static void LoadLevel(int index)
        {
            Host.pendingLevel = index;
        }
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, object> prefs = new Dictionary<string, object>();

        public static bool HasKey(string key) { return prefs.ContainsKey(key); }
        public static void DeleteKey(string key) { prefs.Remove(key); }
        public static int GetInt(string key) { return prefs.TryGetValue(key, out object v) && v is int i ? i : 0; }
        public static float GetFloat(string key) { return prefs.TryGetValue(key, out object v) && v is float f ? f : 0; }
        public static string GetString(string key) { return prefs.TryGetValue(key, out object v) && v is string s ? s : ""; }
        public static void SetInt(string key, int value) { prefs[key] = value; }
        public static void SetFloat(string key, float value) { prefs[key] = value; }
        public static void SetString(string key, string value) { prefs[key] = value; }

        /// <summary>The host keeps the prefs in a file between runs, as Unity keeps them on disk.</summary>
        public static void Load(string file)
        {
            prefs.Clear();
            if (!File.Exists(file)) return;
            foreach (string[] p in File.ReadAllLines(file).Select(l => l.Split('\t', 3)))
            {
                prefs[p[1]] = p[0] == "i" ? int.Parse(p[2]) : p[0] == "f" ? float.Parse(p[2], CultureInfo.InvariantCulture) : (object)p[2];
            }
        }

        public static void Save(string file)
        {
            File.WriteAllLines(file, prefs.Select(p => (p.Value is int ? "i" : p.Value is float ? "f" : "s") + "\t" + p.Key + "\t" + Convert.ToString(p.Value, CultureInfo.InvariantCulture)));
        }
    }

    public static class QualitySettings
    {
        private static int level;

        public static void SetQualityLevel(int index) { level = index; }
        public static int GetQualityLevel() { return level; }
    }

    public static class Resources
    {
        /// <summary>
        /// Empty body: nothing is released, whereas Unity unloads assets no longer referenced and
        /// returns an operation to wait on.
        /// </summary>
        public static void UnloadUnusedAssets() { }

        /// <summary>A prefab the host registered under this name.</summary>
        public static Object Load(string path)
        {
            return Host.resources.TryGetValue(path, out GameObject go) ? go : null;
        }
    }

    public static class AudioListener
    {
        public static float volume = 1;
    }

    public static class Debug
    {
        /// <summary>Printed by the host.</summary>
        public static List<string> log = new List<string>();

        public static void Log(object message) { log.Add(message?.ToString()); }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }

    public class Texture2D : Object
    {
        /// <summary>
        /// Width and height are ignored and no pixels are stored, unlike Unity.
        /// </summary>
        public Texture2D(int width, int height) { }
    }

    public class Material : Object
    {
        public bool SetPass(int pass) { return true; }
    }

    public class Renderer : Component
    {
        public Material material;
    }

    public class LightmapData
    {
        public Texture2D lightmapFar;
    }

    public static class LightmapSettings
    {
        public static LightmapData[] lightmaps = new LightmapData[0];
    }

    public static class GL
    {
        public const int LINES = 1;
        /// <summary>The lines drawn in this frame, in screen pixels.</summary>
        public static List<(Vector3 start, Vector3 end, Color color)> lines = new List<(Vector3, Vector3, Color)>();
        private static List<Vector3> vertices = new List<Vector3>();
        private static Color color = UnityEngine.Color.white;

        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadOrtho() { }
        public static void LoadPixelMatrix() { }
        /// <summary>
        /// The mode is ignored: End turns each pair of vertices into a line whatever mode was
        /// begun, and the matrix calls above change nothing, so coordinates are kept as passed.
        /// </summary>
        public static void Begin(int mode) { vertices.Clear(); }
        public static void Color(Color c) { color = c; }
        public static void Vertex3(float x, float y, float z) { vertices.Add(new Vector3(x, y, z)); }

        public static void End()
        {
            for (int i = 0; i + 1 < vertices.Count; i += 2) lines.Add((vertices[i], vertices[i + 1], color));
        }
    }

    public enum TextAnchor { UpperLeft, MiddleCenter }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public int fontSize;
        public float fixedHeight;
    }

    public class GUISkin : Object
    {
        public GUIStyle label = new GUIStyle();
        public GUIStyle button = new GUIStyle();
    }

    public static class GUI
    {
        public static GUISkin skin = new GUISkin();

        public static void Label(Rect position, string text)
        {
            Host.gui.Add("label: " + text);
        }

        /// <summary>True in the frame after the host queued a tap on this text.</summary>
        public static bool Button(Rect position, string text)
        {
            Host.gui.Add("button: " + text);
            return Host.Tapped(text);
        }
    }

    public static class GUILayout
    {
        public static void BeginArea(Rect area) { }
        public static void EndArea() { }
        public static void Space(float pixels) { }

        public static bool Button(string text)
        {
            return GUI.Button(default, text);
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
    }

    /// <summary>An axis-aligned box around the object's position; its rotation is not applied.</summary>
    public class BoxCollider : Component
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal bool Hit(Vector3 origin, Vector3 dir, out float distance)
        {
            Vector3 c = transform.position + center;
            float near = 0, far = float.MaxValue;
            distance = 0;
            for (int i = 0; i < 3; i++)
            {
                float lo = c[i] - size[i] / 2, hi = c[i] + size[i] / 2;
                if (Math.Abs(dir[i]) < 1e-8f)
                {
                    if (origin[i] < lo || origin[i] > hi) return false;
                    continue;
                }
                float t1 = (lo - origin[i]) / dir[i], t2 = (hi - origin[i]) / dir[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
                if (near > far) return false;
            }
            // A ray that starts inside a box doesn't hit it, as in Unity.
            distance = near;
            return near > 0;
        }
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask)
        {
            hit = default;
            Vector3 dir = direction.normalized;
            hit.distance = float.MaxValue;
            // Only the BoxCollider that GetComponent returns on each live object in the mask is
            // tested, whereas Unity tests colliders of every shape.
            foreach (BoxCollider box in Host.LiveObjects().Where(g => (layerMask & (1 << g.layer)) != 0).Select(g => g.GetComponent<BoxCollider>()).Where(b => b))
            {
                if (box.Hit(origin, dir, out float d) && d <= maxDistance && d < hit.distance)
                {
                    hit.distance = d;
                    hit.point = origin + dir * d;
                }
            }
            return hit.distance != float.MaxValue;
        }

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hit, int layerMask)
        {
            return Raycast(start, end - start, out hit, Vector3.Distance(start, end), layerMask);
        }

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask)
        {
            return Linecast(start, end, out RaycastHit hit, layerMask);
        }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60;

        /// <summary>The enabled camera on a live object tagged MainCamera.</summary>
        public static Camera main
        {
            get { return GameObject.FindGameObjectsWithTag("MainCamera").Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c && c.enabled); }
        }

        /// <summary>Perspective from the camera's pose; z is the depth, negative behind.</summary>
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float f = Screen.height / 2f / (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            return new Vector3(Screen.width / 2f + l.x / l.z * f, Screen.height / 2f + l.y / l.z * f, l.z);
        }
    }

    /// <summary>Moves its object straight toward the destination at speed; no navigation mesh.</summary>
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public Vector3 velocity;
        private Vector3 destination;
        private bool hasPath;

        /// <summary>A new destination's path is found in the agent's next update.</summary>
        private bool pathPending;

        /// <summary>Unknown (infinity) while the first path is pending.</summary>
        public float remainingDistance { get { return hasPath ? Vector3.Distance(transform.position, destination) : pathPending ? float.PositiveInfinity : 0; } }

        public bool SetDestination(Vector3 target)
        {
            destination = target;
            pathPending = true;
            return true;
        }

        private void Update()
        {
            hasPath |= pathPending;
            pathPending = false;
            Vector3 to = destination - transform.position;
            velocity = Vector3.zero;
            if (!hasPath || to.magnitude < 1e-4f) return;
            velocity = to.normalized * speed;
            transform.position = to.magnitude <= speed * Time.deltaTime ? destination : transform.position + velocity * Time.deltaTime;
            // The object jumps to face its travel direction and moves at full speed at once,
            // whereas Unity's agent accelerates, turns at its angular speed and stops at its
            // stopping distance.
            transform.rotation = Quaternion.LookRotation(new Vector3(to.x, 0, to.z));
        }
    }

    public class AnimationClip : Object
    {
        public float length;
    }

    public class AnimationState : ICloneable
    {
        public string name;
        public float length;
        public float speed = 1;

        public object Clone() { return MemberwiseClone(); }
    }

    /// <summary>Keeps which clip plays and until when: its length over its speed, in scaled time.</summary>
    public class Animation : Behaviour
    {
        private List<AnimationState> states = new List<AnimationState>();
        private string playing;
        private float end;

        public AnimationState this[string name] { get { return states.Find(s => s.name == name); } }

        public void AddClip(AnimationClip clip, string newName)
        {
            states.Add(new AnimationState { name = newName, length = clip.length });
        }

        public bool Play(string name)
        {
            AnimationState s = this[name];
            if (s == null) return false;
            playing = name;
            end = Time.time + s.length / s.speed;
            return true;
        }

        public void CrossFade(string name, float fadeLength)
        {
            // The fade length is ignored and the clip switches at once, whereas Unity blends the
            // two clips over fadeLength.
            Play(name);
        }

        public bool IsPlaying(string name)
        {
            return playing == name && Time.time < end;
        }
    }

    public class AudioClip : Object
    {
        public float length;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float pitch = 1;
        /// <summary>
        /// This stays true until Stop is called, even after the clip's length has passed, whereas
        /// Unity clears it when a non-looping clip ends.
        /// </summary>
        public bool isPlaying;
        /// <summary>Every clip played, in order.</summary>
        public List<AudioClip> played = new List<AudioClip>();

        public void PlayOneShot(AudioClip clip, float volumeScale) { played.Add(clip); }
        public void Play() { isPlaying = true; played.Add(clip); }
        public void Stop() { isPlaying = false; }
    }

    public static class RectTransformUtility
    {
        /// <summary>For an overlay canvas (no camera): the screen point relative to the rect.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Quaternion.Inverse(rect.rotation) * ((Vector3)screenPoint - rect.position);
            return true;
        }
    }

    public class Canvas : Behaviour
    {
        internal override bool IsUI { get { return true; } }
    }
}
