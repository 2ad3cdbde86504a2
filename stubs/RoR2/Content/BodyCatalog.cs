// Stand-in for RoR2's BodyCatalog and BodyIndex: body prefabs indexed in the order added, at Init (run through its On hook).
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public enum BodyIndex
    {
        None = -1
    }

    public static class BodyCatalog
    {
        private static readonly List<GameObject> _pending = new List<GameObject>();
        private static readonly List<GameObject> _bodyPrefabs = new List<GameObject>();

        // Stand-in only: what ContentAddition.AddBody hands over; indexed at the next Init.
        internal static void AddBodyPrefab(GameObject bodyPrefab)
        {
            if (bodyPrefab && !_pending.Contains(bodyPrefab) && !_bodyPrefabs.Contains(bodyPrefab))
            {
                _pending.Add(bodyPrefab);
            }
        }

        // Stand-in only, what the game does at start: runs Init through the On.RoR2.BodyCatalog.Init hooks and
        // enumerates the coroutine to the end (nested IEnumerators run as nested coroutines).
        public static void RunInit()
        {
            global::On.RoR2.BodyCatalog.orig_Init chain = global::On.RoR2.BodyCatalog.BuildChain(Init);
            RunCoroutine(chain());
        }

        // The real Init: every added prefab gets its index (its CharacterBody too).
        private static IEnumerator Init()
        {
            foreach (GameObject prefab in _pending)
            {
                if (!prefab)
                {
                    continue;
                }
                _bodyPrefabs.Add(prefab);
                CharacterBody body = prefab.GetComponent<CharacterBody>();
                if (body)
                {
                    body.bodyIndex = (BodyIndex)(_bodyPrefabs.Count - 1);
                }
            }
            _pending.Clear();
            yield break;
        }

        public static BodyIndex FindBodyIndex(string bodyName)
        {
            for (int i = 0; i < _bodyPrefabs.Count; i++)
            {
                if (_bodyPrefabs[i] && _bodyPrefabs[i].name == bodyName)
                {
                    return (BodyIndex)i;
                }
            }
            return BodyIndex.None;
        }

        private static void RunCoroutine(IEnumerator routine)
        {
            var stack = new Stack<IEnumerator>();
            stack.Push(routine);
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                if (!top.MoveNext())
                {
                    stack.Pop();
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    stack.Push(nested);
                }
            }
        }
    }
}
