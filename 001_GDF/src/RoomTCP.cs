using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace GDF
{
    public abstract class RoomTCP : RoomMultiplay
    {
        static TcpListener tcpListener;
        static ClientTCP localClient;
        static Task acceptTcpClientsTask;
        static Task refreshLobbyServerTask;

        byte clientCounter = 100;
        
        /// <summary>
        /// The whole list is swapped for a new one rather than changed in place, so LobbyServers
        /// always copies a complete list.
        /// </summary>
        volatile List<LobbyServer> lobbyServers = new List<LobbyServer>();

        /// <summary>
        /// Maximaal aantal clients die mogen verbinden met de server.
        /// </summary>
        public int MaxClients = 8;


        /// <summary>
        /// Het netwerk-ID wat bestaat in het netwerk.
        /// Deze vertegenwoordigd deze client en deze kan dus gebruikt worden om alle instanties te filteren die eigen zijn aan deze client.
        /// </summary>
        public override byte LocalNetworkId
        {
            get
            {               
                // The network id is unknown until a connection has been made.
                if (localClient == null)
                {
                    throw new Exception("Er is nog geen tcp verbinding gemaakt");
                }                
                return localClient.NetworkId;
            }
        }

        /// <summary>
        /// De client is verbonden met de server
        /// </summary>
        public override bool Connected
        {
            get
            {
                return (localClient != null && localClient.Connected);
            }
        }
        /// <summary>
        /// De verbinding met de server wordt geweigerd omdat 
        /// - de server vol zit
        /// - of de server gesloten is voor nieuwe clients
        /// </summary>
        public bool ConnectionRefused
        {
            get
            {
                return (localClient != null && localClient.ConnectionRefused);
            }
        }


        /// <summary>
        /// Deze poort wordt gebruikt voor de host
        /// </summary>
        public int Port
        {
            get
            {
                return localClient.Port;
            }
        }


        /// <summary>
        /// Vraagt alle servers op die geregistreerd zijn bij de lobby server
        /// </summary>
        public LobbyServer[] LobbyServers
        {
            get => lobbyServers.ToArray();
        }

        /// <summary>
        /// Zet het toelaten van nieuwe clients op true of false
        /// </summary>
        public static bool AcceptNewClients = true;

        /// <summary>
        /// Je bent de host (de hoofdserver) die gewoon meedraait in het spel
        /// </summary>
        public bool IsServer
        {
            get
            {
                // Only a host ever creates the accept task, so this tells a host apart from a
                // joining client.
                return acceptTcpClientsTask != null;
            }
        }

        

        protected RoomTCP()
        {

        }

        /// <summary>
        /// Only the host does this check. A client whose connection dropped is marked inactive
        /// once, and the other players get a message with that client's id as sender. Setting
        /// Active to false first makes sure the message is sent only once per drop.
        /// </summary>
        protected override void gdf_UpdateRoomMultiplay()
        {
            if (IsServer)
            {
                List<ClientMultiplay> clients = this.GetActiveNetworkClients;
                foreach (ClientTCP c in clients)
                {
                    if (!c.Connected && c.Active)
                    {
                        c.Active = false;
                        //verwijder de client
                        NetworkMessageBuilder msg = new NetworkMessageBuilder();
                        msg.AddByte(c.NetworkId);
                        msg.AddByte((byte)Enums.NetworkClientMessageType.UserDisconnected);
                        gdf_BroadcastMessage(msg.CreateMessage());
                    }
                }
            }
        }

        public override void gdf_BroadcastMessage(byte[] message, byte toNetworkId = 0)
        {
            // The first byte of every message is the id of the player that first sent it.
            byte networkId = message[0];

            // The host relays the message. With toNetworkId 0 it goes to every active client
            // except the original sender and the host itself; otherwise it goes only to the client
            // with that id.
            if (IsServer)
            {
                //stuur het bericht naar alle clients
                if (toNetworkId == 0)
                {
                    List<ClientMultiplay> clients = this.GetActiveNetworkClients;
                    foreach (ClientMultiplay client in clients)
                    {
                        if (!client.Active)
                        {                            
                            continue;
                        }                        
                        //de client is de oorspronkelijke verzender, dus het bericht wordt niet gestuurd
                        if (client.NetworkId == networkId)
                        {                            
                            continue;
                        }
                        //de client is deze host zelf, dus het bericht wordt niet gestuurd
                        if (client.NetworkId == LocalNetworkId)
                        {                            
                            continue;
                        }
                        //stuur het bericht naar de client
                        client.SendMessage(message);
                    }
                }

                else
                {
                    //stuur het bericht naar de daarvoor bestemde client
                    GetClient(toNetworkId).SendMessage(message);                   
                }
            }

            

            else if (Connected)
            {
                //de lokale verzender stuurt alle berichten naar de server
                localClient.SendMessage(message);               
            }
            
                        
        }

        protected override void gdf_ReceiveBroadcasts()
        {
            if (!Connected) return;

            if (IsServer)
            {
                // The host reads every client's socket but only keeps messages whose first byte
                // equals that client's own id. This way a client cannot send messages in another
                // player's name.
                foreach (ClientTCP c in GetNetworkClients)
                {
                    foreach (byte[] message in c.GetMessages())
                    {
                        //een bericht moet de verzender bevatten en van de client zelf afkomstig zijn
                        if (message == null || message.Length == 0 || message[0] != c.NetworkId)
                            continue;
                        gdf_ProcessBroadcast(message);                            
                    }
                }                
            }


            // Runs on both host and client. A sender id not seen before is added as a new network
            // client; a known one is marked active and gets its last-received time refreshed.
            foreach (byte[] message in localClient.GetMessages())
            {
                if (message == null || message.Length == 0)
                    continue;
                //lees de verzender uit
                byte networkId = message[0];
                //als het een verzender is die nog niet bestaat in deze cliënt, dan wordt deze hier toegevoegd
                if (!NetworkClientExists(networkId))
                {
                    ClientTCP client = new ClientTCP(networkId);
                    gdf_AddNetworkClient(client);
                }
                else
                {
                    GetClient(networkId).LastMessageReceivedTime = DateTime.Now;
                    GetClient(networkId).Active = true;
                }

                gdf_ProcessBroadcast(message);
            }
        }


        /// <summary>
        /// Runs on its own task until tcpListener no longer holds the listener it started with (null
        /// when networking closes, or a new host's listener). Pending() is polled so the loop never
        /// blocks inside AcceptTcpClient and can see that change; any exception is swallowed and
        /// the loop keeps going.
        /// </summary>
        private void acceptTcpClients()
        {            
            TcpListener listener = RoomTCP.tcpListener;
            while (RoomTCP.tcpListener == listener)
            {                
                try {
                    if (RoomTCP.tcpListener != listener)
                        return;

                    if (!RoomTCP.AcceptNewClients)
                        Thread.Sleep(50);

                    if (!listener.Pending())
                    {
                        System.Threading.Thread.Sleep(10);
                        continue;
                    }
                    TcpClient tcpClient = listener.AcceptTcpClient();
                    // Every accepted connection takes the next id, refused ones included, so ids
                    // start at 100 and can skip values. The counter is a byte and wraps after 255.
                    ClientTCP client = new ClientTCP(clientCounter++, tcpClient);

                    // A connection is admitted only while AcceptNewClients is set and the active
                    // count is below MaxClients. The check runs after the accept, so a refused
                    // client is still connected briefly and gets told so.
                    if (RoomTCP.AcceptNewClients && GetActiveNetworkClients.Count < MaxClients)
                    {                        
                        //stuur de nieuwe verzender-ID naar de volgende client
                        NetworkMessageBuilder msg = new NetworkMessageBuilder();
                        // Sent with sender byte 100 and carrying the new id as the third byte, so
                        // the joining client learns its own network id.
                        msg.AddByte(100);
                        msg.AddByte((byte)Enums.NetworkMessageType.NetworkId);
                        msg.AddByte(client.NetworkId);
                        client.SendMessage(msg.CreateMessage());

                        gdf_AddNetworkClient(client);                        
                        
                    }
                    else
                    {
                        NetworkMessageBuilder msg = new NetworkMessageBuilder();
                        msg.AddByte(100);
                        msg.AddByte((byte)Enums.NetworkMessageType.LobbyFull);
                        client.SendMessage(msg.CreateMessage());
                        // The short pause gives the refusal message time to go out before the
                        // socket is closed.
                        Thread.Sleep(100);
                        client.Close();
                    }
                }
                catch
                {

                }

            }
        }        

       

        /// <summary>
        /// Initialiseer de netwerkverbinding op deze client en start een server. 
        /// Je kunt deze client pas gebruiken als je summary.netwerkId een waarde geeft die niet 0 is
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        public bool InitNetworking_host(int port)
        {
            if (localClient != null && localClient.Connected)
                throw new Exception("Er bestaat al een netwerkverbinding. Sluit deze eerst.");

            try
            {
                tcpListener = new TcpListener(port);
                // Start is where a port in use fails.
                tcpListener.Start();
            }
            catch
            {
                throw new Exception("Er bestaat al een host op deze poort. Sluit deze eerst.");
            }


            acceptTcpClientsTask = new Task(acceptTcpClients, TaskCreationOptions.LongRunning);
            acceptTcpClientsTask.Start();

            // The host also joins its own server as a regular client through localhost, which is
            // how it gets its own network id.
            localClient = new ClientTCP("localhost", port);                       

            //ken aan deze instantie het eerste NetwerkInstanceId-reeks toe            
            Game.gdf_InstanceIdCounter = (uint)LocalNetworkId * 10000000;

            Console.WriteLine("TCP Server gestart (" + localClient.IPAddress.ToString() + ":" + port + ")");

            return localClient.Connected;
        }

       
        public bool InitNetworking_join(LobbyServer lobbyServer)
        {
            if (localClient != null && localClient.Connected)
                throw new Exception("Er bestaat al een netwerkverbinding. Sluit deze eerst.");


            return InitNetworking_join(lobbyServer.IpAddress, lobbyServer.Port);
            
        }

        /// <summary>
        /// Initialiseer de netwerkverbinding op deze client. 
        /// Je kunt deze client pas gebruiken als je summary.netwerkId een waarde geeft die niet 0 is
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        public bool InitNetworking_join(string ipAddress, int port)
        {
            if (localClient != null && localClient.Connected)
                throw new Exception("Er bestaat al een netwerkverbinding. Sluit deze eerst.");

            localClient = new ClientTCP(ipAddress, port);
            

            if (localClient.Connected)
            {                
                // The instance-id block is set only after a successful connection, because it
                // depends on LocalNetworkId.
                Game.gdf_InstanceIdCounter = (uint)LocalNetworkId * 10000000;

                Console.WriteLine("TCP verbinding gemaakt (" + localClient.IPAddress.ToString() + ":" + port + ")");
                
                //vraag de host om de lijst met netwerk instanties
                gdf_sendRequestNetworkInstancesMessage();
                return true;
            }                  
            else
                return false;


        }

        

        public override void RoomMultiplay_CloseNetworking()
        {
            // The goodbye message goes out first, while the connections are still open; it is only
            // queued, so the short pause gives it time to go out before the sockets are closed.
            gdf_sendGoodByeMessage();
            Thread.Sleep(100);

            // The lobby entry is removed while still connected, since RemoveLobbyServer returns
            // false when not connected.
            if (IsServer)
                RemoveLobbyServer();

            //alleen wanneer het spel op een host draait
            if (IsServer)
            {           
                //verbreek de verbindingen met alle clients
                List<ClientMultiplay> clients = this.GetActiveNetworkClients;
                foreach (ClientMultiplay client in clients)
                {
                    if (client != null)
                        client.Close();
                }
            }
            
            //verbreek de lokale verbinding
            if (localClient != null)
                localClient.Close();
           
            //stop het aannemen van clients
            if (IsServer)
            {
                if (tcpListener != null)
                {
                    tcpListener.Stop();
                    tcpListener = null;
                }
                // IsServer turns false, so this room can join another host afterwards.
                acceptTcpClientsTask = null;
            }
        }

        static string lobbyServerName = null;
        
        /// <summary>
        /// Only one lobby registration per process is allowed, because lobbyServerName is static.
        /// The refresh task is started even when the lobby reply does not contain "ok".
        /// </summary>
        public bool RegisterToLobbyServer(string gameKey, string serverName)
        {
            if (!IsServer) throw new Exception("Kan de server niet registeren in de lobby omdat er geen server is gestart");
            if (lobbyServerName != null) throw new Exception("Er is al een lobbyserver gestart");
            
            
            Console.Write("Registreren naar lobby server. Servernaam: " + serverName + ", GameKey: " + gameKey+ "...");

            string address = "http://lobby.example/gdf/tcpLobby/addServer.php";

            address += "?Poort=" + Methods.Base64Encode(this.Port.ToString());
            address += "&Naam=" + Methods.Base64Encode(serverName);
            address += "&SpelSleutel=" + Methods.Base64Encode(gameKey);



            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(address);
            req.Method = "GET";
            req.Accept = "text/html";
            req.UserAgent = "GDF";

            using HttpWebResponse response = (HttpWebResponse)req.GetResponse();
            string responseData = new System.IO.StreamReader(response.GetResponseStream()).ReadToEnd();

            // The name is stored once the lobby has answered, so a request that throws leaves
            // nothing registered.
            lobbyServerName = serverName;

            Console.WriteLine(responseData);


            refreshLobbyServerTask = new Task(refreshLobbyServer, TaskCreationOptions.LongRunning);
            refreshLobbyServerTask.Start();


            return responseData.Contains("ok");

        }

        /// <summary>
        /// Returns false when not connected or not registered. The stored name is cleared only when
        /// the lobby replies with "ok".
        /// </summary>
        public bool RemoveLobbyServer()
        {
            if (!Connected) return false;
            if (!IsServer) throw new Exception("Kan de server niet verwijderen in de lobby omdat je geen hosting server hebt gestart");
            if (lobbyServerName == null) return false;

            string address = "http://lobby.example/gdf/tcpLobby/deleteServer.php";

            address += "?Poort=" + Methods.Base64Encode(Port.ToString());
            address += "&Naam=" + Methods.Base64Encode(lobbyServerName);


            WebRequest req = WebRequest.Create(address);

            using HttpWebResponse response = (HttpWebResponse)req.GetResponse();
            string responseData = new System.IO.StreamReader(response.GetResponseStream()).ReadToEnd();

            if (responseData.Contains("ok"))
            {
                lobbyServerName = null;
                return true;
            }
            else
                return false;

        }

        /// <summary>
        /// Sends a refresh to the lobby every half second for as long as this host stays connected,
        /// so its lobby entry keeps current player counts. Failures are ignored and the loop simply
        /// tries again.
        /// </summary>
        void refreshLobbyServer()
        {            

            while (Connected)
            {
                string address = "http://lobby.example/gdf/tcpLobby/refreshServer.php";

                address += "?Poort=" + Methods.Base64Encode(Port.ToString());
                address += "&Naam=" + Methods.Base64Encode(lobbyServerName);
                address += "&AantalSpelers=" + Methods.Base64Encode(GetActiveNetworkClients.Count.ToString());
                // The status is 1 while new players can still join, 2 while connected but full or
                // closed, and 0 when not connected.
                address += "&Status=" + Methods.Base64Encode((Connected ? (RoomTCP.AcceptNewClients && GetActiveNetworkClients.Count < this.MaxClients) ? 1 : 2 : 0).ToString());
                address += "&MaxSpelers=" + Methods.Base64Encode(MaxClients.ToString());
            


                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(address);
                req.Method = "GET";
                req.Accept = "text/html";
                req.UserAgent = "GDF";

                try {
                    using HttpWebResponse response = (HttpWebResponse)req.GetResponse();
                    string responseData = new System.IO.StreamReader(response.GetResponseStream()).ReadToEnd();

                    if (!responseData.Contains("ok"))
                    {
                        throw new Exception("Kan de geregistreerde server in de lobby niet verversen");                       
                    }
                }
                catch
                {                    
                }

                Thread.Sleep(500);
            }

        }


        /// <summary>
        /// Parses the lobby reply as entries separated by ";", with empty parts skipped. On any
        /// error the list is empty, and the cached LobbyServers list is only replaced when the
        /// whole fetch succeeds.
        /// </summary>
        public List<LobbyServer> GetLobbyServersDirect(string gameKey)
        {
            List<LobbyServer> servers = new List<LobbyServer>();
            
            try
            {
                string address = "http://lobby.example/gdf/tcpLobby/servers.php";
                address += "?SpelSleutel=" + Methods.Base64Encode(gameKey);



                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(address);
                req.Method = "GET";
                req.Accept = "text/html";
                req.UserAgent = "GDF";

                using HttpWebResponse response = (HttpWebResponse)req.GetResponse();
                string responseData = new System.IO.StreamReader(response.GetResponseStream()).ReadToEnd();

                string[] serverData = responseData.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string s in serverData)
                {
                    servers.Add(new LobbyServer(s));
                }

                this.lobbyServers = servers;
            }
            catch
            {
            }


            return servers;
        }

        /// <summary>
        /// Fetches the list in the background. The results show up later through LobbyServers.
        /// </summary>
        public void StartRefreshingLobbyServers(string gameKey)
        {
            
            Task t = new Task(() => {
                GetLobbyServersDirect(gameKey);                
            });
            t.Start();
        }
    
    }
}
