/*
 * A settings form that loads graphics options from a "configuration" DataBase, or writes and saves
 * defaults when none exist on disk. It then shows them in the controls. The resolution list comes
 * from the display modes that Windows reports through EnumDisplaySettings in user32. The Start
 * button copies the control values back into the same database, saves it and closes the form. The
 * database field is the only state that the constructor and the click handler share.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Urho;

namespace GDF.Forms
{
    public partial class Configuration : Form
    {
        const int ENUM_CURRENT_SETTINGS = -1;
        const int ENUM_REGISTRY_SETTINGS = -2;

        /// <summary>
        /// Fills devMode with display mode number modeNum of the device; a null deviceName means
        /// the current display device. Returns false once modeNum is past the last mode, which ends
        /// the loop in getResolutions.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool EnumDisplaySettings(string deviceName, int modeNum, ref DEVMODE devMode);

        /// <summary>
        /// Laid out in sequence with ANSI strings, so field order and sizes must match the native
        /// DEVMODE. The native call writes into it by position, and a moved or resized field would
        /// shift every value after it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct DEVMODE
        {
            private const int CCHDEVICENAME = 32;
            private const int CCHFORMNAME = 32;
            /// <summary>
            /// Marshalled as an inline 32-character buffer rather than a pointer, as the native
            /// layout expects.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHDEVICENAME)]
            public string dmDeviceName;
            public short dmSpecVersion;
            public short dmDriverVersion;
            public short dmSize;
            public short dmDriverExtra;
            public int dmFields;

            public int dmPositionX;
            public int dmPositionY;
            public ScreenOrientation dmDisplayOrientation;
            public int dmDisplayFixedOutput;

            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHFORMNAME)]
            public string dmFormName;
            public short dmLogPixels;
            public int dmBitsPerPel;
            public int dmPelsWidth;
            public int dmPelsHeight;

            public int dmDisplayFlags;
            public int dmDisplayFrequency;

            public int dmICMMethod;
            public int dmICMIntent;
            public int dmMediaType;
            public int dmDitherType;
            public int dmReserved1;
            public int dmReserved2;

            public int dmPanningWidth;
            public int dmPanningHeight;
        }

        /// <summary>
        /// Created with the form and used by both the constructor and buttonstart_Click, so the
        /// Start button saves into the same store that was loaded or seeded.
        /// </summary>
        DataBase database = new DataBase("configuration");
        public Configuration()
        {
            // Must run first, because the following lines fill and select items in controls it
            // creates.
            InitializeComponent();
            // The first run writes and saves defaults. Each quality default, Medium, is index 2 and
            // selects "Gemiddeld", the third of the five entries.
            if (!database.ExistsOnHD())
            {
                database.SetBool("lights", true);

                database.SetBool("shadows", true);

                database.SetBool("fullscreen", false);
                database.SetString("resolution", "1024 x 768");

                database.SetInt("shadowquality", (int)Enums.Quality.Medium);
                database.SetInt("antialiasing", (int)Enums.Quality.Medium);
                database.SetInt("materialquality", (int)Enums.Quality.Medium);
                database.Save();
            }
            else
            {
                database.Load();
            }

            // Entries appear in ascending pixel count, because getResolutions keys a
            // SortedDictionary by width times height. They use the same "W x H" text format as the
            // stored resolution string.
            foreach (var resolution in this.getResolutions().Values)
            {
                comboBox_resolutions.Items.Add(resolution.X + " x " + resolution.Y);
            }

            checkBox_lights.Checked = database.GetBool("lights");

            checkBox_shadows.Checked = database.GetBool("shadows");

            checkBox_fullScreen.Checked = database.GetBool("fullscreen");

            // Selection works only when the stored text equals one of the listed "W x H" strings.
            comboBox_resolutions.SelectedItem = database.GetString("resolution");
            // Each stored index must lie between -1 and 4 for these five-item lists, or the
            // SelectedIndex setter throws.
            comboBox_antiAliasing.SelectedIndex = database.GetInt("antialiasing");
            comboBox_materialQuality.SelectedIndex = database.GetInt("materialquality");
            comboBox_shadowQuality.SelectedIndex = database.GetInt("shadowquality");


        }

        /// <summary>
        /// Asks Windows for mode 0, 1, 2 and onwards until the call fails. Only the first mode with
        /// a given area is kept: 1920 x 1080 at 60 Hz and at 30 Hz both give 2073600 pixels and end
        /// up as one entry.
        /// </summary>
        private SortedDictionary<int, IntVector2> getResolutions()
        {
            DEVMODE vDevMode = new DEVMODE();
            // The call requires the structure's size in dmSize.
            vDevMode.dmSize = (short)Marshal.SizeOf(typeof(DEVMODE));

            int i = 0;
            var resolutions = new SortedDictionary<int, IntVector2>();

            while (EnumDisplaySettings(null, i, ref vDevMode))
            {
                var pixels = vDevMode.dmPelsWidth * vDevMode.dmPelsHeight;
                if (!resolutions.ContainsKey(pixels))
                {
                    resolutions.Add(pixels, new IntVector2(vDevMode.dmPelsWidth, vDevMode.dmPelsHeight));
                }
                i++;
            }

            return resolutions;
        }

        private void buttonstart_Click(object sender, EventArgs e)
        {
            database.SetBool("lights", checkBox_lights.Checked);
            database.SetBool("shadows", checkBox_shadows.Checked);
            database.SetBool("fullscreen", checkBox_fullScreen.Checked);
            // If nothing is selected, the previously stored resolution string is kept instead of
            // writing null.
            database.SetString("resolution", comboBox_resolutions.SelectedItem != null ? comboBox_resolutions.SelectedItem.ToString() : database.GetString("resolution"));
            // An empty selection gives -1, which is stored as it is and selected again as empty on
            // the next load.
            database.SetInt("shadowquality", comboBox_shadowQuality.SelectedIndex);
            database.SetInt("antialiasing", comboBox_antiAliasing.SelectedIndex);
            database.SetInt("materialquality", comboBox_materialQuality.SelectedIndex);

            database.Save();



            // Closes only after Save, so the settings are on disk by the time the form is gone.
            this.Close();
        }
    }
}
