/*
 * Keeps a game instance in step across the network. CreateSyncMessage reads the instance's listed
 * fields and properties by reflection and packs them with NetworkMessageBuilder.
 * gdf_UpdateFromMessage unpacks a message with NetworkMessageReader into a separate buffer object
 * of the same type, then hands that buffer to the instance's NetworkValuesReceived. Four member
 * lists, one per message kind, are resolved in initialize; they fix both the content and the byte
 * order, so sender and receiver need the same lists. A master wraps an existing instance, and a
 * slave builds one from a creation message. AddMessage queues custom messages and gdf_PopMessages
 * drains them, both under one lock.
 */
using System;
using System.Collections.Generic;

namespace GDF
{
    /// <summary>
    /// Bevat de objecten om een Instance heen die nodig zijn voor netwerksynchronisatie.
    /// </summary>
    public class NetworkInstance
    {
        /// <summary>
        /// Bevat het netwerkId van de master van deze instance.
        /// </summary>
        public byte MasterNetworkId
        {
            get
            {
                // The master id has no storage of its own. It reads and writes the wrapped
                // instance's OwnerNetworkId, so Instance must be set before either accessor is
                // used.
                return Instance.OwnerNetworkId;
            }
            set
            {
                Instance.OwnerNetworkId = value;
            }
        }


        /// <summary>
        /// Index register van dit instance in een Type, zodat die op een standaard manier verwerkt kan worden.
        /// </summary>
        public byte AssemblyTypeId;

        /// <summary>
        /// Geef aan dan dit object gesynchroniseerd moet worden.
        /// </summary>
        public Enums.NetworkSynchronisationMode SynchronisationMode;

        /// <summary>
        /// Geef aan of het object al is doorgestuurd naar de master.
        /// Als deze op false staat, betekend het dat het object zal worden aangemaakt op het netwerk.
        /// </summary>
        public bool ExistsOnNetwork = false;

        /// <summary>
        /// Bevat de instance die achter dit object zit.
        /// </summary>
        public InstanceMultiplay Instance;

        /// <summary>
        /// Bevat de velden van het Instance object die gesynchroniseerd moeten worden.
        /// </summary>
        private System.Reflection.MemberInfo[] syncVars_continually;
        /// <summary>
        /// Each array keeps the order of its name list, and both the writer and the reader walk it
        /// in that order. That order is therefore the payload layout, because the message carries
        /// no field names or tags.
        /// </summary>
        private System.Reflection.MemberInfo[] syncVars_creation;
        private System.Reflection.MemberInfo[] syncVars_destruction;
        private System.Reflection.MemberInfo[] syncVars_update;

        /// <summary>
        /// Netwerkbuffer voor waarden die vanaf het netwerk worden ontvangen.
        /// </summary>
        private InstanceMultiplay buffer = null;

        /// <summary>
        /// Bevat alle berichten die binnen zijn gekomen voor onData_message events.
        /// </summary>
        private List<KeyValuePair<byte, object[]>> receivedMessages = new List<KeyValuePair<byte, object[]>>();
        /// <summary>
        /// Guards receivedMessages so that AddMessage and gdf_PopMessages never interleave: an
        /// entry is either copied out and cleared, or added after the drain.
        /// </summary>
        private object updateMessagesLock = new object();

        /// <summary>
        /// Geeft aan dat een bericht om een object te updaten na een interval naar de slaves moet worden gestuurd.
        /// </summary>
        public bool gdf_SendMasterToSlaveUpdateMessageAfterInterval = false;

        /// <summary>
        /// Geef een nieuw UDP object mee die meteen een synchronisatie instantie creert.
        /// </summary>
        /// <param name="instance">Het object dat gesynchroniseerd moet worden.</param>
        /// <exception cref="Exception"></exception>
        public NetworkInstance(InstanceMultiplay instance)
        {
            try
            {
                // initialize runs before MasterNetworkId is set because the setter writes through
                // Instance, which initialize assigns.
                initialize(instance);
                // The device that creates the instance becomes its master, so its own
                // LocalNetworkId is stored as the owner.
                MasterNetworkId = Game.CurrentRoomMultiplay.LocalNetworkId;
            }
            catch (Exception ex)
            {
                // The error is recognised only by its message text. One containing this phrase is
                // replaced by a clearer error about registering too early, and every other error
                // is thrown again.
                if (ex.Message.Contains("Can only use this field when the game has fully initialized"))
                {
                    throw new Exception("You cannot register network instances when the game has not been fully initialized.");
                }
                else
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Maak een nieuwe instance van NetworkInstance op Slaves.
        /// </summary>
        public NetworkInstance(byte[] message)
        {
            // The offsets follow the creation header written by CreateSyncMessage: byte 0 sender
            // id, byte 1 message type, byte 2 assembly type id, bytes 3 to 6 the instance id,
            // bytes 7 to 18 the X, Y and Z floats. Raw indexing works because the builder adds
            // only whole bytes before these values, so the header stays byte aligned.
            byte assemblyTypeId = message[2];
            Type instanceType = Game.CurrentRoomMultiplay.GetAssemblyType(assemblyTypeId);

            uint instanceId = Methods.ToUint(message[3], message[4], message[5], message[6]);
            float instanceX = Methods.ToFloat(message[7], message[8], message[9], message[10]);
            float instanceY = Methods.ToFloat(message[11], message[12], message[13], message[14]);
            float instanceZ = Methods.ToFloat(message[15], message[16], message[17], message[18]);

            // The instance is created with the sender's id rather than a fresh one, so every
            // device refers to the object by the same Id. The cast throws if the created object is
            // not an InstanceMultiplay.
            Instance = (InstanceMultiplay)Game.CurrentRoom.InstanceCreate(instanceId, new Urho.Vector3(instanceX, instanceY, instanceZ), instanceType);

            // als het NetworkId in het id-blok van LocalMultiplay ligt (NetworkId * 10000000), dan is het erin gemaakt door het lokale apparaat, dus is het object hier altijd een Master
            if (instanceId / 10000000 == Game.CurrentRoomMultiplay.LocalNetworkId)
            {
                // Worked example with LocalNetworkId 3: id 30000042 / 10000000 = 3 in integer
                // division, so this device's own object comes back as master. Id 40000042 gives 4,
                // so that object is a slave here.
                Instance.IsMaster = true;
                ExistsOnNetwork = true; // dit object komt van deze client, dus bestaat op het netwerk
                MasterNetworkId = Game.CurrentRoomMultiplay.LocalNetworkId;
            }
            else
            {
                Instance.IsMaster = false;
                ExistsOnNetwork = false; // dit object komt van een andere client, dus bestaat nog niet op het netwerk, aangezien ontvangen pas aan het einde van de frame kan worden verwerkt, lees: er is nog niks in het netwerk gestuurd
                // A slave takes the owner from byte 0, which the sender filled with its own
                // LocalNetworkId.
                MasterNetworkId = message[0];
            }

            // Set fields/properties
            initialize(Instance);

            // The creation message also carries the creation and continual values, so it is
            // applied at once. This must follow initialize, which fills the member lists and the
            // buffer that gdf_UpdateFromMessage reads into.
            gdf_UpdateFromMessage(message);


        }

        /// <summary>
        /// Initialize alle netwerkseigenschappen.
        /// </summary>
        /// <param name="instance"></param>
        private void initialize(InstanceMultiplay instance)
        {
            Instance = instance;
            // The buffer is a second object of the same type, built with the instance's Id as its
            // only constructor argument, so each synchronised type needs a constructor taking that
            // id or Activator throws. Received values are always written to this buffer, not to
            // Instance; the instance gets the buffer through NetworkValuesReceived.
            buffer = (InstanceMultiplay)Activator.CreateInstance(instance.GetType(), new object[] { Instance.Id });
            buffer.IsMaster = false;
            SynchronisationMode = instance.SynchonisationMode;
            // Names are resolved once here, in list order. An unknown name throws, so the mistake
            // surfaces at registration rather than when the first message arrives.
            syncVars_continually = fieldNamesToFieldInfo(instance.SynchronizedFields_continually);
            syncVars_creation = fieldNamesToFieldInfo(instance.SynchronizedFields_creation);
            syncVars_destruction = fieldNamesToFieldInfo(instance.SynchronizedFields_destruction);
            syncVars_update = fieldNamesToFieldInfo(instance.SynchronizedFields_update);

            // This id goes into byte 2 of every message so the receiver can find the same type
            // with GetAssemblyType.
            AssemblyTypeId = Game.CurrentRoomMultiplay.GetAssemblyTypeId(Instance.GetType());
        }

        /// <summary>
        /// Converteert een lijst met variabelen in een lijst met veldverwijzingen van het Instance object.
        /// </summary>
        /// <param name="fieldNames"></param>
        /// <returns></returns>
        private System.Reflection.MemberInfo[] fieldNamesToFieldInfo(List<string> fieldNames)
        {
            System.Collections.Generic.List<System.Reflection.MemberInfo> returnList = new System.Collections.Generic.List<System.Reflection.MemberInfo>();

            foreach (string fieldName in fieldNames)
            {
                // GetMember without binding flags finds public members only. When a name matches
                // several members, the first is taken.
                var members = Instance.GetType().GetMember(fieldName);
                if (members.Length == 0)
                {
                    throw new Exception("Kan de te synchroniseren variabele '" + fieldName + "' niet vinden.");
                }
                else
                {
                    returnList.Add(members[0]);
                }
            }

            return returnList.ToArray();
        }

        /// <summary>
        /// Maak het bericht om een synchronisatiebericht naar de slaves te zenden.
        /// </summary>
        /// <returns></returns>
        public byte[] CreateSyncMessage(Enums.NetworkMessageType messageType)
        {
            NetworkMessageBuilder messageCreator = new NetworkMessageBuilder();

            // heel frame die binnen komt moet het masterId bevatten zodat erop gereageerd kan worden
            if (Game.CurrentRoomMultiplay == null)
            {
                throw new Exception("Je kan pas een UDP object registreren als de Room is geinitialiseerd.");
            }
            // Byte 0 is this device's id; the slave constructor stores it as the master id.
            messageCreator.AddByte(Game.CurrentRoomMultiplay.LocalNetworkId);

            // Every kind starts with type byte, assembly type id and 4-byte instance id. Together
            // with byte 0 that is 7 header bytes, which gdf_UpdateFromMessage skips as 1, then the
            // popped type, then 5.
            if (messageType == Enums.NetworkMessageType.Update)
            {
                messageCreator.AddByte((byte)Enums.NetworkMessageType.Update);
                messageCreator.AddByte(AssemblyTypeId);
                messageCreator.AddUint(Instance.Id);

                addSyncFieldsToMessage(messageCreator, syncVars_update, Instance);
            }
            else if (messageType == Enums.NetworkMessageType.Continually)
            {
                messageCreator.AddByte((byte)Enums.NetworkMessageType.Continually);
                messageCreator.AddByte(AssemblyTypeId);
                messageCreator.AddUint(Instance.Id);

                addSyncFieldsToMessage(messageCreator, syncVars_continually, Instance);
            }
            else if (messageType == Enums.NetworkMessageType.Creation)
            {
                messageCreator.AddByte((byte)Enums.NetworkMessageType.Creation);
                messageCreator.AddByte(AssemblyTypeId);
                messageCreator.AddUint(Instance.Id);
                // Only creation messages carry the position, 12 bytes of floats. The slave
                // constructor reads them at bytes 7 to 18 and gdf_UpdateFromMessage skips them.
                messageCreator.AddFloat(Instance.X);
                messageCreator.AddFloat(Instance.Y);
                messageCreator.AddFloat(Instance.Z);

                // Creation sends creation values then continual values, and destruction sends
                // continual then destruction values. The reader consumes them in exactly these
                // orders.
                addSyncFieldsToMessage(messageCreator, syncVars_creation, Instance);
                addSyncFieldsToMessage(messageCreator, syncVars_continually, Instance);
            }
            else if (messageType == Enums.NetworkMessageType.Destruction)
            {
                messageCreator.AddByte((byte)Enums.NetworkMessageType.Destruction);
                messageCreator.AddByte(AssemblyTypeId);
                messageCreator.AddUint(Instance.Id);

                addSyncFieldsToMessage(messageCreator, syncVars_continually, Instance);
                addSyncFieldsToMessage(messageCreator, syncVars_destruction, Instance);
            }



            // A message type outside these four still yields a message, holding only the sender id
            // plus padding and terminator.
            return messageCreator.CreateMessage();
        }

        /// <summary>
        /// Update dit object naar gegevens van het ontvangen bericht.
        /// </summary>
        /// <param name="message"></param>
        public void gdf_UpdateFromMessage(byte[] message)
        {
            // The reader consumes bits from the front, so the skips and pops below must match the
            // layout written by CreateSyncMessage bit for bit.
            NetworkMessageReader messageReader = new NetworkMessageReader(message);

            messageReader.SkipBytes(1);                     // het masterId dat de header van elk berichtkader bevat
            byte messageType = messageReader.PopByte();  // bepaal wat het berichttype is
            messageReader.SkipBytes(5);                     // assemblyTypeId en networkId in uint

            if (messageType == (byte)Enums.NetworkMessageType.Continually)
            {
                processMessageSyncFields(messageReader, syncVars_continually, buffer);
                Instance.NetworkValuesReceived(Enums.NetworkMessageType.Continually, buffer);
            }
            else if (messageType == (byte)Enums.NetworkMessageType.Creation)
            {
                // negeer extra informatie
                messageReader.SkipBytes(12);

                processMessageSyncFields(messageReader, syncVars_creation, buffer);
                processMessageSyncFields(messageReader, syncVars_continually, buffer);
                // Both callbacks receive the same buffer, which now holds the creation and
                // continual values together.
                Instance.NetworkValuesReceived(Enums.NetworkMessageType.Creation, buffer);
                Instance.NetworkValuesReceived(Enums.NetworkMessageType.Continually, buffer);
            }
            else if (messageType == (byte)Enums.NetworkMessageType.Destruction)
            {
                processMessageSyncFields(messageReader, syncVars_continually, buffer);
                processMessageSyncFields(messageReader, syncVars_destruction, buffer);
                Instance.NetworkValuesReceived(Enums.NetworkMessageType.Continually, buffer);
                Instance.NetworkValuesReceived(Enums.NetworkMessageType.Destruction, buffer);
                // The instance is destroyed only after the final values have been handed to it.
                Instance.Destroy(true);
            }
            else if (messageType == (byte)Enums.NetworkMessageType.Update)
            {
                processMessageSyncFields(messageReader, syncVars_update, buffer);
                Instance.NetworkValuesReceived(Enums.NetworkMessageType.Update, buffer);
            }
        }

        /// <summary>
        /// Lees de synchronisatievariabelen in een bericht uit om ze vervolgens te gebruiken in de instance.
        /// </summary>
        /// <param name="messageReader"></param>
        /// <param name="syncFields"></param>
        /// <param name="instance"></param>
        /// <exception cref="Exception"></exception>
        private void processMessageSyncFields(NetworkMessageReader messageReader, System.Reflection.MemberInfo[] syncFields, Instance instance)
        {
            // Loop door de syncVariable om de waarden op te vragen uit het bericht
            foreach (var syncFieldRaw in syncFields)
            {
                // Members are handled by reflection kind. A member that is neither field nor
                // property reads nothing here, just as addSyncFieldsToMessage writes nothing for
                // it.
                if (syncFieldRaw.MemberType == System.Reflection.MemberTypes.Field)
                {
                    var syncField = (System.Reflection.FieldInfo)syncFieldRaw;
                    if (syncField.FieldType == typeof(bool))
                    {
                        syncField.SetValue(instance, messageReader.PopBool());
                    }
                    else if (syncField.FieldType == typeof(byte))
                    {
                        syncField.SetValue(instance, messageReader.PopByte());
                    }
                    else if (syncField.FieldType == typeof(short))
                    {
                        syncField.SetValue(instance, messageReader.PopShort());
                    }
                    else if (syncField.FieldType == typeof(int))
                    {
                        syncField.SetValue(instance, messageReader.PopInt());
                    }
                    else if (syncField.FieldType == typeof(uint))
                    {
                        syncField.SetValue(instance, messageReader.PopUint());
                    }
                    else if (syncField.FieldType == typeof(float))
                    {
                        syncField.SetValue(instance, messageReader.PopFloat());
                    }
                    else if (syncField.FieldType == typeof(string))
                    {
                        // Strings travel padded with spaces to the fixed Multiplay StringLength.
                        // TrimEnd removes that padding, and with it any trailing spaces the
                        // sender's string had.
                        syncField.SetValue(instance, messageReader.PopString().TrimEnd());
                    }
                    else if (syncField.FieldType == typeof(Urho.Vector3))
                    {
                        // A Vector3 takes three floats in X, Y, Z order, 12 bytes in all.
                        Urho.Vector3 value = Urho.Vector3.Zero;
                        value.X = messageReader.PopFloat();
                        value.Y = messageReader.PopFloat();
                        value.Z = messageReader.PopFloat();
                        syncField.SetValue(instance, value);
                    }
                    else if (syncField.FieldType == typeof(Type))
                    {
                        var value = messageReader.PopByte();
                        // A Type travels as its one-byte assembly type id, and 255 stands for
                        // null, as written by addSyncFieldsToMessage. An assembly type with id 255
                        // would therefore read back as null.
                        if (value == 255)
                        {
                            syncField.SetValue(instance, null);
                        }
                        else
                        {
                            syncField.SetValue(instance, Game.CurrentRoomMultiplay.GetAssemblyType(value));
                        }
                    }
                    else
                    {
                        // Stopping here is required: values are consumed in sequence, so skipping
                        // one would shift every later read.
                        throw new Exception("Multiplay ondersteunt het variabeletype '" + syncField.Name + "' niet");
                    }
                }
                else if (syncFieldRaw.MemberType == System.Reflection.MemberTypes.Property)
                {
                    var syncField = (System.Reflection.PropertyInfo)syncFieldRaw;
                    try
                    {

                        if (syncField.PropertyType == typeof(bool))
                        {
                            syncField.SetValue(instance, messageReader.PopBool());
                        }
                        else if (syncField.PropertyType == typeof(byte))
                        {
                            syncField.SetValue(instance, messageReader.PopByte());
                        }
                        else if (syncField.PropertyType == typeof(short))
                        {
                            syncField.SetValue(instance, messageReader.PopShort());
                        }
                        else if (syncField.PropertyType == typeof(int))
                        {
                            syncField.SetValue(instance, messageReader.PopInt());
                        }
                        else if (syncField.PropertyType == typeof(uint))
                        {
                            syncField.SetValue(instance, messageReader.PopUint());
                        }
                        else if (syncField.PropertyType == typeof(float))
                        {
                            syncField.SetValue(instance, messageReader.PopFloat());
                        }
                        else if (syncField.PropertyType == typeof(string))
                        {
                            syncField.SetValue(instance, messageReader.PopString().TrimEnd());
                        }
                        else if (syncField.PropertyType == typeof(Urho.Vector3))
                        {
                            Urho.Vector3 value = Urho.Vector3.Zero;
                            value.X = messageReader.PopFloat();
                            value.Y = messageReader.PopFloat();
                            value.Z = messageReader.PopFloat();
                            syncField.SetValue(instance, value);
                        }
                        else if (syncField.PropertyType == typeof(Type))
                        {
                            var value = messageReader.PopByte();
                            if (value == 255)
                            {
                                syncField.SetValue(instance, null);
                            }
                            else
                            {
                                syncField.SetValue(instance, Game.CurrentRoomMultiplay.GetAssemblyType(value));
                            }
                        }
                        else
                        {
                            throw new Exception("Multiplay ondersteunt het variabeletype van '" + syncField.Name + "' niet");
                        }
                    }
                    catch (Exception ex)
                    {
                        // The error is reworded only when its stack trace text names
                        // RuntimePropertyInfo.SetValue, that is, when it was raised inside the
                        // reflective set; any other error is thrown again.
                        if (ex.StackTrace.Contains("Reflection.RuntimePropertyInfo.SetValue"))
                        {
                            throw new Exception("Error bij het instellen van een ontvangen netwerkwaarde in de buffer. Dit is mogelijk het gevolg van het ontbreken van een SET-methode bij de property '" + syncField.Name + "'");
                        }
                        else
                        {
                            throw ex;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Voeg de synchronisatievariabelen toe aan een Multiplay-synchroniseer-bericht.
        /// </summary>
        /// <param name="messageCreator"></param>
        private void addSyncFieldsToMessage(NetworkMessageBuilder messageCreator, System.Reflection.MemberInfo[] syncFields, Instance instance)
        {
            // Loop door de syncVariable om de waarden op te vragen uit dit object
            foreach (var syncFieldRaw in syncFields)
            {
                // The writer mirrors processMessageSyncFields type for type and size for size:
                // bool 1 bit, byte 1 byte, short 2, int, uint and float 4, string StringLength,
                // Vector3 12 and Type 1 byte.
                if (syncFieldRaw.MemberType == System.Reflection.MemberTypes.Field)
                {
                    var syncField = (System.Reflection.FieldInfo)syncFieldRaw;
                    if (syncField.FieldType == typeof(bool))
                    {
                        messageCreator.AddBool((bool)syncField.GetValue(instance));
                    }
                    else if (syncField.FieldType == typeof(byte))
                    {
                        messageCreator.AddByte((byte)syncField.GetValue(instance));
                    }
                    else if (syncField.FieldType == typeof(short))
                    {
                        messageCreator.AddShort((short)syncField.GetValue(instance));
                    }
                    else if (syncField.FieldType == typeof(int))
                    {
                        messageCreator.AddInt((int)syncField.GetValue(instance));
                    }
                    else if (syncField.FieldType == typeof(uint))
                    {
                        messageCreator.AddUint((uint)syncField.GetValue(instance));
                    }
                    else if (syncField.FieldType == typeof(float))
                    {
                        messageCreator.AddFloat((float)syncField.GetValue(instance));
                    }
                    else if (syncField.FieldType == typeof(string))
                    {
                        messageCreator.AddString((string)syncField.GetValue(instance));
                    }
                    else if (syncField.FieldType == typeof(Urho.Vector3))
                    {
                        Urho.Vector3 value = (Urho.Vector3)syncField.GetValue(instance);
                        messageCreator.AddFloat(value.X);
                        messageCreator.AddFloat(value.Y);
                        messageCreator.AddFloat(value.Z);
                    }
                    else if (syncField.FieldType == typeof(Type))
                    {
                        Type value = (Type)syncField.GetValue(instance);
                        // 255 is the marker for a null Type, matching the reader's check.
                        byte typeValue = 255;
                        if (value != null)
                        {
                            typeValue = Game.CurrentRoomMultiplay.GetAssemblyTypeId(value);
                        }

                        messageCreator.AddByte(typeValue);
                    }
                    else
                    {
                        throw new Exception("Multiplay ondersteunt het variabeletype '" + syncField.Name + "' niet");
                    }
                }
                else if (syncFieldRaw.MemberType == System.Reflection.MemberTypes.Property)
                {
                    var syncField = (System.Reflection.PropertyInfo)syncFieldRaw;
                    if (syncField.PropertyType == typeof(bool))
                    {
                        messageCreator.AddBool((bool)syncField.GetValue(instance));
                    }
                    else if (syncField.PropertyType == typeof(byte))
                    {
                        messageCreator.AddByte((byte)syncField.GetValue(instance));
                    }
                    else if (syncField.PropertyType == typeof(short))
                    {
                        messageCreator.AddShort((short)syncField.GetValue(instance));
                    }
                    else if (syncField.PropertyType == typeof(int))
                    {
                        messageCreator.AddInt((int)syncField.GetValue(instance));
                    }
                    else if (syncField.PropertyType == typeof(uint))
                    {
                        messageCreator.AddUint((uint)syncField.GetValue(instance));
                    }
                    else if (syncField.PropertyType == typeof(float))
                    {
                        messageCreator.AddFloat((float)syncField.GetValue(instance));
                    }
                    else if (syncField.PropertyType == typeof(string))
                    {
                        messageCreator.AddString((string)syncField.GetValue(instance));
                    }
                    else if (syncField.PropertyType == typeof(Urho.Vector3))
                    {
                        Urho.Vector3 value = (Urho.Vector3)syncField.GetValue(instance);
                        messageCreator.AddFloat(value.X);
                        messageCreator.AddFloat(value.Y);
                        messageCreator.AddFloat(value.Z);
                    }
                    else if (syncField.PropertyType == typeof(Type))
                    {
                        Type value = (Type)syncField.GetValue(instance);
                        byte typeValue = 255;
                        if (value != null)
                        {
                            typeValue = Game.CurrentRoomMultiplay.GetAssemblyTypeId(value);
                        }

                        messageCreator.AddByte(typeValue);
                    }
                    else
                    {
                        throw new Exception("Multiplay ondersteunt het variabeletype '" + syncField.Name + "' niet");
                    }
                }
            }
        }

        /// <summary>
        /// Voeg een UpdateMessage toe.
        /// </summary>
        /// <param name="fromNetworkId"></param>
        /// <param name="messageId"></param>
        /// <param name="value"></param>
        public void AddMessage(byte fromNetworkId, byte messageId, object value)
        {
            lock (updateMessagesLock)
            {
                // Each entry keys its payload by messageId and stores a two-element array, value
                // first and sender id second; gdf_PopMessages hands entries back in that shape.
                receivedMessages.Add(new KeyValuePair<byte, object[]>(messageId, new object[] { value, fromNetworkId }));
            }
        }

        /// <summary>
        /// Pak alle messages uit de Queue.
        /// </summary>
        /// <returns></returns>
        public List<KeyValuePair<byte, object[]>> gdf_PopMessages()
        {
            // Entries are copied and the queue cleared inside one lock, so each message is
            // returned once and in arrival order. The list belongs to the caller, and with nothing
            // queued it is empty rather than null.
            List<KeyValuePair<byte, object[]>> returnList = new List<KeyValuePair<byte, object[]>>();
            lock (updateMessagesLock)
            {
                foreach (var item in receivedMessages)
                {
                    returnList.Add(item);
                }
                receivedMessages.Clear();
            }
            return returnList;
        }
    }
}
