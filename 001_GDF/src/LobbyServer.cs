/*
 * Describes one joinable server from a lobby listing (address, port, name, player count, status
 * and capacity), built either from separate values or from one text, and read-only after
 * construction. It can draw itself in the current room as a clickable bar made of a button and two
 * text elements. Those three elements are found again only by names derived from address and port,
 * so CreateUIbar, UIbarClicked and DeleteUIbar all depend on that naming staying the same.
 */
using System;

namespace GDF
{
    public class LobbyServer
    {
        private string ipAddress;
        private string name;
        private int port;
        private int playerAmount;
        private int maxPlayers;
        private Enums.LobbyServerStatus status;
        
        public string IpAddress
        {
            get => ipAddress;
        }
        public int Port
        {
            get => port;
        }
        public string Name
        {
            get => name;
        }
        public int PlayerAmount
        {
            get => playerAmount;
        }
        public Enums.LobbyServerStatus Status
        {
            get => status;
        }
        public int MaxPlayers
        {
            get => maxPlayers;
        }

        /// <summary>
        /// Only the button is looked up; the bar counts as created when the current room holds a
        /// button under this server's derived name.
        /// </summary>
        public bool UIbarCreated
        {
            get => Game.CurrentRoom.GetButton2d(uiname_button) != null;
        }

        public bool UIbarClicked
        {
            get => UIbarCreated && Game.CurrentRoom.GetButton2d(uiname_button).IsClicked();
        }

        string uiname_base
        {
            get => ipAddress.Replace(".", "") + port;
        }

        string uiname_button
        {
            get => uiname_base + "_button";
        }

        string uiname_name
        {
            get => uiname_base + "_name";
        }

        string uiname_players
        {
            get => uiname_base + "_players";
        }

        public LobbyServer(string ipAdres, int port, string name, int playerAmount, Enums.LobbyServerStatus status, int maxPlayers)
        {
            this.ipAddress = ipAdres;
            this.port = port;
            this.name = name;
            this.playerAmount = playerAmount;
            this.status = status;
            this.maxPlayers = maxPlayers;
        }

        /// <summary>
        /// Maakt een LobbyServer aan uit een tekst waarin de velden gescheiden zijn door "|||"
        /// </summary>
        /// <param name="data"></param>
        public LobbyServer(string data)
        {
            // Field order is address, port, name, player amount, status as its integer value, then
            // max players. Fewer than six parts, or a non-numeric value in a number field, makes
            // this constructor throw.
            string[] splitData = data.Split(new string[] { "|||" }, StringSplitOptions.None);
            this.ipAddress = splitData[0];
            this.port = int.Parse(splitData[1]);
            this.name = splitData[2];
            this.playerAmount = int.Parse(splitData[3]);
            this.status = (Enums.LobbyServerStatus)int.Parse(splitData[4]);
            this.maxPlayers = int.Parse(splitData[5]);
        }

        public void CreateUIbar(float x, float y, float width, Urho.Color backColor, Urho.Color textColor)
        {
            // Calling again on an existing bar only moves it to the new y. X, width, colours and
            // the shown name and player count keep the values from the first call.
            if(UIbarCreated)
            {
                Game.CurrentRoom.GetButton2d(uiname_button).Y = y;
                Game.CurrentRoom.GetText2d(uiname_name).Y = y + 0.1f;
                Game.CurrentRoom.GetText2d(uiname_players).Y = y + 0.1f;
            }
            else
            {
                Button2d btn = Game.CurrentRoom.Button2dCreate(uiname_button, "pixel.png", x, y, width, 1, Enums.Depth._7_Center);
                btn.SetColor(backColor);
                Text2d textName = Game.CurrentRoom.Text2dCreate(uiname_name, this.Name, x + 1, y + 0.1f, 18, false, Enums.Depth._13_Closer);
                textName.SetColor(textColor);
                // The player text starts 3 units before the bar's right end; for example x 2 and
                // width 20 place it at 19.
                Text2d textPlayers = Game.CurrentRoom.Text2dCreate(uiname_players, this.PlayerAmount + " / " + this.MaxPlayers, x + (width - 3), y + 0.1f, 18, false, Enums.Depth._13_Closer);
                textPlayers.SetColor(textColor);
            }
        }

        public void DeleteUIbar()
        {
            // When the button is absent the method returns early, so the two texts are not
            // destroyed in that case either.
            if(!UIbarCreated)
                return;

            Game.CurrentRoom.Element2dDestroy(uiname_button);
            Game.CurrentRoom.Element2dDestroy(uiname_name);
            Game.CurrentRoom.Element2dDestroy(uiname_players);
        }
    }
}
