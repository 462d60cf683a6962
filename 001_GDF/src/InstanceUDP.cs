/*
 * Provides an abstract networked game object whose per-frame Step and EndStep run either master or
 * slave logic, depending on IsMaster. Subclasses declare a synchronisation mode, name the fields
 * to synchronise at each stage, and handle incoming values. Outgoing updates go through
 * Game.CurrentRoomUDP, which receives this instance and a message time.
 */
using GDF.Enums;
using System.Collections.Generic;

namespace GDF
{
    public abstract class InstanceUDP : Instance
    {
        /// <summary>
        /// This defaults to true, so an instance runs its master logic unless something sets it to
        /// false.
        /// </summary>
        public bool IsMaster = true;
        public abstract UDPsynchronisationMode SynchonisationMode
        {
            get;
        }
        public abstract List<string> SynchronizedFields_continually
        {
            get;
        }
        public abstract List<string> SynchronizedFields_creation
        {
            get;
        }
        public abstract List<string> SynchronizedFields_destruction
        {
            get;
        }
        public abstract List<string> SynchronizedFields_update
        {
            get;
        }
        public abstract List<string> SynchronizedFields_slaveToMasterUpdate
        {
            get;
        }

        public InstanceUDP(uint id): base(id)
        {

        }

        public abstract void NetworkValuesReceived(UDPmessageType messageType, Instance buffer);

        /// <summary>
        /// The body is empty, so overriding the end-step hooks is optional, unlike the abstract
        /// step hooks.
        /// </summary>
        protected virtual void EndStep_Master()
        {

        }
        protected abstract void Step_Master();
        protected virtual void EndStep_Slave()
        {

        }
        protected abstract void Step_Slave();
        
        /// <summary>
        /// This is sealed, so subclasses cannot bypass the master/slave dispatch.
        /// </summary>
        protected sealed override void Step()
        {
            if(IsMaster)
            {
                Step_Master();
            }
            else
            {
                Step_Slave();
            }
        }
        protected sealed override void EndStep()
        {
            if(IsMaster)
            {
                EndStep_Master();
            }
            else
            {
                EndStep_Slave();
            }
        }

        /// <summary>
        /// Both senders dereference Game.CurrentRoomUDP, so a current UDP room must be set before
        /// calling them.
        /// </summary>
        public void SendUpdate(UDPmessageTime messageTime)
        {
            Game.CurrentRoomUDP.SendMasterToSlaveUpdate(this, messageTime);
        }
        public void SendSlaveToMasterUpdate(UDPmessageTime messageTime)
        {
            Game.CurrentRoomUDP.SendSlaveToMasterUpdate(this, messageTime);
        }
    }
}
