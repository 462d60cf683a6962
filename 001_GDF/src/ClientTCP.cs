using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Urho;

namespace GDF
{
    /// <summary>
    /// Deze klasse bezit de TCP-verbinding met een andere machine: bij een server via een geaccepteerde TcpClient, bij een client door verbinding te maken met de server.
    /// Met SendMessage() wordt er een bericht naar de andere machine gestuurd, met GetMessages() worden de ontvangen berichten opgehaald.
    /// </summary>
    public class ClientTCP : ClientMultiplay
    {
        /// <summary>
        /// Stays null when the client is made with only a networkId. Connected, SendMessage and
        /// Close check for null, but IPAddress and Port read it without a check.
        /// </summary>
        private TcpClient tcpClient;
        private byte networkId;
        private uint instanceIdCounter;
        private DateTime lastMessageReceivedTime;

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

        // async tasks
        private Task receiveMessagesTask;
        private Task sendMessagesTask;

        private bool connectionRefused = false; // kan worden gebruikt als de lobby vol is

        public IPAddress IPAddress
        {
            get
            {
                return ((IPEndPoint)tcpClient.Client.RemoteEndPoint).Address;
            }
        }

        public bool Connected
        {
            get
            {
                return tcpClient != null && tcpClient.Connected;
            }
        }

        public bool ConnectionRefused
        {
            get => connectionRefused;
        }

        public int Port
        {
            get
            {
                return ((IPEndPoint)tcpClient.Client.RemoteEndPoint).Port;
            }
        }

        private object sendMessageLock = new object();
        private object receiveMessageLock = new object();
        /// <summary>
        /// Each list is read and changed only while its own lock is held.
        /// </summary>
        private volatile List<byte[]> messageQueue = new List<byte[]>(); // berichten die naar de andere machine moeten worden verstuurd
        private volatile List<byte[]> receivedMessages = new List<byte[]>(); // berichten die van de andere machine zijn ontvangen

        /// <summary>
        /// Copies and empties the buffer under one lock, so each received message is handed out
        /// once. Returns an empty list when nothing has arrived.
        /// </summary>
        public List<byte[]> GetMessages()
        {
            List<byte[]> messages = new List<byte[]>();
            lock(receiveMessageLock)
            {
                foreach(byte[] message in receivedMessages)
                {
                    messages.Add(message);
                }
                receivedMessages.Clear();
            }
            return messages;
        }


        private string name = "";
        private bool isServerSided = false;
        /// <summary>
        /// Maakt een client aan zonder verbinding
        /// </summary>
        /// <param name="networkId"></param>
        public ClientTCP(byte networkId)
        {
            this.networkId = networkId;
            isServerSided = false;
            lastMessageReceivedTime = DateTime.Now;
        }

        public ClientTCP(byte networkId, TcpClient tcpClient)
        {
            this.networkId = networkId;
            this.tcpClient = tcpClient;
            isServerSided = true;

            // The loops start only if the accepted socket is still connected. Otherwise this
            // object stays idle.
            if(Connected)
            {
                lastMessageReceivedTime = DateTime.Now;
                Console.WriteLine("Inkomende tcp client met id " + this.networkId);
                // Both loops run as long as the connection; LongRunning gives each its own thread,
                // so they do not starve the thread pool (and delay each other) on few cores.
                receiveMessagesTask = new Task(receiveMessages, TaskCreationOptions.LongRunning);
                receiveMessagesTask.Start();

                sendMessagesTask = new Task(sendMessages, TaskCreationOptions.LongRunning);
                sendMessagesTask.Start();
            }
        }

        /// <summary>
        /// Deze methode maakt verbinding met de opgegeven server
        /// </summary>
        /// <param name="hostname"></param>
        /// <param name="port"></param>
        public ClientTCP(string hostname, int port)
        {
            // verbinding maken met de server
            try
            {
                // Any failure while connecting or during the first exchange is swallowed by the
                // catch below, and Connected then reports false.
                tcpClient = new TcpClient(hostname, port);

                // ontvang alle informatie die nodig is
                byte[] message = readMessage(5000);
                if(message == null)
                {
                    Methods.WriteConsoleMessage("Geen network id ontvangen van server", ConsoleColor.Red, true);
                    Close();
                    return;
                }
                processMessage(message);

                if(Connected)
                {
                    lastMessageReceivedTime = DateTime.Now;                   
                    Console.WriteLine("Tcp client met id " + networkId + " gestart");
                    receiveMessagesTask = new Task(receiveMessages, TaskCreationOptions.LongRunning);
                    receiveMessagesTask.Start();

                    sendMessagesTask = new Task(sendMessages, TaskCreationOptions.LongRunning);
                    sendMessagesTask.Start();

                    connectionRefused = false;
                }
            }
            catch
            {

            }
        }


        public override void Close()
        {
            if(tcpClient != null)
            {
                tcpClient.Close();
            }
        }

        public override void SendMessage(byte[] message)
        {
            // Only queues the message; sendMessages does the writing. A null message or a closed
            // connection is logged and the message is dropped.
            if(message != null && tcpClient != null && tcpClient.Connected)
            {
                try
                {
                    lock(sendMessageLock)
                    {
                        messageQueue.Add(message);
                    }
                }
                catch
                {
                    Close();
                }
            }
            else
            {
                Methods.WriteConsoleMessage("Kan geen bericht sturen naar niet verbonden client (" + NetworkId + ")", ConsoleColor.Red, true);
            }
        }

        /// <summary>
        /// Deze methode verstuurt continue bericht die worden ontvangen via SendMessage() naar de andere machine
        /// </summary>
        private void sendMessages()
        {
            while(tcpClient != null && tcpClient.Client != null && tcpClient.Connected)
            {
                byte[][] currentMessageQueue;

                lock (sendMessageLock) // sluit de message queue
                {
                    // Taking a snapshot and clearing under the lock keeps SendMessage callers from
                    // waiting on network writes. Messages still go out in the order they were
                    // queued.
                    currentMessageQueue = messageQueue.ToArray(); // reserveer queue voor eigen gebruik
                    messageQueue.Clear(); // laat het bericht los zodat SendMessage() weer bruikbaar is
                }
                
                // verstuur alle berichten naar de andere machine
                foreach(byte[] m in currentMessageQueue) 
                {
                    try
                    {
                        // Assumes every message has at least three bytes (type at index 1, id at
                        // index 2). A shorter one throws and is skipped by the catch.
                        if(m[1] == (byte)Enums.NetworkMessageType.NetworkId)
                        {
                            Methods.WriteConsoleMessage("NetworkId " + m[2] + " verstuurd", ConsoleColor.Green, true);
                        }
                        tcpClient.GetStream().Write(m, 0, m.Length);
                        tcpClient.GetStream().Flush();
                    }
                    catch { }
                }
                // Keeps the loop from spinning while the queue is empty.
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Deze methode ontvangt alle verzonden berichten van de andere machine en slaat deze op
        /// </summary>
        private void receiveMessages()
        {
            try
            {
                while(tcpClient.Connected)
                {
                    byte[] message = readMessage(1000);

                    if(message == null)
                    {
                        if(Game.CurrentRoomTCP.IsServer)
                        {
                            continue;
                        }
                    }

                    if(message != null)
                    {
                        // Every complete message ends in eight bytes of 42, so a message of 8
                        // bytes or fewer has no content. It is printed raw instead of processed.
                        if(message.Length > 8)
                        {
                            // A message that fails is dropped; the loop goes on with the next one.
                            try { processMessage(message); } catch { }
                        }
                        else
                        {
                            Console.ForegroundColor = ConsoleColor.Red;
                            if(isServerSided)
                            Console.WriteLine("Server: ");
                            foreach(byte b in message)
                            {
                                Console.Write(b + " ");
                            }
                            Console.WriteLine();
                        }
                    }
                }
            }
            catch { }
        }

        private void pingClients()
        {

        }

        /// <summary>
        /// Deze methode haalt de eerste message op uit tcpClient
        /// </summary>
        /// <param name="timeoutms"></param>
        /// <returns></returns>
        private byte[] readMessage(int timeoutms)
        {
            byte[] message = null;

            if(tcpClient != null && tcpClient.Connected)
            {
                List<byte> data = new List<byte>();

                int enterByteCount = 0; // hoeveel keren is een enter byte achter elkaar binnengekomen?
                int timeout = 0;
               
                try
                {
                    // A message ends only after eight bytes of 42 in a row, and these stay in the
                    // returned array. A shorter run of 42s inside the content resets the count.
                    while(enterByteCount < 8) // op het moment dat network enter bytes door heen zijn gekomen, is het bericht compleet
                    {
                        while(tcpClient.Connected && !tcpClient.GetStream().DataAvailable)
                        {
                            Thread.Sleep(1);
                            // Counts 1 ms sleeps and is never reset between bytes, so timeoutms
                            // limits the waiting for the whole message, not per byte. Each sleep
                            // can last longer than 1 ms.
                            timeout++;
                            if(timeout >= timeoutms)
                            {
                                return null;
                            }
                        }

                        if(!tcpClient.Connected)
                        {
                            return null;
                        }

                        int b = tcpClient.GetStream().ReadByte();

                        // A -1 adds nothing and the loop keeps reading.
                        if(b != -1) // -1 is end of stream
                        {
                            data.Add((byte)b);

                            // Tel hoe vaak een enterbyte achter elkaar is geweest
                            if(b == 42)
                                enterByteCount++;
                            else
                                enterByteCount = 0;
                        }
                    }
                    // Only reached after a full terminator; on an exception message stays null.
                    message = data.ToArray();
                }
                catch
                {
                    
                }
            }
            return message;
        }

        /// <summary>
        /// Layout: byte 0 is the sender id, byte 1 the message type, and the rest depends on the
        /// type.
        /// </summary>
        private void processMessage(byte[] message)
        {
            NetworkMessageReader networkMessageReader = new NetworkMessageReader(message);
            byte senderNetworkId = networkMessageReader.PopByte();
            byte messageType = networkMessageReader.PopByte();

            // On the server side every message is relayed before local handling.
            // DirectMessageToServer goes to the client id in byte 2 unless that id is the server's
            // own, and all other types are broadcast with 0.
            if(isServerSided)
            {
                if(messageType == (byte)Enums.NetworkMessageType.DirectMessageToServer)
                {
                    byte clientNetworkId = networkMessageReader.PopByte();

                    if(clientNetworkId != Game.CurrentRoomMultiplay.LocalNetworkId)
                    {
                        Game.CurrentRoomMultiplay.gdf_BroadcastMessage(message, clientNetworkId);
                    }
                } else
                {
                    Game.CurrentRoomMultiplay.gdf_BroadcastMessage(message, 0);
                }
            }

            // NetworkId, SynchronisedFieldValue and LobbyFull are handled here and never reach
            // GetMessages.
            if(messageType == (byte)Enums.NetworkMessageType.NetworkId)
            {
                networkId = networkMessageReader.PopByte();
            }
            else if(messageType == (byte)Enums.NetworkMessageType.SynchronisedFieldValue)
            {
            }
            else if(messageType == (byte)Enums.NetworkMessageType.LobbyFull)
            {
                // Set before Close so callers can tell a full lobby apart from a failed
                // connection.
                connectionRefused = true;
                Close();
            }
            else
            {
                lock (receiveMessageLock)
                {
                    receivedMessages.Add(message);
                }
            }

            // Every processed message refreshes this time, including the types handled above.
            lastMessageReceivedTime = DateTime.Now;
        }
    }
}
