/*
 * Sets the GDF engine's global options (lights, shadows, medium quality, a 60 FPS cap, a 1280x720
 * window) and then starts the game with room_main.
 */
namespace GDF_start
{
    public class Program
    {
        [System.STAThread]
        private static void Main(string[] args)
        {
            GDF.Game.Settings.EnableLights = true;
            GDF.Game.Settings.EnableShadows = true;
            GDF.Game.Settings.AntiAliasing = GDF.Enums.Quality.Medium;
            GDF.Game.Settings.ShadowQuality = GDF.Enums.Quality.Medium;
            GDF.Game.Settings.MaterialQuality = GDF.Enums.Quality.Medium;
            GDF.Game.Settings.MaxFPS = 60;
            GDF.Game.Settings.FullScreen = false;
            GDF.Game.Settings.ResolutionWidth = 1280;
            GDF.Game.Settings.ResolutionHeight = 720;
            // All settings are assigned before this call. Run is given room_main's type rather
            // than an object, so the engine creates the room itself.
            GDF.Game.Run(typeof(room_main));
        }
    }
}
