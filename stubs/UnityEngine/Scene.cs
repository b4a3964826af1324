// Stand-in for the Unity engine (UnityEngine): scene objects, components, coroutines and the frame
// loop that the host (example/ or a test) drives. It is not the engine: nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// The host's side: runs frames (game time moves 1/60 s a frame) and clears the scene.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static int mainThread = Thread.CurrentThread.ManagedThreadId;
        public static bool QuitRequested { get; internal set; }

        public static void Frame()
        {
            mainThread = Thread.CurrentThread.ManagedThreadId;
            Debug.FlushQueued();
            Time.frameCount++;
            Time.unscaledTime += 1f / 60;
            // Each frame advances game time by exactly timeScale/60, however long the frame really
            // took. Unity measures deltaTime from the real time between frames.
            Time.deltaTime = Time.timeScale / 60;
            Time.time += Time.deltaTime;
            foreach (var b in Behaviours())
            {
                if (!b.started && b.isActiveAndEnabled)
                {
                    b.started = true;
                    object r = b.Message("Start");
                    if (r is IEnumerator e) b.StartCoroutine(e);
                }
            }
            Send("Update");
            StepCoroutines(false);
            Send("LateUpdate");
            Send("OnGUI");
            StepCoroutines(true);
        }

        /// <summary>Runs frames at real-time pace until Application.Quit or the seconds pass.</summary>
        public static void Run(float seconds, Action afterFrame = null)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            for (int n = 1; !QuitRequested && n <= seconds * 60; n++)
            {
                Frame();
                if (afterFrame != null) afterFrame();
                int wait = (int)(n * 1000 / 60 - clock.ElapsedMilliseconds);
                if (wait > 0) Thread.Sleep(wait);
            }
        }

        /// <summary>Runs frames as fast as they go until done() holds; false after the real-time limit.</summary>
        public static bool RunUntil(Func<bool> done, float realSeconds = 20)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!done())
            {
                if (clock.Elapsed.TotalSeconds > realSeconds) return false;
                Frame();
                Thread.Sleep(1);
            }
            return true;
        }

        public static void Reset()
        {
            objects.Clear();
            coroutines.Clear();
            QuitRequested = false;
        }

        static List<MonoBehaviour> Behaviours()
        {
            return objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
        }

        static void Send(string message)
        {
            foreach (var b in Behaviours())
            {
                if (b.isActiveAndEnabled && b.started) b.Message(message);
            }
        }

        static void StepCoroutines(bool endOfFrame)
        {
            foreach (var c in coroutines.ToList())
            {
                if (!c.owner.gameObject.activeInHierarchy) c.done = true;
                else if (c.Ready(endOfFrame)) c.Step();
            }
            coroutines.RemoveAll(c => c.done);
        }
    }

    public class Object
    {
        public string name { get; set; }

        public static Object Instantiate(Object original)
        {
            // Only a GameObject can be copied in this stub, and any other Object throws
            // InvalidCastException. Unity's Instantiate also accepts a component or an asset.
            return ((GameObject)original).Clone(null);
        }

        /// <summary>Frees what the engine holds for an object; here that is the garbage collector's.</summary>
        public static void Destroy(Object obj)
        {
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            var found = Engine.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).Where(type.IsInstanceOfType).ToArray();
            var result = (Object[])Array.CreateInstance(type, found.Length);
            Array.Copy(found, result, found.Length);
            return result;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool active = true;

        public GameObject(string name = "New Game Object", params Type[] components)
        {
            this.name = name;
            bool rect = components.Contains(typeof(RectTransform));
            Attach(rect ? new RectTransform() : new Transform());
            Engine.objects.Add(this);
            foreach (var t in components.Where(t => t != typeof(RectTransform))) AddComponent(t);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy
        {
            get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public static GameObject Find(string name)
        {
            // Only the object's own name is compared here. A slash-separated hierarchy path, which
            // Unity's Find walks, matches only an object that carries that literal name.
            return Engine.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            if (was != activeInHierarchy) ActivationChanged(!was);
        }

        internal void ActivationChanged(bool nowActive)
        {
            foreach (var b in components.OfType<Behaviour>().ToList()) b.Activate(nowActive);
            foreach (Transform child in transform.children.ToList())
            {
                if (child.gameObject.active) child.gameObject.ActivationChanged(nowActive);
            }
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(type.IsInstanceOfType);
        }

        public T[] GetComponentsInChildren<T>()
        {
            var list = new List<T>();
            Collect(list);
            return list.ToArray();
        }

        void Collect<T>(List<T> list)
        {
            if (!activeInHierarchy) return;
            list.AddRange(components.OfType<T>());
            foreach (Transform child in transform.children) child.gameObject.Collect(list);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            }
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (c is Behaviour b && activeInHierarchy) b.Activate(true);
            return c;
        }

        void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        /// <summary>
        /// Calls the named method of every script on the object, as the engine does when native code
        /// answers a script (UnitySendMessage).
        /// </summary>
        public void SendMessage(string methodName, object value)
        {
            // A method that no script on the object defines is skipped without a word in this
            // stub. Unity's SendMessage requires a receiver by default and logs an error in that
            // case.
            foreach (var b in components.OfType<MonoBehaviour>().ToList()) b.Message(methodName, value);
        }

        internal GameObject Clone(Transform parent)
        {
            var copy = new GameObject(name + (parent == null ? "(Clone)" : ""));
            copy.active = false;
            copy.components.Clear();
            foreach (var c in components) copy.Attach(c.Copy());
            if (parent != null) copy.transform.SetParent(parent, false);
            foreach (Transform child in transform.children) child.gameObject.Clone(copy.transform);
            copy.SetActive(active);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public new string name { get { return gameObject.name; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }

        internal virtual Component Copy()
        {
            // MemberwiseClone makes a shallow copy, so a copied script's fields still point at
            // objects of the original hierarchy and share its lists. Unity's Instantiate remaps
            // references within the copied hierarchy to the new copies.
            var c = (Component)MemberwiseClone();
            if (c is Behaviour b) b.awake = b.started = false;
            return c;
        }
    }

    public class Behaviour : Component
    {
        internal bool awake, started;

        public bool isActiveAndEnabled { get { return awake && gameObject.activeInHierarchy; } }

        internal void Activate(bool nowActive)
        {
            if (nowActive && !awake)
            {
                awake = true;
                Message("Awake");
            }
            if (awake) Message(nowActive ? "OnEnable" : "OnDisable");
        }

        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Calls a script's message method by name; an exception is logged, as the engine does.</summary>
        internal object Message(string method, params object[] args)
        {
            MethodInfo m;
            var key = (GetType(), method);
            if (!methods.TryGetValue(key, out m))
            {
                for (Type t = GetType(); t != null && m == null; t = t.BaseType)
                {
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == method && x.GetParameters().Length == args.Length);
                }
                methods[key] = m;
            }
            if (m == null) return null;
            try
            {
                return m.Invoke(this, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine(this, routine);
            Engine.coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.done = true;
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// isDone is fixed at true in this stub, so a coroutine waiting on an AsyncOperation
        /// resumes on the next frame. Unity reports true only once the operation has finished.
        /// </summary>
        public virtual bool isDone { get { return true; } }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object wait;
        int waitFrame;
        float resumeAt;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool Ready(bool endOfFrame)
        {
            if (done) return false;
            if (wait is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame || waitFrame >= Time.frameCount) return false;
            if (wait is WaitForSeconds) return Time.time >= resumeAt;
            if (wait is AsyncOperation op) return op.isDone;
            if (wait is CustomYieldInstruction y) return !y.keepWaiting;
            return true;
        }

        internal void Step()
        {
            while (stack.Count > 0 && !done)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    break;
                }
                if (!more)
                {
                    stack.Pop();
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                wait = top.Current;
                waitFrame = Time.frameCount;
                if (wait is WaitForSeconds w) resumeAt = Time.time + w.seconds;
                return;
            }
            done = true;
        }
    }
}
