using System;
using System.Reflection;
using GDF;
using Urho;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GDF.Tests
{
    /// <summary>
    /// Starts a room behind the version check the way Game.Run does after it, and steps frames
    /// through Window.OnUpdate.
    /// </summary>
    public static class Harness
    {
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

        public static Window Window { get { return Game.gdf_Window; } }
        public static Room Room { get { return Game.CurrentRoom; } }
        public static Input Input { get { return Game.gdf_Window.Input; } }

        /// <summary>
        /// Builds the options from Game.Settings, creates the first room and the window, sets
        /// Game's private fields as Run does and runs Window.Start.
        /// </summary>
        public static T Start<T>(int width = 1280, int height = 720) where T : Room
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            Game.Settings.ResolutionWidth = width;
            Game.Settings.ResolutionHeight = height;
            var options = new ApplicationOptions("Data")
            {
                Width = Game.Settings.ResolutionWidth,
                Height = Game.Settings.ResolutionHeight,
                WindowedMode = !Game.Settings.FullScreen,
                ResizableWindow = false
            };
            typeof(Game).GetField("roomTypeToGoTo", Any).SetValue(null, null);
            Room room = (Room)Activator.CreateInstance(typeof(T));
            typeof(Game).GetField("currentRoom", Any).SetValue(null, room);
            Window window = new Window(options);
            typeof(Game).GetField("window", Any).SetValue(null, window);
            typeof(Window).GetMethod("Start", Any).Invoke(window, null);
            Assert.True(room.IsInitialized);
            return (T)room;
        }

        /// <summary>
        /// Runs frames as Application.Run does: the engine's time step is set, OnUpdate runs, then
        /// the frame's input is cleared.
        /// </summary>
        public static void Step(int frames = 1, float timeStep = 1f / 60)
        {
            MethodInfo onUpdate = typeof(Window).GetMethod("OnUpdate", Any);
            for (int i = 0; i < frames; i++)
            {
                typeof(Time).GetProperty("TimeStep").SetValue(Window.Time, timeStep);
                onUpdate.Invoke(Window, new object[] { timeStep });
                Input.EndFrame();
            }
        }

        /// <summary>
        /// Moves the room's cursor to a point in UI units (the cursor moves by mouse deltas
        /// divided by UIWidth) and runs one frame.
        /// </summary>
        public static void MoveCursor(float x, float y)
        {
            float w = Room.UIWidth;
            Input.SetMouseMove((int)Math.Round((x - Room.Cursor.X) * w), (int)Math.Round((y - Room.Cursor.Y) * w));
            Step();
        }

        /// <summary>Presses the left button for one frame and releases it in the next.</summary>
        public static void Click()
        {
            Input.SetMouseButtonDown(MouseButton.Left, true);
            Step();
            Input.SetMouseButtonDown(MouseButton.Left, false);
            Step();
        }
    }
}
