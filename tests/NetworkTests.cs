/*
 * Tests the engine's online highscores and its TCP and UDP multiplayer rooms, with the test itself
 * playing the remote player. Fresh resets the rooms' static networking state first. Host or
 * StartUdp then starts a room and completes the join handshake. Each test builds raw messages with
 * Msg and Send, and reads what the room sends back with Next and Header. Pump steps frames until a
 * room or NetUnit callback has written an expected line to the shared log. Every test closes its
 * peer and the room's networking in finally, so the next test can reuse ports and static state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using GDF;
using Urho;
using Xunit;

namespace GDF.Tests
{
    /// <summary>
    /// Online highscores, RoomTCP and the lobby, and RoomUDP. The other player is the test
    /// itself, speaking the protocol on loopback (TCP) or from 10.77.0.2 (UDP).
    /// </summary>
    public class NetworkTests
    {
        /// <summary>
        /// Shared by every test and every callback. Hook empties it each time a room starts, so
        /// Pump only ever matches lines written by the current room.
        /// </summary>
        static readonly List<string> log = new List<string>();

        /// <summary>
        /// Every message it receives is logged as "room &lt;sender&gt; &lt;message id&gt;
        /// &lt;value&gt;". Pump waits on that prefix.
        /// </summary>
        public class TcpRoom : RoomTCP
        {
            protected override void Start() { Hook(this); }
            protected override void Step() { }
            /// <summary>
            /// The value is logged with its default ToString, so a bool shows as True and an Int32
            /// 42 as 42.
            /// </summary>
            protected override void OnMessageReceived(byte from, byte messageId, object value) { Note("room " + from + " " + messageId + " " + value); }
        }

        public class UdpRoom : RoomUDP
        {
            protected override void Start() { Hook(this); }
            protected override void Step() { }
            protected override void OnMessageReceived(byte from, byte messageId, object value) { Note("room " + from + " " + messageId + " " + value); }
        }

        /// <summary>Hp at creation, Pace continually, Label and Armed by update, Kind at destruction.</summary>
        public class NetUnit : InstanceMultiplay
        {
            /// <summary>
            /// The creation message read at 235 expects 7, the value this field starts with.
            /// </summary>
            public int Hp = 7;
            public float Pace = 3.5f;
            public string Label = "";
            public bool Armed;
            public Type Kind;

            public NetUnit(uint id) : base(id) { }
            /// <summary>
            /// Chosen so the room keeps sending Pace messages of their own accord. The sync tests
            /// count on this when they wait for two of them at 280.
            /// </summary>
            public override Enums.NetworkSynchronisationMode SynchonisationMode => Enums.NetworkSynchronisationMode.SendContinually;
            public override List<string> SynchronizedFields_creation => new List<string> { "Hp" };
            public override List<string> SynchronizedFields_continually => new List<string> { "Pace" };
            public override List<string> SynchronizedFields_update => new List<string> { "Label", "Armed" };
            public override List<string> SynchronizedFields_destruction => new List<string> { "Kind" };

            /// <summary>
            /// Copies every synced field from the buffer, whatever the message type. The log line
            /// therefore shows the values accumulated so far: the destruction line at 302 still
            /// carries Label "abc" from the earlier update.
            /// </summary>
            public override void NetworkValuesReceived(Enums.NetworkMessageType messageType, Instance buffer)
            {
                NetUnit b = (NetUnit)buffer;
                Hp = b.Hp; Pace = b.Pace; Label = b.Label; Armed = b.Armed; Kind = b.Kind;
                // Pace is formatted with the invariant culture so the line reads "0.5" or "4.5" on
                // any machine. Kind is null until a destruction message sets it, hence ?.Name.
                Note(messageType + " " + Id + " " + Hp + " " + Pace.ToString(CultureInfo.InvariantCulture) + " " + Label + " " + Armed + " " + Kind?.Name);
            }

            protected override void OnMessageReceived(byte from, byte messageId, object value) { Note("unit " + Id + " " + from + " " + messageId + " " + value); }
            protected override void Start() { }
            protected override void Step_Master() { }
            protected override void Step_Slave() { }
        }

        /// <summary>
        /// Locks log so that any thread can add a line while Pump or an assertion is reading it.
        /// </summary>
        static void Note(string line) { lock (log) { log.Add(line); } }
        static void Joined(ClientMultiplay client) { Note("joined " + client.NetworkId); }
        static void Left(ClientMultiplay client) { Note("left " + client.NetworkId); }
        static void Added(Instance instance) { Note("added " + instance.Id); }
        static void Removed(Instance instance) { Note("destroyed " + instance.Id); }

        /// <summary>
        /// Clears the log before subscribing. It runs from Start, so a fresh room never sees lines
        /// left by an earlier test.
        /// </summary>
        static void Hook(RoomMultiplay room)
        {
            lock (log) { log.Clear(); }
            room.OnNetworkClientConnected += Joined;
            room.OnNetworkClientLeft += Left;
            room.OnNetworkInstanceAdded += Added;
            room.OnNetworkInstanceDestroyed += Removed;
        }

        /// <summary>Steps frames until a log line starts with expected (4 s at most).</summary>
        static void Pump(string expected)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 4000)
            {
                lock (log)
                {
                    // The match is a prefix match. A test that also needs the exact line checks
                    // log itself, as at 314.
                    foreach (string line in log) if (line.StartsWith(expected)) return;
                }
                // Steps a frame between checks, because the room only handles incoming messages
                // and raises its events while frames run.
                Harness.Step();
                Thread.Sleep(5);
            }
            // The failure text lists every logged line joined by " | ", so a timeout shows what
            // did arrive.
            lock (log) { Assert.Fail("'" + expected + "' niet gezien in: " + string.Join(" | ", log)); }
        }

        /// <summary>A message of the parts in order: int, enum and Type (its assembly type id) as a byte, long as an int.</summary>
        static byte[] Msg(params object[] parts)
        {
            // Each part is encoded in order. Unlike Msg's other cases, a uint, float, string, bool
            // or short goes through AddObject unchanged.
            NetworkMessageBuilder builder = new NetworkMessageBuilder();
            foreach (object part in parts)
            {
                // Convert.ToByte throws OverflowException for values above 255, so int and enum
                // parts must fit in a byte. Sender ids such as 100 and message kinds such as 30
                // do.
                if (part is int || part is Enum) builder.AddByte(Convert.ToByte(part));
                else if (part is long) builder.AddInt((int)(long)part);
                else if (part is Type) builder.AddByte(TypeId((Type)part));
                else builder.AddObject(part);
            }
            // Msg(100, 30, 101) yields sender 100, kind 30 and then 101. This is the exact byte
            // sequence that Host's Assert.Equal compares against the room's output.
            return builder.CreateMessage();
        }

        /// <summary>A creation message for a NetUnit at (1, 2, 3) with Hp 9 and Pace 0.5.</summary>
        static byte[] Made(int from, uint id) { return Msg(from, 10, typeof(NetUnit), id, 1f, 2f, 3f, 9L, 0.5f); }

        /// <summary>
        /// A UDP message always goes to the room's address on Game.Settings.UDP.Port. StartUdp sets
        /// that port to the one the test's own clients bind.
        /// </summary>
        static void Send(object peer, byte[] message)
        {
            if (peer is TcpClient) ((TcpClient)peer).GetStream().Write(message, 0, message.Length);
            else ((UdpClient)peer).Send(message, message.Length, new IPEndPoint(IPAddress.Parse("10.77.0.1"), Game.Settings.UDP.Port));
        }

        /// <summary>
        /// The peer's next message whose second byte is kind (0: any), stepping frames while
        /// nothing has arrived (4 s at most). TCP messages end in eight bytes 42.
        /// </summary>
        static byte[] Next(object peer, byte kind)
        {
            // A null result here marks the UDP path for the rest of the method.
            TcpClient tcp = peer as TcpClient;
            // Caps a blocking ReadByte at 3 s, so a message cut short fails instead of hanging the
            // run.
            if (tcp != null) tcp.GetStream().ReadTimeout = 3000;
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 4000)
            {
                // Nothing waiting: run a frame so the room can send, then poll again.
                if (tcp != null ? !tcp.GetStream().DataAvailable : ((UdpClient)peer).Available == 0)
                {
                    Harness.Step();
                    Thread.Sleep(5);
                    continue;
                }
                List<byte> message = new List<byte>();
                IPEndPoint from = null;
                // A UDP datagram is one whole message, so the TCP byte loop below is skipped.
                if (tcp == null) message.AddRange(((UdpClient)peer).Receive(ref from));
                // TCP reads byte by byte until eight 42 bytes in a row. For example, the bytes 42
                // 42 7 42 leave run at 1, 2, 0, 1, so a shorter run of 42s inside a message does
                // not end it.
                for (int run = 0; tcp != null && run < 8;)
                {
                    int b = tcp.GetStream().ReadByte();
                    message.Add((byte)b);
                    run = b == 42 ? run + 1 : 0;
                }
                // A message of another kind is consumed and dropped, then the loop waits for the
                // next one.
                if (kind == 0 || message[1] == kind) return message.ToArray();
            }
            // Assert.Fail throws. The return only satisfies the compiler.
            Assert.Fail("geen bericht van soort " + kind);
            return null;
        }

        /// <summary>Checks a NetUnit sync message's sender and instance id; returns the reader at its fields.</summary>
        static NetworkMessageReader Header(byte[] message, byte from, uint id)
        {
            // Assert.Equal compares boxed values, so each expected element must have the same type
            // as the value popped: byte, byte, byte, uint.
            NetworkMessageReader reader = new NetworkMessageReader(message);
            // Array elements are evaluated left to right, so the four pops read the header in
            // order. The second entry compares message[1] with itself, which skips the kind byte
            // without checking it.
            Assert.Equal(new object[] { from, message[1], TypeId(typeof(NetUnit)), id }, new object[] { reader.PopByte(), reader.PopByte(), reader.PopByte(), reader.PopUint() });
            return reader;
        }

        /// <summary>
        /// Needs a current multiplay room, so it is only valid after Host or StartUdp has started
        /// one.
        /// </summary>
        static byte TypeId(Type type) { return Game.CurrentRoomMultiplay.GetAssemblyTypeId(type); }

        /// <summary>
        /// Each network test starts clean whatever ran before: what an earlier test left of RoomTCP's
        /// connection, RoomUDP's socket, the static player list and the lobby name is closed and
        /// emptied, and the id counter holds no player's block, so only the test's own connection
        /// can set it.
        /// </summary>
        static void Fresh()
        {
            // Private statics are reached by reflection, because the rooms keep this state across
            // Harness.Start calls.
            const BindingFlags statics = BindingFlags.NonPublic | BindingFlags.Static;
            ((TcpListener)typeof(RoomTCP).GetField("tcpListener", statics).GetValue(null))?.Stop();
            ((ClientTCP)typeof(RoomTCP).GetField("localClient", statics).GetValue(null))?.Close();
            ((Socket)typeof(RoomUDP).GetField("udpSocket", statics).GetValue(null))?.Close();
            // The old objects are stopped and closed first and only then nulled, so nothing left
            // open keeps a port bound.
            foreach (string name in new[] { "tcpListener", "localClient", "acceptTcpClientsTask", "lobbyServerName" }) typeof(RoomTCP).GetField(name, statics).SetValue(null, null);
            FieldInfo clients = typeof(RoomMultiplay).GetField("gdf_NetworkClients", statics);
            // The old clients are closed, and the list is then replaced rather than cleared.
            foreach (ClientMultiplay client in ((SortedList<byte, ClientMultiplay>)clients.GetValue(null)).Values) client.Close();
            clients.SetValue(null, new SortedList<byte, ClientMultiplay>());
            RoomTCP.AcceptNewClients = true;
            // A new room then starts its instance ids from zero.
            Game.gdf_InstanceIdCounter = 0;
        }

        /// <summary>A host on port with the test joined as player 101.</summary>
        static TcpRoom Host(int port, out TcpClient peer)
        {
            // Fresh must come before Harness.Start, because starting the room runs Hook and begins
            // networking on the static state.
            Fresh();
            TcpRoom room = Harness.Start<TcpRoom>();
            Assert.True(room.InitNetworking_host(port));
            // The test connects as the first player. The host's first message to it must be kind
            // 30 carrying id 101, and the room must also log that it joined.
            peer = new TcpClient("127.0.0.1", port);
            try
            {
                Assert.Equal(Msg(100, 30, 101), Next(peer, 30));
                Pump("joined 101");
            }
            catch
            {
                // On a failed handshake, the socket and the host are closed before the rethrow, so
                // a later test can still bind its port.
                peer.Close();
                room.CloseNetworking();
                throw;
            }
            return room;
        }

        /// <summary>Online highscores as a game uses them: scores stored online come back ordered and limited.</summary>
        [Fact]
        public void OnlineHighscoresComeBackOrderedAndLimited()
        {
            // A fresh GUID key keeps each run's scores apart from those of earlier runs.
            string game = "t5-" + Guid.NewGuid().ToString("N");
            Assert.True(Methods.HighscoreOnline_InsertNew(game, "1", 50, 30, "Ann"));
            Assert.True(Methods.HighscoreOnline_InsertNew(game, "1", 80, 20, "Bob"));
            // The apostrophe here, and the backslash at 212, check that names survive storage
            // unchanged, as 215 and 219 confirm.
            Assert.True(Methods.HighscoreOnline_InsertNew(game, "1", 80, 10, "O'Neil"));
            Assert.True(Methods.HighscoreOnline_InsertNew(game, "2", 99, 5, @"C:\Temp"));
            List<Highscore> top = Methods.HighscoreOnline_GetRecords(game, "1", 2);
            Assert.Equal(2, top.Count);
            // Bob and O'Neil both score 80. O'Neil comes first with Tijdsduur 10 against Bob's 20,
            // and the limit of 2 leaves out Ann.
            Assert.Equal("O'Neil 10 Bob", top[0].Spelernaam + " " + top[0].Tijdsduur + " " + top[1].Spelernaam);
            List<Highscore> all = Methods.HighscoreOnline_GetRecords(game);
            Assert.Equal(3, all.Count);
            // Ann, with the lowest score of 50, comes last in the unlimited list.
            Assert.Equal(game + " 1 Ann 50", all[2].Spelnaam + " " + all[2].Level + " " + all[2].Spelernaam + " " + all[2].Score);
            Assert.Equal(@"C:\Temp", Methods.HighscoreOnline_GetRecords(game, "2")[0].Spelernaam);
        }

        /// <summary>TCP multiplayer as a game uses it: a host starts, a player joins, and each one's instance appears on the other.</summary>
        [Fact]
        public void TcpPlayersSeeEachOthersInstances()
        {
            TcpRoom room = Host(47651, out TcpClient peer);
            try
            {
                // The host's own id is 100, so the first joining player gets 101.
                Assert.Equal(100, room.LocalNetworkId);
                NetUnit unit = (NetUnit)room.InstanceCreate(new Vector3(4, 0, 0), typeof(NetUnit));
                Assert.True(unit.IsMaster);
                // The room's creation message starts with x = 4 from the create position.
                NetworkMessageReader made = Header(Next(peer, 10), 100, unit.Id);
                Assert.Equal(4f, made.PopFloat());
                // Skips y and z, two 4-byte floats.
                made.SkipBytes(8);
                // Then come the creation field Hp (7) and the continual field Pace (3.5).
                Assert.Equal(7, made.PopInt());
                Assert.Equal(3.5f, made.PopFloat());

                // The player creates its own unit. Its id 1010000000 is 101 × 10,000,000.
                Send(peer, Made(101, 1010000000));
                // The logged values come from the message: Hp 9 and Pace 0.5, as built by Made.
                Pump("Creation 1010000000 9 0.5");
                Pump("added 1010000000");
                NetUnit slave = (NetUnit)room.GetInstance(1010000000);
                Assert.False(slave.IsMaster);
                Assert.Equal(101, slave.OwnerNetworkId);
                Assert.Equal(new Vector3(1, 2, 3), slave.Position);
            }
            finally
            {
                peer.Close();
                room.CloseNetworking();
            }
        }

        /// <summary>
        /// TCP sync: a player's request is answered; continual, update (at once, and once after the
        /// interval) and destruction sync run both ways; messages go to all other players, to the
        /// room itself and to a remote master (incoming ones take the UDP test's path).
        /// </summary>
        [Fact]
        public void TcpSyncAndMessagesRunBothWays()
        {
            TcpRoom room = Host(47652, out TcpClient peer);
            try
            {
                // The creation message sent when the unit is created is read and dropped, before
                // the player makes its own request.
                NetUnit unit = (NetUnit)room.InstanceCreate(Vector3.Zero, typeof(NetUnit));
                Next(peer, 10);
                // In answer to the request, the host sends a kind 24 reply carrying 101 and 0u. It
                // then sends the unit's creation again and a continual message with Pace 3.5.
                Send(peer, Msg(101, 23));
                Assert.Equal(Msg(100, 24, 101, 0u), Next(peer, 24));
                Header(Next(peer, 10), 100, unit.Id);
                Assert.Equal(3.5f, Header(Next(peer, 9), 100, unit.Id).PopFloat());

                unit.Label = "nu";
                unit.Armed = true;
                // A plain SendUpdate sends Label and Armed at once, in that order.
                unit.SendUpdate();
                NetworkMessageReader update = Header(Next(peer, 13), 100, unit.Id);
                Assert.Equal("nu", update.PopString().TrimEnd());
                Assert.True(update.PopBool());
                unit.Label = "later";
                // AfterInterval sends the update later. The loop at 280 then shows it arrives only
                // once.
                unit.SendUpdate(Enums.NetworkMessageTime.AfterInterval);
                Assert.Equal("later", Header(Next(peer, 13), 100, unit.Id).PopString().TrimEnd());
                // Reads until two more continual messages have arrived. Any further update message
                // met on the way fails the test.
                for (int continual = 0; continual < 2;)
                {
                    byte[] message = Next(peer, 0);
                    Assert.NotEqual(13, message[1]);
                    if (message[1] == 9) continual++;
                }
                // Kind is set before Destroy so the destruction message carries it as a type id.
                unit.Kind = typeof(TcpRoom);
                unit.Destroy();
                NetworkMessageReader end = Header(Next(peer, 11), 100, unit.Id);
                end.PopFloat();
                // The float popped before it is skipped. In the matching incoming message at 301,
                // that float sets Pace.
                Assert.Equal(TypeId(typeof(TcpRoom)), end.PopByte());

                Send(peer, Made(101, 1010000000));
                // Only Pace follows the header. The log line expects Hp 9 to be kept from the
                // creation message.
                Send(peer, Msg(101, 9, typeof(NetUnit), 1010000000u, 4.5f));
                Pump("Continually 1010000000 9 4.5");
                Send(peer, Msg(101, 13, typeof(NetUnit), 1010000000u, "abc", true));
                Pump("Update 1010000000 9 4.5 abc True");
                ((NetUnit)room.GetInstance(1010000000)).SendMessageToMaster(6, (short)3);
                // A slave's message goes to its master's player 101. It names the instance,
                // message id 6, the value type Int16 and the value.
                Assert.Equal(Msg(100, 20, 101, 1010000000u, 6, Enums.NetworkMessageValueType.Int16, (short)3), Next(peer, 20));
                ((NetUnit)room.GetInstance(1010000000)).SendMessageToMaster(7, true);
                Assert.Equal(Msg(100, 20, 101, 1010000000u, 7, Enums.NetworkMessageValueType.Bool, true), Next(peer, 20));
                Send(peer, Msg(101, 11, typeof(NetUnit), 1010000000u, 5.5f, typeof(NetUnit)));
                Pump("Destruction 1010000000 9 5.5 abc True NetUnit");
                Pump("destroyed 1010000000");
                Assert.False(room.InstanceExists(1010000000u));

                // Without a receiver, a room message goes to the other player, 101.
                room.SendMessageToRoom(9, 2.5f);
                Assert.Equal(Msg(100, 21, 101, 9, Enums.NetworkMessageValueType.Single, 2.5f), Next(peer, 21));
                room.SendMessageToRoom(9, true);
                Assert.Equal(Msg(100, 21, 101, 9, Enums.NetworkMessageValueType.Bool, true), Next(peer, 21));
                // Addressed to the room's own id 100, the message is handled locally and logged as
                // room 100 10 True.
                room.SendMessageToRoom(100, 10, true);
                Pump("room 100 10 True");
                // Incoming room message: sender 101 addresses room 100 with id 11 and a string
                // value.
                Send(peer, Msg(101, 21, 100, 11, Enums.NetworkMessageValueType.String, "hello"));
                Pump("room 101 11 hello");
                // Pump only matched a prefix. The whole line must match here.
                lock (log) { Assert.Contains("room 101 11 hello", log); }
                string error = "";
                // A double has no value type in these messages, so sending one throws. The message
                // text is checked below.
                try { room.SendMessageToRoom(101, 1, 2.0); }
                catch (Exception ex) { error = ex.Message; }
                Assert.Contains("Double wordt niet ondersteund", error);
            }
            finally
            {
                peer.Close();
                room.CloseNetworking();
            }
        }

        /// <summary>TCP hosts: a full host refuses (the id still counted); a dropped player and one saying goodbye are reported.</summary>
        [Fact]
        public void TcpHostRefusesWhenFullAndReportsLeavers()
        {
            TcpRoom room = Host(47654, out TcpClient peer);
            TcpClient other = null;
            try
            {
                room.InstanceCreate(Vector3.Zero, typeof(NetUnit));
                // With the host and player 101 already counted, two clients fill the room.
                room.MaxClients = 2;
                using (TcpClient refused = new TcpClient("127.0.0.1", 47654))
                {
                    // The refused connection gets a single kind 32 message. ReadByte then returns
                    // -1 because the host has closed the stream.
                    Assert.Equal(Msg(100, 32), Next(refused, 32));
                    Assert.Equal(-1, refused.GetStream().ReadByte());
                }
                room.MaxClients = 3;
                other = new TcpClient("127.0.0.1", 47654);
                // The new player gets 103, not 102: the refused connection used 102.
                Assert.Equal(Msg(100, 30, 103), Next(other, 30));
                Pump("joined 103");
                Assert.Equal(3, room.GetActiveNetworkClients.Count);

                other.Close();
                Pump("left 103");
                // The host tells the remaining player that 103 has left.
                Assert.Equal(Msg(103, 22), Next(peer, 22));
                // Player 101 says goodbye itself, rather than dropping its connection.
                Send(peer, Msg(101, 22));
                Pump("left 101");
                // Only one client is left, where there were three at 346.
                Assert.Single(room.GetActiveNetworkClients);
            }
            finally
            {
                other?.Close();
                peer.Close();
                room.CloseNetworking();
            }
        }

        /// <summary>
        /// The lobby: the host's lobby entry is read back refreshed and shown as a UI bar that is clicked,
        /// removed and shown again; closing leaves the lobby, and the room can host and register again.
        /// </summary>
        [Fact]
        public void TcpHostRegistersRefreshesAndLeavesLobby()
        {
            // A fresh lobby key per run, so GetLobbyServersDirect only sees this test's hosts.
            string key = "t5-" + Guid.NewGuid().ToString("N");
            TcpRoom room = Host(47655, out TcpClient peer);
            try
            {
                Assert.True(room.RegisterToLobbyServer(key, "Testhost"));
                LobbyServer entry = null;
                // Polls every 50 ms for up to 4 s, until the entry shows MaxPlayers 8.
                for (Stopwatch watch = Stopwatch.StartNew(); entry == null && watch.ElapsedMilliseconds < 4000; Thread.Sleep(50))
                {
                    List<LobbyServer> servers = room.GetLobbyServersDirect(key);
                    if (servers.Count == 1 && servers[0].MaxPlayers == 8) entry = servers[0];
                }
                // Two players are counted: the host and the joined test.
                Assert.Equal("127.0.0.1 47655 Testhost 2 Open", entry.IpAddress + " " + entry.Port + " " + entry.Name + " " + entry.PlayerAmount + " " + entry.Status);
                Assert.Single(room.LobbyServers);

                entry.CreateUIbar(2, 3, 12, Color.Black, Color.White);
                Text2d players = room.GetText2d("12700147655_players");
                // The bar's displayed text is read through the private text field by reflection.
                Assert.Equal("2 / 8", ((Text)typeof(Text2d).GetField("text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(players)).Value);
                // Moves the cursor onto the bar before the left button goes down for a frame.
                Harness.MoveCursor(5, 3.5f);
                Harness.Input.SetMouseButtonDown(MouseButton.Left, true);
                Harness.Step();
                Assert.True(entry.UIbarClicked);
                Harness.Input.SetMouseButtonDown(MouseButton.Left, false);
                entry.DeleteUIbar();
                Assert.False(entry.UIbarCreated);
                entry.CreateUIbar(2, 3, 12, Color.Black, Color.White);
                // Creating the bar again after DeleteUIbar gives a button that is not deleted.
                Assert.False(room.GetButton2d("12700147655_button").IsDeleted);

                room.CloseNetworking();
                // Closing the host removes its lobby entry.
                Assert.Empty(room.GetLobbyServersDirect(key));
                // A new port, and the same room, can host and register again.
                Assert.True(room.InitNetworking_host(47659));
                Assert.True(room.RegisterToLobbyServer(key, "Opnieuw"));
            }
            finally
            {
                peer.Close();
                room.CloseNetworking();
            }
        }

        /// <summary>
        /// The test's own host socket, stored in a static field so the Serve thread can use it.
        /// </summary>
        static TcpListener lobbyHost;
        /// <summary>
        /// Assigned by the Serve thread. It is only used after host.Join, so the assignment is
        /// complete when it is read.
        /// </summary>
        static TcpClient served;

        /// <summary>The test's host side: accepts one player and sends it the given message.</summary>
        static void Serve(object message)
        {
            // Blocks until the room connects, so Serve runs on its own thread while
            // InitNetworking_join connects.
            served = lobbyHost.AcceptTcpClient();
            Send(served, (byte[])message);
        }

        /// <summary>
        /// The lobby: after hosting once, a player joins a lobby entry: refused first, then given id 105;
        /// it asks for the instances, instances cross both ways, and closing says goodbye.
        /// </summary>
        [Fact]
        public void TcpPlayerJoinsFromLobby()
        {
            string key = "t5-" + Guid.NewGuid().ToString("N");
            Fresh();
            lobbyHost = new TcpListener(IPAddress.Loopback, 47656);
            lobbyHost.Start();
            TcpRoom room = Harness.Start<TcpRoom>();
            try
            {
                // Registers the test's listener port in the lobby over the lobby's web service,
                // with each parameter Base64-encoded. The single entry read at 437 then points at
                // lobbyHost.
                Methods.WebResponse("http://lobby.example/gdf/tcpLobby/addServer.php?Poort=" + Methods.Base64Encode("47656") + "&Naam=" + Methods.Base64Encode("Peerhost") + "&SpelSleutel=" + Methods.Base64Encode(key));
                room.InitNetworking_host(47657);
                room.CloseNetworking();
                // Clears the lines logged while hosting, so they cannot satisfy a later Pump.
                lock (log) { log.Clear(); }
                LobbyServer entry = Assert.Single(room.GetLobbyServersDirect(key));

                Thread host = new Thread(Serve);
                // The first connection is answered with a kind 32 message, so the join fails and
                // ConnectionRefused is set.
                host.Start(Msg(100, 32));
                Assert.False(room.InitNetworking_join(entry));
                Assert.True(room.ConnectionRefused);
                host.Join();
                served.Close();
                host = new Thread(Serve);
                // The second connection is answered with id 105, so the join succeeds.
                host.Start(Msg(100, 30, 105));
                Assert.True(room.InitNetworking_join(entry));
                host.Join();
                Assert.Equal(105, room.LocalNetworkId);
                Assert.False(room.IsServer);
                // Once joined, the room asks the host for its instances.
                Assert.Equal(Msg(105, 23), Next(served, 23));

                // The host's unit id 1000000005 lies in player 100's block.
                Send(served, Made(100, 1000000005));
                Pump("added 1000000005");
                Pump("joined 100");
                NetUnit unit = (NetUnit)room.InstanceCreate(Vector3.Zero, typeof(NetUnit));
                // The room's first instance as player 105 is 105 × 10,000,000 = 1050000000.
                Assert.Equal(1050000000u, unit.Id);
                Header(Next(served, 10), 105, unit.Id);
                room.CloseNetworking();
                // Closing sends goodbye as player 105.
                Assert.Equal(Msg(105, 22), Next(served, 22));
            }
            finally
            {
                served?.Close();
                lobbyHost.Stop();
                room.CloseNetworking();
            }
        }

        /// <summary>UDP settings: Auto derives the network settings from gdfnet's Ethernet interfaces (10.77.0.1/24, 10.77.0.2/24).</summary>
        [Fact]
        public void UdpSettingsComeFromEthernet()
        {
            // The current values are saved so finally can restore them after Auto overwrites them.
            string network = Game.Settings.UDP.HostNetwork, broadcast = Game.Settings.UDP.BroadcastAddress;
            try
            {
                Game.Settings.UDP.Auto();
                // The host network keeps the first three octets, and the broadcast address ends in
                // .255.
                Assert.Equal("10.77.0 10.77.0.255", Game.Settings.UDP.HostNetwork + " " + Game.Settings.UDP.BroadcastAddress);
            }
            finally
            {
                Game.Settings.UDP.HostNetwork = network;
                Game.Settings.UDP.BroadcastAddress = broadcast;
            }
        }

        /// <summary>
        /// StartUdp stores host network, broadcast address and port here, in that order, for
        /// StopUdp to restore. StartUdp must therefore run before StopUdp.
        /// </summary>
        static object[] udpSettings;

        /// <summary>A RoomUDP on 10.77.0.1 with the test as player 2 on 10.77.0.2; checks the room's request.</summary>
        static UdpRoom StartUdp(out UdpClient peer)
        {
            Fresh();
            peer = new UdpClient(new IPEndPoint(IPAddress.Parse("10.77.0.2"), 47658));
            // The settings are saved before they are overwritten, so StopUdp can restore them.
            udpSettings = new object[] { Game.Settings.UDP.HostNetwork, Game.Settings.UDP.BroadcastAddress, Game.Settings.UDP.Port };
            Game.Settings.UDP.HostNetwork = "10.77.0.1";
            // Broadcasting to the test's own address delivers the room's broadcasts straight to
            // peer.
            Game.Settings.UDP.BroadcastAddress = "10.77.0.2";
            Game.Settings.UDP.Port = 47658;
            UdpRoom room = null;
            try
            {
                room = Harness.Start<UdpRoom>();
                // The UDP room takes network id 1.
                Assert.Equal(1, room.LocalNetworkId);
                // On start, the room sends its own request as player 1.
                Assert.Equal(Msg(1, 23), Next(peer, 23));
            }
            catch
            {
                // StopUdp accepts a null room, for when Harness.Start itself threw.
                StopUdp(room, peer);
                throw;
            }
            return room;
        }

        /// <summary>Closes the room (unless null) and the peer and puts the UDP settings back.</summary>
        static void StopUdp(UdpRoom room, UdpClient peer)
        {
            room?.CloseNetworking();
            peer.Close();
            Game.Settings.UDP.HostNetwork = (string)udpSettings[0];
            Game.Settings.UDP.BroadcastAddress = (string)udpSettings[1];
            Game.Settings.UDP.Port = (int)udpSettings[2];
        }

        /// <summary>UDP multiplayer as a game uses it: a request is answered, instances (also of player 12 on 10.77.1.12), sync and messages cross by UDP, closing says goodbye.</summary>
        [Fact]
        public void UdpPeersExchangeInstancesSyncAndMessages()
        {
            UdpRoom room = StartUdp(out UdpClient peer);
            try
            {
                // Pace is changed after the creation message has gone, so 6.5 can only reach the
                // test by continual sync.
                NetUnit unit = (NetUnit)room.InstanceCreate(Vector3.Zero, typeof(NetUnit));
                unit.Pace = 6.5f;
                // Ids lie in the owner's block of 10,000,000, so player 1's ids divide to 1.
                Assert.Equal(1u, unit.Id / 10000000);
                Header(Next(peer, 10), 1, unit.Id);
                // After the test's request, the room sends the unit's creation again and then
                // reports that player 2 joined.
                Send(peer, Msg(2, 23));
                Header(Next(peer, 10), 1, unit.Id);
                Pump("joined 2");
                Assert.Equal(6.5f, Header(Next(peer, 9), 1, unit.Id).PopFloat());

                // Player 2's first id is 2 × 10,000,000.
                Send(peer, Made(2, 20000000));
                Pump("Creation 20000000 9 0.5");
                Assert.False(((NetUnit)room.GetInstance(20000000)).IsMaster);
                // Player 12's ids begin with this room's id 1, but lie in 12's block.
                using (UdpClient twelve = new UdpClient(new IPEndPoint(IPAddress.Parse("10.77.1.12"), 47658)))
                {
                    // The datagram comes from another address. Its sender byte 12 makes that
                    // player the instance's owner, as checked at 549.
                    Send(twelve, Made(12, 120000000));
                    Pump("Creation 120000000 9 0.5");
                }
                NetUnit other = (NetUnit)room.GetInstance(120000000);
                Assert.Equal(new object[] { false, (byte)12 }, new object[] { other.IsMaster, other.OwnerNetworkId });
                // The long is written as an int, matching the Int32 value type, and is logged as
                // 42.
                Send(peer, Msg(2, 21, 1, 7, Enums.NetworkMessageValueType.Int32, 42L));
                Pump("room 2 7 42");
                // A message to the room's own unit, by instance id, with message id 5 and Byte
                // value 77.
                Send(peer, Msg(2, 20, 1, unit.Id, 5, Enums.NetworkMessageValueType.Byte, 77));
                Pump("unit " + unit.Id + " 2 5 77");
                room.CloseNetworking();
                // Set to null so StopUdp in finally does not close the room's networking a second
                // time.
                room = null;
                Assert.Equal(Msg(1, 22), Next(peer, 22));
            }
            finally
            {
                StopUdp(room, peer);
            }
        }
    }
}
