using System;
using System.Collections.Generic;
using GDF;
using GDF.gdf_Room;
using Urho;
using Xunit;

namespace GDF.Tests
{
    /// <summary>
    /// The room life cycle, managing and moving instances, and timers, run behind
    /// the version check through the Harness.
    /// </summary>
    public class RoomTests
    {
        static List<string> log = new List<string>();
        static int roomEnds;
        static int destroys;
        /// <summary>The id of the Thing that calls GotoRoom in its Step; 0 for none.</summary>
        static uint gotoFrom;

        public class LogRoom : Room
        {
            public bool InitializedInStart = true;
            public bool TimersInStart;

            protected override void Start()
            {
                log.Add("start");
                InitializedInStart = IsInitialized;
                TimersInStart = Array.IndexOf(Timers, null) < 0;
            }

            protected override void Step() { log.Add("room " + InstanceCount()); }
            public override void RoomEnd() { roomEnds++; }
        }

        public class OtherRoom : LogRoom { }

        public class Thing : Instance
        {
            public Thing(uint id) : base(id) { }
            protected override void Start() { Collider.SetBox(); }
            protected override void EndStep() { log.Add("end " + Id); }
            public override void OnDestroy() { destroys++; }

            protected override void Step()
            {
                log.Add("step " + Id);
                if (Id == gotoFrom) Game.GotoRoom(typeof(OtherRoom));
            }
        }

        public class SubThing : Thing { public SubThing(uint id) : base(id) { } }

        static LogRoom Begin()
        {
            log.Clear();
            roomEnds = 0;
            destroys = 0;
            gotoFrom = 0;
            return Harness.Start<LogRoom>();
        }

        static void Tick() { log.Add("tick " + (Harness.Room.FrameCount + 1)); }

        /// <summary>The timer firings in the log.</summary>
        static string[] Ticks() { return log.FindAll(line => line.StartsWith("tick")).ToArray(); }

        static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.True((expected - actual).Length < 0.001f, "expected " + expected + ", got " + actual);
        }

        /// <summary>The room life cycle as a game joins it: gdf_Initialize sets up the hidden cursor, grid and timers, then runs Start.</summary>
        [Fact]
        public void RoomStartsWithItsParts()
        {
            LogRoom room = Begin();
            Assert.Equal(new[] { "start" }, log.ToArray());
            Assert.False(room.InitializedInStart);
            Assert.True(room.TimersInStart);
            Assert.False(room.Cursor.Visible);
            Assert.Equal(16, room.Cursor.Position.X, 3);
            Assert.Equal(9, room.Cursor.Position.Y, 3);
            Instance grid = room.GetInstanceByType(typeof(gdf_Grid));
            Assert.Equal(new Vector3(0, -0.5f, 0), grid.Position);
            Assert.Equal(1, room.InstanceCount());
            Harness.Step(2);
            Assert.Equal(2, room.FrameCount);
            Harness.Step(28);
            Assert.InRange(room.FPS, 59, 60);
            Harness.Step(30, 1f / 30);
            Assert.InRange(room.FPS, 29, 30);
        }

        /// <summary>
        /// Room frames: a frame removes destroyed instances, then runs the room's Step, the instance steps,
        /// the grid resize, the timers and the end steps, in that order.
        /// </summary>
        [Fact]
        public void FrameRunsInTheDocumentedOrder()
        {
            LogRoom room = Begin();
            Instance a = room.InstanceCreate(0, 0, 0, typeof(Thing));
            Instance b = room.InstanceCreate(2, 0, 0, typeof(Thing));
            room.InstanceCreate(4, 0, 0, typeof(Thing)).Destroy();
            room.Timers[0].OnTimerElapsed += Tick;
            room.Timers[0].SetInterval(0);
            room.Size = new Vector3(10, 3, 20);
            log.Clear();
            Harness.Step();
            Assert.Equal(new[] { "room 3", "step " + a.Id, "step " + b.Id, "tick 1", "end " + a.Id, "end " + b.Id }, log.ToArray());
            Assert.Equal(new Vector3(10, 1, 20), room.GetInstanceByType(typeof(gdf_Grid)).Model.Size);
        }

        /// <summary>
        /// Room switches: GotoRoom skips the rest of the frame's instances and switches at the next frame; the
        /// old room ends once and its instances go without OnDestroy.
        /// </summary>
        [Fact]
        public void GotoRoomSwitchesAtTheNextFrame()
        {
            LogRoom room = Begin();
            Instance a = room.InstanceCreate(0, 0, 0, typeof(Thing));
            Instance b = room.InstanceCreate(2, 0, 0, typeof(Thing));
            gotoFrom = a.Id;
            log.Clear();
            Harness.Step();
            Assert.Equal(new[] { "room 3", "step " + a.Id }, log.ToArray());
            Assert.Same(room, Game.CurrentRoom);
            Assert.True(Game.SwitchingRooms);
            Assert.Equal(0, roomEnds);
            log.Clear();
            Harness.Step();
            Assert.IsType<OtherRoom>(Game.CurrentRoom);
            Assert.False(Game.SwitchingRooms);
            Assert.True(room.gdf_IsDeleted);
            Assert.Equal(1, roomEnds);
            Assert.Equal(0, destroys);
            Assert.True(b.gdf_Node_Mesh.IsDeleted);
            Assert.Equal(new[] { "start", "room 1" }, log.ToArray());
            Assert.Equal(1, Game.CurrentRoom.InstanceCount());

            // Restart ends the room once, though the switch it queues deletes the old room too.
            Game.CurrentRoom.Restart();
            Harness.Step();
            Assert.IsType<OtherRoom>(Game.CurrentRoom);
            Assert.Equal(2, roomEnds);
        }

        /// <summary>
        /// Instances: instances are created by position, found by id, destroyed with OnDestroy once and
        /// removed at the next frame; DontUpdate stops the steps but keeps the instance.
        /// </summary>
        [Fact]
        public void InstancesAreCreatedAndDestroyed()
        {
            LogRoom room = Begin();
            Instance a = room.InstanceCreate(1, 0, 2, typeof(Thing));
            Instance b = room.InstanceCreate(new Vector3(3, 0, 0), typeof(Thing));
            Assert.Equal(new Vector3(1, 0, 2), a.Position);
            Assert.Equal(a.Id + 1, b.Id);
            Assert.Same(a, room.GetInstance(a.Id));
            a.Destroy();
            room.InstanceDestroy(a);
            Assert.Equal(1, destroys);
            Assert.True(room.InstanceExists(a.Id));
            b.Speed = new Vector3(1, 0, 0);
            b.DontUpdate();
            Harness.Step();
            Assert.False(room.InstanceExists(a));
            Assert.True(a.gdf_Node_Mesh.IsDeleted);
            Assert.Equal(1, destroys);
            Assert.Same(b, room.GetInstance(b.Id));
            Assert.Equal(new Vector3(3, 0, 0), b.Position);
            Assert.DoesNotContain("step " + b.Id, log);
        }

        /// <summary>
        /// Instances: creating with a taken id replaces the instance there (without OnDestroy); the new
        /// one keeps the id and is stepped. A type that is no Instance throws.
        /// </summary>
        [Fact]
        public void CreateByTakenIdReplacesTheInstance()
        {
            LogRoom room = Begin();
            Instance a = room.InstanceCreate(1, 0, 0, typeof(Thing));
            Instance b = room.InstanceCreate(a.Id, new Vector3(4, 0, 0), typeof(SubThing));
            Assert.Equal(0, destroys);
            Assert.Same(b, room.GetInstance(a.Id));
            Harness.Step();
            Assert.Same(b, room.GetInstance(a.Id));
            Assert.Contains("step " + a.Id, log);
            Assert.Equal(1, room.InstanceCount(typeof(Thing)));
            Assert.True(a.gdf_Node_Mesh.IsDeleted);
            Assert.False(b.gdf_Node_Mesh.IsDeleted);
            Exception e = Assert.Throws<Exception>(() => room.InstanceCreate(Vector3.Zero, typeof(RoomTests)));
            Assert.Contains(typeof(RoomTests).FullName, e.Message);
        }

        /// <summary>Instances: look-ups by type and subtypes, counts, exists, nearest (excluding itself) and furthest, destroy by type.</summary>
        [Fact]
        public void InstancesAreFoundByTypeAndDistance()
        {
            LogRoom room = Begin();
            Instance t0 = room.InstanceCreate(0, 0, 0, typeof(Thing));
            Instance s5 = room.InstanceCreate(5, 0, 0, typeof(SubThing));
            Instance t2 = room.InstanceCreate(-2, 0, 0, typeof(Thing));
            Assert.Equal(new[] { t0, t2, s5 }, room.GetInstancesByType(typeof(Thing)));
            Assert.Equal(new[] { t0, t2 }, room.GetInstancesByType(typeof(Thing), false));
            Assert.Equal(4, room.GetInstancesByType(typeof(Instance), false).Length);
            Assert.Same(s5, room.GetInstance(typeof(SubThing)));
            Assert.Null(room.GetInstanceByType(typeof(OtherRoom)));
            Assert.Equal(3, room.InstanceCount(typeof(Thing)));
            Assert.Equal(2, room.InstanceCount(typeof(Thing), false));
            Assert.Equal(4, room.InstanceCount());
            Assert.False(room.InstanceExists(typeof(OtherRoom)));
            Assert.Same(s5, room.InstanceNearest(new Vector3(4, 0, 0), typeof(Thing)));
            Assert.Same(t2, room.InstanceFurthest(new Vector3(4, 0, 0), typeof(Thing)));
            Assert.Same(t0, t2.InstanceNearest(typeof(Thing)));
            Assert.Null(room.InstanceNearest(Vector3.Zero, typeof(OtherRoom)));
            room.InstancesDestroy(typeof(Thing), false);
            Assert.Equal(2, destroys);
            Harness.Step();
            Assert.Equal(new Instance[] { s5 }, room.GetInstancesByType(typeof(Thing)));
        }

        /// <summary>
        /// Motion: each frame gravity, speed, friction (clamped to 0..1), turning and facing apply to
        /// the instances.
        /// </summary>
        [Fact]
        public void InstancesMoveEachFrame()
        {
            LogRoom room = Begin();
            Instance m = room.InstanceCreate(0, 0, 0, typeof(Thing));
            m.Speed = new Vector3(1, 0, 0);
            m.Gravity = 0.1f;
            m.Friction = 0.5f;
            Instance n = room.InstanceCreate(0, 0, 5, typeof(Thing));
            n.Speed = new Vector3(1, 0, 0);
            n.Friction = 2;
            Instance t = room.InstanceCreate(0, 0, -5, typeof(Thing));
            t._2D_MotionSet(0, 1);
            t._2D_DirectionSpeed = 90;
            t.FacingDirection = new Vector3(0, 350, 0);
            t.FacingDirectionSpeed = new Vector3(0, 20, 0);
            Harness.Step();
            Near(new Vector3(1, -0.1f, 0), m.Position);
            Assert.Equal(1, n.Friction);
            Near(new Vector3(0, 0, -4), t.Position);
            Assert.Equal(370, t.FacingDirection_previous.Y, 3);
            Assert.Equal(10, t.FacingDirection.Y, 3);
            Harness.Step();
            Near(new Vector3(1.5f, -0.25f, 0), m.Position);
            Near(new Vector3(1, 0, 5), n.Position);
            Near(new Vector3(1, 0, -4), t.Position);
            Assert.Equal(180, t._2D_Direction, 2);
            Assert.Equal(30, t.FacingDirection.Y, 3);
        }

        /// <summary>
        /// Motion: 2D direction and speed (a speed set when stopped keeps the last direction), speed
        /// along the facing direction, motion add, and the outside-room test.
        /// </summary>
        [Fact]
        public void DirectionAndSpeedFollowTheRules()
        {
            LogRoom room = Begin();
            Instance a = room.InstanceCreate(0, 0, 0, typeof(Thing));
            a._2D_MotionSet(90, 2);
            a.FacingDirection = new Vector3(0, 30, 0);
            Assert.Equal(1, a._2D_SpeedInFacingDirection, 3);
            a._2D_SpeedInDirection = 0;
            a._2D_SpeedInDirection = 3;
            Near(new Vector3(3, 0, 0), a.Speed);
            a._2D_Direction = -90;
            Near(new Vector3(-3, 0, 0), a.Speed);
            a._2D_MotionAdd(360, 3);
            Assert.Equal(315, a._2D_Direction, 3);
            a.X = 50.4f;
            Assert.False(a._2D_OutsideRoom);
            a.X = 50.6f;
            Assert.True(a._2D_OutsideRoom);
            a.X = 0;
            a.Z = -50.6f;
            Assert.True(a._2D_OutsideRoom);
        }

        /// <summary>
        /// Motion: avoid-collision moves and _2D_ScanForEmptyPosition fan out from the direction,
        /// clockwise first, shortened by cos(angle), and stay put when every angle is blocked.
        /// </summary>
        [Fact]
        public void MovesFanOutAroundBlockers()
        {
            LogRoom room = Begin();
            Instance mover = room.InstanceCreate(0, 0, 0, typeof(Thing));
            mover.Collider.SetBox(new Vector3(0.5f, 0.5f, 0.5f));
            Instance blocker = room.InstanceCreate(0, 0, 2, typeof(SubThing));
            List<Type> avoid = new List<Type> { typeof(SubThing) };
            Vector3 clockwise = new Vector3(0.809f, 0, 1.588f);
            Near(clockwise, Methods._2D_ScanForEmptyPosition(mover, 0, 2, avoid));
            Near(Vector3.Zero, mover.Position);
            Near(new Vector3(-0.809f, 0, 1.588f), Methods._2D_ScanForEmptyPosition(mover, 0, 2, avoid, true, 10, false));
            mover._2D_PositionAddAvoidCollision(typeof(SubThing), 0, 2);
            Near(clockwise, mover.Position);
            mover.Position = Vector3.Zero;
            blocker.Collider.SetBox(new Vector3(10, 10, 10));
            mover._2D_PositionAddAvoidCollision(typeof(SubThing), 0, 2);
            Near(Vector3.Zero, mover.Position);
            Near(Vector3.Zero, Methods._2D_ScanForEmptyPosition(mover, 0, 2, avoid));
        }

        /// <summary>Timers: an interval of 2 fires on every third frame, a timeout of 1 once on the second.</summary>
        [Fact]
        public void TimersFireOnTheirFrames()
        {
            LogRoom room = Begin();
            room.Timers[0].OnTimerElapsed += Tick;
            room.Timers[0].SetInterval(2);
            room.Timers[1].OnTimerElapsed += Tick;
            room.Timers[1].SetTimeout(1);
            log.Clear();
            Harness.Step(9);
            Assert.Equal(new[] { "tick 2", "tick 3", "tick 6", "tick 9" }, Ticks());
            Assert.False(room.Timers[1].Enabled);
        }

        /// <summary>
        /// Timers: Clear removes every handler and disables; a disabled timer counts no frames, and a
        /// timeout set after a firing waits its full interval + 1 frames.
        /// </summary>
        [Fact]
        public void TimerClearAndDisabledFrames()
        {
            LogRoom room = Begin();
            gdf_Timer t = room.Timers[2];
            t.OnTimerElapsed += Tick;
            t.OnTimerElapsed += Tick;
            t.SetInterval(0);
            log.Clear();
            Harness.Step();
            Assert.Equal(2, Ticks().Length);
            t.Clear();
            Assert.False(t.Enabled);
            t.SetInterval(0);
            log.Clear();
            Harness.Step(2);
            Assert.Empty(Ticks());
            t.OnTimerElapsed += Tick;
            t.SetTimeout(1, false);
            Harness.Step(3);
            t.Enabled = true;
            log.Clear();
            Harness.Step(4);
            Assert.Equal(new[] { "tick " + (room.FrameCount - 2) }, Ticks());
        }
    }
}
