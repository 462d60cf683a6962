/*
 * Tests the 2D interface, the cursor, sounds and the configuration screen. Each test starts a room
 * through Harness and checks pixel placement, hits under the cursor, volumes and saved settings.
 * xUnit builds a new instance for each test, so the constructor records Game.Settings and Dispose
 * writes it back, and one test's settings do not reach the next. Sound tests rebuild Sounds
 * through reflection first, so the engine's sound list starts empty and its indices follow the
 * order of the Play and AddSoundLoop calls. The configuration tests either drive the open form
 * from a WinForms timer or call its start handler directly, then read the stored values with
 * LoadFromDatabase.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using GDF;
using IrrKlang;
using Urho;
using Xunit;
using Application = System.Windows.Forms.Application;
using Color = Urho.Color;

namespace GDF.Tests
{
    /// <summary>The 2D interface, sounds, settings and the configuration screen.</summary>
    public class InterfaceTests : IDisposable
    {
        /// <summary>
        /// Lets reflection reach private members such as gdf_parts, Sounds.instance and the form's
        /// buttonstart_Click.
        /// </summary>
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

        /// <summary>Game.Settings as they were before the test, put back after it.</summary>
        readonly Dictionary<FieldInfo, object> settings = new Dictionary<FieldInfo, object>();

        public InterfaceTests()
        {
            // Only public static fields declared on Game.Settings itself are recorded, so
            // properties and members of other types are not put back by Dispose.
            foreach (FieldInfo field in typeof(Game.Settings).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                settings[field] = field.GetValue(null);
            }
        }

        public void Dispose()
        {
            foreach (KeyValuePair<FieldInfo, object> setting in settings)
            {
                setting.Key.SetValue(null, setting.Value);
            }
        }

        /// <summary>An empty room; Dot an instance without looks, Src the type a sound follows.</summary>
        public class UiRoom : Room { protected override void Start() { } protected override void Step() { } }
        public class Dot : Instance { public Dot(uint id) : base(id) { } protected override void Start() { } protected override void Step() { } }
        public class Src : Dot { public Src(uint id) : base(id) { } }

        /// <summary>
        /// Reads the element's private gdf_parts list and casts the part at the given position, for
        /// example 1 for a slider's knob; a part of another type makes the cast throw
        /// InvalidCastException.
        /// </summary>
        static T Part<T>(gdf_Element2d element, int index) where T : UIElement
        {
            return (T)((List<UIElement>)typeof(gdf_Element2d).GetField("gdf_parts", Any).GetValue(element))[index];
        }

        /// <summary>Starts Sounds anew and returns its engine (the irrKlang stand-in).</summary>
        static ISoundEngine NewSoundEngine()
        {
            // Clearing the private singleton lets the read of Sounds.gdf_Player on the next line
            // build a new player, so engine.Sounds holds only what this test plays.
            typeof(Sounds).GetField("instance", Any).SetValue(null, null);
            return (ISoundEngine)typeof(Sounds).GetField("soundEngine", Any).GetValue(Sounds.gdf_Player);
        }

        /// <summary>Writes small sound files into the program's Data/Sounds/.</summary>
        static void WriteSounds(params string[] names)
        {
            // The path is relative to the current directory that Harness.Start sets, and
            // SoundsFolder is joined straight onto the name, so it has to end in a separator, as
            // the expected "Data/Sounds/nextwave.wav" shows.
            Directory.CreateDirectory(Sounds.SoundsFolder);
            foreach (string name in names)
            {
                File.WriteAllBytes(Sounds.SoundsFolder + name, new byte[] { 0 });
            }
        }

        /// <summary>
        /// The 2D interface and sounds as the tower defence program uses them: its UI is placed in pixels from UI
        /// units, the "next wave" image reports the left button under the cursor, and the wave
        /// starts with its sound.
        /// </summary>
        [Fact]
        public void TowerDefenceUiTakesTheClickOnNextWaveAndPlaysItsSound()
        {
            // At 1280 by 720 the UI is 32 by 18 units, which is 40 pixels per unit.
            var room = Harness.Start<GDF_example_towerdefence.room_main>();
            ISoundEngine engine = NewSoundEngine();
            Harness.Step();
            BorderImage banner = Part<BorderImage>(room.GetImage2d("uiBanner"), 0);
            // At 40 pixels per unit the banner starts 14 units down and is 4 units high across the
            // full 32-unit width.
            Assert.Equal(new IntVector2(0, 560), banner.Position);
            Assert.Equal(new IntVector2(1280, 160), banner.Size);

            // The cursor starts at the centre (16, 9), so MoveCursor sends a mouse delta of 0 by 8
            // × 32 = 256 pixels.
            Harness.MoveCursor(16f, 17f);
            Harness.Input.SetMouseButtonDown(MouseButton.Left, true);
            // The button state is read before any frame runs, so the image reports the left button
            // from the current input as soon as it is pressed. The following Step lets the room
            // act on it: Level becomes 1 and exactly one sound plays, not looped and not paused.
            Assert.True(room.GetImage2d("buttonNextWave").MouseButtonLeft);
            Harness.Step();
            Harness.Input.SetMouseButtonDown(MouseButton.Left, false);
            Assert.Equal(1, room.Level);
            ISound sound = Assert.Single(engine.Sounds);
            Assert.Equal("Data/Sounds/nextwave.wav", sound.FileName);
            Assert.False(sound.Looped || sound.Paused);
        }

        [Fact]
        public void ElementsArePlacedInUiUnitsScaledToTheWindowEachFrame()
        {
            Room room = Harness.Start<UiRoom>(640, 360); // 20 pixels per UI unit
            Image2d image = room.Image2dCreate("img", "pixel.png", 2, 3, 4, 1);
            Text2d text = room.Text2dCreate("txt", "abcd", 10, 1, 20, true);
            Button2d button = room.Button2dCreate("btn", null, 1, 5, 6, 2, Color.Red, "ok", Color.Green, 40, 0.5f, Enums.Depth._13_Closer);
            Slider2d slider = room.Slider2dCreate("sld", null, "pixel.png", 4, 8, 10, 1);
            Progressbar2d bar = room.Progressbar2dCreate("bar", 0.5f, 0.25f, 1, 2);
            Harness.Step();

            Assert.NotNull(Part<BorderImage>(image, 0).Texture);
            // The bar is 1 by 2 units, which is 20 by 40 pixels at 20 pixels per unit.
            Assert.Equal(new IntVector2(20, 40), Part<BorderImage>(bar, 0).Size);

            // The font follows the window width (20 at 1280 is 10 here); centred on X.
            Text t = Part<Text>(text, 0);
            Assert.Equal(10f, t.FontSize);
            // X = 10 units is 200 pixels, and the text sits half its width left of that; Y = 1
            // unit is 20 pixels.
            Assert.Equal(new IntVector2(200 - t.Size.X / 2, 20), t.Position);

            // The button's text is centred across its top, shifted by its offset, drawn over it.
            Text label = Part<Text>(button.GetText2d(), 0);
            // The button runs from x 1 to 7, so its centre is 4 × 20 = 80. Its top at y 5 is 100
            // pixels, plus the 0.5-unit offset of 10 pixels, which gives 110.
            Assert.Equal(new IntVector2(80 - label.Size.X / 2, 110), label.Position);
            Assert.Equal(14, label.Priority);

            // The slider is a square as high as the bar at its left end, over the background.
            BorderImage knob = Part<BorderImage>(slider, 1);
            // x 4 and y 8 give 80 and 160 pixels; the 1-unit bar height makes a 20 by 20 square.
            Assert.Equal(new IntVector2(80, 160), knob.Position);
            Assert.Equal(new IntVector2(20, 20), knob.Size);
            Assert.Equal(8, knob.Priority);

            // A change in UI units shows at the next frame (Slider2dCreate placed it at once).
            slider.X = 0;
            Harness.Step();
            // Setting X alone does not move the knob; the new place shows only after the frame
            // that Step runs.
            Assert.Equal(new IntVector2(0, 160), knob.Position);
            button.Visible = false;
            // Hiding the button hides its image and its label at once, with no frame needed.
            Assert.False(Part<BorderImage>(button, 0).Visible || label.Visible);
        }

        [Fact]
        public void GettersFindElementsByNameAndDestroyTakesThemOffTheScreen()
        {
            Room room = Harness.Start<UiRoom>();
            Button2d button = room.Button2dCreate("b", null, 0, 0, 1, 1);
            room.Text2dCreate("t", "x", 0, 0);
            // A Button2d is found through GetImage2d as the same object, and an unknown name gives
            // null rather than throwing.
            Assert.Same(button, room.GetImage2d("b"));
            Assert.Null(room.GetButton2d("none"));
            // Asking for a name as the wrong element type throws InvalidCastException, and reusing
            // a name on creation throws ArgumentException.
            Assert.Throws<InvalidCastException>(() => Harness.Room.GetSlider2d("t"));
            Assert.Throws<ArgumentException>(() => Harness.Room.Rectangle2dCreate("b", 0, 0, 1, 1));
            Assert.DoesNotContain(room.Cursor, room.GetElements2d());

            Text label = Part<Text>(button.GetText2d(), 0);
            room.Element2dDestroy("b");
            // Destroying a name that is already gone must not throw.
            room.Element2dDestroy("b");
            Assert.False(room.Element2dExists("b"));
            // Destroying the button also takes its label's part off the UI root; the Step
            // afterwards checks that a frame runs without it.
            Assert.DoesNotContain(Part<BorderImage>(button, 0), Harness.Window.UI.Root.Children);
            Assert.DoesNotContain(label, Harness.Window.UI.Root.Children);
            Harness.Step();
        }

        [Fact]
        public void CursorFollowsTheMouseAndWhatLiesUnderItReportsTheLeftButton()
        {
            Room room = Harness.Start<UiRoom>();
            Image2d image = room.Image2dCreate("i", null, 2, 2, 4, 2);
            // The cursor starts at the centre of the 32 by 18 unit area.
            Assert.Equal(new Vector2(16, 9), room.Cursor.Position);
            Harness.Input.SetMouseMove(64, -32); // pixels over UIWidth: 2 and -1 units
            Harness.Step();
            // 64 and -32 pixels divided by UIWidth 32 give 2 and -1 units, so the cursor moves
            // from (16, 9) to (18, 8).
            Assert.Equal(new Vector2(18, 8), room.Cursor.Position);
            // 18 × 40 = 720 and 8 × 40 = 320 pixels at 1280 wide.
            Assert.Equal(new IntVector2(720, 320), Part<BorderImage>(room.Cursor, 0).Position);
            Harness.Input.SetMouseMove(100000, 100000); // kept in the UI area, 32 by 18
            Harness.Step();
            Assert.Equal(new Vector2(32, 18), room.Cursor.Position);
            Harness.Input.SetMouseMove(-100000, -100000);
            Harness.Step();
            // Huge deltas are clamped to the area, to (32, 18) and then to (0, 0).
            Assert.Equal(Vector2.Zero, room.Cursor.Position);

            // The image covers x 2 to 6 and y 2 to 4, so (4, 3) is inside it, and the right button
            // alone does not count.
            Harness.MoveCursor(4, 3);
            Harness.Input.SetMouseButtonDown(MouseButton.Right, true);
            Assert.False(image.MouseButtonLeft);
            Harness.Input.SetMouseButtonDown(MouseButton.Left, true);
            Assert.True(image.MouseButtonLeft);
            Harness.MoveCursor(6, 4); // the far corner still counts
            Assert.True(image.MouseButtonLeft);
            // At 6.5 the cursor is half a unit past the right edge, so the hit is lost.
            Harness.MoveCursor(6.5f, 3);
            Assert.False(image.MouseButtonLeft);
        }

        [Fact]
        public void SoundsCheckTheFileFollowTheirDistanceFadeAndAreRemoved()
        {
            Room room = Harness.Start<UiRoom>();
            ISoundEngine engine = NewSoundEngine();
            WriteSounds("t4.wav", "T4.OGG", "t4.mp3");
            // In the engine's list, Play without a position adds a sound at the given volume, not
            // looped and not paused.
            Sounds.Play("t4.wav", 0.3f);
            ISound sound = Assert.Single(engine.Sounds);
            Assert.False(sound.Looped || sound.Paused);
            Assert.Equal(0.3f, sound.Volume);

            // Volume falls linearly with the distance to the listener, to 0 at the maximum.
            Sounds.Play("T4.OGG", Vector3.Zero, new Vector3(0, 6, 8), 25);
            // At distance 10 with maximum 25 the volume is 1 − 10/25 = 0.6. The uppercase .OGG
            // name is accepted, so the extension check ignores case.
            Assert.Equal(0.6f, engine.Sounds[1].Volume, 4);
            Sounds.Play("t4.wav", Vector3.Zero, new Vector3(30, 0, 0));
            // At distance 30 with the default maximum the test expects silence.
            Assert.Equal(0f, engine.Sounds[2].Volume);

            Assert.Throws<FileNotFoundException>(() => Sounds.Play("t4missing.wav"));
            Exception e = Assert.Throws<Exception>(() => Sounds.Play("t4.mp3"));
            Assert.Contains(".WAV", e.Message);
            // The two failed Play calls add nothing to the engine.
            Assert.Equal(3, engine.Sounds.Count);

            // Looping sounds: fixed, following one instance, following the nearest of a type.
            Instance listener = room.InstanceCreate(0, 0, 0, typeof(Dot));
            Instance far = room.InstanceCreate(10, 0, 0, typeof(Src));
            Instance near = room.InstanceCreate(0, 0, 5, typeof(Src));

            Sounds.AddSoundLoop("fixed", "t4.wav", 0.4f);
            Sounds.AddSoundLoop("fixed", "T4.OGG");
            Sounds.AddSoundLoop("one", "t4.wav", far, listener, 25);
            Sounds.AddSoundLoop("nearest", "T4.OGG", typeof(Src), listener, 20);
            // The count is 3 from Play plus 3 loops, so the new loops sit at indices 3, 4 and 5 in
            // call order.
            Assert.Equal(6, engine.Sounds.Count);
            ISound fixedSound = engine.Sounds[3], one = engine.Sounds[4], nearest = engine.Sounds[5];
            Assert.Equal("Data/Sounds/t4.wav", fixedSound.FileName);
            Assert.True(fixedSound.Looped && one.Looped && nearest.Looped);

            Harness.Step();
            // A fixed loop keeps its given base volume of 0.4 once the frame runs.
            Assert.Equal(0.4f, fixedSound.Volume);
            // far is at distance 10 with maximum 25: 0.6.
            Assert.Equal(0.6f, one.Volume, 4);
            // Of the two Src instances, near at distance 5 wins: 1 − 5/20 = 0.75.
            Assert.Equal(0.75f, nearest.Volume, 4);

            near.Position = new Vector3(0, 0, 30);
            Harness.Step();
            // With near moved to 30, far at 10 is now the nearest: 1 − 10/20 = 0.5.
            Assert.Equal(0.5f, nearest.Volume, 4);

            // A source that is gone leaves the volume as it was.
            room.InstanceDestroy(far);
            Harness.Step();
            Assert.Equal(0.6f, one.Volume, 4);

            Sounds.RemoveSoundLoop("one");
            // Removing an unknown name must not throw.
            Sounds.RemoveSoundLoop("unknown");
            Assert.False(Sounds.SoundLoopExists("one"));
            Assert.DoesNotContain(one, engine.Sounds);

            // Fades step the base volume by 1 / frames each frame and stop at 0 or 1.
            Sounds.SetSoundLoopBaseVolume("fixed", 1f);
            Sounds.FadeOutSoundLoop("fixed", 4);
            Harness.Step();
            // Fading over 4 frames takes 1/4 off per frame: 1 → 0.75.
            Assert.Equal(0.75f, fixedSound.Volume, 4);
            Harness.Step(5);
            // Five more frames would go below 0, but the volume stops at 0.
            Assert.Equal(0f, fixedSound.Volume, 4);
            Sounds.FadeInSoundLoop("fixed", 2);
            Harness.Step();
            // Fading in over 2 frames adds 0.5 per frame; after three more it is held at 1.
            Assert.Equal(0.5f, fixedSound.Volume, 4);
            Harness.Step(3);
            Assert.Equal(1f, fixedSound.Volume, 4);

            // A loop that follows a source fades out to silence, also at the listener.
            near.Position = Vector3.Zero;
            Sounds.FadeOutSoundLoop("nearest", 2);
            Harness.Step(3);
            // At distance 0 the following loop would be at full volume, so reaching 0 shows that
            // the fade scales the distance volume too.
            Assert.Equal(0f, nearest.Volume, 4);
        }

        static T Ctl<T>(Control form, string name) where T : Control
        {
            // Searches nested controls by name and takes the first match; a missing name throws
            // from the [0] index.
            return (T)form.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// These fields are shared between the timer handler and the test, and each test instance
        /// gets its own copies.
        /// </summary>
        int ticks;
        Exception formError;
        List<string> resolutionsShown = new List<string>();

        /// <summary>Sets the open configuration screen and saves it; gives up after 100 ticks.</summary>
        void driveConfiguration(object sender, EventArgs e)
        {
            // At 100 ms per tick, 100 ticks is about 10 seconds. ExitThread ends the form's
            // message loop, so ShowConfigurationForm returns even if the form never closes.
            if (++ticks > 100 || formError != null)
            {
                Application.ExitThread();
            }
            else if (Application.OpenForms.Count > 0 && Application.OpenForms[0].Visible)
            {
                // An exception thrown inside a timer tick would not reach the test thread, so it
                // is stored here and asserted after the form returns.
                try
                {
                    Form form = Application.OpenForms[0];
                    ComboBox resolutions = Ctl<ComboBox>(form, "comboBox_resolutions");
                    foreach (object item in resolutions.Items)
                    {
                        resolutionsShown.Add(item.ToString());
                    }
                    resolutions.SelectedIndex = resolutions.Items.Count - 1;
                    Ctl<ComboBox>(form, "comboBox_antiAliasing").SelectedIndex = 0;
                    Ctl<ComboBox>(form, "comboBox_materialQuality").SelectedIndex = 4;
                    Ctl<ComboBox>(form, "comboBox_shadowQuality").SelectedIndex = 3;
                    Ctl<CheckBox>(form, "checkBox_lights").Checked = false;
                    Ctl<CheckBox>(form, "checkBox_fullScreen").Checked = true;
                    // Clicking start is expected to save the choices and close the form; in the
                    // read-back, index 0 gives Best, 4 gives Poor and 3 gives Low.
                    Ctl<Button>(form, "button_start").PerformClick();
                }
                catch (Exception ex)
                {
                    formError = ex;
                }
            }
        }

        /// <summary>
        /// Settings as a program joins them: first run writes defaults, the screen opens with the
        /// display's resolutions, and what it saves is what LoadFromDatabase reads back.
        /// </summary>
        [Fact]
        public void ConfigurationScreenSavesWhatLoadFromDatabaseReadsBack()
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // Deleting the file makes LoadFromDatabase take the first-run path and write the
            // defaults.
            File.Delete("Data/configuration.json");
            Game.Settings.LoadFromDatabase();
            Assert.True(File.Exists("Data/configuration.json"));
            Assert.Equal(Enums.Quality.Medium, Game.Settings.AntiAliasing);
            Assert.True(Game.Settings.EnableLights && Game.Settings.EnableShadows && !Game.Settings.FullScreen);
            Assert.Equal(1024, Game.Settings.ResolutionWidth);
            Assert.Equal(768, Game.Settings.ResolutionHeight);

            Timer timer = new Timer { Interval = 100 };
            timer.Tick += driveConfiguration;
            timer.Start();
            Game.Settings.ShowConfigurationForm(); // returns when the screen closes
            timer.Dispose();
            Assert.Null(formError);
            Assert.True(ticks <= 100, "the configuration screen did not close");
            System.Drawing.Rectangle screen = Screen.PrimaryScreen.Bounds;
            // The combo box lists resolutions as "W x H", and the primary screen's own size must
            // be among them.
            Assert.Contains(screen.Width + " x " + screen.Height, resolutionsShown);

            Game.Settings.LoadFromDatabase();
            Assert.Equal(Enums.Quality.Best, Game.Settings.AntiAliasing);
            Assert.Equal(Enums.Quality.Poor, Game.Settings.MaterialQuality);
            Assert.Equal(Enums.Quality.Low, Game.Settings.ShadowQuality);
            Assert.True(!Game.Settings.EnableLights && Game.Settings.EnableShadows && Game.Settings.FullScreen);
            Assert.Equal(resolutionsShown[resolutionsShown.Count - 1], Game.Settings.ResolutionWidth + " x " + Game.Settings.ResolutionHeight);
        }

        [Fact]
        public void ConfigurationWritesItsDefaultsAndKeepsAResolutionTheDisplayLacks()
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            File.Delete("Data/configuration.json");
            // Building and disposing the form is enough to write a configuration file that
            // DataBase can load.
            new GDF.Forms.Configuration().Dispose();
            DataBase saved = new DataBase("configuration");
            saved.Load();
            saved.SetString("resolution", "7 x 5");
            saved.Save();
            using (Form form = new GDF.Forms.Configuration())
            {
                // "7 x 5" is not in the list of the display's resolutions, so nothing is selected.
                Assert.Null(Ctl<ComboBox>(form, "comboBox_resolutions").SelectedItem);
                // The private click handler is called directly, without a message loop. The saved
                // 7 by 5 survives and the other values stay at their defaults, such as Medium
                // material quality.
                typeof(GDF.Forms.Configuration).GetMethod("buttonstart_Click", Any).Invoke(form, new object[] { null, EventArgs.Empty });
            }
            Game.Settings.LoadFromDatabase();
            Assert.Equal(7, Game.Settings.ResolutionWidth);
            Assert.Equal(5, Game.Settings.ResolutionHeight);
            Assert.Equal(Enums.Quality.Medium, Game.Settings.MaterialQuality);
        }
    }
}
