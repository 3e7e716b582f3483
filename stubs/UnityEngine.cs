// Stand-in for the Unity engine, not the engine itself: the parts of it that the game's scripts
// call, written for this project so that they build and play here. Engine is the host's side: it
// loads the scene and plays its frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0f, 0f);
        public float magnitude => MathF.Sqrt(x * x + y * y);
        public Vector2 normalized => magnitude > 0f ? this / magnitude : zero;

        public static float Dot(Vector2 a, Vector2 b) => a.x * b.x + a.y * b.y;
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public override string ToString() => $"({x:F2}, {y:F2})";
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);

        public static Vector3 Cross(Vector3 a, Vector3 b) =>
            new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    /// <summary>
    /// A turn about z alone, in degrees, as the game is 2D.
    /// </summary>
    public struct Quaternion
    {
        internal float angle;

        public static Quaternion identity => new Quaternion();
        public Vector3 eulerAngles => new Vector3(0f, 0f, (angle % 360f + 360f) % 360f);

        public static Quaternion FromToRotation(Vector3 from, Vector3 to) =>
            new Quaternion { angle = (MathF.Atan2(to.y, to.x) - MathF.Atan2(from.y, from.x)) * Mathf.Rad2Deg };

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            float sin = MathF.Sin(q.angle * MathF.PI / 180f), cos = MathF.Cos(q.angle * MathF.PI / 180f);
            return new Vector3(v.x * cos - v.y * sin, v.x * sin + v.y * cos, v.z);
        }
    }

    public static class Mathf
    {
        public const float Rad2Deg = 180f / MathF.PI;
        public static float Abs(float f) => MathF.Abs(f);
        public static float Atan2(float y, float x) => MathF.Atan2(y, x);
    }

    /// <summary>
    /// Repeatable: Engine.Reset seeds it anew.
    /// </summary>
    public static class Random
    {
        internal static System.Random random = new System.Random(1);
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class Time
    {
        /// <summary>
        /// Every frame lasts 0.02 s here, as the host plays one fixed step a frame; in Unity
        /// deltaTime inside Update follows the real frame time.
        /// </summary>
        public static float deltaTime => 0.02f;
        public static float timeSinceLevelLoad { get; internal set; }
    }

    public static class Input
    {
        /// <summary>
        /// Set by the host: whether the mouse button is held now; read at the start of each frame.
        /// </summary>
        public static bool pressed;
        static bool held, down, up;

        internal static void Read()
        {
            down = pressed && !held;
            up = !pressed && held;
            held = pressed;
        }

        /// <summary>
        /// The button number is ignored; each button reads as the one pressed flag, where Unity
        /// tells the buttons apart.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => down;
        public static bool GetMouseButton(int button) => held;
        public static bool GetMouseButtonUp(int button) => up;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;
    }

    /// <summary>
    /// Kept in a small file, a key and its value a line: PLAYERPREFS_FILE names it, else
    /// playerprefs.txt in the working folder.
    /// </summary>
    public static class PlayerPrefs
    {
        static string path => Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? "playerprefs.txt";

        static Dictionary<string, string> Read() => File.Exists(path)
            ? File.ReadAllLines(path).Select(line => line.Split('\t', 2)).ToDictionary(pair => pair[0], pair => pair[1])
            : new Dictionary<string, string>();

        static void Write(string key, string value)
        {
            var prefs = Read();
            prefs[key] = value;
            File.WriteAllLines(path, prefs.Select(pair => pair.Key + "\t" + pair.Value));
        }

        public static string GetString(string key, string defaultValue) =>
            Read().TryGetValue(key, out var value) ? value : defaultValue;
        public static void SetString(string key, string value) => Write(key, value);
        public static int GetInt(string key, int defaultValue) =>
            int.TryParse(GetString(key, null), out var value) ? value : defaultValue;
        public static void SetInt(string key, int value) => Write(key, value.ToString());
    }

    /// <summary>
    /// No == operator of Unity's kind: a destroyed object still compares unequal to null here.
    /// </summary>
    public class Object
    {
        public string name;

        /// <summary>
        /// Copies the object with its components, field for field, into the scene.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copy = new GameObject(original.name + "(Clone)") { tag = original.tag };
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            // Child objects are not copied, unlike Unity, which copies the whole hierarchy under
            // the original.
            foreach (var component in original.components.Where(c => !(c is Transform)))
            {
                var clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            copy.SetActive(original.activeSelf);
            return copy;
        }

        /// <summary>
        /// Takes a GameObject out at once, where Unity waits for the end of the frame; given a
        /// component, nothing is removed, unlike Unity; children stay in the scene after their
        /// parent goes.
        /// </summary>
        public static void Destroy(Object obj)
        {
            Engine.objects.Remove(obj as GameObject);
            Engine.coroutines.RemoveAll(c => c.owner.gameObject == obj);
        }
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public readonly Transform transform;
        internal readonly List<Component> components = new List<Component>();
        bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// No OnEnable or OnDisable is sent, as Unity would; only Awake, through Wake, for scripts
        /// not yet awoken.
        /// </summary>
        public void SetActive(bool value)
        {
            active = value;
            Engine.Wake(this);
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public void StartCoroutine(string methodName, object value = null)
        {
            var routine = (IEnumerator)Engine.Call(this, methodName, value == null ? null : new[] { value });
            var coroutine = new Engine.Coroutine { owner = this, name = methodName, routine = routine };
            Engine.coroutines.Add(coroutine);
            Engine.Advance(coroutine);
        }

        public void StopCoroutine(string methodName) =>
            Engine.coroutines.RemoveAll(c => c.owner == this && c.name == methodName);
    }

    /// <summary>
    /// A child follows its parent's place and turn.
    /// </summary>
    public class Transform : Component
    {
        /// <summary>
        /// Setting parent keeps localPosition, so the world position moves, whereas Unity's parent
        /// setter keeps the world position.
        /// </summary>
        public Transform parent;
        public Vector3 localPosition;
        float localAngle;

        Quaternion parentRotation => parent == null ? Quaternion.identity : parent.rotation;

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : new Quaternion { angle = -parent.rotation.angle } * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => new Quaternion { angle = parentRotation.angle + localAngle };
            set => localAngle = value.angle - parentRotation.angle;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = new Quaternion { angle = value.z };
        }

        public Vector3 up => rotation * Vector3.up;
    }

    public class Camera : Behaviour
    {
        public static Camera main => Engine.objects.FirstOrDefault(o => o.tag == "MainCamera")?.GetComponent<Camera>();
    }

    public class Sprite : Object { }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
    }

    public class TrailRenderer : Component
    {
        public bool enabled;
    }

    public class Material : Object
    {
        public Vector2 mainTextureOffset;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class WaitForEndOfFrame { }

    /// <summary>
    /// The host's side: the scene's objects in the order they were made, and its frames of 0.02 s.
    /// </summary>
    public static class Engine
    {
        public static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static bool loaded;
        static int frame;

        internal class Coroutine
        {
            public MonoBehaviour owner;
            public string name;
            public IEnumerator routine;
            public float resumeAt;
            public int frame;
        }

        /// <summary>
        /// Empties the scene for a new one to be built.
        /// </summary>
        public static void Reset()
        {
            objects.Clear();
            coroutines.Clear();
            Physics2D.touching.Clear();
            loaded = false;
            Time.timeSinceLevelLoad = 0f;
            Random.random = new System.Random(1);
            Input.pressed = false;
            Input.Read();
        }

        /// <summary>
        /// Takes an object out of the scene, to be a prefab: never updated or hit, only copied.
        /// </summary>
        public static void Prefab(GameObject go) => objects.Remove(go);

        public static void Load()
        {
            loaded = true;
            foreach (var go in objects.ToList())
            {
                Wake(go);
            }
        }

        internal static void Wake(GameObject go)
        {
            if (!loaded || !objects.Contains(go) || !go.activeInHierarchy)
            {
                return;
            }
            foreach (var script in go.components.OfType<MonoBehaviour>().Where(s => !s.awoken).ToList())
            {
                script.awoken = true;
                Call(script, "Awake");
            }
        }

        internal static IEnumerable<T> Live<T>() where T : Component =>
            objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>())
                .Where(c => !(c is Behaviour b) || b.enabled).ToList();

        /// <summary>
        /// Exactly one FixedUpdate runs for each Update here; Unity may run none or several per
        /// frame.
        /// </summary>
        public static void Frame()
        {
            Input.Read();
            foreach (var script in Live<MonoBehaviour>().Where(s => !s.started))
            {
                script.started = true;
                Call(script, "Start");
            }
            foreach (var script in Live<MonoBehaviour>().Where(s => s.started))
            {
                Call(script, "FixedUpdate");
            }
            Physics2D.Step();
            foreach (var script in Live<MonoBehaviour>().Where(s => s.started))
            {
                Call(script, "Update");
            }
            // yield null waits for a later frame; the others resume here once their time has come.
            foreach (var coroutine in coroutines.ToList())
            {
                // Coroutines go on even when their object is inactive, while Unity stops them when
                // the object is deactivated.
                if (coroutines.Contains(coroutine) && Time.timeSinceLevelLoad >= coroutine.resumeAt
                    && (coroutine.routine.Current != null || coroutine.frame < frame))
                {
                    Advance(coroutine);
                }
            }
            frame++;
            Time.timeSinceLevelLoad += Time.deltaTime;
        }

        internal static void Advance(Coroutine coroutine)
        {
            if (!coroutine.routine.MoveNext())
            {
                coroutines.Remove(coroutine);
                return;
            }
            coroutine.frame = frame;
            coroutine.resumeAt = Time.timeSinceLevelLoad + (coroutine.routine.Current is WaitForSeconds wait ? wait.seconds : 0f);
        }

        /// <summary>
        /// Calls a script's method by name, private ones too, when it has one.
        /// </summary>
        internal static object Call(MonoBehaviour script, string methodName, object[] args = null) =>
            script.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(script, args);
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text;
    }

    public class Image : Component
    {
        public float fillAmount;
    }
}

namespace TMPro
{
    public class TextMeshPro : UnityEngine.Component
    {
        public string text;
    }
}

namespace UnityEngine.SceneManagement
{
    public class SceneManager { }
}
