using System;
using System.Diagnostics;
using System.IO;
using GDF;
using Urho;
using Xunit;

namespace GDF.Tests
{
    public class ProgramTests
    {
        /// <summary>The start template's room holds one textured block at (0, 0.5, 0).</summary>
        [Fact]
        public void StartTemplateRoomHasItsBlock()
        {
            Harness.Start<GDF_start.room_main>();
            Harness.Step(3);
            Instance block = Harness.Room.GetInstanceByType(typeof(GDF_start.instance_block));
            Assert.Equal(new Vector3(0, 0.5f, 0), block.Position);
            Assert.Equal(1, Harness.Room.InstanceCount(typeof(GDF_start.instance_block)));
        }

        /// <summary>
        /// Each program, started as the README says, prints its banner and stops at the
        /// version check: the refused request ends it before the window and room start (the tower
        /// defence room would write Data/towerdefence.json).
        /// </summary>
        [Fact]
        public void ProgramsStopAtTheVersionCheck()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            File.Delete(Path.Combine(dir, "Data/towerdefence.json"));
            foreach (string exe in new[] { "GDFexampletowerdefence.exe", "GDFstart.exe" })
            {
                ProcessStartInfo info = new ProcessStartInfo("mono", exe)
                {
                    WorkingDirectory = dir,
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };
                using (Process p = Process.Start(info))
                {
                    p.StandardInput.Close();
                    var output = p.StandardOutput.ReadToEndAsync();
                    var errors = p.StandardError.ReadToEndAsync();
                    bool ended = p.WaitForExit(60000);
                    if (!ended) p.Kill();
                    Assert.True(ended, exe);
                    Assert.Contains("GDF Engine", output.Result);
                    Assert.EndsWith("Versie controlleren...", output.Result.Trim());
                    Assert.Contains("WebException", errors.Result);
                    Assert.Contains("VersionControl", errors.Result);
                    Assert.NotEqual(0, p.ExitCode);
                }
            }
            Assert.False(File.Exists(Path.Combine(dir, "Data/towerdefence.json")));
        }
    }
}
