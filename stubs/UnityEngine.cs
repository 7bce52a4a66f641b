// Stand-in for the Unity engine (UnityEngine), which no registry serves: only the members that the
// mod calls, plus Engine, a small fixed-step loop that sends the engine's messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity, this Object does not overload ==, so a destroyed object still compares unequal
    /// to null.
    /// </summary>
    public class Object
    {
        public virtual string name { get; set; }
        internal bool destroyed;

        public override string ToString() => name + " (" + GetType().FullName + ")";

        /// <summary>
        /// Destroy acts at once in this stub, while Unity defers destruction until after the
        /// current frame's update loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is Component component)
            {
                component.gameObject.components.Remove(component);
                component.destroyed = true;
                return;
            }
            var gameObject = (GameObject)obj;
            foreach (Transform child in gameObject.transform.children.ToArray())
                Destroy(child.gameObject);
            gameObject.transform.SetParent(null);
            foreach (Component c in gameObject.components)
                c.destroyed = true;
            gameObject.destroyed = true;
            Engine.objects.Remove(gameObject);
        }

        public static T[] FindObjectsOfType<T>() where T : Object =>
            Engine.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToArray();

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelf = true;
        public Transform transform { get; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        internal bool activeInHierarchy =>
            activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component
        {
            // Unity sends Awake when a component is added to an active object; this stub sends
            // none.
            T component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public void SetActive(bool value) => activeSelf = value;

        public static GameObject Find(string name) =>
            Engine.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponents<T>() => gameObject.components.OfType<T>().ToArray();

        /// <summary>
        /// This stub also collects components under inactive children, which Unity's parameterless
        /// overload skips.
        /// </summary>
        public T[] GetComponentsInChildren<T>() =>
            GetComponents<T>().Concat(transform.children.SelectMany(c => c.GetComponentsInChildren<T>())).ToArray();
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        public void StartCoroutine(string methodName)
        {
            var routine = (IEnumerator)Engine.Send(this, methodName);
            if (routine.MoveNext())
                Engine.coroutines.Add((this, methodName, routine));
        }

        public void StopCoroutine(string methodName) =>
            Engine.coroutines.RemoveAll(c => c.Item1 == this && c.Item2 == methodName);
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        /// <summary>
        /// Position is stored per transform here, so moving a parent leaves its children where they
        /// were, unlike Unity.
        /// </summary>
        public Vector3 position { get; set; }
        public Vector3 localEulerAngles { get; set; }

        public Vector3 forward
        {
            get
            {
                float x = localEulerAngles.x * Mathf.Deg2Rad, y = localEulerAngles.y * Mathf.Deg2Rad;
                return new Vector3((float)(Math.Sin(y) * Math.Cos(x)), (float)-Math.Sin(x), (float)(Math.Cos(y) * Math.Cos(x)));
            }
        }

        public Transform root => parent == null ? this : parent.root;

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public enum ForceMode
    {
        VelocityChange
    }

    /// <summary>
    /// A body moved by Engine.Step: gravity while above the flat ground at y = 0, landing on it.
    /// </summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }

        public void AddForce(Vector3 force, ForceMode mode) => velocity += force;
    }

    public class Collider : Component
    {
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

        public static Vector3 up => new Vector3(0, 1, 0);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 0 ? this * (1 / magnitude) : this;

        /// <summary>
        /// For a zero-length vector this gives NaN, where Unity returns 0.
        /// </summary>
        public static float Angle(Vector3 from, Vector3 to)
        {
            float dot = (from.x * to.x + from.y * to.y + from.z * to.z) / (from.magnitude * to.magnitude);
            return (float)(Math.Acos(Math.Max(-1, Math.Min(1, dot))) * Mathf.Rad2Deg);
        }

        public static Vector3 operator *(Vector3 v, float f) => new Vector3(v.x * f, v.y * f, v.z * f);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
    }

    public static class Mathf
    {
        public const float Deg2Rad = (float)(Math.PI / 180), Rad2Deg = (float)(180 / Math.PI);

        public static float Abs(float f) => Math.Abs(f);

        public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Max(0, Math.Min(1, t));
    }

    public static class Time
    {
        public static float fixedDeltaTime = 0.02f;
    }

    public struct Rect
    {
        /// <summary>
        /// The constructor drops its arguments, unlike Unity's Rect, which keeps them.
        /// </summary>
        public Rect(float x, float y, float width, float height) { }
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed width, where Unity reports the real screen's.
        /// </summary>
        public static int width = 1920;
    }

    public static class GUI
    {
        /// <summary>
        /// Records the text and ignores the position, rather than drawing as Unity does.
        /// </summary>
        public static void Label(Rect position, string text) => Engine.labels.Add(text);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public class WaitForFixedUpdate
    {
    }

    /// <summary>
    /// The engine's loop over the scene: every GameObject made since the last Clear.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static List<(MonoBehaviour, string, IEnumerator)> coroutines = new List<(MonoBehaviour, string, IEnumerator)>();
        internal static readonly List<string> labels = new List<string>();

        static MonoBehaviour[] Behaviours() =>
            objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToArray();

        static bool Live(Component c) => !c.destroyed && c.gameObject.activeInHierarchy;

        /// <summary>
        /// Calls the named message on a behaviour, private methods included, as the engine does.
        /// </summary>
        internal static object Send(MonoBehaviour behaviour, string message, params object[] args)
        {
            MethodInfo method = behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return method?.Invoke(behaviour, args);
        }

        static void StartPending()
        {
            foreach (MonoBehaviour behaviour in Behaviours().Where(b => !b.started))
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }
        }

        /// <summary>
        /// One fixed step: pending Starts, FixedUpdate, the physics, then the coroutines that yielded.
        /// </summary>
        public static void Step()
        {
            StartPending();
            foreach (MonoBehaviour behaviour in Behaviours())
                if (Live(behaviour))
                    Send(behaviour, "FixedUpdate");

            foreach (Rigidbody body in objects.SelectMany(o => o.components.OfType<Rigidbody>()).ToArray())
            {
                Vector3 v = body.velocity, p = body.transform.position;
                if (p.y > 0 || v.y > 0)
                    v.y -= 9.81f * Time.fixedDeltaTime;
                p += v * Time.fixedDeltaTime;
                if (p.y <= 0)
                    p.y = v.y = 0;
                body.velocity = v;
                body.transform.position = p;
            }

            var waiting = coroutines;
            coroutines = new List<(MonoBehaviour, string, IEnumerator)>();
            // Any yielded value resumes on the next Step here, while Unity waits according to what
            // was yielded, such as WaitForSeconds.
            foreach (var (behaviour, methodName, routine) in waiting)
                if (Live(behaviour) && routine.MoveNext())
                    coroutines.Add((behaviour, methodName, routine));
        }

        public static void Trigger(GameObject trigger, Collider other)
        {
            StartPending();
            foreach (MonoBehaviour behaviour in trigger.components.OfType<MonoBehaviour>().Where(Live).ToArray())
                Send(behaviour, "OnTriggerEnter", other);
        }

        public static List<string> DrawGUI()
        {
            labels.Clear();
            foreach (MonoBehaviour behaviour in Behaviours())
                Send(behaviour, "OnGUI");
            return labels.ToList();
        }

        public static void Clear()
        {
            objects.Clear();
            coroutines.Clear();
        }
    }
}
