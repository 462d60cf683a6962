/*
 * Builds a grid of walkable nodes over a rectangular area, keeping only cells that the Avoid
 * criteria leave free, and searches routes across that grid. The constructor starts a background
 * worker that polls flags and queues. On each pass the worker rebuilds the whole map when asked or
 * when the auto-refresh period runs out. It then rebuilds one queued rectangle and computes one
 * queued route. Asynchronous route requests get an integer id, which the caller polls through
 * GetRouteStatus and GetCreatedRoute. Route search needs a completed map: bounded searches from
 * both ends meet, then one last search runs inside the corridor they found.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Urho;

namespace GDF
{
    public class PathFinder
    {
        /// <summary>
        /// True once a build has finished and no new full build is pending; mapCompleted drops to
        /// false while createMap runs.
        /// </summary>
        public bool MapCreated => mapCompleted && !triggerMapCreation;

        /// <summary>
        /// Also true while queued rectangles remain, because RecreateMapPartAsync raises
        /// recreatingMapPart before queueing and RecreateMapPart only lowers it once the queue is
        /// empty.
        /// </summary>
        public bool MapCreationInProgress => triggerMapCreation || recreatingMapPart;

        /// <summary>
        /// Set by the first finished full build and never set back, so unlike MapCreated it stays
        /// true during later rebuilds.
        /// </summary>
        public bool MapExists => mapExists;

        /// <summary>
        /// Holds the criteria positionFree uses to decide whether a cell is blocked; every accessor
        /// takes the same lock.
        /// </summary>
        public class _Avoid
        {
            object lockObject_avoid = new object();

            List<System.Type> types = new List<Type>();

            /// <summary>
            /// Getters return a new list holding the current entries, so a caller can iterate while
            /// other threads call setters; the entries themselves are shared.
            /// </summary>
            public List<System.Type> GetTypes() { lock (lockObject_avoid) { List<System.Type> return_value = new List<Type>(); return_value.AddRange(types); return return_value; } }

            /// <summary>
            /// Setters keep the passed list itself, not a copy, so later changes the caller makes
            /// to it reach positionFree without going through the lock.
            /// </summary>
            public void SetTypes(List<System.Type> value) { lock (lockObject_avoid) { types = value; } }


            List<Instance> instances = new List<Instance>();

            public List<Instance> GetInstances() { lock (lockObject_avoid) { List<Instance> return_value = new List<Instance>(); return_value.AddRange(instances); return return_value; } }

            public void SetInstances(List<Instance> value) { lock (lockObject_avoid) { instances = value; } }


            List<Vector2> positions = new List<Vector2>();

            public List<Vector2> GetPositions() { lock (lockObject_avoid) { List<Vector2> return_value = new List<Vector2>(); return_value.AddRange(positions); return return_value; } }

            public void SetPositions(List<Vector2> value) { lock (lockObject_avoid) { positions = value; } }


            /// <summary>
            /// Keys are circle centres on the X/Z plane and values are radii; positionFree blocks
            /// any cell whose centre lies strictly inside a circle.
            /// </summary>
            Dictionary<Urho.Vector2, float> areas = new Dictionary<Urho.Vector2, float>();

            public Dictionary<Urho.Vector2, float> GetAreas() { lock (lockObject_avoid) { Dictionary<Urho.Vector2, float> return_value = new Dictionary<Urho.Vector2, float>(); foreach (KeyValuePair<Vector2, float> kvp in areas) { return_value.Add(kvp.Key, kvp.Value); } return return_value; } }

            public void SetAreas(Dictionary<Urho.Vector2, float> value) { lock (lockObject_avoid) { areas = value; } }


            /// <summary>
            /// Instances listed here are skipped by both the type check and the instance check in
            /// positionFree.
            /// </summary>
            List<Instance> exceptionInstances = new List<Instance>();

            public List<Instance> GetExceptionInstances() { lock (lockObject_avoid) { List<Instance> return_value = new List<Instance>(); return_value.AddRange(exceptionInstances); return return_value; } }

            public void SetExceptionInstances(List<Instance> value) { lock (lockObject_avoid) { exceptionInstances = value; } }


            /// <summary>
            /// A found instance whose exact runtime type is listed here does not block; subclasses
            /// of a listed type are not matched, because the check uses Contains on GetType().
            /// </summary>
            List<Type> exceptionTypes = new List<Type>();

            public List<Type> GetExceptionTypes() { lock (lockObject_avoid) { List<Type> return_value = new List<Type>(); return_value.AddRange(exceptionTypes); return return_value; } }

            public void SetExceptionTypes(List<Type> value) { lock (lockObject_avoid) { exceptionTypes = value; } }
        }

        /// <summary>
        /// A grid cell. Score and both visit flags are scratch state that each CreateRoute call
        /// rewrites; Neighbours maps each reachable adjacent node to its step cost.
        /// </summary>
        class Node
        {
            public Vector2 Position;
            public float Score = 0;
            public bool VisitedFromStart = false;
            public bool VisitedFromDestination = false;
            public bool Blocked = false;
            public Dictionary<Node, float> Neighbours = new Dictionary<Node, float>();

            public Node(Vector2 position)
            {
                Position = position;
            }

            /// <summary>
            /// Rebuilds the neighbour set from scratch, so it must run again whenever a nearby node
            /// is added or its Blocked changes.
            /// </summary>
            public void MapNeighbours(Dictionary<Vector2, Node> allNodes, float spaceBetweenNodes)
            {
                Neighbours.Clear();

                // The eight entries go round the node, so even indices are the orthogonal cells
                // and each odd index is the diagonal between the two orthogonals beside it; the
                // loop below reads them back by position with ElementAt. Diagonals cost 1.41 times
                // the spacing.
                Dictionary<Vector2, float> adding = new Dictionary<Vector2, float>()
                {
                    { new Vector2(Position.X - spaceBetweenNodes, Position.Y), spaceBetweenNodes }, // links
                    { new Vector2(Position.X - spaceBetweenNodes, Position.Y - spaceBetweenNodes), spaceBetweenNodes*1.41f }, // links onder
                    { new Vector2(Position.X, Position.Y - spaceBetweenNodes), spaceBetweenNodes }, // onder
                    { new Vector2(Position.X + spaceBetweenNodes, Position.Y - spaceBetweenNodes), spaceBetweenNodes*1.41f }, // rechtsonder
                    { new Vector2(Position.X + spaceBetweenNodes, Position.Y), spaceBetweenNodes }, // rechts
                    { new Vector2(Position.X + spaceBetweenNodes, Position.Y + spaceBetweenNodes), spaceBetweenNodes*1.41f }, // rechtsboven
                    { new Vector2(Position.X, Position.Y + spaceBetweenNodes), spaceBetweenNodes }, // boven
                    { new Vector2(Position.X - spaceBetweenNodes, Position.Y + spaceBetweenNodes), spaceBetweenNodes*1.41f }, // linksboven
                };

                foreach (KeyValuePair<Vector2, float> kvp in adding)
                {
                    // A missing key means the cell was blocked at the full build or lies outside
                    // the grid.
                    if (allNodes.ContainsKey(kvp.Key) && !allNodes[kvp.Key].Blocked)
                        Neighbours.Add(allNodes[kvp.Key], kvp.Value);
                }


                // Prevents diagonal moves that would cut a corner. For i = 0 the blocker is the
                // left cell and the diagonals beside it are index 7 (upper left) and index 1
                // (lower left); if the left cell is missing or blocked, both diagonals are dropped
                // even when they are free.
                for (int i = 0; i < 8; i += 2)
                {
                    Vector2 blocker = adding.ElementAt(i).Key;
                    Vector2 neighbour_1;

                    if (i == 0) neighbour_1 = adding.ElementAt(7).Key;
                    else neighbour_1 = adding.ElementAt(i - 1).Key;

                    Vector2 neighbour_2;
                    if (i == 7) neighbour_2 = adding.ElementAt(0).Key;
                    else neighbour_2 = adding.ElementAt(i + 1).Key;

                    // A missing node and a node marked Blocked by a partial rebuild both count.
                    if (!allNodes.ContainsKey(blocker) || allNodes[blocker].Blocked) // blocker is geblokkeerd
                    {
                        if (allNodes.ContainsKey(neighbour_1) && Neighbours.ContainsKey(allNodes[neighbour_1]))
                            Neighbours.Remove(allNodes[neighbour_1]);
                        if (allNodes.ContainsKey(neighbour_2) && Neighbours.ContainsKey(allNodes[neighbour_2]))
                            Neighbours.Remove(allNodes[neighbour_2]);
                    }
                }
            }

            public override string ToString()
            {
                return Position.ToString();
            }
        }

        /// <summary>
        /// Grid bounds before offset is added; nodes are keyed by the position with offset applied.
        /// </summary>
        private Vector2 minCorner, maxCorner, offset;
        /// <summary>
        /// Vertical extent of the box positionFree tests around each cell.
        /// </summary>
        private float yMin, yMax;
        private float spaceBetweenNodes;
        /// <summary>
        /// Keyed by exact Vector2 values produced by repeated float addition in the grid loops, so
        /// a lookup only hits positions generated the same way; CreateRoute falls back to the
        /// nearest node otherwise.
        /// </summary>
        private Dictionary<Vector2, Node> nodes = new Dictionary<Vector2, Node>();
        /// <summary>
        /// Share of the progress toward the target that scan subtracts from each step cost; at
        /// 0.89, a step straight toward the target still costs 0.11 of its length.
        /// </summary>
        private float reductionFactor = 0.89f;

        private Thread handlePathFinderThread = null;
        /// <summary>
        /// Checked by the worker loop, scan and CreateRoute; once it is set, the worker ends after
        /// its current pass.
        /// </summary>
        private volatile bool destroy = false;

        /// <summary>
        /// Extra delay added once to the next auto refresh; the worker resets it to 0 after that
        /// refresh fires.
        /// </summary>
        public int AutoRefreshMapMsOffset = 0;

        volatile bool recreatingMapPart = false;
        volatile bool triggerMapCreation = false;
        volatile bool mapCompleted = false;
        /// <summary>
        /// Milliseconds after which CreateRoute stops deepening its two searches; it is checked
        /// only between rounds, so a single round can run longer.
        /// </summary>
        public int TimeoutMs = 1000;

        public _Avoid Avoid = new _Avoid();

        /// <summary>
        /// -1 turns auto refresh off; any other value is the period in milliseconds between full
        /// rebuilds that the worker triggers.
        /// </summary>
        public int AutoRefreshMapMs = -1;

        volatile bool mapExists = false;

        /// <summary>
        /// Starts the worker thread at once; it runs until Destroy is called. Nodes are laid out
        /// from minCorner up to but excluding maxCorner, shifted by offset.
        /// </summary>
        public PathFinder(Vector2 minCorner, Vector2 maxCorner, Vector2 offset, float yMin, float yMax, float spaceBetweenNodes)
        {
            this.minCorner = minCorner;
            this.maxCorner = maxCorner;
            this.offset = offset;
            this.yMin = yMin;
            this.yMax = yMax;
            this.spaceBetweenNodes = spaceBetweenNodes;

            // As a background thread it does not keep the process alive; its lowest priority
            // yields to game threads.
            handlePathFinderThread = new Thread(() => task_handlePathFinder() ) { IsBackground = true, Priority = ThreadPriority.Lowest };
            handlePathFinderThread.Start();
        }

        public void CreateMapAsync()
        {
            // Only raises a flag; the worker performs the build on its next pass and also drops
            // any queued rectangles, since the full build covers them.
            triggerMapCreation = true;
        }

        public void CreateMap()
        {
            // Runs on the calling thread and returns only when the grid is built.
            createMap();
        }

        public void RecreateMapPartAsync(Vector2 topleft, Vector2 bottomright)
        {
            // Raised before queueing so that MapCreationInProgress is true as soon as this
            // returns.
            recreatingMapPart = true;
            lock(lockObject_mapPartsToRecreate)
            {
                mapPartsToRecreate.Add(new Vector2[] { topleft, bottomright });
            }
        }

        /// <summary>
        /// Runs on the calling thread and touches nodes without a lock. Walks the grid as createMap
        /// does, so a cell that was blocked at the full build, and so has no node, gets one here.
        /// </summary>
        public void RecreateMapPart(Vector2 topleft, Vector2 bottomright)
        {
            recreatingMapPart = true;
            // Positions are regenerated with the same float steps as createMap, so they equal
            // existing keys exactly. A position inside the rectangle (bounds inclusive, compared
            // after offset) gets a node if it lacks one, and its Blocked is re-evaluated.
            for (float x = minCorner.X; x < maxCorner.X; x += spaceBetweenNodes)
            {
                for (float y = minCorner.Y; y < maxCorner.Y; y += spaceBetweenNodes)
                {
                    Vector2 position = new Urho.Vector2(x, y) + offset;
                    if (position.X >= topleft.X && position.Y >= topleft.Y &&
                        position.X <= bottomright.X && position.Y <= bottomright.Y)
                    {
                        if (!nodes.ContainsKey(position)) nodes.Add(position, new Node(position));
                        nodes[position].Blocked = !positionFree(position);
                    }
                }
            }

            // Neighbour lists are rebuilt one spacing beyond the rectangle, because cells just
            // outside it link to cells inside. With spacing 1 and rectangle (2,2)-(4,4), cells
            // 2..4 are re-tested and neighbours are remapped for 1..5 on each axis.
            foreach (Vector2 position in nodes.Keys)
            {
                if (position.X >= topleft.X - spaceBetweenNodes && position.Y >= topleft.Y - spaceBetweenNodes &&
                    position.X <= bottomright.X + spaceBetweenNodes && position.Y <= bottomright.Y + spaceBetweenNodes)
                {
                    nodes[position].MapNeighbours(nodes, spaceBetweenNodes);
                }
            }
            // Stays true while other parts wait in the queue.
            lock (lockObject_mapPartsToRecreate)
            {
                recreatingMapPart = mapPartsToRecreate.Count > 0;
            }
        }

        /// <summary>
        /// Only free positions get a node, so a blocked cell is absent from nodes until a partial
        /// rebuild gives it one; MapNeighbours and the corner check treat both alike.
        /// </summary>
        private void createMap()
        {
            // Cleared first so the worker holds queued routes back while the grid is rebuilt.
            mapCompleted = false;
            nodes.Clear();
            
            for (float x = minCorner.X; x < maxCorner.X; x += spaceBetweenNodes)
            {
                for (float y = minCorner.Y; y < maxCorner.Y; y += spaceBetweenNodes)
                {
                    Vector2 position = new Urho.Vector2(x, y) + offset;
                    if (positionFree(position))
                    {
                        Node node = new Node(position);
                        node.Blocked = !positionFree(position);
                        nodes.Add(position, node);
                    }
                }
            }

            // Neighbours are linked only after every node exists, since MapNeighbours looks nodes
            // up by position.
            foreach (KeyValuePair<Vector2, Node> kvp in nodes)
            {
                if (!kvp.Value.Blocked)
                {
                    kvp.Value.MapNeighbours(nodes, spaceBetweenNodes);
                }
            }

            mapCompleted = true;
            mapExists = true;
        }

        /// <summary>
        /// Returns false when the cell matches any Avoid criterion: an exact avoided position, an
        /// instance of an avoided type inside the cell's box, a listed avoided instance inside the
        /// box, or a point strictly inside an avoided circle. Once false, nothing sets it back to
        /// true.
        /// </summary>
        private bool positionFree(Vector2 pos)
        {
            bool return_value = true;

            // Half a spacing shrunk by 1% on X and Z, with none on Y. With spacing 2 the box spans
            // pos ±0.99 horizontally and yMin..yMax vertically, so the boxes of adjacent cells,
            // which would meet at ±1, stay apart.
            Vector3 margin = new Vector3(spaceBetweenNodes * 0.5f, 0, spaceBetweenNodes * 0.5f) * 0.99f;

            // Copies are taken once, so the lock is not held during the room queries.
            List<Instance> exceptionInstances = Avoid.GetExceptionInstances();
            List<Type> exceptionTypes = Avoid.GetExceptionTypes();

            foreach (Vector2 position in Avoid.GetPositions())
            {
                if (pos == position)
                {
                    return_value = false;
                    break;
                }
            }

            foreach (Type type in Avoid.GetTypes())
            {
                // The 2D Y coordinate becomes the world Z coordinate of the box corners.
                foreach (Instance instance in Game.CurrentRoom.InstancesAtPlace(new Vector3(pos.X, yMin, pos.Y) - margin, new Vector3(pos.X, yMax, pos.Y) + margin, type, exceptionInstances, true))
                {
                    if(exceptionTypes.Contains(instance.GetType()))
                        continue;
                    return_value = false;
                    break;
                }
            }

            foreach (Instance instance in Avoid.GetInstances())
            {

                if (exceptionInstances.Contains(instance))
                    continue;


                if (Game.CurrentRoom.InstanceAtPlace(new Vector3(pos.X, yMin, pos.Y) - margin, new Vector3(pos.X, yMax, pos.Y) + margin, instance))
                {
                    return_value = false;
                    break;
                }
            }

            foreach (KeyValuePair<Vector2, float> kvp in Avoid.GetAreas())
            {
                if (Methods._2D_DistanceBetweenPoints(new Vector3(pos.X, 0, pos.Y), new Vector3(kvp.Key.X, 0, kvp.Key.Y)) < kvp.Value)
                {
                    return_value = false;
                    break;
                }
            }



            return return_value;
        }

        //threadsafe
        public int CreateRouteAsync(Vector2 start, Vector2 destination, List<Vector2> pointsToAvoidAdditionally = null)
        {
            // Increment returns the new value, so ids start at 0 and stay unique across threads.
            // Slot 0 of the request holds start and destination; slot 1 holds the extra positions
            // to avoid, possibly null.
            int id = Interlocked.Increment(ref routeCounter) - 1;
            lock(lockObject_routesToCreate)
            {
                List<Vector2>[] content = new List<Vector2>[]
                {
                    new List<Vector2>() { start, destination },
                    pointsToAvoidAdditionally,
                };
                routesToCreate.Add(id, content);
            }
            return id;
        }

        //threadsafe
        public Enums.PathFinderStatus GetRouteStatus(int id)
        {
            // An id with no entry yet, whether queued or unknown, reports Busy; a stored null or
            // empty route reports NoRouteFound.
            lock (lockObject_completedRoutes)
            {
                if (!completedRoutesAsync.ContainsKey(id))
                {
                    return Enums.PathFinderStatus.Busy;
                }
                else
                {
                    if (completedRoutesAsync[id] == null || completedRoutesAsync[id].Count == 0)
                    {
                        return Enums.PathFinderStatus.NoRouteFound;
                    }
                    return Enums.PathFinderStatus.Completed;
                }
            }
        }

        //threadsafe
        public List<Vector2> GetCreatedRoute(int id)
        {
            // Returns the stored list itself, so changes made by the caller show in later calls;
            // returns null both while the route is pending and when no route was found.
            lock (lockObject_completedRoutes)
            {
                if (completedRoutesAsync.ContainsKey(id))
                {
                    return completedRoutesAsync[id];
                }
            }
            return null;
        }

        //threadsafe
        object lockObject_completedRoutes = new object();
        /// <summary>
        /// The worker adds results and nothing here removes them, so each id's result stays
        /// available.
        /// </summary>
        Dictionary<int, List<Vector2>> completedRoutesAsync = new Dictionary<int, List<Urho.Vector2>>();
        volatile int routeCounter = 0;

        //threadsafe
        object lockObject_routesToCreate = new object();
        Dictionary<int, List<Vector2>[]> routesToCreate = new Dictionary<int, List<Urho.Vector2>[]>();

        //threadsafe
        object lockObject_mapPartsToRecreate = new object();
        /// <summary>
        /// Each entry is a two-element array: the top-left corner, then the bottom-right corner.
        /// </summary>
        List<Vector2[]> mapPartsToRecreate = new List<Vector2[]>();

        public void Destroy()
        {
            // Only raises the flag; running searches stop at their next check, and the worker
            // leaves its loop.
            destroy = true;
        }

        private void task_handlePathFinder()
        {
            // Measures time since the last full rebuild for auto refresh. Any full rebuild
            // restarts it, including one requested through CreateMapAsync.
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            while(!destroy)
            {
                if (AutoRefreshMapMs != -1)
                {
                    // With AutoRefreshMapMs 5000 and an offset of 2000, the first refresh fires
                    // after more than 7000 ms and later ones after more than 5000 ms.
                    if (stopwatch.ElapsedMilliseconds > AutoRefreshMapMs + AutoRefreshMapMsOffset)
                    {
                        stopwatch.Reset();
                        stopwatch.Start();
                        // Only sets the trigger; the build itself runs in the block below during
                        // this same pass.
                        CreateMapAsync();
                        AutoRefreshMapMsOffset = 0;
                    }
                }

                if (triggerMapCreation)
                {
                    stopwatch.Reset();
                    stopwatch.Start();
                    CreateMap();
                    triggerMapCreation = false;
                    // Queued rectangles are dropped under the lock, because the full build has
                    // already re-tested every cell.
                    lock (lockObject_mapPartsToRecreate)
                    {
                        mapPartsToRecreate.Clear();
                        recreatingMapPart = false;
                    }
                }

                Vector2[] mapPartToRecreate = null;
                // One rectangle per pass: it is taken from the front of the list under the lock
                // and worked on outside it.
                lock (lockObject_mapPartsToRecreate)
                {
                    if (mapPartsToRecreate.Count > 0)
                    {
                        mapPartToRecreate = mapPartsToRecreate[0];
                        mapPartsToRecreate.Remove(mapPartToRecreate);
                    }
                }
                
                if (mapPartToRecreate != null)
                {
                    RecreateMapPart(mapPartToRecreate[0], mapPartToRecreate[1]);
                }

                int idToCreate = -1;
                
                List<Vector2> start = null;
                List<Vector2> pointsToAvoidAdditionally = null;

                // A route waits in the queue until a map is complete.
                lock(lockObject_routesToCreate)
                {
                    // Takes whichever entry the dictionary enumerates first.
                    if (routesToCreate.Count > 0 && mapCompleted)
                    {
                        idToCreate = routesToCreate.ElementAt(0).Key;
                        start = routesToCreate.ElementAt(0).Value[0];
                        pointsToAvoidAdditionally = routesToCreate.ElementAt(0).Value[1];
                        routesToCreate.Remove(idToCreate);
                    }
                }

                if (idToCreate != -1)
                {
                    // A null result is stored too, and GetRouteStatus reports it as NoRouteFound.
                    List<Urho.Vector2> routeCompleted = CreateRoute(start[0], start[1], pointsToAvoidAdditionally);
                    lock(lockObject_completedRoutes)
                    {
                        completedRoutesAsync.Add(idToCreate, routeCompleted);
                    }
                }

                Thread.Sleep(1);
            }
        }
        
        /// <summary>
        /// Throws when no map has been completed. Returns null when the destination is more than
        /// half a spacing from its nearest node, when both searches do not succeed in time, or
        /// when the final scan along their paths fails.
        /// </summary>
        public List<Vector2> CreateRoute(Vector2 start, Vector2 destination, List<Vector2> avoidPositionsOnce = null)
        {
            // Search state lives on the nodes, so every call overwrites Score and both visit flags
            // of all nodes.
            if (!mapCompleted)
            {
                throw new Exception("Kan geen route creëren wanneer er nog geen map is gemaakt. Gebruik CreateMap() eerst.");
            }

            List<Vector2> return_value = new List<Vector2>();

            // Unlike the destination, the start is snapped to its nearest node at any distance.
            if (nodes.TryGetValue(start, out Node startNode) == false)
            {
                Vector2 newStart = getNearestNode(start, nodes);

                nodes.TryGetValue(newStart, out startNode);
            }

            if (nodes.TryGetValue(destination, out Node endNode) == false)
            {
                Vector2 newDestination = getNearestNode(destination, nodes);
                if (Methods._2D_DistanceBetweenPoints(new Vector3(destination.X, 0, destination.Y), new Vector3(newDestination.X, 0, newDestination.Y)) > spaceBetweenNodes / 2)
                {
                    return null;
                }

                nodes.TryGetValue(newDestination, out endNode);
            }
            

            // A score of 0 closes a node: scan only enters a neighbour whose score is at least the
            // cost of reaching it, and step costs stay positive. So the positions to avoid once
            // are closed here, while all others open at float.MaxValue.
            foreach (Node node in nodes.Values)
            {
                node.Score = float.MaxValue;
                node.VisitedFromStart = false;
                node.VisitedFromDestination = false;

                if (avoidPositionsOnce != null && avoidPositionsOnce.Contains(node.Position))
                {
                    node.Score = 0;
                }
            }

            // The end keeps score 0 because scan recognises it by identity before any score test,
            // so it can still be reached but is never searched through.
            startNode.Score = 0;
            endNode.Score = 0;

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            List<Node> routeWay = new List<Node>();
            List<Node> attemptFromStart = new List<Node>();
            List<Node> attemptFromTarget = new List<Node>();
            bool fromStartSuccess = false;
            bool fromTargetSuccess = false;
            // Deepening rounds: the limit grows by one spacing per round, plus half a spacing of
            // slack, so with spacing 1 the rounds allow scores below 1.5, 2.5, 3.5 and so on.
            // Scores persist between rounds. The loop ends on timeout, on destroy, or when both
            // sides have succeeded.
            for (float maxScore = spaceBetweenNodes; maxScore < float.MaxValue; maxScore += spaceBetweenNodes)
            {
                if (stopwatch.ElapsedMilliseconds > TimeoutMs || destroy)
                {
                    break;
                }

                // When the start side succeeds, it clears its marks except on the node where its
                // path ended. The target scan that follows can then only meet it at that node or
                // at the start itself.
                attemptFromStart = scan(startNode, endNode, maxScore + spaceBetweenNodes * 0.5f, out fromStartSuccess, true);
                if (fromStartSuccess)
                {
                    if (fromTargetSuccess)
                    {
                        break;
                    }
                    foreach (Node node in nodes.Values)
                    {
                        node.VisitedFromStart = false;
                    }
                    attemptFromStart[attemptFromStart.Count - 1].VisitedFromStart = true;
                }

                attemptFromTarget = scan(endNode, startNode, maxScore + spaceBetweenNodes * 0.5f, out fromTargetSuccess, false);
                if (fromTargetSuccess)
                {
                    if (fromStartSuccess)
                    {
                        break;
                    }
                    foreach (Node node in nodes.Values)
                    {
                        node.VisitedFromDestination = false;
                    }
                    attemptFromTarget[attemptFromTarget.Count - 1].VisitedFromDestination = true;
                }
            }

            if (!fromStartSuccess || !fromTargetSuccess)
            {
                return null;
            }

            // Every node is closed with score 0, then only the nodes of both found paths are
            // reopened. The last node of the target path is skipped, because it is where that path
            // met the start side.
            foreach (Node node in nodes.Values)
            {
                node.VisitedFromStart = false;
                node.VisitedFromDestination = false;
                node.Score = 0;
            }

            List<Node> toRemove = new List<Node>();
            foreach(Node node in attemptFromStart)
            {
                if(!toRemove.Contains(node)) //duplicates not allowed
                {
                    toRemove.Add(node);
                    node.Score = float.MaxValue;
                }
            }

            for (int i = attemptFromTarget.Count - 2; i >= 0; i--)
            {
                Node node = attemptFromTarget[i];
                if (!toRemove.Contains(node))
                {
                    toRemove.Add(node);
                    node.Score = float.MaxValue;
                }
            }

            // The Count checks skip indices that would fall before the first node when a path has
            // fewer than five nodes.
            for (int i = 1; i <= 5; i++) // slightly disturbs route creation between both ways. So a bit of nodes have to be deleted from the connection 'between both ways'
            {
                if (attemptFromStart.Count >= i)
                    foreach (Node node in attemptFromStart[attemptFromStart.Count - i].Neighbours.Keys)
                    {
                        node.Score = float.MaxValue;
                    }

                if (attemptFromTarget.Count >= i)
                    foreach (Node node in attemptFromTarget[attemptFromTarget.Count - i].Neighbours.Keys)
                    {
                        node.Score = float.MaxValue;
                    }
            }

            // The loop above may have opened positions to avoid once; they stay closed.
            foreach (Node node in nodes.Values)
            {
                if (avoidPositionsOnce != null && avoidPositionsOnce.Contains(node.Position))
                    node.Score = 0;
            }

            // The start was reopened along with its path; setting it back to 0 makes the final
            // scores sums of step costs from the start and keeps scan from re-entering it.
            startNode.Score = 0;
            // Unlimited depth, but confined to the reopened corridor; the result runs from the
            // start node to the end node.
            routeWay = scan(startNode, endNode, float.MaxValue, out bool success, true);
            if (!success)
            {
                return null;
            }

            foreach (Node node in routeWay)
            {
                return_value.Add(node.Position);
            }

            return return_value;
        }

        /// <summary>
        /// Recursive depth-first search that extends from startNode toward endNode while a
        /// neighbour's score stays below maxScore. It succeeds as soon as a neighbour is the end
        /// node or carries the opposite side's visit mark, and returns the path from startNode to
        /// that neighbour. A failed scan still returns its starting node and leaves scores and
        /// marks on every node it touched.
        /// </summary>
        List<Node> scan(Node startNode, Node endNode, float maxScore, out bool success, bool fromStart)
        {
            success = false;
            if (destroy)
                return null;

            List<Node> resultAndStartNode = new List<Node>() { startNode };
            if (fromStart)
                startNode.VisitedFromStart = true;
            else
                startNode.VisitedFromDestination = true;

            SortedDictionary<float, List<Node>> alternativeRouteFound = new SortedDictionary<float, List<Node>>();
            bool found = false;
            foreach (Node neighbour in startNode.Neighbours.Keys)
            {
                float distance = startNode.Neighbours[neighbour];

                float distanceBetweenStartAndEnd = Methods._2D_DistanceBetweenPoints(new Vector3(startNode.Position.X, 0, startNode.Position.Y), new Vector3(endNode.Position.X, 0, endNode.Position.Y));
                
                // The meeting test comes before any score test, so a score of 0, which otherwise
                // closes a node, does not hide the end node.
                if ((fromStart && neighbour.VisitedFromDestination || !fromStart && neighbour.VisitedFromStart) || neighbour == endNode)
                {
                    resultAndStartNode.Add(neighbour);
                    success = true;
                    return resultAndStartNode;
                }

                float distanceBetweenNeighbourAndEnd = Methods._2D_DistanceBetweenPoints(new Vector3(neighbour.Position.X, 0, neighbour.Position.Y), new Vector3(endNode.Position.X, 0, endNode.Position.Y));

                // The step cost drops by 89% of the progress made toward endNode. Taking the
                // distance as straight-line on X and Z, with spacing 1, current node (0,0) and end
                // (5,0): a step to (1,0) costs 1 − 0.89 = 0.11, a step to (−1,0) costs 1.89, and
                // the diagonal to (1,1) costs about 1.41 − 0.78 = 0.63.
                float reduction = (distanceBetweenStartAndEnd - distanceBetweenNeighbourAndEnd) * reductionFactor;
                distance -= reduction;

                if(neighbour.Score > startNode.Score + distance)
                {
                    neighbour.Score = startNode.Score + distance;
                    if(fromStart)
                        neighbour.VisitedFromStart = true;
                    else
                        neighbour.VisitedFromDestination = true;
                }

                // Equal scores are entered as well, so a later round can walk again over nodes an
                // earlier round scored.
                if (neighbour.Score >= startNode.Score + distance)
                {
                    neighbour.Score = startNode.Score + distance;
                    
                    if (neighbour.Score < maxScore)
                    {
                        // Recursion overwrites success, so the found flag, not success, records
                        // whether any branch reached the goal.
                        List<Node> alternativeRoute = scan(neighbour, endNode, maxScore, out success, fromStart);
                        if (success)
                        {
                            // Successful branches are keyed by the neighbour's score, so the
                            // branch whose first step scored lowest wins; a later branch with the
                            // same score is ignored.
                            if(!alternativeRouteFound.ContainsKey(neighbour.Score))
                            {
                                alternativeRouteFound.Add(neighbour.Score, alternativeRoute);
                                found = true;
                            }
                            
                        }
                    }
                }
            }
            if(found)
            {
                resultAndStartNode.AddRange(alternativeRouteFound.ElementAt(0).Value);
                success = true;
                return resultAndStartNode;
            }
            return resultAndStartNode;
        }


        /// <summary>
        /// Linear search over all nodes; ties keep the first node enumerated, and an empty
        /// dictionary yields Vector2.Zero.
        /// </summary>
        Vector2 getNearestNode(Vector2 position, Dictionary<Vector2, Node> allNodes)
        {
            Vector2 return_value = Vector2.Zero;
            float distance = float.MaxValue;

            foreach (KeyValuePair<Vector2, Node> kvp in allNodes)
            {
                float checkDistance = Methods._2D_DistanceBetweenPoints(new Vector3(position.X, 0, position.Y), new Vector3(kvp.Key.X, 0, kvp.Key.Y));
                if (checkDistance < distance)
                {
                    return_value = kvp.Key;
                    distance = checkDistance;
                }
            }
            return return_value;
        }
    }
}
