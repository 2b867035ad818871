// Stand-in for Unity's player loop: the scene's objects, the frame (Start, Update, Invoke,
// coroutines, the end-of-frame destruction and scene change) and the main-thread queue that
// async continuations return to.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    internal static class Engine
    {
        internal class Invocation
        {
            internal MonoBehaviour owner;
            internal string method;
            internal float due;
            internal float repeatRate;
        }

        internal static readonly List<GameObject> sceneObjects = new List<GameObject>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly MainThreadContext mainThread = new MainThreadContext();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        // While above 0 (a scene or asset being built) Awake waits until the build ends
        internal static int building;
        internal static bool buildingAsset;
        internal static string activeScene = "";
        internal static string pendingScene;

        internal static List<GameObject> SceneObjects()
        {
            return sceneObjects.FindAll(go => !go.destroyed);
        }

        internal static void SendMessage(Component target, string method)
        {
            Type type = target.GetType();
            if (!messages.TryGetValue((type, method), out MethodInfo info))
            {
                for (Type t = type; t != null && info == null; t = t.BaseType)
                {
                    info = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                messages[(type, method)] = info;
            }
            if (info == null)
            {
                return;
            }
            try
            {
                // Only a parameterless method is looked up, and its return value is dropped, so a
                // Start written to return IEnumerator builds its routine but never runs it. Unity
                // instead runs such a Start as a coroutine.
                info.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static void Wake(Component component)
        {
            if (component is Behaviour behaviour && !behaviour.awoken)
            {
                behaviour.awoken = true;
                SendMessage(behaviour, "Awake");
                if (behaviour.enabled && behaviour.gameObject.activeInHierarchy)
                {
                    SendMessage(behaviour, "OnEnable");
                }
            }
        }

        // Awake for what has not woken yet, OnEnable for the rest, down the active hierarchy
        internal static void Activate(GameObject go)
        {
            if (building > 0 || go.isAsset || !go.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in go.components.ToArray())
            {
                if (c is Behaviour b && b.awoken)
                {
                    if (b.enabled)
                    {
                        SendMessage(b, "OnEnable");
                    }
                }
                else
                {
                    Wake(c);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                Activate(child.gameObject);
            }
        }

        internal static void Deactivate(GameObject go)
        {
            if (go.isAsset)
            {
                return;
            }
            foreach (Component c in go.components.ToArray())
            {
                if (c is Behaviour b && b.awoken && b.enabled)
                {
                    SendMessage(b, "OnDisable");
                }
                coroutines.ForEach(co => co.stopped |= co.owner == c);
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.gameObject.activeSelf)
                {
                    Deactivate(child.gameObject);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray())
                {
                    DestroyNow(child.gameObject);
                }
                foreach (Component c in go.components.ToArray())
                {
                    DestroyNow(c);
                }
                go.transform.parent?.children.Remove(go.transform);
                sceneObjects.Remove(go);
                go.destroyed = true;
            }
            else if (obj is Component component)
            {
                if (component is Behaviour b && b.awoken)
                {
                    if (b.enabled && b.gameObject.activeInHierarchy)
                    {
                        SendMessage(b, "OnDisable");
                    }
                    SendMessage(b, "OnDestroy");
                }
                component.gameObject.components.Remove(component);
                component.destroyed = true;
            }
        }

        internal static List<Behaviour> ActiveBehaviours()
        {
            var found = new List<Behaviour>();
            foreach (GameObject go in SceneObjects())
            {
                if (go.activeInHierarchy)
                {
                    foreach (Component c in go.components)
                    {
                        if (c is Behaviour b && b.enabled && b.awoken)
                        {
                            found.Add(b);
                        }
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Each frame here sends only Start and Update, besides the queued continuations, Invoke
        /// calls and coroutine steps. FixedUpdate and LateUpdate are never sent, unlike Unity,
        /// which runs fixed steps each frame and sends LateUpdate after Update.
        /// </summary>
        internal static void Frame()
        {
            mainThread.Drain();
            foreach (Behaviour b in ActiveBehaviours())
            {
                if (!b.started && !b.destroyed)
                {
                    b.started = true;
                    SendMessage(b, "Start");
                }
            }
            foreach (Behaviour b in ActiveBehaviours())
            {
                if (b.started && !b.destroyed)
                {
                    b.Tick();
                }
            }
            foreach (Invocation invocation in invokes.ToArray())
            {
                if (invocation.owner == null)
                {
                    invokes.Remove(invocation);
                }
                else if (Time.time >= invocation.due)
                {
                    if (invocation.repeatRate < 0)
                    {
                        invokes.Remove(invocation);
                    }
                    invocation.due += invocation.repeatRate;
                    SendMessage(invocation.owner, invocation.method);
                }
            }
            RunCoroutines(false);
            RunCoroutines(true);
            while (pendingDestroy.Count > 0)
            {
                Object[] doomed = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                Array.ForEach(doomed, DestroyNow);
            }
            LoadPendingScene();
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (coroutine.stopped || coroutine.done || coroutine.owner == null)
                {
                    coroutines.Remove(coroutine);
                }
                else if (coroutine.lastStepFrame != Time.frameCount || endOfFrame)
                {
                    if (coroutine.ReadyToResume(endOfFrame))
                    {
                        coroutine.Advance();
                    }
                }
            }
        }

        internal static void LoadPendingScene()
        {
            if (pendingScene == null)
            {
                return;
            }
            string scene = pendingScene;
            pendingScene = null;
            foreach (GameObject go in SceneObjects())
            {
                if (go.transform.parent == null && !go.keptAcrossScenes)
                {
                    DestroyNow(go);
                }
            }
            activeScene = scene;
            int firstNew = sceneObjects.Count;
            building++;
            try
            {
                Host.sceneBuilder(scene);
            }
            finally
            {
                building--;
            }
            foreach (GameObject go in sceneObjects.GetRange(firstNew, sceneObjects.Count - firstNew))
            {
                if (go.transform.parent == null)
                {
                    Activate(go);
                }
            }
        }
    }

    // Runs what async code posts back (the continuations after an await) on the main thread,
    // once a frame, as Unity's synchronization context does
    internal class MainThreadContext : SynchronizationContext
    {
        private readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback callback, object state)
        {
            queue.Enqueue((callback, state));
        }

        internal void Drain()
        {
            int count = queue.Count;
            while (count-- > 0 && queue.TryDequeue(out (SendOrPostCallback callback, object state) item))
            {
                try
                {
                    item.callback(item.state);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
