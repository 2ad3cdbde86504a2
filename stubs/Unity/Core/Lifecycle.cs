// Stand-in for Unity's engine-side object life: the object registry, MonoBehaviour messages found by
// reflection, activation (Awake/OnEnable/OnDisable) and destruction (OnDestroy). Internal to the stand-in.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        // Every GameObject not yet destroyed (scene and prefab), in creation order.
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        // MonoBehaviours that got OnEnable and not OnDisable since, in that order: the per-frame list.
        internal static readonly List<MonoBehaviour> Enabled = new List<MonoBehaviour>();
        internal static readonly List<(Object Target, double Due)> PendingDestroys = new List<(Object, double)>();
        private static readonly Dictionary<Type, Messages> _messages = new Dictionary<Type, Messages>();

        internal sealed class Messages
        {
            public Action<object> Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy;
        }

        internal static Messages MessagesOf(Type type)
        {
            if (!_messages.TryGetValue(type, out var m))
            {
                m = new Messages
                {
                    Awake = Find(type, "Awake"),
                    OnEnable = Find(type, "OnEnable"),
                    Start = Find(type, "Start"),
                    FixedUpdate = Find(type, "FixedUpdate"),
                    Update = Find(type, "Update"),
                    LateUpdate = Find(type, "LateUpdate"),
                    OnDisable = Find(type, "OnDisable"),
                    OnDestroy = Find(type, "OnDestroy"),
                };
                _messages[type] = m;
            }
            return m;
        }

        // The most derived parameterless instance method of that name, compiled to a delegate so that
        // exceptions thrown by the message propagate unwrapped.
        private static Action<object> Find(Type type, string name)
        {
            for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                var method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
                if (method != null && !method.IsGenericMethodDefinition)
                {
                    var p = Expression.Parameter(typeof(object));
                    var call = Expression.Call(Expression.Convert(p, t), method);
                    return Expression.Lambda<Action<object>>(call, p).Compile();
                }
            }
            return null;
        }

        internal static object CreateInstance(Type type)
        {
            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        internal static bool IsInScene(GameObject go)
        {
            if (go is null || go._destroyed)
            {
                return false;
            }
            return !go.transform.root._gameObject._prefabRoot;
        }

        internal static bool IsLive(GameObject go) => IsInScene(go) && go.activeInHierarchy;

        // Brings the messages of every MonoBehaviour under go in line with its state.
        internal static void Refresh(GameObject go)
        {
            if (go._destroyed)
            {
                return;
            }
            foreach (var c in go._components.ToArray())
            {
                if (c is MonoBehaviour behaviour)
                {
                    Refresh(behaviour);
                }
            }
            foreach (var child in go.transform._children.ToArray())
            {
                Refresh(child._gameObject);
            }
        }

        internal static void Refresh(MonoBehaviour behaviour)
        {
            if (behaviour._destroyed || behaviour._dying || behaviour._gameObject == null)
            {
                return;
            }
            var messages = MessagesOf(behaviour.GetType());
            if (!behaviour._awoken && IsLive(behaviour._gameObject))
            {
                behaviour._awoken = true;
                messages.Awake?.Invoke(behaviour);
            }
            bool wanted = behaviour._awoken && !behaviour._destroyed && !behaviour._dying && behaviour.enabled
                && IsLive(behaviour._gameObject);
            if (wanted && !behaviour._onEnabled)
            {
                behaviour._onEnabled = true;
                Enabled.Add(behaviour);
                messages.OnEnable?.Invoke(behaviour);
            }
            else if (!wanted && behaviour._onEnabled)
            {
                Disable(behaviour);
            }
        }

        // Takes an enabled behaviour off the per-frame list and sends it OnDisable.
        private static void Disable(MonoBehaviour behaviour)
        {
            behaviour._onEnabled = false;
            Enabled.Remove(behaviour);
            MessagesOf(behaviour.GetType()).OnDisable?.Invoke(behaviour);
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (!obj)
            {
                return;
            }
            PendingDestroys.Add((obj, HostLoop.NowExact + Math.Max(0f, delay)));
        }

        // Destroys what is due by the current time (the end-of-frame phase).
        internal static void RunPendingDestroys()
        {
            double now = HostLoop.NowExact + 1e-6;
            var due = PendingDestroys.FindAll(e => e.Due <= now);
            PendingDestroys.RemoveAll(e => e.Due <= now);
            foreach (var entry in due)
            {
                DestroyNow(entry.Target);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj || obj._dying)
            {
                return;
            }
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                // In this stub, destroying a Transform does nothing; Unity refuses it too, but it
                // also logs an error.
                case Transform _:
                    break;
                case Component component:
                    DestroyComponent(component);
                    break;
                // Other objects, ScriptableObjects among them, are only flagged here and get no
                // OnDisable or OnDestroy, whereas Unity sends both to a ScriptableObject it
                // destroys.
                default:
                    obj._dying = true;
                    obj._destroyed = true;
                    break;
            }
        }

        private static void DestroyComponent(Component component)
        {
            component._dying = true;
            if (component is MonoBehaviour behaviour)
            {
                if (behaviour._onEnabled)
                {
                    Disable(behaviour);
                }
                if (behaviour._awoken)
                {
                    MessagesOf(behaviour.GetType()).OnDestroy?.Invoke(behaviour);
                }
            }
            component._destroyed = true;
            component._gameObject?._components.Remove(component);
        }

        private static void DestroyGameObject(GameObject root)
        {
            var all = new List<GameObject>();
            CollectTree(root, all);
            foreach (var go in all)
            {
                go._dying = true;
                foreach (var c in go._components)
                {
                    c._dying = true;
                }
            }
            foreach (var go in all)
            {
                foreach (var c in go._components.ToArray())
                {
                    if (c is MonoBehaviour behaviour && behaviour._onEnabled)
                    {
                        Disable(behaviour);
                    }
                }
            }
            foreach (var go in all)
            {
                foreach (var c in go._components.ToArray())
                {
                    if (c is MonoBehaviour behaviour && behaviour._awoken)
                    {
                        MessagesOf(behaviour.GetType()).OnDestroy?.Invoke(behaviour);
                    }
                }
            }
            root.transform._parent?._children.Remove(root.transform);
            root.transform._parent = null;
            foreach (var go in all)
            {
                go._destroyed = true;
                foreach (var c in go._components)
                {
                    c._destroyed = true;
                }
                Objects.Remove(go);
            }
        }

        private static void CollectTree(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (var child in go.transform._children)
            {
                CollectTree(child._gameObject, into);
            }
        }
    }
}
