using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using GDF;
using GDF_start;
using Urho;
using Xunit;

namespace GDF.Tests
{
    /// <summary>
    /// Path finding: a PathFinder over an 11 by 11 grid (-5..5, spacing 1) in the start template's room,
    /// whose instance_block at (0, 0.5, 0) covers cell (0, 0); walls are instance_boxes.
    /// </summary>
    public class PathFinderTests
    {
        static PathFinder NewFinder()
        {
            Harness.Start<room_main>();
            return new PathFinder(new Vector2(-5, -5), new Vector2(6, 6), Vector2.Zero, 0, 1, 1) { TimeoutMs = 300 };
        }

        /// <summary>Waits (5 s at most) for route id, or with id -1 for the map and its rebuilds.</summary>
        static void Wait(PathFinder finder, int id)
        {
            for (Stopwatch watch = Stopwatch.StartNew(); watch.ElapsedMilliseconds < 5000; Thread.Sleep(5))
            {
                if (id >= 0 ? finder.GetRouteStatus(id) != Enums.PathFinderStatus.Busy : finder.MapCreated && !finder.MapCreationInProgress) return;
            }
            Assert.Fail("PathFinder werd niet op tijd klaar");
        }

        /// <summary>The cells that have a node in the map.</summary>
        static ICollection<Vector2> Cells(PathFinder finder)
        {
            object nodes = typeof(PathFinder).GetField("nodes", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(finder);
            return (ICollection<Vector2>)nodes.GetType().GetProperty("Keys").GetValue(nodes);
        }

        /// <summary>A route from start to destination in single steps that neither enters a blocked cell nor cuts its corner.</summary>
        static void AssertRoute(List<Vector2> route, Vector2 start, Vector2 destination, params Vector2[] blocked)
        {
            Assert.Equal(start, route[0]);
            Assert.Equal(destination, route[route.Count - 1]);
            for (int i = 1; i < route.Count; i++)
            {
                Vector2 a = route[i - 1], b = route[i];
                Assert.True(Math.Abs(b.X - a.X) <= 1 && Math.Abs(b.Y - a.Y) <= 1, "sprong bij " + b);
                Assert.True(Array.IndexOf(blocked, b) < 0 && Array.IndexOf(blocked, new Vector2(a.X, b.Y)) < 0 && Array.IndexOf(blocked, new Vector2(b.X, a.Y)) < 0, "geblokkeerd of hoek afgesneden bij " + b);
            }
        }

        /// <summary>Path finding as a game uses it: map and route in the background, around an avoided type; a route asked before the map waits for it, one asked during map requests does not end the worker; routes asked at once get their own ids.</summary>
        [Fact]
        public void RouteInBackgroundGoesAroundAvoidedType()
        {
            PathFinder finder = NewFinder();
            try
            {
                finder.Avoid.SetTypes(new List<Type> { typeof(instance_block) });
                int id = finder.CreateRouteAsync(new Vector2(-3, 0), new Vector2(3, 0));
                Thread.Sleep(50);
                Assert.Equal(Enums.PathFinderStatus.Busy, finder.GetRouteStatus(id));
                finder.CreateMapAsync();
                Assert.True(finder.MapCreationInProgress);
                Wait(finder, id);
                Assert.Equal(Enums.PathFinderStatus.Completed, finder.GetRouteStatus(id));
                AssertRoute(finder.GetCreatedRoute(id), new Vector2(-3, 0), new Vector2(3, 0), Vector2.Zero);

                // A route asked while new background maps are asked again and again is built on a complete map
                // (the worker thread used to throw when a CreateMapAsync call fell between its two checks).
                for (int i = 0; i < 100; i++)
                {
                    id = finder.CreateRouteAsync(new Vector2(-3, 0), new Vector2(3, 0));
                    for (Stopwatch watch = Stopwatch.StartNew(); finder.GetRouteStatus(id) == Enums.PathFinderStatus.Busy && watch.ElapsedMilliseconds < 5000; )
                    {
                        finder.CreateMapAsync();
                    }
                    Assert.Equal(Enums.PathFinderStatus.Completed, finder.GetRouteStatus(id));
                }

                // Two threads asking at once get ids of their own.
                HashSet<int> ids = new HashSet<int>();
                Barrier together = new Barrier(2);
                Func<int[]> ask = () =>
                {
                    int[] asked = new int[200000];
                    together.SignalAndWait();
                    for (int i = 0; i < asked.Length; i++) asked[i] = finder.CreateRouteAsync(Vector2.Zero, Vector2.Zero);
                    return asked;
                };
                Task<int[]> one = Task.Run(ask), two = Task.Run(ask);
                ids.UnionWith(one.Result);
                ids.UnionWith(two.Result);
                Assert.Equal(400000, ids.Count);
            }
            finally
            {
                finder.Destroy();
            }
        }

        /// <summary>
        /// Each avoid rule leaves its cells out of the map: types (but exception types and
        /// instances, and not above yMax), instances, exact points, and circles (strictly inside).
        /// </summary>
        [Fact]
        public void MapLeavesOutAvoidedCells()
        {
            PathFinder finder = NewFinder();
            try
            {
                Room room = Harness.Room;
                room.InstanceCreate(3, 0.5f, 3, typeof(instance_box));
                Instance excepted = room.InstanceCreate(-3, 0.5f, 3, typeof(instance_box));
                room.InstanceCreate(3, 5f, -3, typeof(instance_box));
                finder.Avoid.SetTypes(new List<Type> { typeof(Instance) });
                finder.Avoid.SetExceptionTypes(new List<Type> { typeof(instance_box) });
                finder.Avoid.SetPositions(new List<Vector2> { new Vector2(4, -4), new Vector2(4.5f, 4.5f) });
                finder.Avoid.SetAreas(new Dictionary<Vector2, float> { { new Vector2(-3, -3), 1.5f } });
                finder.CreateMap();
                ICollection<Vector2> cells = Cells(finder);
                foreach (Vector2 cell in new[] { Vector2.Zero, new Vector2(4, -4), new Vector2(-3, -3), new Vector2(-2, -2) })
                {
                    Assert.DoesNotContain(cell, cells);
                }
                Assert.Contains(new Vector2(3, 3), cells);
                Assert.Contains(new Vector2(-1, -3), cells);
                Assert.Equal(121 - 1 - 1 - 9, cells.Count);

                finder.Avoid.SetTypes(new List<Type> { typeof(instance_box) });
                finder.Avoid.SetExceptionTypes(new List<Type>());
                finder.Avoid.SetExceptionInstances(new List<Instance> { excepted });
                finder.Avoid.SetPositions(new List<Vector2>());
                finder.Avoid.SetAreas(new Dictionary<Vector2, float>());
                finder.Avoid.SetInstances(new List<Instance> { room.GetInstanceByType(typeof(instance_block)) });
                finder.CreateMap();
                cells = Cells(finder);
                Assert.DoesNotContain(new Vector2(3, 3), cells);
                Assert.DoesNotContain(Vector2.Zero, cells);
                Assert.Equal(121 - 2, cells.Count);
            }
            finally
            {
                finder.Destroy();
            }
        }

        /// <summary>No route before any map (throws), to a point off the map, or through a closed wall, at once and in the background.</summary>
        [Fact]
        public void NoRouteWhereNoneExists()
        {
            PathFinder finder = NewFinder();
            try
            {
                string error = null;
                try { finder.CreateRoute(new Vector2(-3, 0), new Vector2(3, 0)); }
                catch (Exception ex) { error = ex.Message; }
                Assert.Contains("CreateMap()", error);

                for (int z = -5; z <= 5; z++)
                {
                    if (z != 0) Harness.Room.InstanceCreate(0, 0.5f, z, typeof(instance_box));
                }
                finder.Avoid.SetTypes(new List<Type> { typeof(instance_box), typeof(instance_block) });
                finder.CreateMap();
                Assert.Null(finder.CreateRoute(new Vector2(-3, 0), new Vector2(20, 0)));
                Assert.Null(finder.CreateRoute(new Vector2(-3, 0), new Vector2(3, 0)));
                int id = finder.CreateRouteAsync(new Vector2(-3, 2), new Vector2(3, -2));
                Wait(finder, id);
                Assert.Equal(Enums.PathFinderStatus.NoRouteFound, finder.GetRouteStatus(id));
                Assert.Null(finder.GetCreatedRoute(id));
            }
            finally
            {
                finder.Destroy();
            }
        }

        /// <summary>Parts rebuilt at once or in the background block new obstacles and open cells again; points avoided once are gone around.</summary>
        [Fact]
        public void RebuiltPartsAndOnceAvoidedPointsAreGoneAround()
        {
            PathFinder finder = NewFinder();
            try
            {
                finder.Avoid.SetTypes(new List<Type> { typeof(instance_box) });
                finder.CreateMap();
                Instance wall = Harness.Room.InstanceCreate(0, 0.5f, 2, typeof(instance_box));
                finder.RecreateMapPart(new Vector2(-1, 1), new Vector2(1, 3));
                AssertRoute(finder.CreateRoute(new Vector2(-3, 2), new Vector2(3, 2)), new Vector2(-3, 2), new Vector2(3, 2), new Vector2(0, 2));

                Harness.Room.InstanceCreate(0, 0.5f, -2, typeof(instance_box));
                // Holding the queue's lock keeps the worker from taking the part before the check.
                lock (typeof(PathFinder).GetField("lockObject_mapPartsToRecreate", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(finder))
                {
                    finder.RecreateMapPartAsync(new Vector2(0, -2), new Vector2(0, -2));
                    Assert.True(finder.MapCreationInProgress);
                }
                Wait(finder, -1);
                AssertRoute(finder.CreateRoute(new Vector2(-3, -2), new Vector2(3, -2)), new Vector2(-3, -2), new Vector2(3, -2), new Vector2(0, -2));

                List<Vector2> route = finder.CreateRoute(new Vector2(-3, -3), new Vector2(3, -3), new List<Vector2> { new Vector2(0, -4), new Vector2(0, -3), new Vector2(0, -1) });
                AssertRoute(route, new Vector2(-3, -3), new Vector2(3, -3), new Vector2(0, -2));
                Assert.DoesNotContain(new Vector2(0, -4), route);
                Assert.DoesNotContain(new Vector2(0, -3), route);
                Assert.DoesNotContain(new Vector2(0, -1), route);

                // A full build asked behind a queued part ends the work in progress; a part rebuilt after
                // an obstacle of the full build has gone opens its cell again.
                lock (typeof(PathFinder).GetField("lockObject_mapPartsToRecreate", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(finder))
                {
                    finder.RecreateMapPartAsync(new Vector2(0, 2), new Vector2(0, 2));
                    finder.CreateMapAsync();
                }
                Wait(finder, -1);
                Assert.DoesNotContain(new Vector2(0, 2), Cells(finder));
                wall.Destroy();
                Harness.Step();
                finder.RecreateMapPart(new Vector2(0, 2), new Vector2(0, 2));
                Assert.Contains(new Vector2(0, 2), finder.CreateRoute(new Vector2(-3, 2), new Vector2(3, 2)));
            }
            finally
            {
                finder.Destroy();
            }
        }
    }
}
