// Stand-in for R2API.Networking's NetworkingHelpers.ApplyBuff: the server adds the timed buff; a client asks the server to, by message.
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace R2API.Networking
{
    public static class NetworkingHelpers
    {
        static NetworkingHelpers()
        {
            NetworkingAPI.RegisterMessageType<ApplyBuffMessage>();
        }

        // Adds the buff `stacks` times for `duration` seconds on the body, where the server is.
        public static void ApplyBuff(this CharacterBody body, BuffIndex buff, int stacks, float duration)
        {
            if (NetworkServer.active)
            {
                // Every stack goes through AddTimedBuff in this stub, even for a negative
                // duration, unlike R2API, which sets the buff's count to the given stacks with
                // SetBuffCount when the duration is negative.
                for (int i = 0; i < stacks; i++)
                {
                    body.AddTimedBuff(BuffCatalog.GetBuffDef(buff), duration);
                }
                return;
            }
            new ApplyBuffMessage(body.netId, buff, stacks, duration).Send(NetworkDestination.Server);
        }

        internal sealed class ApplyBuffMessage : INetMessage
        {
            private NetworkInstanceId _bodyId;
            private BuffIndex _buff;
            private int _stacks;
            private float _duration;

            public ApplyBuffMessage()
            {
            }

            public ApplyBuffMessage(NetworkInstanceId bodyId, BuffIndex buff, int stacks, float duration)
            {
                _bodyId = bodyId;
                _buff = buff;
                _stacks = stacks;
                _duration = duration;
            }

            public void Serialize(NetworkWriter writer)
            {
                writer.Write(_bodyId);
                writer.Write((int)_buff);
                writer.Write(_stacks);
                writer.Write(_duration);
            }

            public void Deserialize(NetworkReader reader)
            {
                _bodyId = reader.ReadNetworkId();
                _buff = (BuffIndex)reader.ReadInt32();
                _stacks = reader.ReadInt32();
                _duration = reader.ReadSingle();
            }

            public void OnReceived()
            {
                GameObject bodyObject = Util.FindNetworkObject(_bodyId);
                CharacterBody body = bodyObject ? bodyObject.GetComponent<CharacterBody>() : null;
                if (body)
                {
                    body.ApplyBuff(_buff, _stacks, _duration);
                }
            }
        }
    }
}
