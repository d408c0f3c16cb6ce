// Stand-in for the Unity engine (UnityEngine and UnityEngine.UI), which can't be had here: a small engine
// in one process with the objects, components, prefabs, frame, time, input and UI pieces that the
// chat's scripts call. Engine plays the engine's own part for the start and the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }

        // A destroyed object compares equal to null, as in the engine.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        public override string ToString() => name;

        // Makes a new scene object named "<prefab>(Clone)" and builds it by the prefab's recipe.
        public static GameObject Instantiate(GameObject original, Transform parent = null)
        {
            var copy = new GameObject(original.name + "(Clone)");
            if (parent != null)
            {
                copy.transform.SetParent(parent);
            }
            // This runs the prefab's recipe on an empty object instead of copying the original's
            // components and children, as Unity does.
            original.recipe?.Invoke(copy);
            return copy;
        }

        /// <summary>
        /// Position and rotation are ignored here; Unity places the copy there.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) => Instantiate(original);

        public static void Destroy(Object o) => Engine.Destroy(o);

        /// <summary>
        /// This does nothing here; Unity moves the object to a scene kept across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object o) { }

        public static T[] FindObjectsOfType<T>() => Engine.Scene().SelectMany(g => g.components).OfType<T>().ToArray();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Action<GameObject> recipe;
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            if (inScene)
            {
                Engine.roots.Add(transform);
            }
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            // Awake runs even when the object is inactive; Unity defers Awake until the object is
            // first active.
            Engine.Send(component, "Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => Engine.Tree(transform).SelectMany(g => g.components).OfType<T>().ToArray();

        /// <summary>
        /// This only sets the flag, and no OnEnable or OnDisable is called, unlike Unity.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public static GameObject Find(string name) => Engine.Scene().FirstOrDefault(g => g.name == name);
    }

    public class Component : Object
    {
        internal bool started;
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        public override string ToString() => $"{name} ({GetType().Name})";
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 position;
        public Quaternion rotation;
        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent)
        {
            (parent?.children ?? Engine.roots).Remove(this);
            parent = newParent;
            (parent?.children ?? Engine.roots).Add(this);
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform { }

    public struct Vector3 { }

    public struct Quaternion { }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        /// <summary>
        /// Parameters need no declaring here, and an unset name reads false; Unity's Animator warns
        /// about a parameter its controller lacks.
        /// </summary>
        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out bool value) && value;
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        /// <summary>
        /// This finds only prefabs registered through Engine.Prefab; Unity loads assets from
        /// Resources folders.
        /// </summary>
        public static Object Load(string path) => prefabs.TryGetValue(path, out var prefab) ? prefab : null;
    }

    /// <summary>
    /// The engine's own part, for the start and the tests: prefabs, frames, keys and a fresh scene.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<Transform> roots = new List<Transform>();
        static readonly List<Object> toDestroy = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        static bool inFrame;

        public static void Reset()
        {
            roots.Clear();
            toDestroy.Clear();
            Resources.prefabs.Clear();
            pressed.Clear();
            Input.down.Clear();
            clock.Restart();
            Time.time = 0;
            Time.frameCount = 0;
        }

        /// <summary>
        /// A prefab outside the scene, registered for Resources.Load; recipe builds each instance.
        /// </summary>
        public static GameObject Prefab(string name, Action<GameObject> recipe)
        {
            var prefab = new GameObject(name, false) { recipe = recipe };
            Resources.prefabs[name] = prefab;
            return prefab;
        }

        /// <summary>
        /// Holds these keys down together for the next frame.
        /// </summary>
        public static void Press(params KeyCode[] keys) => pressed.UnionWith(keys);

        public static void Frame()
        {
            Time.time = (float)clock.Elapsed.TotalSeconds;
            Time.frameCount++;
            Input.down = pressed;
            pressed = new HashSet<KeyCode>();
            inFrame = true;
            var behaviours = Scene().SelectMany(g => g.components).OfType<MonoBehaviour>().ToList();
            foreach (var b in behaviours.Where(b => !b.started && Live(b)))
            {
                b.started = true;
                Send(b, "Start");
            }
            foreach (var name in new[] { "Update", "LateUpdate" })
            {
                foreach (var b in behaviours.Where(Live))
                {
                    Send(b, name);
                }
            }
            inFrame = false;
            Input.down = new HashSet<KeyCode>();
            DestroyPending();
        }

        static bool Live(Component c) => !c.destroyed && c.gameObject.activeInHierarchy;

        internal static IEnumerable<GameObject> Scene() => roots.ToList().SelectMany(Tree);

        // Active objects, depth first from t.
        internal static IEnumerable<GameObject> Tree(Transform t)
        {
            if (!t.gameObject.activeSelf)
            {
                yield break;
            }
            yield return t.gameObject;
            foreach (var child in t.children.ToList())
            {
                foreach (var g in Tree(child))
                {
                    yield return g;
                }
            }
        }

        internal static void Send(Component c, string name)
        {
            var type = c.GetType();
            if (!methods.TryGetValue((type, name), out var method))
            {
                method = methods[(type, name)] = type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            }
            try
            {
                method?.Invoke(c, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        // Destroy takes effect at the end of the frame; between frames, at once.
        internal static void Destroy(Object o)
        {
            toDestroy.Add(o);
            if (!inFrame)
            {
                DestroyPending();
            }
        }

        static void DestroyPending()
        {
            foreach (var o in toDestroy.ToList())
            {
                Kill(o);
            }
            toDestroy.Clear();
        }

        static void Kill(Object o)
        {
            if (o.destroyed)
            {
                return;
            }
            o.destroyed = true;
            if (o is Component c)
            {
                c.gameObject.components.Remove(c);
                return;
            }
            var g = (GameObject)o;
            (g.transform.parent?.children ?? roots).Remove(g.transform);
            foreach (var component in g.components)
            {
                component.destroyed = true;
            }
            foreach (var child in g.transform.children.ToList())
            {
                Kill(child.gameObject);
            }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        /// <summary>
        /// This is the same as time here; in Unity, fixedTime advances in fixed-timestep steps.
        /// </summary>
        public static float fixedTime => time;
        public static int frameCount { get; internal set; }
    }

    public enum KeyCode { Return, LeftShift, D, M, O }

    public static class Input
    {
        internal static HashSet<KeyCode> down = new HashSet<KeyCode>();
        /// <summary>
        /// Keys stay down for one frame only, so GetKey matches GetKeyDown here; in Unity, GetKey
        /// stays true for every frame the key is held.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKey(KeyCode key) => down.Contains(key);
    }

    public static class Random
    {
        public static int Range(int min, int max) => System.Random.Shared.Next(min, max);

        // Both ends included.
        public static float Range(float min, float max) => min + (max - min) * (System.Random.Shared.Next(0x1000001) / (float)0x1000000);
    }

    public static class Mathf
    {
        public static int Max(int a, int b) => Math.Max(a, b);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Ceil(float f) => MathF.Ceiling(f);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color black => new Color(0, 0, 0);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f);
        public static Color yellow => new Color(1, 0.92f, 0.016f);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine("ERROR: " + message);
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class SerializeField : Attribute { }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }
}

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        /// <summary>
        /// This has only the interactable flag; Unity's Button also has an onClick event, which
        /// this stub lacks.
        /// </summary>
        public bool interactable = true;
    }

    public class Image : MonoBehaviour
    {
        public Color color;
    }

    public static class LayoutRebuilder
    {
        // No layout engine here: nothing to rebuild.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
