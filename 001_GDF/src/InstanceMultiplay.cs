using System.Collections.Generic;

namespace GDF
{
    public abstract class InstanceMultiplay : Instance
    {
        // niet unieke instance bezittingen
        /// <summary>
        /// Is diegene die synchroniseert wel de master? (als het niet de master is => de slave die de master volgt)
        /// </summary>
        public bool IsMaster = true; // standaard is alles master
        /// <summary>
        /// Instance is owned by the server or by a client
        /// </summary>
        public byte OwnerNetworkId;
        // ----------------------------

        public abstract Enums.NetworkSynchronisationMode SynchonisationMode { get; }

        /// <summary>
        /// Hier worden field names in gedeponeerd die continue moeten worden gesynchroniseerd
        /// </summary>
        public abstract List<string> SynchronizedFields_continually { get; }

        /// <summary>
        /// Hier worden field names in gedeponeerd die bij het aanmaken moeten worden gesynchroniseerd
        /// </summary>
        public abstract List<string> SynchronizedFields_creation { get; }

        /// <summary>
        /// Hier worden field names in gedeponeerd die bij het vernietigen moeten worden gesynchroniseerd
        /// </summary>
        public abstract List<string> SynchronizedFields_destruction { get; }

        /// <summary>
        /// Hier worden field names in gedeponeerd die bij een update moeten worden gesynchroniseerd
        /// </summary>
        public abstract List<string> SynchronizedFields_update { get; }

        public InstanceMultiplay(uint id) : base(id)
        {
            
        }

        /// <summary>
        /// Deze methode wordt aangeroepen als een netwerk bericht (update) is ontvangen. (cast 'buffer' naar je eigen child type)
        /// </summary>
        /// <param name="messageType">type van het ontvangen bericht</param>
        /// <param name="buffer">bevat de 'nieuwe' instance</param>
        public abstract void NetworkValuesReceived(Enums.NetworkMessageType messageType, Instance buffer);

        /// <summary>
        /// De Update() methode in de master machine; wordt continue uitgevoerd
        /// </summary>
        protected abstract void Step_Master();

        /// <summary>
        /// De Update() methode in de slave machine; wordt continue uitgevoerd
        /// </summary>
        protected abstract void Step_Slave();

        /// <summary>
        /// Kan worden overriden!
        /// </summary>
        protected virtual void EndStep_Master()
        {

        }

        /// <summary>
        /// Kan worden overriden!
        /// </summary>
        protected virtual void EndStep_Slave()
        {

        }

        /// <summary>
        /// methode wordt aangeroepen als messages zijn ontvangen; kan worden overridden!
        /// </summary>
        /// <param name="fromNetworkId"></param>
        /// <param name="messageId"></param>
        /// <param name="value"></param>
        protected virtual void OnMessageReceived(byte fromNetworkId, byte messageId, object value)
        {

        }


        public bool OwnerIsActive
        {
            get
            {
                // An owner id with no matching client counts as active.
                ClientMultiplay client = Game.CurrentRoomMultiplay.GetClient(OwnerNetworkId);
                if(client == null)
                    return true;
                return client.Active;
            }
        }


        /// <summary>
        /// Sealed so subclasses cannot bypass the master/slave split. On the master, queued
        /// messages reach OnMessageReceived before Step_Master in the same step. Slaves never drain
        /// that queue here.
        /// </summary>
        protected sealed override void Step()
        {
            if(IsMaster)
            {
                // haal messages uit instantie (voor elke player)
                if(Game.CurrentRoomMultiplay.GetNetworkInstance(Id) != null)
                {
                    // Each entry's array must hold the value at index 0 and the sender id as a
                    // byte at index 1. Any other type at index 1 makes the cast throw.
                    var messages = Game.CurrentRoomMultiplay.GetNetworkInstance(Id).gdf_PopMessages();
                    foreach(KeyValuePair<byte, object[]> entry in messages)
                    {
                        byte messageId = entry.Key;
                        object value = entry.Value[0];
                        byte fromNetworkId = (byte)entry.Value[1];
                        OnMessageReceived(fromNetworkId, messageId, value);
                    }
                }

                Step_Master();
            } else
            {
                Step_Slave();
            }
        }

        /// <summary>
        /// Uses the same IsMaster test as Step, so a step and its end step pair up unless IsMaster
        /// changes in between.
        /// </summary>
        protected sealed override void EndStep()
        {
            if(IsMaster)
            {
                EndStep_Master();
            } else
            {
                EndStep_Slave();
            }
        }

        public void SendUpdate(Enums.NetworkMessageTime messageTime = Enums.NetworkMessageTime.Direct)
        {
            Game.CurrentRoomMultiplay.SendMasterToSlaveUpdate(this, messageTime);
        }

        /// <summary>
        /// Bericht wordt verstuurd naar het netwerk; wordt ontvangen in het master-sided object
        /// </summary>
        public void SendMessageToMaster(byte messageId, object messageValue)
        {
            // Addresses the master copy by Id only.
            Game.CurrentRoomMultiplay.SendMessageToMasterNetworkInstance(Id, messageId, messageValue);
        }
    }
}
