/*
 * Synchronises game objects and room-level messages between networked clients on top of the base
 * Room. A concrete transport subclass supplies LocalNetworkId, Connected and the send and receive
 * methods, and hands each incoming byte array to gdf_ProcessBroadcast. Each frame,
 * gdf_StepInstances pulls network broadcasts before stepping instances, and gdf_EndStepInstances
 * sends creation, continual and update sync messages for the objects this client masters.
 * Synchronised objects are tracked by id in networkInstances, and an instance id divided by
 * 10,000,000 names the client that owns it. Room messages are queued under a lock and passed to
 * OnMessageReceived on the next gdf_Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GDF
{
    public abstract class RoomMultiplay : Room
    {
        public delegate void MultiplayClientEvent(ClientMultiplay client);
        public delegate void MultiplayInstanceEvent(Instance instance);
        /// <summary>
        /// Compared against byte 0 of every incoming broadcast to drop this client's own echoes,
        /// and against instance id / 10000000 to decide which objects this client masters.
        /// </summary>
        public abstract byte LocalNetworkId { get; }
        public abstract bool Connected { get; }
        public abstract void RoomMultiplay_CloseNetworking();
        /// <summary>
        /// Every message built in this class starts with the sender's LocalNetworkId followed by a
        /// message-type byte. A target id is passed only for room and instance messages; every
        /// other call leaves it at 0.
        /// </summary>
        public abstract void gdf_BroadcastMessage(byte[] message, byte toNetworkId = 0);
        protected abstract void gdf_ReceiveBroadcasts();
        /// <summary>
        /// Static, so all rooms share one table, and each constructor rebuilds it. Ids follow the
        /// order of Assembly.GetTypes, so a byte id means the same type on two clients only if both
        /// build the table from the same type list in the same order.
        /// </summary>
        protected static Dictionary<byte, Type> gdf_AssemblyTypes = new Dictionary<byte, Type>();


        /// <summary>
        /// Static SortedList keyed by NetworkId, so it is shared by all room objects and enumerated
        /// in ascending id order, which gdf_sendAllNetworkInstances relies on. Clients that leave
        /// stay in it and are only marked inactive.
        /// </summary>
        private static SortedList<byte, ClientMultiplay> gdf_NetworkClients = new SortedList<byte, ClientMultiplay>();
        /// <summary>
        /// Builds a new list on each call, so callers can change it without touching the shared
        /// table.
        /// </summary>
        public List<ClientMultiplay> GetNetworkClients { get { return gdf_NetworkClients.Values.ToList(); } }

        // Alleen actieve clients
        public List<ClientMultiplay> GetActiveNetworkClients
        {
            get
            {
                var list = new List<ClientMultiplay>();
                foreach (ClientMultiplay client in gdf_NetworkClients.Values)
                {
                    // A UserDisconnected broadcast sets Active to false, so departed clients are
                    // filtered out here, yet they remain in the table.
                    if (client.Active) list.Add(client);
                }
                return list;
            }
        }

        // De client met het opgegeven NetworkId
        public ClientMultiplay GetClient(byte networkId) { if (!gdf_NetworkClients.ContainsKey(networkId)) return null; return gdf_NetworkClients[networkId]; }

        /// <summary>
        /// Returns null for an unknown id. It also returns null for an id whose creation message is
        /// still being processed, because gdf_ProcessBroadcast stores a null placeholder first.
        /// </summary>
        public NetworkInstance GetNetworkInstance(UInt32 id) { if (!networkInstances.ContainsKey(id)) return null; return networkInstances[id]; }

        /////////////////////////////////////////////////////////
        public Type GetAssemblyType(byte id)
        {
            // An id not in the table throws KeyNotFoundException rather than returning null.
            return gdf_AssemblyTypes[id];
        }
        public byte GetAssemblyTypeId(Type type)
        {
            // Linear search by value. A type not in the table yields the default key 0, the same
            // id as the first type in the table.
            return gdf_AssemblyTypes.FirstOrDefault(x => x.Value == type).Key;
        }

        #region Events
        public event MultiplayInstanceEvent OnNetworkInstanceAdded;
        public event MultiplayInstanceEvent OnNetworkInstanceDestroyed;
        public event MultiplayClientEvent OnNetworkClientConnected;
        public event MultiplayClientEvent OnNetworkClientLeft;

        /// <summary>
        /// Holds destroyed network objects from InstanceDestroy until gdf_RemoveDestroyedInstances,
        /// so OnNetworkInstanceDestroyed is raised only after the base removal has run.
        /// </summary>
        private List<Instance> destroyedNetworkInstances = new List<Instance>();
        #endregion



        #region Properties
        /// <summary>
        /// Keyed by instance id. A value can briefly be null while a received creation message is
        /// handled, which is why lookups in the step code check for null.
        /// </summary>
        protected Dictionary<UInt32, NetworkInstance> networkInstances = new Dictionary<UInt32, NetworkInstance>();
        /// <summary>
        /// Emptied at the end of every end step, whether or not anything was sent, so an entry gets
        /// exactly one chance to be announced.
        /// </summary>
        protected List<NetworkInstance> newNetworkInstances = new List<NetworkInstance>();
        /// <summary>
        /// Frame counter compared with Game.Settings.Multiplay.MessageInterval to pace continual
        /// and delayed update messages.
        /// </summary>
        protected int updateInstancesTimer = 0;
        #endregion



        #region Constructors
        /// <summary>
        /// Clearing before filling lets a new room replace the shared table. Ids start at 0 and
        /// grow by one per type, so an assembly with three types maps them to 0, 1 and 2.
        /// </summary>
        protected RoomMultiplay()
        {
            // Checked first, since the byte id wraps past 255.
            if (GetType().Assembly.GetTypes().Length >= 255)
            {
                throw new Exception("Multiplayer ondersteunt niet meer dan 255 verschillende Assembly Types");
            }

            byte id = 0;
            gdf_AssemblyTypes.Clear();
            foreach (Type type in GetType().Assembly.GetTypes())
            {
                gdf_AssemblyTypes.Add(id, type);
                id++;
            }
        }
        #endregion



        #region Methods
        /// <summary>
        /// A duplicate id throws. The type must have a constructor taking the id alone; any
        /// exception from Activator is swallowed and reported with the same not-found message.
        /// </summary>
        public override Instance InstanceCreate(uint id, Urho.Vector3 position, Type type)
        {
            if (InstanceExists(id))
            {
                throw new Exception("Er bestaat al een voorwerp met het id " + id);
            }

            Instance instance = null;
            try { instance = (Instance)Activator.CreateInstance(type, id); }
            catch { }
            if (instance == null) { throw new Exception("Kan het opgegeven type niet vinden, of je hebt code in de constructor van dit voorwerp staan: " + type.FullName); }

            // Bepaal of dit de master is
            if (instance.GetType().IsSubclassOf(typeof(InstanceMultiplay)))
            {
                InstanceMultiplay instanceMultiplay = (InstanceMultiplay)instance;
                // The owner is encoded in the id's high decimal digits: id 30000042 / 10000000 =
                // 3, so the object is master only on the client whose LocalNetworkId is 3.
                instanceMultiplay.IsMaster = id / 10000000 == LocalNetworkId;
            }

            // Voeg toe aan instances lijst
            gdf_AddInstanceToLists(instance);
            // Setting the current, previous and start position to the same value before
            // gdf_Initialize means the object begins with no movement between frames.
            instance.Position = position;
            instance.Position_previous = position;
            instance.StartPosition = position;

            instance.gdf_Initialize();

            // Voeg toe aan netwerk lijst (deze methode wordt ook aangeroepen als een bericht van het netwerk binnenkomt)
            if (!networkInstances.ContainsKey(instance.Id))
            {
                // Only InstanceMultiplay subclasses get network tracking. Objects created from a
                // network message already have a placeholder key, so this branch is skipped for
                // them, and they are neither queued for sending nor announced twice.
                if (instance.GetType().IsSubclassOf(typeof(InstanceMultiplay)))
                {
                    InstanceMultiplay instanceMultiplay = (InstanceMultiplay)instance;
                    NetworkInstance networkInstance = new NetworkInstance(instanceMultiplay);
                    networkInstances.Add(instance.Id, networkInstance);

                    // newNetworkInstances is alleen voor de InstanceMultiplay die nog niet door een Master zijn verzonden naar het netwerk
                    newNetworkInstances.Add(networkInstance);

                    // For locally created objects the added event fires here. For objects that
                    // arrive over the network, gdf_ProcessBroadcast raises it instead.
                    if (OnNetworkInstanceAdded != null) OnNetworkInstanceAdded(instance);
                }
            }
            return instance;
        }

        /// <summary>
        /// Repeated calls are tolerated. OnDestroy runs only on the first call, and the removal
        /// queue is guarded against duplicates.
        /// </summary>
        public override void InstanceDestroy(Instance instance, bool callOnDestroy = true)
        {
            if (!instance.IsDestroyed)
            {
                instance.IsDestroyed = true;
                if (callOnDestroy)
                {
                    instance.OnDestroy();
                }
            }

            if (networkInstances.ContainsKey(instance.Id))
            {
                NetworkInstance networkInstance = networkInstances[instance.Id];

                // Only the owner announces the destruction. Other clients just drop their local
                // copy, and for them the object's removal arrives through the owner's Destruction
                // message.
                if (networkInstance != null && networkInstance.Instance.IsMaster) // MasterDestroy
                {
                    byte[] message = networkInstance.CreateSyncMessage(GDF.Enums.NetworkMessageType.Destruction);
                    gdf_BroadcastMessage(message);
                }

                networkInstances.Remove(instance.Id);
                // Deferred so the destroyed event fires after the base removal in
                // gdf_RemoveDestroyedInstances.
                destroyedNetworkInstances.Add(instance);
            }

            if (!gdf_instancesToRemove.Contains(instance))
            {
                gdf_instancesToRemove.Add(instance);
            }
        }

        /// <summary>
        /// Pulls broadcasts before stepping, so changes received from other clients are applied
        /// before local step logic runs this frame.
        /// </summary>
        protected override void gdf_StepInstances()
        {
            // Berichten van het netwerk
            gdf_ReceiveBroadcasts();

            // Steps run over a snapshot array because a step may create or destroy instances, and
            // changing the live collection while enumerating it would throw.
            Instance[] instances = new Instance[gdf_instancesToUpdate.Count];
            gdf_instancesToUpdate.Values.CopyTo(instances, 0);
            foreach (Instance instance in instances)
            {
                // Objects destroyed earlier in this frame stay in the collection until removal, so
                // they are skipped here.
                if (!instance.IsDestroyed)
                {
                    instance.gdf_InstanceStep();
                }
            }
        }

        protected override void gdf_EndStepInstances()
        {
            // Verzend wijzigingen van voorwerpen naar netwerk
            Instance[] instances = new Instance[gdf_instancesToUpdate.Count];
            gdf_instancesToUpdate.Values.CopyTo(instances, 0);
            foreach (Instance instance in instances)
            {
                if (!instance.IsDestroyed)
                {
                    instance.gdf_InstanceEndStep();

                    // Check of het voorwerp door de master naar de slaves verzonden moeten worden en het moment voor update is aangekomen
                    if (networkInstances.ContainsKey(instance.Id))
                    {
                        NetworkInstance networkInstance = networkInstances[instance.Id];
                        // Sync output is sent only on frames where the timer equals
                        // MessageInterval. The null check covers a placeholder entry.
                        if (networkInstance != null && updateInstancesTimer == Game.Settings.Multiplay.MessageInterval)
                        {
                            // Continual sync goes out only from the owner and only in
                            // SendContinually mode. Other modes rely on explicit
                            // SendMasterToSlaveUpdate calls.
                            if (networkInstance.Instance.IsMaster && networkInstance.SynchronisationMode == GDF.Enums.NetworkSynchronisationMode.SendContinually)
                            {
                                byte[] message = networkInstance.CreateSyncMessage(GDF.Enums.NetworkMessageType.Continually);
                                gdf_BroadcastMessage(message);
                            }
                            // One-shot flag set by SendMasterToSlaveUpdate with a non-Direct time.
                            // It is sent on the next interval frame and then cleared.
                            if (networkInstance.gdf_SendMasterToSlaveUpdateMessageAfterInterval)
                            {
                                byte[] message = networkInstance.CreateSyncMessage(GDF.Enums.NetworkMessageType.Update);
                                gdf_BroadcastMessage(message);
                                networkInstance.gdf_SendMasterToSlaveUpdateMessageAfterInterval = false;
                            }
                        }
                        
                    }
                }
            }

            // Master verzend nieuwe voorwerpen naar het netwerk
            foreach (NetworkInstance networkInstance in newNetworkInstances)
            {
                // ExistsOnNetwork stops a second Creation message for the same object. Entries
                // this client does not own are simply discarded by the Clear below.
                if (networkInstance.Instance.IsMaster && !networkInstance.ExistsOnNetwork)
                {
                    byte[] message = networkInstance.CreateSyncMessage(GDF.Enums.NetworkMessageType.Creation);
                    gdf_BroadcastMessage(message);
                    networkInstance.ExistsOnNetwork = true;
                }
            }
            newNetworkInstances.Clear();

            // Update timer
            if (updateInstancesTimer == Game.Settings.Multiplay.MessageInterval) updateInstancesTimer = 0;
            updateInstancesTimer++;
        }

        public override void gdf_RemoveDestroyedInstances()
        {
            // Base removal runs first, so handlers of the destroyed event see the object already
            // removed from the room.
            base.gdf_RemoveDestroyedInstances();
            if(OnNetworkInstanceDestroyed != null)
            {
                foreach (Instance instance in destroyedNetworkInstances)
                {
                    OnNetworkInstanceDestroyed(instance);
                }
            }
            destroyedNetworkInstances.Clear();
        }

        protected virtual void gdf_UpdateRoomMultiplay() { }
        public override void gdf_Update()
        {
            // popMessages takes a snapshot and empties the queue under the lock. Value[0] holds
            // the payload and Value[1] holds the sender's id as a boxed byte.
            foreach (KeyValuePair<byte, object[]> pair in popMessages())
            {
                byte messageId = pair.Key;
                object value = pair.Value[0];
                byte fromNetworkId = (byte)pair.Value[1];

                OnMessageReceived(fromNetworkId, messageId, value);
            }

            // Room messages are dispatched before the base update, and the subclass hook runs
            // last.
            base.gdf_Update();
            gdf_UpdateRoomMultiplay();
        }

        public override void RoomEnd()
        {
            base.RoomEnd();
        }

        /////////////////////////////////////////////////////////
        public void CloseNetworking()
        {
            RoomMultiplay_CloseNetworking();
            // The client table is static, so this clears the known clients for every room, not
            // just this one.
            gdf_NetworkClients = new SortedList<byte, ClientMultiplay>();
        }

        /////////////////////////////////////////////////////////
        protected void gdf_sendRequestNetworkInstancesMessage()
        {
            // request-instances ({Local NetworkId}{Messagetype})
            NetworkMessageBuilder builder = new NetworkMessageBuilder();

            // Two-byte message: sender id, then the RequestInstances type. Every receiver replies
            // through gdf_sendAllNetworkInstances.
            builder.AddByte(LocalNetworkId);
            builder.AddByte((byte)Enums.NetworkClientMessageType.RequestInstances); //message-type

            gdf_BroadcastMessage(builder.CreateMessage());
        }

        protected void gdf_ProcessBroadcast(byte[] message)
        {
            // Anything shorter than the sender and type header is ignored.
            if (message == null || message.Length < 2) return;

            byte fromNetworkId = message[0];
            // Drops this client's own broadcasts when they come back through the transport.
            if (fromNetworkId == LocalNetworkId) return;

            byte messageType = message[1];

            if (messageType == (int)Enums.NetworkClientMessageType.RoomMessage) // message-type
            {
                // RoomMessage layout: sender, type, target network id, 4-byte instance id, message
                // id, value-type byte, value.
                NetworkMessageReader reader = new NetworkMessageReader(message);

                // message
                reader.PopByte(); // message-template
                reader.PopByte(); // message-type

                byte toNetworkId = reader.PopByte();
                uint masterInstanceId = reader.PopUint();

                /////
                if (toNetworkId != LocalNetworkId) return;

                // A message for an object this client does not know yet is dropped silently, not
                // buffered.
                if (!networkInstances.ContainsKey(masterInstanceId)) return;



                /////
                byte messageId = reader.PopByte();
                Enums.NetworkMessageValueType valueType = (Enums.NetworkMessageValueType)reader.PopByte();
                object value = reader.PopObject(valueType);

                // route het bericht naar het Instance
                networkInstances[masterInstanceId].AddMessage(fromNetworkId, messageId, value);

                return;
            }
            else if (messageType == (int)Enums.NetworkClientMessageType.ReceiveMessage) // message-type
            {
                // ReceiveMessage layout: sender, type, target network id, message id, value-type
                // byte, value. There is no instance id.
                NetworkMessageReader reader = new NetworkMessageReader(message);

                // message
                reader.PopByte(); // message-template
                reader.PopByte(); // message-type

                byte toNetworkId = reader.PopByte();
                if (toNetworkId != LocalNetworkId) return;

                byte messageId = reader.PopByte();
                Enums.NetworkMessageValueType valueType = (Enums.NetworkMessageValueType)reader.PopByte();
                object value = reader.PopObject(valueType);

                // route het bericht naar de RoomMultiplay
                addMessage(fromNetworkId, messageId, value);

                return;
            }
            else if (messageType == (int)Enums.NetworkClientMessageType.RequestInstances)
            {
                // Each receiver answers a request with its own objects, and the lowest-id other
                // client also sends the requester's counter and objects.
                gdf_sendAllNetworkInstances(fromNetworkId);
                return;
            }
            else if (messageType == (int)Enums.NetworkClientMessageType.Counter)
            {
                // Counter layout: sender, type, target id, then a 4-byte counter in bytes 3 to 6.
                if (message.Length < 7) return;

                if (message[2] == LocalNetworkId)
                {
                    uint counter = Methods.ToUint(message[3], message[4], message[5], message[6]);
                    // The local counter only moves forward: with a local value of 5 and a received
                    // 9 it becomes 10, while a local 12 stays 12. New ids therefore do not reuse
                    // ones already seen on the network.
                    if (Game.gdf_InstanceIdCounter <= counter) Game.gdf_InstanceIdCounter = counter + 1;
                }

                return;
            }
            else if (messageType == (int)Enums.NetworkClientMessageType.UserDisconnected) // user-disconnected ({Local NetworkId})
            {
                ClientMultiplay client;
                // Disconnects from unknown senders are ignored. A known client is only
                // deactivated, and OnNetworkClientLeft is not raised here.
                if (gdf_NetworkClients.TryGetValue(fromNetworkId, out client)) client.Active = false;
                return;
            }

            // Every other message type carries the instance id in bytes 3 to 6.
            if (message.Length < 7)
                return;

            // message-instance of message-sync
            uint messageInstanceId = Methods.ToUint(message[3], message[4], message[5], message[6]);
            if (networkInstances.ContainsKey(messageInstanceId))
            {
                NetworkInstance networkInstance = networkInstances[messageInstanceId];
                // update het instance
                networkInstance.gdf_UpdateFromMessage(message);
            }
            else if (messageType == (int)Enums.NetworkClientMessageType.InstanceCreation)
            {
                // voeg aan de lijst toe zodat er niet meer rondgestuurd wordt
                networkInstances.Add(messageInstanceId, null);

                // maak het Instance aan
                NetworkInstance networkInstance = new NetworkInstance(message);
                // The placeholder added above is replaced once the object has been built from the
                // message.
                networkInstances[messageInstanceId] = networkInstance;



                // Event voor het toevoegen daarvan
                if (OnNetworkInstanceAdded != null) OnNetworkInstanceAdded(networkInstance.Instance);
            }
        }

        /// <summary>
        /// Reply to a RequestInstances message. Every client sends Creation messages for the
        /// objects it masters, and one chosen client also resends the counter and objects it holds
        /// for the requester.
        /// </summary>
        protected void gdf_sendAllNetworkInstances(byte requestorNetworkId)
        {
            if (!Connected)
                return;

            // bepaal het tweede NetworkId
            byte secondNetworkId = 0;
            // Because the keys are sorted ascending, this picks the lowest id other than the
            // requester: with clients 1, 2 and 3 and requester 1 it picks 2. If there is no other
            // client, it stays 0.
            foreach (byte networkId in gdf_NetworkClients.Keys)
            {
                if (networkId != requestorNetworkId)
                {
                    secondNetworkId = networkId;
                    break;
                }
            }

            // stuur het counter
            if (LocalNetworkId == secondNetworkId && gdf_NetworkClients.ContainsKey(requestorNetworkId)) // alleen vanaf één client om dubbel verzenden te voorkomen
            {
                NetworkMessageBuilder builder = new NetworkMessageBuilder();

                builder.AddByte(LocalNetworkId); // network-id
                builder.AddByte((byte)Enums.NetworkClientMessageType.Counter); // message-type
                builder.AddByte(requestorNetworkId); // to-network-id
                // The counter sent is the requester's InstanceIdCounter as recorded on this
                // client. The requester raises its own counter past it on receipt.
                builder.AddUint(gdf_NetworkClients[requestorNetworkId].InstanceIdCounter); // local-instance-id-counter

                gdf_BroadcastMessage(builder.CreateMessage());
            }

            // alle voorwerpen van deze master verzenden
            foreach (NetworkInstance networkInstance in networkInstances.Values)
            {
                // Owned objects are always re-announced, whoever asked, so the requester can
                // rebuild them.
                if (networkInstance.Instance.IsMaster)
                {
                    gdf_BroadcastMessage(networkInstance.CreateSyncMessage(GDF.Enums.NetworkMessageType.Creation));
                }
                else
                {
                    // alle voorwerpen van deze client verzenden
                    if (networkInstance.MasterNetworkId == requestorNetworkId)
                    {
                        // bepaal het tweede networkid van het netwerk (om dubbel verzenden te voorkomen)
                        if (LocalNetworkId == secondNetworkId)
                        {
                            // Objects owned by the requester are sent back only by the chosen
                            // client, so the requester receives one copy rather than one from each
                            // client.
                            gdf_BroadcastMessage(networkInstance.CreateSyncMessage(GDF.Enums.NetworkMessageType.Creation));
                        }
                    }
                }
            }
        }

        protected void gdf_sendGoodByeMessage()
        {
            // Two-byte message: sender id, then the UserDisconnected type. Receivers mark this
            // client inactive.
            NetworkMessageBuilder builder = new NetworkMessageBuilder();

            builder.AddByte(LocalNetworkId);
            builder.AddByte((byte)Enums.NetworkClientMessageType.UserDisconnected); //message-type

            gdf_BroadcastMessage(builder.CreateMessage());
        }

        /////
        public void SendMasterToSlaveUpdate(Instance master, Enums.NetworkMessageTime messageTime)
        {
            if (master == null) return;
            if (!Connected) return;

            // Objects that are not network tracked are ignored without error.
            if (!networkInstances.ContainsKey(master.Id)) return;
            NetworkInstance networkInstance = networkInstances[master.Id];

            // Direct sends immediately. Any other time sets the flag that gdf_EndStepInstances
            // sends on the next interval frame.
            if (messageTime == GDF.Enums.NetworkMessageTime.Direct)
            {
                byte[] message = networkInstance.CreateSyncMessage(GDF.Enums.NetworkMessageType.Update);
                gdf_BroadcastMessage(message);
            }
            else networkInstance.gdf_SendMasterToSlaveUpdateMessageAfterInterval = true;
        }

        public void SendMessageToMasterNetworkInstance(UInt32 toInstanceId, byte messageId, object messageValue)
        {
            // Only the exact base type is checked, so a room must derive directly from RoomTCP. A
            // class that derives from a subclass of RoomTCP also throws.
            if (GetType().BaseType != typeof(RoomTCP))
            {
                throw new Exception("Deze methode kan alleen gebruikt worden door RoomTCP");
            }

            if (!networkInstances.ContainsKey(toInstanceId)) return;


            byte masterNetworkId = networkInstances[toInstanceId].MasterNetworkId;

            // Lokaal Instance
            if (masterNetworkId == LocalNetworkId)
            {
                // An object owned by this client receives the message locally, with its own
                // network id as sender, and nothing is sent.
                networkInstances[toInstanceId].AddMessage(masterNetworkId, messageId, messageValue);
            }
            // Netwerk Instance
            else
            {
                if (!Connected) return;

                NetworkMessageBuilder builder = new NetworkMessageBuilder();

                // Builds the RoomMessage layout that gdf_ProcessBroadcast decodes: sender, type,
                // target, instance id, message id, value type, value.
                builder.AddByte(LocalNetworkId);
                builder.AddByte((byte)Enums.NetworkClientMessageType.RoomMessage);
                builder.AddByte(masterNetworkId);

                builder.AddUint(toInstanceId);
                builder.AddByte(messageId);

                Enums.NetworkMessageValueType valueType;
                // messageTypeAllowed throws for unsupported payload types, so such a call fails
                // instead of silently sending nothing.
                if (messageTypeAllowed(messageValue, out valueType))
                {
                    builder.AddByte((byte)valueType);
                    builder.AddObject(messageValue);

                    gdf_BroadcastMessage(builder.CreateMessage(), masterNetworkId);
                }
            }
        }

        public void SendMessageToRoom(byte messageId, object messageValue)
        {
            // Sends one directed message per active client and skips this client, so the sender
            // never queues its own broadcast.
            foreach (ClientMultiplay client in GetActiveNetworkClients)
            {
                if (client.NetworkId != LocalNetworkId) SendMessageToRoom(client.NetworkId, messageId, messageValue);
            }
        }

        public void SendMessageToRoom(byte toNetworkId, byte messageId, object messageValue)
        {
            if (GetType().BaseType != typeof(RoomTCP))
            {
                throw new Exception("Deze methode kan alleen gebruikt worden door RoomTCP");
            }

            // Lokale ontvanger
            if (toNetworkId == LocalNetworkId)
            {
                // A message to itself goes straight into the local queue and reaches
                // OnMessageReceived on the next gdf_Update.
                addMessage(toNetworkId, messageId, messageValue);
            }
            // Netwerk ontvanger
            else
            {
                if (!Connected) return;

                NetworkMessageBuilder builder = new NetworkMessageBuilder();

                builder.AddByte(LocalNetworkId);
                // Builds the ReceiveMessage layout: sender, type, target, message id, value type,
                // value.
                builder.AddByte((byte)Enums.NetworkClientMessageType.ReceiveMessage);
                builder.AddByte(toNetworkId);
                builder.AddByte(messageId);

                Enums.NetworkMessageValueType valueType;
                if (messageTypeAllowed(messageValue, out valueType))
                {
                    builder.AddByte((byte)valueType);
                    builder.AddObject(messageValue);
                    gdf_BroadcastMessage(builder.CreateMessage(), toNetworkId);
                }
            }
        }

        private void addMessage(byte fromNetworkId, byte messageId, object value)
        {
            // The lock guards receivedMessages against concurrent adding and popping. Each entry
            // stores the payload at index 0 and the sender at index 1.
            lock (updateMessagesLock)
            {
                receivedMessages.Add(new KeyValuePair<byte, object[]>(messageId, new object[] { value, fromNetworkId }));
            }
        }

        private List<KeyValuePair<byte, object[]>> receivedMessages = new List<KeyValuePair<byte, object[]>>();
        private object updateMessagesLock = new object();
        /// <summary>
        /// Copies and clears under one lock, so a message added during a pop lands either in this
        /// batch or in the next one, never lost or duplicated.
        /// </summary>
        private List<KeyValuePair<byte, object[]>> popMessages()
        {
            var list = new List<KeyValuePair<byte, object[]>>();
            lock (updateMessagesLock)
            {
                foreach (var message in receivedMessages)
                {
                    list.Add(message);
                }
                receivedMessages.Clear();
            }
            return list;
        }

        /// <summary>
        /// Matches the payload's runtime type name, such as the CLR name of its class, against the
        /// names of NetworkMessageValueType. On a match it returns true with the parsed enum value;
        /// otherwise it throws, listing every supported name.
        /// </summary>
        private bool messageTypeAllowed(object messageValue, out Enums.NetworkMessageValueType valueType)
        {
            bool passed = false;
            foreach (string name in Enum.GetNames(typeof(Enums.NetworkMessageValueType)))
            {
                if (messageValue.GetType().Name == name)
                {
                    if (Enum.TryParse(name, out valueType))
                    {
                        return true;
                    }
                }
            }

            if (!passed)
            {
                string message = "Een bericht met type " + messageValue.GetType().Name + " wordt niet ondersteund. Ondersteund zijn: ";
                foreach (string name in Enum.GetNames(typeof(Enums.NetworkMessageValueType)))
                {
                    message += name + ", ";
                }
                throw new Exception(message.Substring(0, message.Length - 2));
            }
            valueType = Enums.NetworkMessageValueType.Bool;
            return false;
        }

        /// <summary>
        /// Override to handle room messages. It runs on the update path with the sender id, the
        /// message id and the decoded value.
        /// </summary>
        protected virtual void OnMessageReceived(byte fromNetworkId, byte messageId, object value)
        {
        }

        protected void gdf_AddNetworkClient(ClientMultiplay client)
        {
            // SortedList.Add throws on a NetworkId that is already registered, so a client can be
            // added only once.
            gdf_NetworkClients.Add(client.NetworkId, client);

            if (OnNetworkClientConnected != null) OnNetworkClientConnected(client);
        }

        /// <summary>
        /// Only raises OnNetworkClientLeft; the client stays in the table.
        /// </summary>
        public void gdf_ReportDeactivatedClient(ClientMultiplay client)
        {
            if (OnNetworkClientLeft != null) OnNetworkClientLeft(client);
        }

        protected bool NetworkClientExists(ClientMultiplay client) { return gdf_NetworkClients.ContainsKey(client.NetworkId); }

        protected bool NetworkClientExists(byte networkId) { return gdf_NetworkClients.ContainsKey(networkId); }

        /// <summary>
        /// Filters by owning client id. A placeholder entry would fail here, but one exists only
        /// while a creation message is being processed.
        /// </summary>
        public List<Instance> GetNetworkInstances(byte networkId)
        {
            List<Instance> instances = new List<Instance>();
            foreach (NetworkInstance networkInstance in networkInstances.Values)
            {
                if (networkInstance.MasterNetworkId == networkId) instances.Add(networkInstance.Instance);
            }
            return instances;
        }
        #endregion
    }
}
