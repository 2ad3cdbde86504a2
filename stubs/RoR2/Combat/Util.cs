// Stand-in for RoR2's Util: sounds go to HostLoop.Sounds, network objects and authority come from UNet, plus a safe look rotation.
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public static class Util
    {
        // Records the Wwise event; returns a play id (the count of sounds so far).
        public static uint PlaySound(string soundString, GameObject gameObject)
        {
            if (string.IsNullOrEmpty(soundString))
            {
                return 0u;
            }
            HostLoop.Sounds.Add((soundString, gameObject));
            return (uint)HostLoop.Sounds.Count;
        }

        // The object's effective authority: its NetworkIdentity's, true when it has none.
        public static bool HasEffectiveAuthority(GameObject gameObject)
        {
            NetworkIdentity identity = gameObject ? gameObject.GetComponent<NetworkIdentity>() : null;
            return !identity || identity.hasAuthority;
        }

        public static GameObject FindNetworkObject(NetworkInstanceId networkInstanceId)
        {
            return NetworkServer.FindLocalObject(networkInstanceId);
        }

        // LookRotation, or identity for a zero direction.
        public static Quaternion QuaternionSafeLookRotation(Vector3 forward)
        {
            return forward.sqrMagnitude > Mathf.Epsilon ? Quaternion.LookRotation(forward) : Quaternion.identity;
        }
    }
}
