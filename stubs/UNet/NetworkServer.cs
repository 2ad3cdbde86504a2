// Stand-in for UNet's NetworkServer (UnityEngine.Networking): one process is the host; Spawn hands out netIds and remembers the objects.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        private static readonly Dictionary<uint, GameObject> _spawned = new Dictionary<uint, GameObject>();
        private static uint _nextId = 1;

        static NetworkServer()
        {
            HostLoop.Resetting += () =>
            {
                _spawned.Clear();
                _nextId = 1;
                active = true;
            };
        }

        // True on the host; a test may set it false to act as a client.
        public static bool active { get; set; } = true;

        // Gives the object's NetworkIdentity the next netId (from 1) and registers it; an object without one is not spawned.
        public static void Spawn(GameObject obj)
        {
            NetworkIdentity identity = obj ? obj.GetComponent<NetworkIdentity>() : null;
            if (!identity)
            {
                return;
            }
            identity.netId = new NetworkInstanceId(_nextId++);
            _spawned[identity.netId.Value] = obj;
        }

        // The spawned object with this id, or null when none (or it was destroyed).
        public static GameObject FindLocalObject(NetworkInstanceId netId)
        {
            return _spawned.TryGetValue(netId.Value, out GameObject obj) && obj ? obj : null;
        }
    }
}
