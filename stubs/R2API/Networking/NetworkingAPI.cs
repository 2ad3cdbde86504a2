// Stand-in for R2API.Networking's NetworkingAPI and NetworkDestination: which message types may be sent, and to whom.
using System;
using System.Collections.Generic;
using R2API.Networking.Interfaces;

namespace R2API.Networking
{
    [Flags]
    public enum NetworkDestination : byte
    {
        Clients = 1,
        Server = 2
    }

    public static class NetworkingAPI
    {
        private static readonly List<Type> _messageTypes = new List<Type>();

        public static bool RegisterMessageType<TMessage>() where TMessage : INetMessage, new()
        {
            if (_messageTypes.Contains(typeof(TMessage)))
            {
                return false;
            }
            _messageTypes.Add(typeof(TMessage));
            return true;
        }

        internal static bool IsRegistered(Type messageType)
        {
            return _messageTypes.Contains(messageType);
        }
    }
}
