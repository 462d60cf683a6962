/*
 * Holds the engine's static global state and its entry point. Run prints a console banner and the
 * version status, builds Urho application options from Settings, creates the first room and runs
 * the window. When no debugger is attached, Run also catches unhandled exceptions. Room changes
 * happen in two phases: GotoRoom only records a room type, and gdf_SwitchRooms later tears down
 * the current room, then creates the new one and initializes it with the window's camera and
 * light. Settings holds static configuration and can load it from a configuration database or
 * derive UDP addresses from the active Ethernet adapter. Input wraps the window's input and the
 * room cursor.
 */
namespace GDF
{
    using System;
    using System.Windows.Forms;
    using Urho;
    using GDF.Forms;
    using System.Diagnostics;

    public class Game
    {
        /// <summary>
        /// Null until Run creates it, so Title, AspectRatio, gdf_Window users, Input and
        /// gdf_SwitchRooms all need Run to have started first; before that they throw
        /// NullReferenceException.
        /// </summary>
        private static Window window = null;
        private static Room currentRoom = null;
        /// <summary>
        /// Holds the room type that GotoRoom queued, and gdf_SwitchRooms clears it again; a
        /// non-null value means a switch is pending.
        /// </summary>
        private static Type roomTypeToGoTo = null;

        public static Window gdf_Window { get { return window; } }
        /// <summary>
        /// Ends the process at once with exit code 0, without tearing down the current room.
        /// </summary>
        public static void Exit() { Environment.Exit(0); }

        public static Room CurrentRoom { get { return currentRoom; } }
        /// <summary>
        /// These casts throw InvalidCastException when the current room is not of the requested
        /// kind.
        /// </summary>
        public static RoomUDP CurrentRoomUDP { get { return (RoomUDP)CurrentRoom; } }
        public static RoomTCP CurrentRoomTCP { get { return (RoomTCP)CurrentRoom; } }
        public static RoomMultiplay CurrentRoomMultiplay { get { return (RoomMultiplay)CurrentRoom; } }
        public static string Title
        {
            get { return window.Graphics.WindowTitle; }
            set { window.Graphics.WindowTitle = value; }
        }
        /// <summary>
        /// True from a GotoRoom call until the next gdf_SwitchRooms has finished building the new
        /// room.
        /// </summary>
        public static bool SwitchingRooms { get { return (roomTypeToGoTo != null); } }

        public static uint gdf_InstanceIdCounter = 100000;

        public static float AspectRatio { get { return window.AspectRatio; } }
        /// <summary>
        /// Static configuration values. Run reads the resolution, full-screen and anti-aliasing
        /// values once, when it builds the window options, so changing them afterwards has no
        /// effect on the running window.
        /// </summary>
        public class Settings
        {
            public static Enums.Quality ShadowQuality = Enums.Quality.Medium;
            public static Enums.Quality MaterialQuality = Enums.Quality.Good;
            public static bool EnableShadows = true;
            public static bool EnableLights = true;
            public static Enums.Quality AntiAliasing = Enums.Quality.Medium;

            public static int MaxFPS = 50;

            public static int ResolutionWidth = 1024;
            public static int ResolutionHeight = 768;
            public static bool FullScreen = false;
            public class Multiplay
            {
                public Multiplay() {}

                public static int MessageInterval = 10;
                public static int StringLength = 10;
            }
            public class UDP
            {
                public static void Auto()
                {
                    bool connectionSet = false;
                    foreach (System.Net.NetworkInformation.NetworkInterface networkInterface
                     in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (networkInterface.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up)
                            if (networkInterface.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Ethernet)
                            {
                                foreach (System.Net.NetworkInformation.UnicastIPAddressInformation ip 
                                    in networkInterface.GetIPProperties().UnicastAddresses)
                                {
                                    if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                                    {
                                        byte[] adress = ip.Address.GetAddressBytes();
                                        byte[] subnet = ip.IPv4Mask.GetAddressBytes();
                                        BroadcastAddress = "";
                                        HostNetwork = "";
                                        // HostNetwork takes only the bytes whose mask byte is 255.
                                        // BroadcastAddress always gets all four bytes.
                                        for (int b = 0; b < 4; b++)
                                        {
                                            if (subnet[b] == 255)
                                            {
                                                HostNetwork += adress[b] + ".";
                                                BroadcastAddress += adress[b] + ".";
                                            }
                                            else
                                            {
                                                // The host bits of the byte set: 255 for mask 0,
                                                // address | 1 for mask 254.
                                                BroadcastAddress += (adress[b] | (255 - subnet[b])) + ".";
                                            }
                                        }
                                        // Drops the trailing dot that the loop leaves after the
                                        // last byte.
                                        BroadcastAddress = BroadcastAddress.Remove(BroadcastAddress.Length - 1);
                                        HostNetwork = HostNetwork.Remove(HostNetwork.Length - 1);
                                        connectionSet = true;
                                    }
                                }
                            }
                    }
                    // Reached when no Ethernet adapter that is up has an IPv4 address; HostNetwork
                    // and BroadcastAddress then keep their earlier values and the method throws.
                    if (!connectionSet)
                    {
                        throw new Exception("Kon de UDP netwerkinstellingen niet automatisch instellen omdat er geen ethernetverbinding is aangetroffen.");
                    }
                }

                public UDP() {}

                /// <summary>
                /// Defaults that stay in use until Auto overwrites them.
                /// </summary>
                public static string HostNetwork = "192.168.0";
                public static int Port = 8051;
                public static string BroadcastAddress = "192.168.255.255";
            }

            /// <summary>
            /// Loads the configuration database and copies its values into the static fields. If
            /// the database is not on disk yet, it first writes and saves a set of defaults. Those
            /// saved defaults, not the field initializers, are what gets loaded, so on a first run
            /// MaterialQuality becomes Medium instead of Good.
            /// </summary>
            public static void LoadFromDatabase()
            {
                DataBase db = new DataBase("configuration");

                if (!db.ExistsOnHD())
                {
                    db.SetBool("lights", true);
                    db.SetBool("shadows", true);
                    db.SetBool("fullscreen", false);
                    db.SetString("resolution", "1024 x 768");
                    db.SetInt("shadowquality", (int)Enums.Quality.Medium);
                    db.SetInt("antialiasing", (int)Enums.Quality.Medium);
                    db.SetInt("materialquality", (int)Enums.Quality.Medium);
                    db.Save();
                }
                else
                {
                    db.Load();
                }

                // Each stored integer is used as an index into the enum's name list, and the name
                // is then parsed back. A stored number outside that list throws
                // IndexOutOfRangeException.
                string[] names = Enum.GetNames(typeof(Enums.Quality));
                AntiAliasing = (Enums.Quality)Enum.Parse(typeof(Enums.Quality), names[db.GetInt("antialiasing")]);
                MaterialQuality = (Enums.Quality)Enum.Parse(typeof(Enums.Quality), names[db.GetInt("materialquality")]);
                ShadowQuality = (Enums.Quality)Enum.Parse(typeof(Enums.Quality), names[db.GetInt("shadowquality")]);
                EnableLights = db.GetBool("lights");
                EnableShadows = db.GetBool("shadows");
                FullScreen = db.GetBool("fullscreen");

                // The resolution is stored as text such as "1024 x 768", which splitting on " x "
                // turns into width 1024 and height 768. A string without that separator yields a
                // single entry, and splitted[1] then throws.
                string[] splitted = db.GetString("resolution").Split(new string[] { " x " }, StringSplitOptions.RemoveEmptyEntries);
                ResolutionWidth = int.Parse(splitted[0]);
                ResolutionHeight = int.Parse(splitted[1]);
            }

            public static void ShowConfigurationForm()
            {
                // Application.Run shows the form and blocks the calling thread until the form
                // closes.
                System.Windows.Forms.Application.Run(new Configuration());
            }
        }

        /// <summary>
        /// Only queues the switch; the current room keeps running until gdf_SwitchRooms is called.
        /// A second call made before that replaces the queued type.
        /// </summary>
        public static void GotoRoom(Type roomType)
        {
            roomTypeToGoTo = roomType;
        }
        /// <summary>
        /// Does nothing unless a room is queued. The old room is torn down before the new one is
        /// constructed. Every new room receives the window's single perspective camera and
        /// directional light, so these are shared across rooms. Activator.CreateInstance needs a
        /// public parameterless constructor on the room type.
        /// </summary>
        public static void gdf_SwitchRooms()
        {
            if (SwitchingRooms)
            {
                roomDelete(currentRoom);
                currentRoom = (Room)Activator.CreateInstance(roomTypeToGoTo);
                currentRoom.gdf_Initialize(
                    window.gdf_PerspectiveCameraNode, window.gdf_PerspectiveCamera,
                    window.gdf_DirectionalLightNode, window.gdf_DirectionalLight);
                // Cleared last, so SwitchingRooms still reads true while the new room's
                // gdf_Initialize runs.
                roomTypeToGoTo = null;
            }
        }
        /// <summary>
        /// Teardown order: the room is marked deleted first, then instances are destroyed without
        /// their OnDestroy callbacks and purged. After that come the 2D elements and the cursor,
        /// and finally the engine and user end hooks. A room that is already deleted is left as it
        /// is.
        /// </summary>
        private static void roomDelete(Room room)
        {
            if (room.gdf_IsDeleted) return;
            room.gdf_IsDeleted = true;
            foreach (var instance in room.GetInstances())
            {
                instance.Destroy(false);
            }
            room.gdf_RemoveDestroyedInstances();
            foreach (var element2d in room.GetElements2d())
            {
                element2d.Destroy();
            }
            room.Cursor.Destroy();
            room.gdf_RoomEnd();
            room.RoomEnd();
        }
        public static void RoomRestart()
        {
            // The room is deleted here; gdf_SwitchRooms, which GotoRoom queues, then only creates
            // its replacement.
            roomDelete(currentRoom);
            GotoRoom(currentRoom.GetType());
        }

        public class Input
        {
            /// <summary>
            /// True for as long as the key is held down.
            /// </summary>
            public static bool GetKey(Urho.Key key)
            {
                return Game.window.Input.GetKeyDown(key);
            }
            /// <summary>
            /// True only on the frame in which the key went down.
            /// </summary>
            public static bool GetKeyPress(Urho.Key key)
            {
                return Game.window.Input.GetKeyPress(key);
            }
            /// <summary>
            /// These coordinates come from the current room's cursor object, not straight from the
            /// input system.
            /// </summary>
            public static float MouseX { get { return Game.CurrentRoom.Cursor.X; } }
            public static float MouseY { get { return Game.CurrentRoom.Cursor.Y; } }
            public static bool MouseButtonLeft { get { return Game.window.Input.GetMouseButtonDown(Urho.MouseButton.Left); } }
            public static bool MouseButtonMiddle { get { return Game.window.Input.GetMouseButtonDown(Urho.MouseButton.Middle); } }
            public static bool MouseButtonRight { get { return Game.window.Input.GetMouseButtonDown(Urho.MouseButton.Right); } }
            /// <summary>
            /// Raw mouse movement divided by the current room's UIWidth.
            /// </summary>
            public static float MouseXchange { get { return Game.window.Input.MouseMoveX / Game.CurrentRoom.UIWidth; } }
            public static float MouseYchange { get { return Game.window.Input.MouseMoveY / Game.CurrentRoom.UIWidth; } }
            /// <summary>
            /// The sign is flipped from Urho's wheel value.
            /// </summary>
            public static float MouseScrollWheelChange { get { return -Game.window.Input.MouseMoveWheel; } }
        }
        /// <summary>
        /// Entry point that blocks in window.Run until the window closes. The first room is
        /// instantiated here, but Run does not call its gdf_Initialize.
        /// </summary>
        public static void Run(Type roomType)
        {
            System.Console.WriteLine("GDF Engine");
            System.Console.WriteLine("Versie 20.06");
            System.Console.WriteLine("Pieter Bakker");
            System.Console.WriteLine("Special thanks to UrhoSharp");
            System.Console.WriteLine();
            System.Console.WriteLine("Versie controlleren...");



            // Compares the latest published version with the version string this build prints. A
            // mismatch only prints a notice.
            if (VersionControl.LatestVersion != "20.06")
            {
                Console.ForegroundColor = ConsoleColor.Green;
                Console.WriteLine("Nieuwe versie beschikbaar. Ga naar engine-site.example/gdf om te downloaden.");
                Console.ForegroundColor = ConsoleColor.Gray;
            }
            else
            {
                Console.WriteLine("Versie is up to date");
                Console.WriteLine("Reference beschikbaar op engine-site.example/gdf/docs");
            }
            // A registered build skips the inactive-version prompt, but the exit check that
            // follows still applies to it.
            if (VersionControl.RegisteredTo != null)
            {
                Console.WriteLine("Reregistreerd door " + VersionControl.RegisteredTo);
            }
            else if (!VersionControl.VersionIsActive)
            {
                Console.ForegroundColor = ConsoleColor.Green;
                Console.WriteLine("Nieuwe versie beschikbaar. Ga naar engine-site.example/gdf om te downloaden.");
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("De huidige versie is niet meer actief.");
                Console.ForegroundColor = ConsoleColor.Gray;
                Console.WriteLine("Druk op een toets om af te sluiten.");
                Console.ReadLine();
            }
            Console.WriteLine();

            // Exits whenever the version is inactive, whether or not the build is registered.
            if (!VersionControl.VersionIsActive) Environment.Exit(0);

            var options = new ApplicationOptions("Data")
            {
                Width = Settings.ResolutionWidth,
                Height = Settings.ResolutionHeight,
                WindowedMode = !Settings.FullScreen,
                ResizableWindow = false
            };

            // The quality levels map to sample counts 1, 2, 4, 8 and 16, from Poor up to Best. Any
            // other value leaves the ApplicationOptions default in place.
            if (Settings.AntiAliasing == Enums.Quality.Poor)
            {
                options.Multisampling = 1;
            }
            if (Settings.AntiAliasing == Enums.Quality.Low)
            {
                options.Multisampling = 2;
            }
            if (Settings.AntiAliasing == Enums.Quality.Medium)
            {
                options.Multisampling = 4;
            }
            if (Settings.AntiAliasing == Enums.Quality.Good)
            {
                options.Multisampling = 8;
            }
            if (Settings.AntiAliasing == Enums.Quality.Best)
            {
                options.Multisampling = 16;
            }


            currentRoom = (Room)Activator.CreateInstance(roomType);

            window = new Window(options);

            // With a debugger attached, exceptions propagate so the debugger can break on them.
            // Otherwise they are caught: the graphics window is closed, the error is written out,
            // and the console waits for Enter before Run returns.
            if (Debugger.IsAttached)
            {
                window.Run();
            }
            else
            {
                try
                {
                    window.Run();
                }
                catch (Exception e)
                {
                    window.Graphics.Close();
                    Methods.WriteError(e);
                    Console.WriteLine("Onbehandelde exception. Druk op enter om af te sluiten.");
                    Console.ReadLine();
                }
            }
        }
    }
}
