// Stand-in for the Unity player loop. The host (the example, the tests) drives it: it registers a
// builder for each scene, loads one, and steps frames. Each frame runs as a task on the loop's own
// TaskScheduler, so the game's Task.ContinueWith callbacks, and the callbacks of the other
// stand-ins, queue there and run on this thread between frames, in order.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        sealed class LoopScheduler : TaskScheduler
        {
            readonly Queue<Task> queue = new Queue<Task>();

            protected override void QueueTask(Task task)
            {
                lock (queue)
                {
                    queue.Enqueue(task);
                }
            }

            protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
            {
                return false;
            }

            protected override IEnumerable<Task> GetScheduledTasks()
            {
                lock (queue)
                {
                    return queue.ToArray();
                }
            }

            public void Run(Action action)
            {
                new Task(action).Start(this);
                while (true)
                {
                    Task next;
                    lock (queue)
                    {
                        if (queue.Count == 0)
                        {
                            return;
                        }
                        next = queue.Dequeue();
                    }
                    TryExecuteTask(next);
                    if (next.IsFaulted)
                    {
                        Debug.LogException(next.Exception.InnerException);
                    }
                }
            }

            public void Clear()
            {
                lock (queue)
                {
                    queue.Clear();
                }
            }
        }

        static readonly LoopScheduler scheduler = new LoopScheduler();
        static readonly Dictionary<string, KeyValuePair<int, Action>> scenes = new Dictionary<string, KeyValuePair<int, Action>>();
        static readonly List<GameObject> sceneRoots = new List<GameObject>();
        static readonly List<GameObject> keptRoots = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Component> awaitingAwake = new List<Component>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static string pendingScene;
        static bool loading;
        static int frameCount;

        public static Scene ActiveScene { get; private set; }

        /// <summary>Adds a scene to the build: LoadScene(name) runs the builder to make its objects.</summary>
        public static void RegisterScene(string name, int buildIndex, Action build)
        {
            scenes[name] = new KeyValuePair<int, Action>(buildIndex, build);
        }

        /// <summary>Runs host code (a tap, a typed key) on the loop, then any scene load it asked for.</summary>
        public static void Invoke(Action action)
        {
            scheduler.Run(action);
            while (pendingScene != null)
            {
                string name = pendingScene;
                pendingScene = null;
                scheduler.Run(() => Load(name));
            }
        }

        /// <summary>One frame: Start for new behaviours, Update for active ones, then coroutines.</summary>
        public static void Step(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            frameCount++;
            Invoke(RunFrame);
        }

        /// <summary>Runs frames of a fixed step for that much game time, without sleeping.</summary>
        public static void Run(float seconds, float step = 0.02f)
        {
            for (int i = 0, frames = (int)Math.Round(seconds / step); i < frames; i++)
            {
                Step(step);
            }
        }

        /// <summary>Everything alive: the loaded scene's root objects, then those kept across loads.</summary>
        public static IEnumerable<GameObject> Roots()
        {
            List<GameObject> roots = sceneRoots.FindAll(g => !g.destroyed);
            roots.AddRange(keptRoots.FindAll(g => !g.destroyed));
            return roots;
        }

        /// <summary>As a new launch of the app: no objects, no saved state in any stand-in.</summary>
        public static void Reset()
        {
            foreach (GameObject root in new List<GameObject>(Roots()))
            {
                Object.DestroyImmediate(root);
            }
            sceneRoots.Clear();
            keptRoots.Clear();
            behaviours.Clear();
            awaitingAwake.Clear();
            coroutines.Clear();
            scheduler.Clear();
            pendingScene = null;
            ActiveScene = default(Scene);
            Time.time = 0f;
            PlayerPrefs.DeleteAll();
            GUIUtility.systemCopyBuffer = string.Empty;
            SceneManager.ClearHandlers();
            Firebase.Database.FirebaseDatabase.Reset();
            Firebase.Auth.FirebaseAuth.Reset();
            Firebase.Messaging.FirebaseMessaging.Reset();
            Facebook.Unity.FB.Reset();
        }

        internal static void Post(Action action)
        {
            new Task(action).Start(scheduler);
        }

        /// <summary>The loop's scheduler: a task's continuation given it runs on the loop's thread.</summary>
        internal static TaskScheduler MainThread => scheduler;

        internal static void RequestLoad(string name)
        {
            if (!scenes.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            pendingScene = name;
        }

        static void Load(string name)
        {
            foreach (GameObject root in sceneRoots.ToArray())
            {
                Object.DestroyImmediate(root);
            }
            sceneRoots.Clear();
            ActiveScene = new Scene(name, scenes[name].Key);
            // As Unity deserializes a whole scene before any Awake, the builder sets every field
            // first; Awake then runs for the objects that are active.
            loading = true;
            try
            {
                scenes[name].Value();
            }
            finally
            {
                loading = false;
            }
            foreach (Component component in awaitingAwake.ToArray())
            {
                if (component && component.gameObject.activeInHierarchy)
                {
                    Awaken(component);
                }
            }
            awaitingAwake.Clear();
            SceneManager.RaiseSceneLoaded(ActiveScene);
        }

        internal static void AddRoot(GameObject go)
        {
            sceneRoots.Add(go);
        }

        internal static void Forget(GameObject go)
        {
            sceneRoots.Remove(go);
            keptRoots.Remove(go);
        }

        internal static void KeepAcrossLoads(GameObject root)
        {
            if (sceneRoots.Remove(root))
            {
                keptRoots.Add(root);
            }
        }

        internal static void Awaken(GameObject go)
        {
            foreach (Component component in go.GetComponentsInChildren<Component>())
            {
                Awaken(component);
            }
        }

        internal static void Awaken(Component component)
        {
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour == null || behaviour.awoken)
            {
                return;
            }
            if (loading)
            {
                awaitingAwake.Add(component);
                return;
            }
            behaviour.awoken = true;
            behaviours.Add(behaviour);
            behaviour.RunMessage("Awake");
        }

        static bool IsRunning(MonoBehaviour behaviour)
        {
            return behaviour && behaviour.gameObject.activeInHierarchy;
        }

        static void RunFrame()
        {
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (IsRunning(behaviour) && !behaviour.started)
                {
                    behaviour.started = true;
                    behaviour.RunMessage("Start");
                }
            }
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (IsRunning(behaviour) && behaviour.started)
                {
                    behaviour.RunMessage("Update");
                }
            }
            // A coroutine resumes after Update, from the frame after the one it started in, and
            // not while it waits on an unfinished request. It ends with its object's deactivation.
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (!IsRunning(coroutine.owner))
                {
                    coroutines.Remove(coroutine);
                }
                else if (coroutine.startFrame != frameCount && !(coroutine.routine.Current is AsyncOperation operation && !operation.isDone))
                {
                    Advance(coroutine);
                }
            }
            behaviours.RemoveAll(b => !b);
        }

        internal static void StartCoroutine(Coroutine coroutine)
        {
            coroutine.startFrame = frameCount;
            coroutines.Add(coroutine);
            Advance(coroutine);
        }

        static void Advance(Coroutine coroutine)
        {
            bool more = false;
            try
            {
                more = coroutine.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            if (!more)
            {
                coroutines.Remove(coroutine);
            }
        }
    }
}
