using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace GDF
{
    public abstract class ClientMultiplay
    {
        // niet unieke client-bezittingen
        public abstract byte NetworkId { get; set; } // id van de client (wordt door server gegeven)
        public abstract uint InstanceIdCounter { get; set; } // op welk id moet de volgende instance die wordt gemaakt worden gezet?
        public abstract DateTime LastMessageReceivedTime { get; set; } // wanneer er laatst een bericht van deze client is ontvangen
        public abstract string Name { get; set; } // naam van de machine
        private bool active = true;
        /// <summary>
        /// Reports to the room only when the value goes from true to false. Setting false twice
        /// reports once, and setting true never reports.
        /// </summary>
        public bool Active // is het niet zo dat de client staat te "bevriezen"?
        {
            get => active;
            set
            {
                bool wasActive = active;
                active = value;
                if(wasActive && !value) // als de client niet meer actief is; meld dit bij de room
                {
                    Game.CurrentRoomMultiplay.gdf_ReportDeactivatedClient(this);
                }
            }
        }
        public abstract void SendMessage(byte[] message);
        public abstract void Close();
        //----------------------------

        protected ClientMultiplay()
        {
        }

        /// <summary>
        /// Haalt alle network instances op waar deze client de owner van is
        /// </summary>
        /// <returns></returns>
        public List<Instance> GetNetworkInstances()
        {
            // Looks up by the current NetworkId, so the result follows whatever id this client
            // holds at the time of the call.
            return Game.CurrentRoomMultiplay.GetNetworkInstances(NetworkId);
        }

    }
}
