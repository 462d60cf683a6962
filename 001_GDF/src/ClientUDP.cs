/*
 * Stores the client's network id, instance id counter, last-received time and name in plain fields
 * behind the overridden properties. Close and SendMessage have empty bodies, so this class sends
 * nothing and closes nothing.
 */
using System;
using System.Net.Sockets;

namespace GDF
{
    public class ClientUDP : ClientMultiplay
    {
        private byte networkId;
        private uint instanceIdCounter;
        private DateTime lastMessageReceivedTime;

        private string name = "";

        /// <summary>
        /// Setting the timestamp here gives a new client a current last-received time instead of
        /// DateTime's default minimum value.
        /// </summary>
        public ClientUDP(byte networkId)
        {
            NetworkId = networkId;
            LastMessageReceivedTime = DateTime.Now;
        }

        public override byte NetworkId
        {
            get => networkId;
            set => networkId = value;
        }

        public override uint InstanceIdCounter
        {
            get => instanceIdCounter;
            set => instanceIdCounter = value;
        }

        public override DateTime LastMessageReceivedTime
        {
            get => lastMessageReceivedTime;
            set => lastMessageReceivedTime = value;
        }

        public override string Name
        {
            get => name;
            set => name = value;
        }

        public override void Close()
        {
        }

        public override void SendMessage(byte[] message)
        {
        }
    }
}
