// Stand-in for the Unity engine's object model and player loop (UnityEngine.Object, GameObject,
// Component, Behaviour, MonoBehaviour, Transform, coroutines). Not the engine: only the members the
// game's scripts call, so that they run in-process. Engine is this stand-in's own driver.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        private string _name;
        public virtual string name { get { return _name; } set { _name = value; } }

        // As in the engine, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return o is Object other && this == other; }
        public override int GetHashCode() { return base.GetHashCode(); }

        // The scripts destroy only GameObjects.
        public static void Destroy(Object o)
        {
            // The cast throws for a component, which Unity's Destroy accepts, and the object goes
            // at once here instead of after the current Update loop as in Unity.
            GameObject go = (GameObject)o;
            foreach (Transform child in go.transform.Cast<Transform>().ToList()) {
                Destroy(child.gameObject);
            }
            foreach (Component c in go.components) {
                if (c is Behaviour b && b.enabled && go.activeInHierarchy) {
                    Engine.Send(c, "OnDisable");
                }
                Engine.Send(c, "OnDestroy");
                c.destroyed = true;
            }
            go.transform.SetParent(null);
            go.destroyed = true;
            Engine.objects.Remove(go);
            Engine.coroutines.RemoveAll(r => ReferenceEquals(r.owner.gameObject, go));
        }

        /// <summary>
        /// Does nothing here, so Engine.Clear destroys these objects too; in Unity they survive a
        /// scene load.
        /// </summary>
        public static void DontDestroyOnLoad(Object o) { }

        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            GameObject copy = Copy(original, parent);
            copy.name += "(Clone)";
            return copy;
        }

        private static GameObject Copy(GameObject original, Transform parent)
        {
            GameObject copy = new GameObject(original.name);
            copy.activeSelf = original.activeSelf;
            copy.transform.SetParent(parent);
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localScale = original.transform.localScale;
            foreach (Component c in original.components.Where(c => !(c is Transform))) {
                // A shallow copy: fields that point into the original hierarchy still point there,
                // while Unity's Instantiate redirects them to the matching copies.
                Component clone = (Component)c.MemberwiseCloneComponent();
                clone.gameObject = copy;
                copy.components.Add(clone);
                // Awake is sent here even when the copy is inactive; Unity waits until the object
                // becomes active.
                Engine.Send(clone, "Awake");
            }
            foreach (Transform child in original.transform) {
                Copy(child.gameObject, copy.transform);
            }
            return copy;
        }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        public Transform transform { get; }
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy { get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
        public GameObject gameObject { get { return this; } }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Engine.objects.Add(this);
        }

        /// <summary>
        /// No OnEnable or OnDisable is sent here, unlike Unity's SetActive.
        /// </summary>
        public void SetActive(bool value) { activeSelf = value; }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T { gameObject = this };
            components.Add(c);
            Engine.Send(c, "Awake");
            return c;
        }

        public static GameObject Find(string name)
        {
            return Engine.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
        }

        public void SendMessage(string methodName, object value = null)
        {
            // A method that no component has is ignored silently here; Unity's default
            // RequireReceiver option logs an error.
            foreach (MonoBehaviour m in GetComponents<MonoBehaviour>()) {
                Engine.Send(m, methodName, value == null ? new object[0] : new[] { value });
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
        internal object MemberwiseCloneComponent() { return MemberwiseClone(); }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine co = new Coroutine { owner = this, routine = routine };
            Engine.coroutines.Add(co);
            co.MoveNext();
            return co;
        }
    }

    public sealed class Transform : Component, IEnumerable
    {
        private readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);
        public int childCount { get { return children.Count; } }

        /// <summary>
        /// localPosition stays unchanged here, while Unity's SetParent keeps the world position by
        /// default.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        private object waitFor;
        private double resumeAt;
        private int frame;

        internal bool Ready()
        {
            if (frame == Engine.frame) {
                return false;
            }
            switch (waitFor) {
                case WaitForSeconds _: return Time.time >= resumeAt;
                case Coroutine c: return c.done;
                case WWW w: return w.isDone;
                default: return true;
            }
        }

        internal void MoveNext()
        {
            bool more;
            try {
                more = routine.MoveNext();
            } catch (Exception e) {
                // As in the engine, an exception ends the coroutine and is logged.
                Debug.LogError(e);
                more = false;
            }
            if (!more) {
                done = true;
                Engine.coroutines.Remove(this);
                return;
            }
            waitFor = routine.Current;
            frame = Engine.frame;
            if (waitFor is WaitForSeconds w) {
                resumeAt = Time.time + w.seconds - 1e-4;
            }
        }
    }

    /// <summary>
    /// The stand-in's own driver: plays the engine's player loop for the start and the tests.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static int frame;
        private static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        /// <summary>One frame: Start once for new behaviours, Update, then the coroutines.</summary>
        public static void Step(float seconds)
        {
            frame++;
            Time.deltaTime = seconds;
            Time.time += seconds;
            foreach (MonoBehaviour m in Behaviours()) {
                if (!m.started && !m.destroyed) {
                    m.started = true;
                    if (Send(m, "Start") is IEnumerator routine) {
                        m.StartCoroutine(routine);
                    }
                }
            }
            foreach (MonoBehaviour m in Behaviours()) {
                if (!m.destroyed) {
                    Send(m, "Update");
                }
            }
            foreach (Coroutine co in coroutines.ToList()) {
                if (!co.done && !co.owner.destroyed && co.Ready()) {
                    co.MoveNext();
                }
            }
        }

        /// <summary>Sends OnApplicationPause to every active behaviour.</summary>
        public static void Pause(bool pauseStatus)
        {
            foreach (MonoBehaviour m in Behaviours()) {
                Send(m, "OnApplicationPause", pauseStatus);
            }
        }

        /// <summary>Destroys every object, as loading an empty scene would.</summary>
        public static void Clear()
        {
            foreach (GameObject go in objects.Where(o => o.transform.parent == null).ToList()) {
                Object.Destroy(go);
            }
            objects.Clear();
            coroutines.Clear();
        }

        private static List<MonoBehaviour> Behaviours()
        {
            return objects.Where(o => o.activeInHierarchy)
                .SelectMany(o => o.components.OfType<MonoBehaviour>()).Where(m => m.enabled).ToList();
        }

        // Messages are found by name, private ones included, as the engine finds them.
        internal static object Send(Component target, string method, params object[] args)
        {
            var key = (target.GetType(), method, args.Length);
            if (!methods.TryGetValue(key, out MethodInfo info)) {
                for (Type t = key.Item1; t != null && info == null; t = t.BaseType) {
                    info = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(mi => mi.Name == method && mi.GetParameters().Length == args.Length);
                }
                methods[key] = info;
            }
            try {
                return info?.Invoke(target, args);
            } catch (TargetInvocationException e) {
                Debug.LogError(e.InnerException);
                return null;
            }
        }
    }
}
