// Stand-in-only: the host's clock and frame loop (what Unity's player loop does), scene reset and read-back lists.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class HostLoop
    {
        public const float FrameTime = 0.02f;
        private static long _frames;

        internal static double NowExact => _frames * 0.02;

        public static float Now => (float)NowExact;

        public static event Action Resetting;

        public static readonly List<(string Name, GameObject Source)> Sounds = new List<(string, GameObject)>();
        public static readonly List<(GameObject Victim, float Amount, float HealthAfter, float FullHealth)> Damage =
            new List<(GameObject, float, float, float)>();
        public static readonly List<(GameObject Owner, string Machine, string State)> States = new List<(GameObject, string, string)>();
        public static readonly List<(string Message, string Destination)> Messages = new List<(string, string)>();

        // Runs ceil(seconds / FrameTime) frames.
        public static void Step(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / (double)FrameTime - 1e-4);
            for (int i = 0; i < frames; i++)
            {
                Frame();
            }
        }

        // One frame: FixedUpdate messages, Rigidbody movement, Update, LateUpdate, then due Destroy()s.
        public static void Frame()
        {
            _frames++;
            RunPhase(m => m.FixedUpdate);
            foreach (var body in Live<Rigidbody>())
            {
                body.Move(FrameTime);
            }
            RunPhase(m => m.Update);
            RunPhase(m => m.LateUpdate);
            Lifecycle.RunPendingDestroys();
        }

        // Start for the behaviours that have not started, then the phase's message, over a snapshot.
        private static void RunPhase(Func<Lifecycle.Messages, Action<object>> pick)
        {
            var snapshot = Lifecycle.Enabled.ToArray();
            foreach (var behaviour in snapshot)
            {
                if (behaviour._onEnabled && !behaviour._started)
                {
                    behaviour._started = true;
                    Lifecycle.MessagesOf(behaviour.GetType()).Start?.Invoke(behaviour);
                }
            }
            foreach (var behaviour in snapshot)
            {
                if (behaviour._onEnabled && behaviour._started)
                {
                    pick(Lifecycle.MessagesOf(behaviour.GetType()))?.Invoke(behaviour);
                }
            }
        }

        // Destroys every scene object, clears the lists and pending destroys, sets the clock to 0,
        // reseeds Random, then raises Resetting. Prefabs and non-GameObject objects survive.
        public static void Reset()
        {
            foreach (var root in new List<GameObject>(SceneRoots))
            {
                Lifecycle.DestroyNow(root);
            }
            Lifecycle.PendingDestroys.Clear();
            Sounds.Clear();
            Damage.Clear();
            States.Clear();
            Messages.Clear();
            _frames = 0;
            Random.InitState(0);
            Resetting?.Invoke();
        }

        // A root outside the scene: it and everything parented under it get no messages and no scene queries.
        public static GameObject CreatePrefab(string name)
        {
            var go = new GameObject(name);
            go._prefabRoot = true;
            return go;
        }

        // A copy by the Instantiate rules, kept outside the scene, named name.
        public static GameObject ClonePrefab(GameObject original, string name)
        {
            return (GameObject)Cloner.Clone(original, name, true, null, false, null, null);
        }

        // Components of type T (enabled or not) on active-in-hierarchy scene objects, not destroyed.
        public static IEnumerable<T> Live<T>() where T : Component
        {
            var result = new List<T>();
            foreach (var go in Lifecycle.Objects)
            {
                if (Lifecycle.IsLive(go))
                {
                    foreach (var c in go._components)
                    {
                        if (c is T t && !c._destroyed)
                        {
                            result.Add(t);
                        }
                    }
                }
            }
            return result;
        }

        public static IEnumerable<GameObject> SceneRoots
        {
            get
            {
                var result = new List<GameObject>();
                foreach (var go in Lifecycle.Objects)
                {
                    if (!go._destroyed && go.transform._parent == null && !go._prefabRoot)
                    {
                        result.Add(go);
                    }
                }
                return result;
            }
        }
    }

    // Stand-in for Unity's Time: a fixed 0.02 s step driven by HostLoop.
    public static class Time
    {
        public static float deltaTime => HostLoop.FrameTime;

        public static float fixedDeltaTime => HostLoop.FrameTime;

        public static float time => HostLoop.Now;
    }
}
