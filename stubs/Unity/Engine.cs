// Stand-in for the Unity engine core (UnityEngine): objects, components and a one-thread frame loop.
// Not the engine: it only runs the lifecycle that the launcher's code relies on.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public string name { get; set; }

        public static implicit operator bool(Object obj) => !ReferenceEquals(obj, null) && !obj.destroyed;

        /// <summary>
        /// Destruction takes effect at once here, where Unity defers it to the end of the frame,
        /// and OnDestroy is never called.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                foreach (var component in go.components.ToArray()) Destroy(component);
                GameObject.Live.Remove(go);
            }
            else if (obj is Component component)
            {
                if (component is MonoBehaviour behaviour && behaviour.awoken && component.gameObject.activeSelf)
                    EngineLoop.Safe(() => behaviour.Call("OnDisable"));
                component.gameObject.components.Remove(component);
                component.destroyCancellation.Cancel();
            }
            obj.destroyed = true;
        }

        /// <summary>
        /// Components of inactive objects are found too, while Unity's FindObjectOfType skips
        /// inactive objects by default.
        /// </summary>
        public static T FindObjectOfType<T>() where T : Object =>
            GameObject.Live.SelectMany(go => go.components).OfType<T>().FirstOrDefault();
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> Live = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public bool activeSelf { get; private set; } = true;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            Live.Add(this);
        }

        public T AddComponent<T>() where T : Component
        {
            var component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            component.name = name;
            components.Add(component);
            if (activeSelf) Wake(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>Awake runs once, the first time the object is active.</summary>
        public void SetActive(bool value)
        {
            if (SynchronizationContext.Current != EngineLoop.Context) throw new InvalidOperationException("SetActive can only be called from the main thread.");
            // Neither OnEnable nor OnDisable runs on a state change here, while Unity calls them
            // whenever the object is activated or deactivated.
            activeSelf = value;
            if (value)
                foreach (var component in components.ToArray()) Wake(component);
        }

        static void Wake(Component component)
        {
            if (component is MonoBehaviour behaviour && !behaviour.awoken)
            {
                behaviour.awoken = true;
                behaviour.Call("Awake");
            }
        }
    }

    public class Component : Object
    {
        internal readonly CancellationTokenSource destroyCancellation = new CancellationTokenSource();
        public GameObject gameObject { get; internal set; }
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken, started;

        internal void Call(string method)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                var info = type.GetMethod(method, flags, null, Type.EmptyTypes, null);
                if (info == null) continue;
                try { info.Invoke(this, null); }
                catch (TargetInvocationException e) { throw e.InnerException; }
                return;
            }
        }

        public void Invoke(string methodName, float time) =>
            EngineLoop.After(time, () => { if (this) Call(methodName); });
    }

    public class ScriptableObject : Object
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine("[Error] " + message);
        public static void LogException(Exception exception) => Console.WriteLine("[Exception] " + exception);
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
    }

    public static class Application
    {
        /// <summary>The data folder beside the executable; the host or a test may point it elsewhere.</summary>
        public static string dataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Launcher_Data");
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        /// <summary>
        /// Fixed here, while Unity returns the version set for the built player.
        /// </summary>
        public static string version => "1.0.0";
        public static int targetFrameRate { get; set; } = -1;
        public static void Quit() => EngineLoop.quit = true;
    }

    /// <summary>
    /// The engine's player loop, for the host: posted continuations, Start before the first frame,
    /// Update each frame, until Application.Quit.
    /// </summary>
    public static class EngineLoop
    {
        static readonly ConcurrentQueue<Action> Posted = new ConcurrentQueue<Action>();
        internal static readonly SynchronizationContext Context = new MainThreadContext();
        internal static volatile bool quit;

        class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Posted.Enqueue(() => d(state));
        }

        static EngineLoop() => UniTaskScheduler.UnobservedTaskException += Debug.LogException;

        internal static void After(float seconds, Action action) =>
            Task.Delay(TimeSpan.FromSeconds(seconds)).ContinueWith(_ => Posted.Enqueue(action));

        internal static void Safe(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>Runs frames on this thread; true when quit or <paramref name="until"/> held before the timeout.</summary>
        public static bool Run(Action boot, Func<bool> until = null, double timeoutSeconds = double.PositiveInfinity)
        {
            quit = false;
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(Context);
            var end = double.IsInfinity(timeoutSeconds) ? DateTime.MaxValue : DateTime.UtcNow.AddSeconds(timeoutSeconds);
            Posted.Enqueue(boot);
            try
            {
                while (!quit && DateTime.UtcNow < end)
                {
                    while (Posted.TryDequeue(out var action)) Safe(action);
                    foreach (var behaviour in Behaviours().Where(b => !b.started))
                    {
                        behaviour.started = true;
                        Safe(() => behaviour.Call("Start"));
                    }
                    foreach (var behaviour in Behaviours()) Safe(() => behaviour.Call("Update"));
                    if (until != null && until()) return true;
                    Thread.Sleep(Application.targetFrameRate > 0 ? 1000 / Application.targetFrameRate : 10);
                }
                return quit;
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        static List<MonoBehaviour> Behaviours() => GameObject.Live.ToList().Where(go => go.activeSelf)
            .SelectMany(go => go.components).OfType<MonoBehaviour>().Where(b => b.awoken && b).ToList();

        /// <summary>Destroys every object, as closing the player does.</summary>
        public static void Clear()
        {
            foreach (var go in GameObject.Live.ToArray()) Object.Destroy(go);
            while (Posted.TryDequeue(out _)) { }
        }
    }
}
