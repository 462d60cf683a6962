/*
 * Sets up the engine before anything starts: lights and shadows on, high anti-aliasing, shadow and
 * material quality, a 60 FPS cap and a 1820x980 window. It then starts the game loop with
 * room_main as the first room.
 */
using System;
using GDF;
namespace GDF_example_towerdefence
{
    public class Program
    {

        [STAThread]
        static void Main(string[] args)
        {
            Game.Settings.EnableLights = true;
            Game.Settings.EnableShadows = true;

            Game.Settings.AntiAliasing = Enums.Quality.High;
            Game.Settings.ShadowQuality = Enums.Quality.High;
            Game.Settings.MaterialQuality = Enums.Quality.High;
            Game.Settings.MaxFPS = 60;

            Game.Settings.ResolutionWidth = 1820;
            Game.Settings.ResolutionHeight = 980;
            Game.Settings.FullScreen = false;
            Game.Run(typeof(room_main));
        }
    }
}
