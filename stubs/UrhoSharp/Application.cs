// Stand-in for UrhoSharp: the application, its options and subsystems (Engine, Renderer,
// Graphics, Log), viewports and render paths. Run() calls Start() and then runs frames at most
// Engine.MaxFps a second; nothing is drawn and no window opens.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Urho
{
    /// <summary>
    /// Marks members that a linker must keep; has no effect here.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed partial class PreserveAttribute : Attribute
    {
    }

    /// <summary>
    /// Start-up options of an application: window size and mode, multisampling and resource folders.
    /// </summary>
    public partial class ApplicationOptions
    {
        /// <summary>Options with one resource folder, e.g. "Data".</summary>
        public ApplicationOptions(string assetsFolder)
        {
            ResourcePaths = new[] { assetsFolder };
        }

        /// <summary>Resource folders, relative to the working directory.</summary>
        public string[] ResourcePaths { get; set; }
        /// <summary>Window width in pixels.</summary>
        public int Width { get; set; }
        /// <summary>Window height in pixels.</summary>
        public int Height { get; set; }
        /// <summary>Windowed rather than full screen.</summary>
        public bool WindowedMode { get; set; }
        /// <summary>Whether the window can be resized.</summary>
        public bool ResizableWindow { get; set; }
        /// <summary>Multisampling (anti-aliasing) sample count.</summary>
        public int Multisampling { get; set; }
    }

    /// <summary>
    /// Arguments of Application.UnhandledException: the exception and whether a handler dealt with it.
    /// </summary>
    public partial class UnhandledExceptionEventArgs : EventArgs
    {
        /// <summary>Creates the arguments for an exception.</summary>
        public UnhandledExceptionEventArgs(Exception exception)
        {
            Exception = exception;
        }

        /// <summary>The exception thrown during a frame.</summary>
        public Exception Exception { get; private set; }
        /// <summary>Set to true to keep running; otherwise Run rethrows the exception.</summary>
        public bool Handled { get; set; }
    }

    /// <summary>
    /// Base of a game: owns the context and subsystems and runs the frame loop.
    /// </summary>
    public partial class Application
    {
        /// <summary>Raised when a frame throws; Run rethrows unless a handler sets Handled.</summary>
        public static event EventHandler<UnhandledExceptionEventArgs> UnhandledException;

        /// <summary>Creates the application and its subsystems from the options.</summary>
        protected Application(ApplicationOptions options)
        {
            Context = new Context { Application = this };
            Engine = new Engine();
            Renderer = new Renderer();
            Graphics = new Graphics(options.Width, options.Height);
            Input = new Input();
            Log = new Log();
            Time = new Time();
            ResourceCache = new ResourceCache(options.ResourcePaths ?? new string[0]);
        }

        /// <summary>The engine context.</summary>
        public Context Context { get; private set; }
        /// <summary>The engine subsystem (frame rate limit).</summary>
        public Engine Engine { get; private set; }
        /// <summary>The renderer subsystem.</summary>
        public Renderer Renderer { get; private set; }
        /// <summary>The graphics subsystem (window).</summary>
        public Graphics Graphics { get; private set; }
        /// <summary>Keyboard and mouse state.</summary>
        public Input Input { get; private set; }
        /// <summary>The log subsystem.</summary>
        public Log Log { get; private set; }
        /// <summary>The resource cache.</summary>
        public ResourceCache ResourceCache { get; private set; }
        /// <summary>The time subsystem (the frame's time step).</summary>
        public Time Time { get; private set; }

        /// <summary>Called once by Run before the first frame.</summary>
        protected virtual void Start()
        {
        }

        /// <summary>Called every frame with the seconds since the previous frame.</summary>
        protected virtual void OnUpdate(float timeStep)
        {
        }

        /// <summary>
        /// Calls Start, then runs frames until the window is closed (in practice until the
        /// process ends): at most Engine.MaxFps a second (no limit at 0), each calling OnUpdate
        /// and then clearing the frame's input.
        /// </summary>
        public void Run()
        {
            Start();
            Stopwatch clock = Stopwatch.StartNew();
            double last = 0;
            while (!Graphics.Closed)
            {
                if (Engine.MaxFps > 0)
                {
                    double wait = last + 1.0 / Engine.MaxFps - clock.Elapsed.TotalSeconds;
                    if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
                }
                double now = clock.Elapsed.TotalSeconds;
                float timeStep = (float)(now - last);
                last = now;
                Time.TimeStep = timeStep;
                try
                {
                    OnUpdate(timeStep);
                }
                catch (Exception e)
                {
                    UnhandledExceptionEventArgs args = new UnhandledExceptionEventArgs(e);
                    UnhandledException?.Invoke(this, args);
                    if (!args.Handled) throw;
                }
                Input.EndFrame();
            }
        }
    }

    /// <summary>
    /// The engine subsystem.
    /// </summary>
    public partial class Engine
    {
        /// <summary>Frame rate limit; 0 is unlimited.</summary>
        public int MaxFps { get; set; } = 200;
    }

    /// <summary>
    /// The time subsystem: the current frame's time step.
    /// </summary>
    public partial class Time
    {
        /// <summary>Seconds since the previous frame, as Run passes them to OnUpdate.</summary>
        public float TimeStep { get; internal set; }
    }

    /// <summary>
    /// Shadow map filtering.
    /// </summary>
    public enum ShadowQuality
    {
        /// <summary>16-bit shadow map without filtering.</summary>
        Simple16Bit,
        /// <summary>Blurred variance shadow maps.</summary>
        BlurVsm
    }

    /// <summary>
    /// The renderer subsystem: shadow and material settings and the viewports.
    /// </summary>
    public partial class Renderer
    {
        readonly Dictionary<uint, Viewport> viewports = new Dictionary<uint, Viewport>();

        /// <summary>Whether shadows are drawn.</summary>
        public bool DrawShadows { get; set; }
        /// <summary>Shadow map filtering.</summary>
        public ShadowQuality ShadowQuality { get; set; }
        /// <summary>Shadow map size in pixels.</summary>
        public int ShadowMapSize { get; set; }
        /// <summary>Material quality level (0 low, 1 medium, 2 high, 15 maximum).</summary>
        public int MaterialQuality { get; set; }

        /// <summary>Sets the viewport at an index.</summary>
        public void SetViewport(uint index, Viewport viewport)
        {
            viewports[index] = viewport;
        }
    }

    /// <summary>
    /// The graphics subsystem: the window's size and title.
    /// </summary>
    public partial class Graphics
    {
        internal Graphics(int width, int height)
        {
            Width = width;
            Height = height;
        }

        /// <summary>Window width in pixels.</summary>
        public int Width { get; private set; }
        /// <summary>Window height in pixels.</summary>
        public int Height { get; private set; }
        /// <summary>Window title.</summary>
        public string WindowTitle { get; set; } = "";
        /// <summary>True after Close; ends Application.Run.</summary>
        internal bool Closed { get; private set; }

        /// <summary>Closes the window.</summary>
        public void Close()
        {
            Closed = true;
        }
    }

    /// <summary>
    /// Names of the engine's built-in assets.
    /// </summary>
    public static partial class CoreAssets
    {
        /// <summary>Post-processing render path files.</summary>
        public static partial class PostProcess
        {
            /// <summary>FXAA 2 anti-aliasing.</summary>
            public const string FXAA2 = "PostProcess/FXAA2.xml";
        }
    }

    /// <summary>
    /// The sequence of render steps of a viewport; keeps the post-process files appended to it.
    /// </summary>
    public partial class RenderPath
    {
        readonly List<string> appended = new List<string>();

        /// <summary>Appends the commands of a render path file.</summary>
        public bool Append(string file)
        {
            appended.Add(file);
            return true;
        }
    }

    /// <summary>
    /// A view of a scene through a camera.
    /// </summary>
    public partial class Viewport
    {
        /// <summary>Creates a viewport; a null render path gives a new default one.</summary>
        public Viewport(Context context, Scene scene, Camera camera, RenderPath renderPath)
        {
            RenderPath = renderPath ?? new RenderPath();
        }

        /// <summary>The render path.</summary>
        public RenderPath RenderPath { get; set; }
        /// <summary>The background colour.</summary>
        public Color ClearColor { get; private set; }

        /// <summary>Sets the background colour.</summary>
        public void SetClearColor(Color color)
        {
            ClearColor = color;
        }
    }

    /// <summary>
    /// Severity levels of the log; None turns logging off.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>Nothing.</summary>
        None
    }

    /// <summary>
    /// The log subsystem; keeps its level (the stand-in writes no log).
    /// </summary>
    public partial class Log
    {
        /// <summary>The lowest level that is written.</summary>
        public LogLevel LogLevel { get; set; }
    }
}
