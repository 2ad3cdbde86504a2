// Stand-in for R2API.Networking.Interfaces (ISerializableObject, INetMessage, Send): a message goes through bytes to a fresh copy at its destination, in this process.
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace R2API.Networking.Interfaces
{
    public interface ISerializableObject
    {
        void Serialize(NetworkWriter writer);

        void Deserialize(NetworkReader reader);
    }

    public interface INetMessage : ISerializableObject
    {
        void OnReceived();
    }

    public static class NetMessageExtensions
    {
        // Serializes the message, logs it in HostLoop.Messages, and hands a deserialized copy to OnReceived for each
        // destination: the server (with NetworkServer.active reading true meanwhile) and the clients (this process).
        public static void Send(this INetMessage message, NetworkDestination destination)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }
            Type type = message.GetType();
            if (!NetworkingAPI.IsRegistered(type))
            {
                throw new InvalidOperationException($"{type.Name} is not registered with NetworkingAPI.RegisterMessageType");
            }
            var writer = new NetworkWriter();
            message.Serialize(writer);
            byte[] bytes = writer.ToArray();
            HostLoop.Messages.Add((type.Name, destination.ToString()));

            if ((destination & NetworkDestination.Server) != 0)
            {
                bool wasActive = NetworkServer.active;
                NetworkServer.active = true;
                try
                {
                    Deliver(type, bytes);
                }
                finally
                {
                    NetworkServer.active = wasActive;
                }
            }
            if ((destination & NetworkDestination.Clients) != 0)
            {
                Deliver(type, bytes);
            }
        }

        private static void Deliver(Type type, byte[] bytes)
        {
            var copy = (INetMessage)Activator.CreateInstance(type);
            copy.Deserialize(new NetworkReader(bytes));
            copy.OnReceived();
        }
    }
}
