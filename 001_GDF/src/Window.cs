/*
 * Hosts the game as an Urho application. The constructor keeps the startup options and silences
 * engine logging, and the static constructor installs a process-wide handler for unhandled
 * exceptions. Start maps Game.Settings onto renderer options, then builds a scene with an octree,
 * a shadowed directional light and a perspective camera, and shows it through viewport 0 with
 * FXAA. It then passes the camera and light to the current room. After that, each frame switches
 * rooms if needed, updates the current room unless it is deleted, and updates the sound player.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Urho;

namespace GDF
{
    public class Window : Application
    {
        public Node gdf_PerspectiveCameraNode;
        public Camera gdf_PerspectiveCamera;
        public Camera gdf_OrthographicsCamera;
        public Node gdf_DirectionalLightNode;
        public Light gdf_DirectionalLight;
        public Scene gdf_RootNode;
        public Viewport gdf_Viewport;

        ApplicationOptions applicationOptions;

        /// <summary>
        /// Reads the width and height given at startup, not the live window. The float cast avoids
        /// integer division: 1280 by 720 gives about 1.78.
        /// </summary>
        public IntVector2 Size { get { return new IntVector2(applicationOptions.Width, applicationOptions.Height); } }
        public float AspectRatio { get { return (float)Size.X / Size.Y; } }


        // Constructors
        [Preserve]
        public Window(ApplicationOptions options) : base(options)
        {
            applicationOptions = options;
            Log.LogLevel = LogLevel.None;
        }
        
        /// <summary>
        /// Runs once per type. With a debugger attached it breaks there. Otherwise it prints the
        /// message and blocks until Enter is pressed. Both paths mark the exception handled.
        /// </summary>
        static Window()
        {
            UnhandledException += (s, e) =>
            {
                if (Debugger.IsAttached)
                    Debugger.Break();
                else
                {
                    System.Console.WriteLine(e.Exception.Message);
                    System.Console.ReadLine();
                }

                e.Handled = true;
            };
        }

        protected async override void Start()
        {
            base.Start();

            // Each quality check is a separate if. A value matching none of them leaves the
            // engine's shadow defaults. Poor, Low and Medium use 16-bit simple shadows at 128, 512
            // and 1024. Good and Best use blurred VSM at 512 and 1024.
            Renderer.DrawShadows = Game.Settings.EnableShadows;
            if (Game.Settings.ShadowQuality == Enums.Quality.Poor)
            {
                Renderer.ShadowQuality = ShadowQuality.Simple16Bit;
                Renderer.ShadowMapSize = 128;
            }
            if (Game.Settings.ShadowQuality == Enums.Quality.Low)
            {
                Renderer.ShadowQuality = ShadowQuality.Simple16Bit;
                Renderer.ShadowMapSize = 512;
            }
            if (Game.Settings.ShadowQuality == Enums.Quality.Medium)
            {
                Renderer.ShadowQuality = ShadowQuality.Simple16Bit;
                Renderer.ShadowMapSize = 1024;
            }
            if (Game.Settings.ShadowQuality == Enums.Quality.Good)
            {
                Renderer.ShadowQuality = ShadowQuality.BlurVsm;
                Renderer.ShadowMapSize = 512;
            }
            if (Game.Settings.ShadowQuality == Enums.Quality.Best)
            {
                Renderer.ShadowQuality = ShadowQuality.BlurVsm;
                Renderer.ShadowMapSize = 1024;
            }
            // Poor and Low both map to 0, Medium to 1, Good to 2 and Best to 15.
            if (Game.Settings.MaterialQuality == Enums.Quality.Poor)
            {
                Renderer.MaterialQuality = 0;
            }
            if (Game.Settings.MaterialQuality == Enums.Quality.Low)
            {
                Renderer.MaterialQuality = 0;
            }
            if (Game.Settings.MaterialQuality == Enums.Quality.Medium)
            {
                Renderer.MaterialQuality = 1;
            }
            if (Game.Settings.MaterialQuality == Enums.Quality.Good)
            {
                Renderer.MaterialQuality = 2;
            }
            if (Game.Settings.MaterialQuality == Enums.Quality.Best)
            {
                Renderer.MaterialQuality = 15;
            }
            Engine.MaxFps = Game.Settings.MaxFPS;

            Game.Title = "GDF";

            gdf_RootNode = new Scene(Context);
            // Urho needs an Octree on the scene before drawables in it can be found for rendering.
            gdf_RootNode.CreateComponent<Octree>();
            gdf_RootNode.SetWorldDirection(Vector3.UnitY);

            gdf_DirectionalLightNode = gdf_RootNode.CreateChild();
            gdf_DirectionalLight = gdf_DirectionalLightNode.CreateComponent<Light>();
            gdf_DirectionalLight.LightType = LightType.Directional;
            gdf_DirectionalLight.Range = 20;
            gdf_DirectionalLight.Brightness = 1f;
            gdf_DirectionalLight.CastShadows = true;
            gdf_DirectionalLight.ShadowCascade = new CascadeParameters(10.0f, 50.0f, 200.0f, 0.0f, 0.8f);
            gdf_DirectionalLight.ShadowBias = new BiasParameters(0.00025f, 0.5f, 0f);
            // Points down at 45 degrees along +X.
            gdf_DirectionalLightNode.SetDirection(new Vector3(1, -1, 0));
            // The light is built even when lights are off, so the room always receives a valid
            // light.
            gdf_DirectionalLight.Enabled = Game.Settings.EnableLights;

            gdf_PerspectiveCameraNode = gdf_RootNode.CreateChild();
            gdf_PerspectiveCamera = gdf_PerspectiveCameraNode.CreateComponent<Camera>();
            gdf_PerspectiveCameraNode.Position = new Vector3(0, 5, -10);
            gdf_PerspectiveCamera.FlipVertical = true;
            

            gdf_Viewport = new Viewport(Context, gdf_RootNode, gdf_PerspectiveCamera, null);
            
            

            // The viewport is registered first, and then FXAA is appended to its render path.
            Renderer.SetViewport(0, gdf_Viewport);
            gdf_Viewport.RenderPath.Append(CoreAssets.PostProcess.FXAA2);

            #region Console rendering
            
            // Touches Sounds.gdf_Player while the text colour is black. It then writes two window
            // widths of spaces over the two lines above the cursor and moves the cursor back to
            // them.
            System.Console.ForegroundColor = ConsoleColor.Black;
            Sounds snd = Sounds.gdf_Player;
            System.Console.ForegroundColor = ConsoleColor.Gray;
            System.Console.SetCursorPosition(0, System.Console.CursorTop - 2);
            System.Console.Write(new string(' ', System.Console.WindowWidth * 2));
            System.Console.SetCursorPosition(0, System.Console.CursorTop - 2);

            #endregion 

            Input.Enabled = true;

            // Must come last, because the room gets the nodes and components built above.
            Game.CurrentRoom.gdf_Initialize(gdf_PerspectiveCameraNode, gdf_PerspectiveCamera, gdf_DirectionalLightNode, gdf_DirectionalLight);
        }

        protected override void OnUpdate(float timeStep)
        {
            // Switching runs before the update, so the update goes to the room that is current
            // after any switch.
            Game.gdf_SwitchRooms();

            if (!Game.CurrentRoom.gdf_IsDeleted)
                Game.CurrentRoom.gdf_Update();

            Sounds.gdf_Player.gdf_Update();



            base.OnUpdate(timeStep);
        }
    }
}
