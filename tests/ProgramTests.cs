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
        /// <summary>J2: the start template's room holds one textured block at (0, 0.5, 0).</summary>
        [Fact]
        public void StartTemplateRoomHasItsBlock()
        {
            Harness.Start<GDF_start.room_main>();
            Harness.Step(3);
            Instance block = Harness.Room.GetInstanceByType(typeof(GDF_start.instance_block));
            Assert.Equal(new Vector3(0, 0.5f, 0), block.Position);
            Assert.Equal(1, Harness.Room.InstanceCount(typeof(GDF_start.instance_block)));
        }
    }
}
