// Stand-in for R2API's PrefabAPI: a prefab copy of an object (outside the scene), optionally marked as a network prefab.
using UnityEngine;

namespace R2API
{
    public static class PrefabAPI
    {
        public static GameObject InstantiateClone(GameObject g, string nameToSet, bool registerNetwork = true)
        {
            return HostLoop.ClonePrefab(g, nameToSet);
        }
    }
}
