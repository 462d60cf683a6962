using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Windows.Forms;
using GDF;
using Urho;
using Xunit;
using Color = Urho.Color;

namespace GDF.Tests
{
    /// <summary>Excel cells and the Methods helpers.</summary>
    public class MethodsTests
    {
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

        /// <summary>A room whose Step tweaks a vector with TestVector, as a developer does.</summary>
        public class VectorRoom : Room
        {
            public static Vector3 Value;
            protected override void Start() { }
            protected override void Step() { Value = Methods.TestVector(new Vector3(1, 2, 3), 0.5f); }
        }

        /// <summary>Holds the keys down for some frames, then lets them go.</summary>
        static void Hold(int frames, params Key[] keys)
        {
            foreach (Key key in keys) Harness.Input.SetKeyDown(key, true);
            Harness.Step(frames);
            foreach (Key key in keys) Harness.Input.SetKeyDown(key, false);
        }

        /// <summary>
        /// Writes an .xlsx (a zip of XML parts) under Data/ with a sheet per array of rows; a cell
        /// that parses as a number is a number, "" is empty. Each name is written once a run, as
        /// ReadExcelCell keeps a file once read.
        /// </summary>
        static string WriteXlsx(string name, params string[][][] sheets)
        {
            File.Delete("Data/" + name);
            string ns = " xmlns=\"http://schemas.openxmlformats.org/", book = "", rels = "";
            using (ZipArchive zip = ZipFile.Open("Data/" + name, ZipArchiveMode.Create))
            {
                for (int s = 1; s <= sheets.Length; s++)
                {
                    book += "<sheet name=\"S" + s + "\" sheetId=\"" + s + "\" r:id=\"r" + s + "\"/>";
                    rels += "<Relationship Id=\"r" + s + "\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet\" Target=\"s" + s + ".xml\"/>";
                    string data = "";
                    for (int r = 0; r < sheets[s - 1].Length; r++)
                    {
                        data += "<row r=\"" + (r + 1) + "\">";
                        for (int c = 0; c < sheets[s - 1][r].Length; c++)
                        {
                            string v = sheets[s - 1][r][c], at = "<c r=\"" + (char)('A' + c) + (r + 1) + "\"";
                            data += v == "" ? "" : double.TryParse(v, out double d) ? at + "><v>" + v + "</v></c>" : at + " t=\"inlineStr\"><is><t>" + v + "</t></is></c>";
                        }
                        data += "</row>";
                    }
                    entry(zip, "xl/s" + s + ".xml", "<worksheet" + ns + "spreadsheetml/2006/main\"><sheetData>" + data + "</sheetData></worksheet>");
                }
                entry(zip, "xl/workbook.xml", "<workbook" + ns + "spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"><sheets>" + book + "</sheets></workbook>");
                entry(zip, "xl/_rels/workbook.xml.rels", "<Relationships" + ns + "package/2006/relationships\">" + rels + "</Relationships>");
            }
            return name;
        }

        static void entry(ZipArchive zip, string name, string xml)
        {
            using (StreamWriter w = new StreamWriter(zip.CreateEntry(name).Open()))
            {
                w.Write(xml);
            }
        }

        /// <summary>Excel cells as a program joins them: a cell of an .xlsx in the running game's Data/ folder.</summary>
        [Fact]
        public void ReadExcelCellReadsACellOfTheGamesDataFolder()
        {
            Harness.Start<GDF_start.room_main>();
            string file = WriteXlsx("t4_game.xlsx", new[] { new[] { "naam", "42" } });
            Assert.Equal(42.0, Methods.ReadExcelCell(file, 0, 1));
            Assert.Equal("naam", Methods.ReadExcelCell(file, 0, 'A'));
        }

        [Fact]
        public void ReadExcelCellFindsCellsByNumberOrLetterOnEachSheet()
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string xlsx = WriteXlsx("t4_cells.xlsx", new[] { new[] { "a1", "b1", "c1" } },
                new[] { new[] { "tweede" }, new[] { "" }, new[] { "x", "y", "z", "w" } });
            Assert.Equal("tweede", Methods.ReadExcelCell(xlsx, 0, 0, 1));
            Assert.Equal("w", Methods.ReadExcelCell(xlsx, 2, 'D', 1));
            Assert.Throws<KeyNotFoundException>(() => Methods.ReadExcelCell(xlsx, 0, 3));
            Assert.Throws<FileNotFoundException>(() => Methods.ReadExcelCell("t4_missing.xlsx", 0, 0));
        }

        /// <summary>The helpers as a program joins them: a room's Step tweaks a vector with the keys and Return copies it.</summary>
        [Fact]
        public void TestVectorFollowsTheKeysAndCopiesToTheClipboard()
        {
            typeof(Methods).GetField("testVector", Any).SetValue(null, new Vector3[10]);
            typeof(Methods).GetField("activeTestVector", Any).SetValue(null, 1u);
            Harness.Start<VectorRoom>();
            Harness.Step();
            Assert.Equal(new Vector3(1, 2, 3), VectorRoom.Value);

            Hold(2, Key.N2); // held: each frame
            Near(new Vector3(2, 2, 3), VectorRoom.Value);
            Hold(1, Key.LeftShift, Key.KP_3); // a tenth of the change
            Hold(3, Key.LeftAlt, Key.N3); // with Alt: once per press
            Near(new Vector3(2, 1.5f, 3.05f), VectorRoom.Value);
            // Ctrl and a digit make another vector the active one; this one then stays.
            Hold(1, Key.LeftCtrl, Key.N4);
            Hold(1, Key.N1);
            Hold(1, Key.LeftCtrl, Key.KP_1);
            Near(new Vector3(2, 1.5f, 3.05f), VectorRoom.Value);
            Hold(1, Key.Return);
            Assert.Equal("new Vector3(2.00f, 1.50f, 3.05f)", Clipboard.GetText());
        }

        static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.True((expected - actual).Length < 0.001f, "expected " + expected + ", got " + actual);
        }

        [Fact]
        public void ByteConversionsAreLittleEndian()
        {
            Assert.Equal(-2, Methods.ToShort(new byte[] { 0xFE, 0xFF }));
            byte[] f = BitConverter.GetBytes(-1.5f);
            Assert.Equal(-1.5f, Methods.ToFloat(f[0], f[1], f[2], f[3]));
            Assert.Equal(0xDEADBEEF, Methods.ToUint(0xEF, 0xBE, 0xAD, 0xDE));
            // Bits from start, the first bit in the lowest place; a partial last byte.
            BitArray bits = new BitArray(new[] { false, false, true, false, true, true, true, true, true, true, false, true });
            Assert.Equal(new byte[] { 0xFD, 0x02 }, Methods.ToByteArray(bits, 2, 10));
        }

        [Fact]
        public void AnglesAndDistancesAgree()
        {
            Near(new Vector3(350, 0, 10), Methods.CorrectRotation(new Vector3(-10, 360, 730)));
            Assert.Equal(20f, Methods.DeltaAngle(350, 10), 3);
            // 2D is the ground plane: direction 0 along +Z, 90 along +X; Y is left out.
            Vector3 a = new Vector3(1, 5, 2);
            Assert.Equal(90f, Methods._2D_DirectionBetweenPoints(a, new Vector3(4, 0, 2)), 3);
            Assert.Equal(5f, Methods._2D_DistanceBetweenPoints(a, new Vector3(4, -9, 6)), 4);
            Near(new Vector3(4, 5, 6), Methods._2D_PositionAdd(a, Methods._2D_DirectionBetweenPoints(a, new Vector3(4, 0, 6)), 5));
            // 3D: the point at the distance in the direction between two points is the second.
            Vector3 c = new Vector3(4, 9, 14);
            Assert.Equal(13f, Methods._3D_DistanceBetweenPoints(a, c), 4);
            Near(c, Methods._3D_PointInDirection(a, Methods._3D_DirectionBetweenPoints(a, c), 13));
        }

        [Fact]
        public void FlowsReachTheTargetTheShortWay()
        {
            Assert.Equal(10f, Methods.Flow(9, 10, 30, 2));
            // Counted down as the camera counts its steps, a flow ends at the target, never past it.
            Vector3 p = Vector3.Zero;
            for (int steps = 30; steps >= 1; steps--)
            {
                p = Methods.FlowPosition(p, new Vector3(-4, 0, 8), steps);
                Assert.InRange(p.X, -4.001f, 0f);
                Assert.InRange(p.Z, 0f, 8.001f);
            }
            Assert.Equal(new Vector3(-4, 0, 8), p);
            // Angles go the short way round: from 350 to 10 upwards past 360.
            Assert.InRange(Methods.FlowAngle(350, 10, 30), 350.01f, 370f);
            Vector3 r = Methods.FlowRotation(new Vector3(10, 350, 0), new Vector3(350, 10, 0), 30);
            Assert.InRange(r.X, -10f, 9.99f);
        }

        [Fact]
        public void ColoursChangeIntensityAlphaAndBlend()
        {
            Color c = Methods.ChangeColorIntensity(new Color(0.2f, 0.4f, 0.6f), 0.5f);
            Near(new Vector3(0.1f, 0.2f, 0.3f), new Vector3(c.R, c.G, c.B));
            c = Methods.ChangeColorAlpha(new Color(0.2f, 0.4f, 0.6f, 0.8f), 0.5f);
            Assert.Equal(new Vector4(0.2f, 0.4f, 0.6f, 0.4f), new Vector4(c.R, c.G, c.B, c.A));
            // A quarter of the way from red to a clear blue, in whole bytes.
            c = Methods.ChangeColorToColor(Color.Red, new Color(0, 0, 1, 0), 0.25f);
            Assert.Equal(Color.FromByteFormat(191, 0, 63, 191), c);
        }

        [Fact]
        public void WriteErrorAppendsToTheLogFile()
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            File.Delete("Data/Log/errors.txt");
            Methods.WriteError("eerste fout");
            try
            {
                throw new InvalidOperationException("tweede fout");
            }
            catch (Exception e)
            {
                Methods.WriteError(e);
            }
            string log = File.ReadAllText("Data/Log/errors.txt");
            Assert.True(log.IndexOf("eerste fout") < log.IndexOf("tweede fout"));
            Assert.Equal(2, log.Split(new[] { "Error - " }, StringSplitOptions.None).Length - 1);
            Assert.Contains(nameof(WriteErrorAppendsToTheLogFile), log);
        }

        [Fact]
        public void WebResponseReadsAPageThroughTheProxy()
        {
            string query = Methods.Base64Encode("SELECT 'een' AS a, 2 AS b");
            Assert.Equal("[{\"a\": \"een\", \"b\": 2}]", Methods.WebResponse("http://highscores.example/gdf/dbHandler/readQuery.php?query=" + query));
        }

        [Fact]
        public void LocalAddressesComeFromTheTestHosts()
        {
            string network = Game.Settings.UDP.HostNetwork;
            try
            {
                Game.Settings.UDP.HostNetwork = "10.77.0";
                Assert.Contains(Methods.LocalIPv4_ethernet, new[] { "10.77.0.1", "10.77.0.2" });
                Game.Settings.UDP.HostNetwork = "192.168.0";
                Assert.Equal("", Methods.LocalIPv4_ethernet);
            }
            finally
            {
                Game.Settings.UDP.HostNetwork = network;
            }
            List<string> macs = new List<string>();
            foreach (string name in new[] { "veth0", "veth1" })
            {
                macs.Add(File.ReadAllText("/sys/class/net/" + name + "/address").Trim().Replace(":", "").ToUpperInvariant());
            }
            Assert.Contains(Methods.GetDefaultMacAddress(), macs);
        }
    }
}
