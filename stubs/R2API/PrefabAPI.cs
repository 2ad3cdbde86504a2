// Stand-in for R2API's PrefabAPI: a prefab copy of an object (outside the scene), optionally marked as a network prefab.
using System.Collections.Generic;
using UnityEngine;

namespace R2API
{
    public static class PrefabAPI
    {
        // Stand-in only: the clones made with registerNetwork.
        public static readonly List<GameObject> NetworkPrefabs = new List<GameObject>();

        public static GameObject InstantiateClone(GameObject g, string nameToSet, bool registerNetwork = true)
        {
            GameObject clone = HostLoop.ClonePrefab(g, nameToSet);
            if (registerNetwork)
            {
                NetworkPrefabs.Add(clone);
            }
            return clone;
        }
    }
}
