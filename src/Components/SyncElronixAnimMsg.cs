/*
 * Replicates animation cross-fades on an Elronix body over the network. PlaySynced plays the clip
 * locally, and if the body has effective authority it sends a message to clients. On each client,
 * OnReceived finds the body by network id and applies the same cross-fade. The client that holds
 * authority skips the message because it has already played the clip.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using R2API.Networking;
using R2API.Networking.Interfaces;

namespace DordaRio.Components
{
    public sealed class SyncElronixAnimMsg : INetMessage, ISerializableObject
    {
        private NetworkInstanceId _netId;
        private string _clip;
        private float  _fade;
        private float  _speed;

        public SyncElronixAnimMsg() { }

        public SyncElronixAnimMsg(NetworkInstanceId netId, string clip, float fade, float speed)
        {
            _netId = netId;
            _clip  = clip;
            _fade  = fade;
            _speed = speed;
        }

        /// <summary>
        /// Fields are written in a fixed order that Deserialize must read back identically. A null
        /// clip is sent as an empty string.
        /// </summary>
        public void Serialize(NetworkWriter writer)
        {
            writer.Write(_netId);
            writer.Write(_clip ?? "");
            writer.Write(_fade);
            writer.Write(_speed);
        }

        public void Deserialize(NetworkReader reader)
        {
            _netId = reader.ReadNetworkId();
            _clip  = reader.ReadString();
            _fade  = reader.ReadSingle();
            _speed = reader.ReadSingle();
        }

        public void OnReceived()
        {
            GameObject go = Util.FindNetworkObject(_netId);
            if (!go) return;

            CharacterBody body = go.GetComponent<CharacterBody>();
            // A missing body ends the call, and the authoritative body ignores the echo because
            // PlaySynced already cross-faded it locally.
            if (!body || body.hasEffectiveAuthority) return;

            var anim = body.modelLocator?.modelTransform?.GetComponent<ElronixAnimator>();
            if (anim is null) return;

            anim.CrossFade(_clip, _fade, _speed, true);
        }

        public static void PlaySynced(CharacterBody body, ElronixAnimator anim, string clip,
                                      float transition, float playbackRate)
        {
            // The local cross-fade runs first and even without authority, so the caller always
            // sees the animation immediately.
            anim?.CrossFade(clip, transition, playbackRate, true);

            if (!body || !body.hasEffectiveAuthority) return;
            // A network id of zero means the body is not yet assigned on the network, so no
            // message is sent.
            if (body.netId.Value == 0u) return;

            new SyncElronixAnimMsg(body.netId, clip, transition, playbackRate)
                .Send(NetworkDestination.Clients);
        }
    }
}
