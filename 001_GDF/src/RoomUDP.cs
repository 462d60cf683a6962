/*
 * Runs a multiplayer room over UDP broadcast. The room binds a static datagram socket to the local
 * ethernet address and the configured port, and sends every outgoing message to the broadcast
 * endpoint. On each receive call it drains all pending datagrams and reads the first byte of each
 * as the sender's network id. Unknown ids register a new ClientUDP, known ids refresh that
 * client's activity, and each datagram then goes to gdf_ProcessBroadcast. The constructor seeds
 * the instance id counter, opens the socket, and only then asks peers for their network instances.
 */
using System;
using System.Net.Sockets;
using System.Net;

namespace GDF
{
    public abstract class RoomUDP : RoomMultiplay
    {
        /// <summary>
        /// Static, so one socket is shared by every RoomUDP; a new room replaces it unless the
        /// existing socket reports Connected.
        /// </summary>
        private static Socket udpSocket;
        private IPAddress broadcastAddress;
        private IPEndPoint broadcastEndpoint;

        /// <summary>
        /// Caches the id from the local address so the address is split only once; it stays false
        /// until an address is found.
        /// </summary>
        private bool localBroadcastNetworkIdConfigured = false;
        private byte localBroadcastNetworkId;
        public override byte LocalNetworkId
        {
            get
            {
                if (!localBroadcastNetworkIdConfigured)
                {
                    string ip = Methods.LocalIPv4_ethernet;
                    if (ip != "")
                    {
                        var ip_parts = ip.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
                        localBroadcastNetworkId = byte.Parse(ip_parts[3]);

                        localBroadcastNetworkIdConfigured = true;
                    }
                    else throw new Exception("Geen ethernet IP-adres beschikbaar. Pas de netwerkinstellingen aan.");
                }
                return localBroadcastNetworkId;
            }
        }

        public override bool Connected
        {
            get
            {
                // Both the socket and the room state must allow traffic; an ended room reports
                // disconnected even while the socket object still exists.
                return udpSocket != null && !RoomHasEnded;
            }
        }

        protected RoomUDP()
        {
            // Example: local id 23 gives a counter start of 230000000; the largest id, 255, gives
            // 2550000000, which still fits in a uint.
            if (Methods.LocalIPv4_ethernet != "")
            {
                //This makes sure every computer has a different UniqueNetworkInstanceId
                Game.gdf_InstanceIdCounter = (uint)LocalNetworkId * 10000000;
            }

            // The socket must exist before the request below is sent, because sending goes through
            // udpSocket and broadcastEndpoint.
            initNetworking();

            this.gdf_sendRequestNetworkInstancesMessage();
        }

        private void initNetworking()
        {
            if (udpSocket != null && udpSocket.Connected) return;

            udpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // Broadcast must be enabled on the socket before SendTo may target a broadcast
            // address.
            udpSocket.EnableBroadcast = true;
            // Checked before Bind, because the local address string is parsed as the bind address.
            if (Methods.LocalIPv4_ethernet == "") throw new Exception("Kon geen ethernetverbinding vinden.");
            udpSocket.Bind(new IPEndPoint(IPAddress.Parse(Methods.LocalIPv4_ethernet), Game.Settings.UDP.Port));

            broadcastAddress = IPAddress.Parse(Game.Settings.UDP.BroadcastAddress);

            Console.WriteLine("IP: "+ Methods.LocalIPv4_ethernet);
            Console.WriteLine("Port: " + Game.Settings.UDP.Port);

            // Sends go to the same port the socket is bound to, so peers configured with the same
            // port receive each other's broadcasts.
            broadcastEndpoint = new IPEndPoint(broadcastAddress, Game.Settings.UDP.Port);
            Console.WriteLine("UDP verbinding ingesteld.");
        }
        public override void RoomMultiplay_CloseNetworking()
        {
            // The goodbye message has to go out before Close, since sending needs the open socket.
            gdf_sendGoodByeMessage();
            udpSocket.Close();
        }

        /// <summary>
        /// toNetworkId is not used here: every message goes to the broadcast endpoint, and null
        /// messages or an ended room send nothing.
        /// </summary>
        public override void gdf_BroadcastMessage(byte[] message, byte toNetworkId = 0)
        {
            if (message != null && !RoomHasEnded)
            {
                udpSocket.SendTo(message, broadcastEndpoint);
            }
        }

        protected override void gdf_ReceiveBroadcasts()
        {
            int available = 0;
            try
            {
                // Reads every pending datagram each call. Available can count more than the next
                // datagram, so the buffer is cut to the bytes one Receive returns.
                while ((available = udpSocket.Available) > 0)
                {
                    byte[] message = new byte[available];
                    Array.Resize(ref message, udpSocket.Receive(message));

                    // An empty datagram has no id byte, so it is skipped.
                    if (message.Length == 0) continue;
                    var networkId = message[0];

                    // Datagrams carrying the local id are ignored, so this room never registers
                    // itself as a client.
                    if (networkId == LocalNetworkId) continue;

                    if (!NetworkClientExists(networkId))
                    {
                        ClientUDP client = new ClientUDP(networkId);
                        gdf_AddNetworkClient(client);
                    }
                    else
                    {
                        // Marks a known sender as alive: its last-received time is set to now and
                        // Active becomes true.
                        GetClient(networkId).LastMessageReceivedTime = DateTime.Now;
                        GetClient(networkId).Active = true;
                    }

                    // Runs after client registration, so the sender's client always exists when
                    // the message is processed.
                    gdf_ProcessBroadcast(message);

                }
            }
            catch
            {
            }
        }
    }
}
