// Engine stand-in: what the engine does behind the scripts. The program that hosts them registers
// the scenes, loads the first one and runs the frames; tests reset it between runs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Host
    {
        internal struct DelayedCall
        {
            public readonly MonoBehaviour target;
            public readonly string method;
            public readonly float time;

            public DelayedCall(MonoBehaviour target, string method, float time)
            {
                this.target = target;
                this.method = method;
                this.time = time;
            }
        }

        static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<DelayedCall> invokes = new List<DelayedCall>();
        internal static bool building;
        internal static string pendingScene;
        internal static AsyncOperation pendingOperation;
        static FrameContext context = new FrameContext();

        public static string activeScene { get; private set; } = "";
        public static int activeSceneIndex { get; private set; } = -1;
        public static bool quitRequested { get; internal set; }

        // Forgets every object, scene and timer, as a fresh start of the engine.
        public static void Reset()
        {
            foreach (GameObject go in roots.ToList())
                MarkDestroyed(go);
            roots.Clear();
            scenes.Clear();
            destroyQueue.Clear();
            coroutines.Clear();
            invokes.Clear();
            building = false;
            pendingScene = null;
            pendingOperation = null;
            activeScene = "";
            activeSceneIndex = -1;
            quitRequested = false;
            Time.Reset();
            Input.Reset();
            Application.targetFrameRate = -1;
            Cursor.visible = true;
            context = new FrameContext();
            SynchronizationContext.SetSynchronizationContext(context);
        }

        public static void AddScene(string name, Action build)
        {
            scenes.Add(new KeyValuePair<string, Action>(name, build));
        }

        public static string SceneName(int buildIndex)
        {
            return scenes[buildIndex].Key;
        }

        public static void LoadScene(string name)
        {
            int index = scenes.FindIndex(s => s.Key == name);
            // An unknown scene throws here, unlike Unity, where SceneManager.LoadScene reports it
            // as a logged error and carries on.
            if (index < 0)
                throw new ArgumentException("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
            foreach (GameObject go in roots.ToList())
            {
                if (!go.persistent)
                    DestroyNow(go);
            }
            activeScene = name;
            activeSceneIndex = index;
            List<GameObject> before = roots.ToList();
            building = true;
            try
            {
                scenes[index].Value();
            }
            finally
            {
                building = false;
            }
            foreach (GameObject go in roots.Except(before).ToList())
            {
                if (go.activeInHierarchy)
                    ActivationChanged(go, true);
            }
        }

        // Makes an object a prefab: kept out of the scene, never active, only cloned.
        public static GameObject Prefab(GameObject go)
        {
            go.isAsset = true;
            roots.Remove(go);
            return go;
        }

        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.Advance(deltaTime);
            Input.BeginFrame();
            context.Pump();
            foreach (MonoBehaviour mb in Behaviours())
            {
                if (!mb.started && mb.isActiveAndEnabled)
                {
                    mb.started = true;
                    Call(mb, "Start");
                }
            }
            foreach (MonoBehaviour mb in Behaviours())
            {
                if (mb.started && mb.isActiveAndEnabled)
                    Call(mb, "Update");
            }
            foreach (GameObject go in ActiveObjects().ToList())
            {
                foreach (Component c in go.components.ToList())
                {
                    if (!c.destroyed && go.activeInHierarchy)
                        c.EngineUpdate();
                }
            }
            foreach (Coroutine c in coroutines.ToList())
            {
                if (!c.finished && (c.owner.destroyed || !c.owner.owner.activeInHierarchy))
                    c.Stop();
                if (!c.finished)
                    c.Step();
            }
            coroutines.RemoveAll(c => c.finished);
            foreach (DelayedCall call in invokes.Where(i => i.time <= Time.time).ToList())
            {
                invokes.Remove(call);
                if (call.target)
                    Call(call.target, call.method);
            }
            foreach (KeyValuePair<Object, float> entry in destroyQueue.Where(e => e.Value <= Time.time).ToList())
            {
                destroyQueue.Remove(entry);
                if (entry.Key is GameObject go)
                    DestroyNow(go);
                else if (entry.Key is Component c)
                    DestroyNow(c);
                else
                    entry.Key.destroyed = true;
            }
            if (pendingScene != null)
            {
                string scene = pendingScene;
                AsyncOperation operation = pendingOperation;
                pendingScene = null;
                pendingOperation = null;
                LoadScene(scene);
                if (operation != null)
                    operation.isDone = true;
            }
            Input.EndFrame();
        }

        internal static void AddRoot(GameObject go)
        {
            if (!roots.Contains(go))
                roots.Add(go);
        }

        internal static void RemoveRoot(GameObject go)
        {
            roots.Remove(go);
        }

        internal static IEnumerable<GameObject> ActiveObjects()
        {
            foreach (GameObject root in roots.ToList())
            {
                foreach (GameObject go in Walk(root))
                    yield return go;
            }
        }

        static IEnumerable<GameObject> Walk(GameObject go)
        {
            if (!go.activeInHierarchy)
                yield break;
            yield return go;
            // Children already destroyed in this destruction pass are left out, as Unity does.
            foreach (Transform child in go.transform.children.Where(c => !c.destroyed).ToList())
            {
                foreach (GameObject inner in Walk(child.gameObject))
                    yield return inner;
            }
        }

        static List<MonoBehaviour> Behaviours()
        {
            return ActiveObjects().SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList();
        }

        internal static void Awaken(Component component)
        {
            if (!(component is MonoBehaviour mb) || mb.awoken)
                return;
            mb.awoken = true;
            Call(mb, "Awake");
            if (mb.enabled && !mb.destroyed && mb.owner.activeInHierarchy)
                Enable(mb);
        }

        // OnEnable and OnDisable alternate, however often activation reaches a script.
        static void Enable(MonoBehaviour mb)
        {
            if (mb.live)
                return;
            mb.live = true;
            Call(mb, "OnEnable");
        }

        static void Disable(MonoBehaviour mb)
        {
            if (!mb.live)
                return;
            mb.live = false;
            Call(mb, "OnDisable");
        }

        internal static void ActivationChanged(GameObject go, bool active)
        {
            foreach (Component c in go.components.ToList())
            {
                if (!(c is MonoBehaviour mb) || mb.destroyed)
                    continue;
                if (active && go.activeInHierarchy)
                {
                    if (!mb.awoken)
                        Awaken(mb);
                    else if (mb.enabled)
                        Enable(mb);
                }
                else if (!active && !go.activeInHierarchy)
                {
                    Disable(mb);
                }
            }
            if (!active)
            {
                foreach (Coroutine c in coroutines)
                {
                    if (c.owner.owner == go)
                        c.Stop();
                }
            }
            foreach (Transform child in go.transform.children.ToList())
            {
                if (child.gameObject.activeSelf)
                    ActivationChanged(child.gameObject, active);
            }
        }

        internal static void EnabledChanged(Behaviour behaviour, bool enabled)
        {
            if (!(behaviour is MonoBehaviour mb))
                return;
            if (!mb.awoken)
                Awaken(mb);
            else if (enabled)
                Enable(mb);
            else
                Disable(mb);
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        static void DestroyNow(GameObject go)
        {
            if (go.destroyed)
                return;
            DestroyTree(go);
            Transform parent = go.transform.parentValue;
            if (parent != null)
                parent.children.Remove(go.transform);
            else
                roots.Remove(go);
        }

        static void DestroyTree(GameObject go)
        {
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList())
                Disable(mb);
            foreach (Transform child in go.transform.children.ToList())
                DestroyTree(child.gameObject);
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList())
            {
                if (mb.awoken)
                    Call(mb, "OnDestroy");
            }
            foreach (Component c in go.components)
                c.destroyed = true;
            go.destroyed = true;
        }

        static void DestroyNow(Component c)
        {
            if (c.destroyed)
                return;
            if (c is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted.");
                return;
            }
            if (c is MonoBehaviour mb && mb.awoken)
            {
                Disable(mb);
                Call(mb, "OnDestroy");
            }
            c.destroyed = true;
            c.owner.components.Remove(c);
        }

        static void MarkDestroyed(GameObject go)
        {
            foreach (Transform child in go.transform.children)
                MarkDestroyed(child.gameObject);
            foreach (Component c in go.components)
                c.destroyed = true;
            go.destroyed = true;
        }

        // Calls a script's message by name, as the engine does, logging what it throws.
        internal static void Call(MonoBehaviour target, string method)
        {
            KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(target.GetType(), method);
            if (!methods.TryGetValue(key, out MethodInfo info))
            {
                for (Type t = target.GetType(); info == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    info = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[key] = info;
            }
            if (info == null)
                return;
            try
            {
                // A message that returns IEnumerator, such as a Start written as a coroutine, has
                // its enumerator dropped here, so its body never runs, unlike Unity, which starts
                // such a message as a coroutine.
                info.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        /// <summary>
        /// Nothing is reported when no script on the object has the method, unlike Unity's
        /// SendMessage, whose default options log an error when there is no receiver.
        /// </summary>
        internal static void SendMessage(GameObject go, string method)
        {
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList())
                Call(mb, method);
        }

        // Runs the continuations that async code posts back to the frame loop's thread.
        sealed class FrameContext : SynchronizationContext
        {
            readonly Queue<KeyValuePair<SendOrPostCallback, object>> queue = new Queue<KeyValuePair<SendOrPostCallback, object>>();

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (queue)
                    queue.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state));
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }

            public void Pump()
            {
                while (true)
                {
                    KeyValuePair<SendOrPostCallback, object> work;
                    lock (queue)
                    {
                        if (queue.Count == 0)
                            return;
                        work = queue.Dequeue();
                    }
                    try
                    {
                        work.Key(work.Value);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }
    }
}
