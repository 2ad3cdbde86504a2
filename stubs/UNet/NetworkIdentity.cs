// Stand-in for UNet's NetworkIdentity, NetworkInstanceId and NetworkBehaviour (UnityEngine.Networking): ids and authority, no transport.
namespace UnityEngine.Networking
{
    public struct NetworkInstanceId
    {
        public NetworkInstanceId(uint value)
        {
            Value = value;
        }

        public uint Value { get; }
    }

    public class NetworkIdentity : MonoBehaviour
    {
        // Not serialized: a copy starts unspawned (netId 0) and with authority.
        public NetworkInstanceId netId { get; internal set; }

        public bool hasAuthority { get; set; } = true;
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkInstanceId netId
        {
            get
            {
                NetworkIdentity identity = GetComponent<NetworkIdentity>();
                return identity ? identity.netId : default;
            }
        }
    }
}
