using GDF.gdf_Room;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Urho;
using Text = Urho.Text;
using Color = Urho.Color;

namespace GDF
{
    /// <summary>
    /// Base class for levels. Subclasses supply Start, run once from gdf_Initialize, and Step, run
    /// every frame from gdf_Update before the instances step. Instances are kept in three maps: by
    /// id, by exact type, and the subset that is stepped and updated.
    /// </summary>
    public abstract class Room
    {
        #region Variables

        int frameCount = 0;

        bool isInitialized = false;

        float[] fpsCounter = new float[30];
        /// <summary>
        /// Starts at 60, so FPS reads 60 until the first recomputation at frame 30.
        /// </summary>
        int fps = 60;

        private object lockObject_getInstances = new object();

        protected bool RoomHasEnded = false;

        private gdf_RoomCamera camera;
        private gdf_RoomLight light;

        protected Dictionary<uint, Instance> gdf_instancesById = new Dictionary<uint, Instance>();
        protected Dictionary<Type, List<Instance>> gdf_instancesByType = new Dictionary<Type, List<Instance>>();

        protected List<Instance> gdf_instancesToRemove = new List<Instance>();

        Image2d cursor;

        protected Dictionary<string, gdf_Element2d> gdf_elements2D = new Dictionary<string, gdf_Element2d>();

        protected Dictionary<uint, Instance> gdf_instancesToUpdate = new Dictionary<uint, Instance>();
        protected List<Instance> gdf_newlyCreatedInstances = new List<Instance>();

        public gdf_Timer[] Timers = new gdf_Timer[10];

        #endregion

        #region Public Variables

        public Color BackgroundColor = Urho.Color.FromHex("87CEEB");

        public Vector3 Size = Vector3.One * 100f;

        private gdf_Grid grid;

        public float Score = 0f;
        public int Lives = 3;
        public int Level = 1;
        public float Money = 100f;
        public float Health = 100f;

        /// <summary>
        /// The width of the User Interface in 1280x720....
        /// </summary>
        public float UIWidth = 32f;

        public bool gdf_IsDeleted = false;

        #endregion

        #region Constructors

        protected Room() {}

        #endregion

        #region Abstract

        protected abstract void Start();

        protected abstract void Step();

        #endregion

        #region Properties
        
        /// <summary>
        /// Check out any properites from a gdf_Roomcamera horizontally.
        /// </summary>
        public gdf_RoomCamera Camera
        {
            get
            {
                return camera;
            }
        }

        /// <summary>
        /// Check out any properites from a gdf_RoomLight horizontally.
        /// </summary>
        public gdf_RoomLight Light
        {
            get
            {
                return light;
            }
        }

        /// <summary>
        /// New GDF Cursor.
        /// </summary>
        public gdf_Element2d Cursor
        {
            get
            {
                return cursor;
            }
        }

        /// <summary>
        /// Amount of frames that have passed.
        /// </summary>
        public int FrameCount
        {
            get
            {
                return frameCount;
            }
            set
            {
                frameCount = value;
            }
        }

        /// <summary>
        /// The frames per second.
        /// </summary>
        public int FPS
        {
            get
            {
                return fps;
            }
        }

        /// <summary>
        /// Returns true after OnStart is run for the first time.
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                return isInitialized;
            }
        }

        /// <summary>
        /// The height of the User Interface in 1280x720... The aspectratio times the UIWidth
        /// </summary>
        public float UIHeight
        {
            // UIHeight follows UIWidth and the aspect ratio: UIWidth 32 at 16:9 gives 18. Setting
            // it changes UIWidth instead, so setting 18 at 16:9 gives back UIWidth 32.
            get
            {
                return UIWidth / Game.AspectRatio;
            }
            set
            {
                UIWidth = value * Game.AspectRatio;
            }
        }
        #endregion

        #region Room

        /// <summary>
        /// Initialize the room. (For internal gdf use.)
        /// </summary>
        public void gdf_Initialize(Node cameraNode, Camera camera, Node lightNode, Light light)
        {
            this.camera = new gdf_RoomCamera(cameraNode, camera);
            this.light = new gdf_RoomLight(lightNode, light, Size);

            // The cursor is kept out of gdf_elements2D, so GetElements2d and Element2dDestroy
            // never see it. It starts hidden at the centre of the UI area, which is (16, 9) for
            // UIWidth 32 at 16:9.
            cursor = new Image2d("mousecursor", null, 1000u);
            cursor.Visible = false;
            cursor.Position = new Vector2(UIWidth / 2, UIWidth * (1 / Game.gdf_Window.AspectRatio) / 2);
            // The cursor image is set only when Data/Images/cursor.png exists; otherwise the
            // cursor keeps the null filename it was created with.
            if (System.IO.File.Exists("Data/Images/cursor.png"))
            {
                cursor.SetImage("cursor.png");
            }

            // The grid is created as an ordinary instance, so it takes an id and is counted by
            // InstanceCount() and returned by GetInstances.
            grid = (gdf_Grid)InstanceCreate(new Vector3(0f ,-0.5f, 0f), typeof(gdf_Grid));
            grid.Model.Size = Size;

            // Timers are created before Start so that Start can use them.
            for (int i = 0; i < 10; i++)
            {
                Timers[i] = new gdf_Timer();
            }

            // isInitialized becomes true only after Start returns, so IsInitialized is still false
            // while Start runs.
            Start();
            isInitialized = true;
        }

        /// <summary>
        /// Remove the instances that are set to destroy. (For internal gdf use.)
        /// </summary>
        public virtual void gdf_RemoveDestroyedInstances()
        {
            lock (lockObject_getInstances)
            {
                foreach (Instance instance in gdf_instancesToRemove)
                {
                    gdf_instancesById.Remove(instance.Id);
                    if (gdf_instancesToUpdate.ContainsKey(instance.Id))
                    {
                        gdf_instancesToUpdate.Remove(instance.Id);
                    }
                    // A list for this type exists, because gdf_AddInstanceToLists created it when
                    // the instance was added.
                    gdf_instancesByType[instance.GetType()].Remove(instance);
                    // Each node is removed only if it is not already deleted, so a node removed
                    // elsewhere is not removed a second time.
                    if (!instance.gdf_Node_Mesh.IsDeleted) instance.gdf_Node_Mesh.Remove();
                    if (!instance.gdf_Node_Collider.IsDeleted) instance.gdf_Node_Collider.Remove();
                    if (!instance.gdf_Node_Light.IsDeleted) instance.gdf_Node_Light.Remove();
                }
                // The queue is cleared under the same lock, so every instance queued before this
                // call has left all lists afterwards.
                gdf_instancesToRemove.Clear();
            }
        }

        /// <summary>
        /// Perform all the instance OnStep, OnEndStep and Update functions. (For internal gdf use.)
        /// </summary>
        private void gdf_StepInstances(bool step, bool endStep, bool update)
        {
            Instance[] instanceArray = new Instance[gdf_instancesToUpdate.Count];
            gdf_instancesToUpdate.Values.CopyTo(instanceArray, 0);

            if (step)
            {
                foreach (Instance i in instanceArray)
                {
                    if (!i.IsDestroyed && !Game.SwitchingRooms)
                    {
                        i.gdf_InstanceStep();
                    }
                }
            }
            if (endStep)
            {
                foreach (Instance i in instanceArray)
                {
                    if (!i.IsDestroyed && !Game.SwitchingRooms)
                    {
                        i.gdf_InstanceEndStep();
                    }
                }
            }
            if(update)
            {
                foreach (Instance i in instanceArray)
                {
                    if (!i.IsDestroyed && !Game.SwitchingRooms)
                    {
                        i.Update();
                    }
                }
                foreach (Instance i in gdf_newlyCreatedInstances)
                {
                    if (Array.IndexOf(instanceArray, i) < 0) i.Update();
                }
                gdf_newlyCreatedInstances.Clear();
            }
        }

        protected virtual void gdf_StepInstances()
        {
            // The values are copied into an array first because a step can create instances, which
            // adds to gdf_instancesToUpdate, or call DontUpdateInstance, which removes from it.
            // Changing a Dictionary while enumerating it throws. Instances created during this
            // pass are not in the copy and are first stepped next frame.
            Instance[] instanceArray = new Instance[gdf_instancesToUpdate.Count];
            gdf_instancesToUpdate.Values.CopyTo(instanceArray, 0);
            foreach (Instance i in instanceArray)
            {
                // Once Game.SwitchingRooms turns true, every remaining instance in this pass is
                // skipped as well.
                if (!i.IsDestroyed && !Game.SwitchingRooms)
                {
                    i.gdf_InstanceStep();
                }
            }
        }

        protected virtual void gdf_EndStepInstances()
        {
            Instance[] instanceArray = new Instance[gdf_instancesToUpdate.Count];
            gdf_instancesToUpdate.Values.CopyTo(instanceArray, 0);
            foreach (Instance i in instanceArray)
            {
                if (!i.IsDestroyed && !Game.SwitchingRooms)
                {
                    i.gdf_InstanceEndStep();
                }
            }
        }

        protected virtual void gdf_UpdateInstances()
        {
            Instance[] instanceArray = new Instance[gdf_instancesToUpdate.Count];
            gdf_instancesToUpdate.Values.CopyTo(instanceArray, 0);
            foreach (Instance i in instanceArray)
            {
                if (!i.IsDestroyed && !Game.SwitchingRooms)
                {
                    i.Update();
                }
            }
            // Instances registered since the last pass and not in the copy above are updated here,
            // so one created after the copy was taken still gets an Update this frame, and one in
            // the copy only once. Clearing the list limits this to the frame of creation.
            foreach (Instance i in gdf_newlyCreatedInstances)
            {
                if (Array.IndexOf(instanceArray, i) < 0) i.Update();
            }
            gdf_newlyCreatedInstances.Clear();
        }

        private void gdf_updateElements2D()
        {
            // ToArray takes a snapshot, so elements created or destroyed by another element's
            // gdf_Update do not break the enumeration. Deleted elements are skipped. The cursor is
            // not in gdf_elements2D and is updated separately at the end of gdf_Update.
            foreach (gdf_Element2d element in gdf_elements2D.Values.ToArray())
            {
                if (!element.IsDeleted && !Game.SwitchingRooms)
                {
                    element.gdf_Update();
                }
            }
        }

        /// <summary>
        /// The gdf_UpdateLoop for all rooms (Internal gdf use).
        /// </summary>
        public virtual void gdf_Update()
        {
            // Destruction is deferred. InstanceDestroy only flags and queues an instance, and the
            // instance leaves every list here, at the start of the next frame, before Step runs.
            // Until then GetInstance, InstanceExists and the type queries still return it, while
            // the step and update loops skip it through IsDestroyed.
            gdf_RemoveDestroyedInstances();

            Step();

            gdf_StepInstances(); //OnStep

            // The grid follows Size every frame, so a Size changed in Step applies in the same
            // frame. Its height stays at 1 whatever Size.Y is. The null check covers a grid taken
            // away by RemoveGrid.
            if (grid != null)
            {
                grid.Model.Size = new Vector3(Size.X, 1f, Size.Z);
            }

            // Every one of the ten slots must hold a timer. gdf_Initialize fills them, and a null
            // slot throws here.
            foreach(gdf_Timer timer in Timers)
            {
                timer.gdf_Update();
            }

            Camera.gdf_Update();
            Light.gdf_Update();

            gdf_EndStepInstances();

            gdf_UpdateInstances();

            gdf_updateElements2D();

            // The cursor moves by mouse deltas, not to an absolute mouse position. It is then
            // clamped to the UI area, 0..UIWidth across and 0..UIWidth / aspect ratio down. With
            // UIWidth 32 at 16:9 that is 0..32 by 0..18.
            cursor.Position.X += Game.Input.MouseXchange;
            cursor.Position.Y += Game.Input.MouseYchange;
            cursor.Position.X = Math.Min(UIWidth, Math.Max(0, cursor.Position.X));
            cursor.Position.Y = Math.Min(UIWidth * (1 / Game.gdf_Window.AspectRatio), Math.Max(0, cursor.Position.Y));

            // Updated after clamping, so the drawn position always lies inside the UI area.
            cursor.gdf_Update();

            // The frame's sample: 1 / the engine's time step (infinite for a zero step).
            fpsCounter[frameCount % 30] = 1 / Game.gdf_Window.Time.TimeStep;
            frameCount++;
            // FPS is recomputed only on every 30th frame, from the 30 samples in fpsCounter, and
            // keeps its value in between. Infinite samples are left out of the sum while the
            // divisor stays 30. Setting FrameCount shifts when this runs.
            if(FrameCount % 30 == 0)
            {
                float framesPerSecond = 0f;
                for(int i = 0; i < 30; i++)
                {
                    if (!float.IsInfinity(fpsCounter[i])) framesPerSecond += fpsCounter[i];
                }
                fps = (int)(framesPerSecond / 30);
            }
            // Set every frame, so a change to BackgroundColor takes effect without any other call.
            Game.gdf_Window.gdf_Viewport.SetClearColor(BackgroundColor);

        }

        /// <summary>
        /// Resets the camera to field of view 45 with zero rotation and position, and marks the
        /// room as ended.
        /// </summary>
        public void gdf_RoomEnd()
        {
            Camera.FieldOfView = 45f;
            Camera.Rotation = Vector3.Zero;
            Camera.Position = Vector3.Zero;
            RoomHasEnded = true;
        }

        public virtual void RoomEnd() { }

        #endregion

        #region Instance creation

        /// <summary>
        /// Add an instance to the lists only used internally when creating instances.
        /// </summary>
        protected void gdf_AddInstanceToLists(Instance instance)
        {
            lock (lockObject_getInstances)
            {
                // An id that is already registered makes the whole call a no-op: the instance goes
                // into none of the lists, including the update lists.
                if (!gdf_instancesById.ContainsKey(instance.Id))
                {
                    gdf_instancesById.Add(instance.Id, instance);
                    gdf_instancesToUpdate.Add(instance.Id, instance);
                    gdf_newlyCreatedInstances.Add(instance);
                    // Instances are grouped by their exact runtime type. Each subclass gets its
                    // own list, and GetInstancesByType merges these when includeChildren is set.
                    if (!gdf_instancesByType.ContainsKey(instance.GetType()))
                    {
                        gdf_instancesByType.Add(instance.GetType(), new List<Instance>());
                    }
                    if (!gdf_instancesByType[instance.GetType()].Contains(instance))
                    {
                        gdf_instancesByType[instance.GetType()].Add(instance);
                    }
                }
            }
        }

        /// <summary>
        /// Stop running the step and update functions of an instance.
        /// </summary>
        public void DontUpdateInstance(Instance instance)
        {
            // The instance still exists and every query still returns it; only the step, end step
            // and update passes leave it out, from the next pass on.
            if (gdf_instancesToUpdate.ContainsKey(instance.Id))
            {
                gdf_instancesToUpdate.Remove(instance.Id);
            }
        }

        public virtual Instance InstanceCreate(uint id, Vector3 position, Type type)
        {
            // An existing instance with this id is destroyed without calling OnDestroy and
            // removed at once, so the new instance can take the id.
            if (InstanceExists(id))
            {
                InstanceDestroy(GetInstance(id), false);
                gdf_RemoveDestroyedInstances();
            }
            Instance instance = null;
            try
            {
                // The type needs a public constructor taking the uint id. Any exception from
                // construction is swallowed here and reported by the exception below with the
                // type's full name, including one thrown inside that constructor and a failed cast
                // for a type that is not an Instance.
                instance = (Instance)Activator.CreateInstance(type, id);
            }
            catch { }

            if(instance == null)
            {
                throw new Exception("Kan het opgegeven type niet vinden, of je hebt code in de constructor van dit voorwerp staan: " + type.FullName);
            }

            // The instance is registered before its position is set and gdf_Initialize runs, so
            // lookups by id or type made during initialization already find it. Position_previous
            // and StartPosition both start at the spawn point.
            gdf_AddInstanceToLists(instance);
            instance.Position = position;
            instance.Position_previous = position;
            instance.StartPosition = position;
            instance.gdf_Initialize();

            return instance;
        }

        /// <summary>
        /// Create a new instance in the instance list.
        /// </summary>
        /// <param name="position"></param>
        /// <param name="type"></param>
        /// <returns>The created instance.</returns>
        public Instance InstanceCreate(Vector3 position, Type type)
        {
            // Post-increment: the counter's current value becomes the id, and then the counter
            // advances.
            return InstanceCreate(Game.gdf_InstanceIdCounter++, position, type);
        }

        /// <summary>
        /// Create a new instance in the instance list.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <param name="type"></param>
        /// <returns>The created instance.</returns>
        public Instance InstanceCreate(float x, float y, float z, Type type)
        {
            return InstanceCreate(new Vector3(x, y, z), type);
        }

        #region Destroying
        /// <summary>
        /// Destroy an instance and remove all nodes that are related to that instance. (Best Practice to destroy an instance with a collider)
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="callOnDestroy"></param>
        public virtual void InstanceDestroy(Instance instance, bool callOnDestroy = true)
        {
            // The IsDestroyed guard runs OnDestroy at most once per instance, and the Contains
            // check keeps duplicates out of the removal queue. Destroying the same instance again
            // has no further effect.
            if (!instance.IsDestroyed)
            {
                instance.IsDestroyed = true;
                // With callOnDestroy false the instance is still flagged and queued; only the
                // callback is skipped.
                if (callOnDestroy)
                {
                    instance.OnDestroy();
                }
            }
            if (!gdf_instancesToRemove.Contains(instance))
            {
                gdf_instancesToRemove.Add(instance);
            }
        }

        /// <summary>
        /// Destroy instance of a type and remove all nodes that are related to that instance.
        /// </summary>
        public void InstancesDestroy(Type type, bool includeChildren = true, bool callOnDestroy = true)
        {
            // GetInstancesByType returns a copy, so queuing destructions while looping over it
            // does not disturb the loop.
            foreach (Instance instance in GetInstancesByType(type, includeChildren))
            {
                InstanceDestroy(instance, callOnDestroy);
            }
        }
        #endregion

        #endregion

        #region Instance Controls

        #region getInstances
        /// <summary>
        /// Get the instances in the game in one list.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="includeChildren"></param>
        /// <returns>Instance[]</returns>
        public Instance[] GetInstancesByType(Type type, bool includeChildren = true)
        {
            // typeof(Instance) returns every instance, whatever includeChildren says.
            if (type == typeof(Instance))
            {
                return GetInstances();
            }
            else
            {
                List<Instance> instances = new List<Instance>();
                lock (lockObject_getInstances)
                {
                    if (gdf_instancesByType.ContainsKey(type))
                    {
                        instances.AddRange(gdf_instancesByType[type]);
                    }
                    // IsSubclassOf is false for the type itself, so the exact-type list is not
                    // added twice. Keys are runtime types, so an interface passed as type matches
                    // nothing. The result lists the exact type first, then each subclass list.
                    if (includeChildren)
                    {
                        foreach (Type childtype in gdf_instancesByType.Keys)
                        {
                            if (childtype.IsSubclassOf(type))
                            {
                                instances.AddRange(gdf_instancesByType[childtype]);
                            }
                        }
                    }
                }
                // A new array is returned, so callers may create or destroy instances while
                // iterating over it.
                return instances.ToArray();
            }
        }

        /// <summary>
        /// Get the first instance by type.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="includeChildren"></param>
        /// <returns>The first found instance of type - null if no instance is found.</returns>
        public Instance GetInstanceByType(Type type, bool includeChildren = false)
        {
            // includeChildren defaults to false here, unlike the other type queries. With no
            // match, null is returned.
            Instance[] instances = GetInstancesByType(type, includeChildren);
            if (instances.Length > 0)
            {
                return instances[0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Get an instance
        /// </summary>
        public Instance GetInstance(uint id)
        {
            lock (lockObject_getInstances)
            {
                if (gdf_instancesById.ContainsKey(id))
                {
                    return gdf_instancesById[id];
                }
                return null;
            }
        }

        /// <summary>
        /// Get an instance
        /// </summary>
        public Instance GetInstance(Type type)
        {
            // Only the exact type is searched, never its subclasses. The first entry is the oldest
            // one still registered, since lists grow by appending.
            lock (lockObject_getInstances)
            {
                if (gdf_instancesByType.ContainsKey(type) && gdf_instancesByType[type].Count > 0)
                {
                    return gdf_instancesByType[type][0];
                }
            }
            return null;
        }
        #endregion

        #region existsInstances
        /// <summary>
        /// Check if an instance still exists.
        /// </summary>
        /// <returns>true = the instance with the id still exists - false = the instance with the id does not exists</returns>
        public bool InstanceExists(uint id)
        {
            // An instance destroyed this frame still counts as existing until the removal pass at
            // the start of the next gdf_Update.
            lock (lockObject_getInstances)
            {
                return gdf_instancesById.ContainsKey(id);
            }
        }

        /// <summary>
        /// Check if an instance still exists.
        /// </summary>
        /// <returns>true = the instance with the id still exists - false = the instance with the id does not exists</returns>
        public bool InstanceExists(Instance instance)
        {
            if (instance == null) return false;
            lock (lockObject_getInstances)
            {
                return gdf_instancesById.ContainsKey(instance.Id);
            }
        }

        /// <summary>
        /// Check if an instance still exists.
        /// </summary>
        /// <returns>true = the instance still exists - false = the instance does not exists</returns>
        public bool InstanceExists(Type type, bool includeChildren = true)
        {
            return GetInstancesByType(type, includeChildren).Length > 0;
        }

        #region Instancecounters
        /// <summary>
        /// Get the amount of instances of a type.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="includeChildren"></param>
        /// <returns>The number of instances found.</returns>
        public int InstanceCount (Type type, bool includeChildren = true)
        {
            // true goes through GetInstancesByType, so typeof(Instance) counts every instance;
            // false counts only the exact type.
            if (includeChildren)
            {
                return GetInstancesByType(type).Length;
            }
            else
            {
                lock (lockObject_getInstances)
                {
                    if (gdf_instancesByType.ContainsKey(type))
                    {
                        return gdf_instancesByType[type].Count;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Get the amount of instances.
        /// </summary>
        /// <returns>The number of instances found.</returns>
        public int InstanceCount()
        {
            lock (lockObject_getInstances)
            {
                return gdf_instancesById.Count;
            }
        }
        #endregion
        #endregion

        #region instancefunctions

        /// <summary>
        /// Get all Instances in lists
        /// </summary>
        /// <returns></returns>
        public Instance[] GetInstances()
        {
            lock (lockObject_getInstances)
            {
                return gdf_instancesById.Values.ToArray();
            }
        }

        /// <summary>
        /// Get the nearest instance of an object.
        /// </summary>
        /// <param name="position"></param>
        /// <param name="type"></param>
        /// <param name="exclude"></param>
        /// <param name="includeChildren"></param>
        /// <returns>The nearest instance of the Object.</returns>
        public Instance InstanceNearest(Vector3 position, Type type, Instance exclude = null, bool includeChildren = true)
        {
            // Ties keep the instance found first, since only a strictly shorter distance replaces
            // it. With no candidate other than exclude, null is returned.
            float shortest = float.MaxValue;
            Instance nearest = null;
            foreach (Instance instance in GetInstancesByType(type, includeChildren))
            {
                if (instance == exclude) continue;

                float distance = Methods._3D_DistanceBetweenPoints(position, instance.Position);
                if (distance < shortest)
                {
                    shortest = distance;
                    nearest = instance;
                }
            }
            return nearest;
        }

        /// <summary>
        /// Get the furthest instance away of an object.
        /// </summary>
        /// <param name="position"></param>
        /// <param name="type"></param>
        /// <param name="exclude"></param>
        /// <param name="includeChildren"></param>
        /// <returns>The furthest instance of an object.</returns>
        public Instance InstanceFurthest(Vector3 position, Type type, Instance exclude = null, bool includeChildren = true)
        {
            // float.MinValue is the most negative float, so the first candidate always replaces
            // it. Null comes back only when there is no candidate. Ties keep the instance found
            // first.
            float longest = float.MinValue;
            Instance furthest = null;
            foreach (Instance instance in GetInstancesByType(type, includeChildren))
            {
                if (instance == exclude) continue;
                
                float distance = Methods._3D_DistanceBetweenPoints(position, instance.Position);
                if (distance > longest)
                {
                    longest = distance;
                    furthest = instance;
                }
            }
            return furthest;
        }
        #endregion

        #endregion

        #region Collision Controls

        #region Collision Checks (instance to instance)
        /// <summary>
        /// A list of all the instances thats colliding with the given instance.
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="type"></param>
        /// <param name="exclude"></param>
        /// <param name="includeChildren"></param>
        /// <returns>Array with Instances. Empty if no collisions are found.</returns>
        public Instance[] DetectCollisions(Instance instance, Type type, Type exclude = null, bool includeChildren = true)
        {
            // An instance with NoShape collides with nothing, and an empty array is returned
            // rather than null.
            if (instance.Collider.Shape == Enums.Shapes.NoShape) return new Instance[] { };
            List<Instance> collisions = new List<Instance>();
            foreach (Instance other in GetInstancesByType(type, includeChildren))
            {
                // Compared by Id, so the instance never collides with itself.
                if (other.Id == instance.Id) continue;

                if (exclude != null)
                {
                    // exclude drops that type, and also its subclasses when includeChildren is
                    // set.
                    if (other.GetType() == exclude || (includeChildren && other.GetType().IsSubclassOf(exclude))) continue;
                }

                if (other.Collider.Shape == Enums.Shapes.NoShape) continue;

                if (Methods.DetectIntersection(instance, other))
                {
                    collisions.Add(other);
                }
            }
            return collisions.ToArray();
        }

        /// <summary>
        /// Check for a single collision.
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="other"></param>
        /// <returns>True when a collision was found. - False when not.</returns>
        public bool DetectCollision(Instance instance, Instance other)
        {
            if (other.Id == instance.Id) return false;
            if (instance.Collider.Shape == Enums.Shapes.NoShape) return false;
            if (other.Collider.Shape == Enums.Shapes.NoShape) return false;
            if (Methods.DetectIntersection(instance, other))
            {
                return true;
            }
            return false;
        }
        #endregion

        #region Place Meeting
        /// <summary>
        /// Check if the instance is colliding with an AABB colliding area (START -> First | END -> Second)
        /// </summary>
        public Instance[] InstancesAtPlace(Vector3 rectangle_point1, Vector3 ractangle_point2, Type type, List<Instance> exceptions = null, bool includeChildren = true)
        {
            List<Instance> instances = new List<Instance>();
            foreach(Instance instance in GetInstancesByType(type, includeChildren))
            {
                // Instances with NoShape are never reported, whatever the area.
                if (instance.Collider.Shape == Enums.Shapes.NoShape) continue;
                if (exceptions != null)
                {
                    if (exceptions.Contains(instance))
                    {
                        continue;
                    }
                }
                if (Methods.AABBintersectsInstance(rectangle_point1, ractangle_point2, instance))
                {
                    instances.Add(instance);
                }
            }
            return instances.ToArray();
        }

        /// <summary>
        /// Check for a single collision
        /// </summary>
        /// <param name="rectangle_point1"></param>
        /// <param name="ractangle_point2"></param>
        /// <param name="instance"></param>
        /// <returns>True when collided - False when not.</returns>
        public bool InstanceAtPlace(Vector3 rectangle_point1, Vector3 ractangle_point2, Instance instance)
        {
            if (instance.Collider.Shape == Enums.Shapes.NoShape) return false;
            if (Methods.AABBintersectsInstance(rectangle_point1, ractangle_point2, instance))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Check if the instance is colliding with a Sphere colliding area
        /// </summary>
        public Instance[] InstancesAtPlace(Vector3 sphere_position, float radius, Type type, List<Instance> exceptions = null, bool includeChildren = true)
        {
            List<Instance> instances = new List<Instance>();
            foreach (Instance instance in GetInstancesByType(type, includeChildren))
            {
                if (instance.Collider.Shape == Enums.Shapes.NoShape) continue;
                if (exceptions != null)
                {
                    if (exceptions.Contains(instance))
                    {
                        continue;
                    }
                }
                if (Methods.SphereIntersectsInstance(sphere_position, radius, instance))
                {
                    instances.Add(instance);
                }
            }
            return instances.ToArray();
        }

        /// <summary>
        /// Check for a single collision
        /// </summary>
        /// <param name="sphere_position"></param>
        /// <param name="radius"></param>
        /// <param name="instance"></param>
        /// <param name="includeChildren"></param>
        /// <returns>True when collided - False when not.</returns>
        public bool InstanceAtPlace(Vector3 sphere_position, float radius, Instance instance, bool includeChildren = true)
        {
            if (instance.Collider.Shape == Enums.Shapes.NoShape) return false;
            if (Methods.SphereIntersectsInstance(sphere_position, radius, instance))
            {
                return true;
            }
            return false;
        }
        #endregion

        #region Raycast Detection
        /// <summary>
        /// Check for a raycast collision. position for the start of your ray and the direction for where the direction you want to go.
        /// </summary>
        /// <param name="position"></param>
        /// <param name="direction"></param>
        /// <param name="type"></param>
        /// <param name="exclude"></param>
        /// <param name="maxDistance"></param>
        /// <param name="includeChildren"></param>
        /// <returns>A Dictionary with every instance it hit and the rayhit position.</returns>
        public Dictionary<Instance, Vector3> DetectRaycastIntersections(Vector3 position, Vector3 direction, Type type, Instance exclude = null, float maxDistance = 10000f, bool includeChildren = true)
        {
            // Hits are grouped by the distance from the ray origin to each hit point. SortedList
            // keeps the groups in ascending order. Instances at exactly equal distance share one
            // group, in the order found.
            SortedList<float, List<KeyValuePair<Instance, Vector3>>> collisions = new SortedList<float, List<KeyValuePair<Instance, Vector3>>>();
            foreach (Instance instance in GetInstancesByType(type, includeChildren))
            {
                if (instance == exclude) continue;
                if(Methods.RaycastIntersectsInstance(position, direction, maxDistance, instance, out Vector3 intersection))
                {
                    float distance = Methods._3D_DistanceBetweenPoints(position, intersection);
                    if (!collisions.ContainsKey(distance))
                    {
                        collisions[distance] = new List<KeyValuePair<Instance, Vector3>>();
                    }
                    collisions[distance].Add(new KeyValuePair<Instance, Vector3>(instance, intersection));
                }
            }
            // Entries are added group by group in ascending distance.
            // DetectNearestRaycastIntersection takes the first entry as the nearest, the instance
            // with the closest hit point.
            Dictionary<Instance, Vector3> rayInstances = new Dictionary<Instance, Vector3>();
            foreach(List<KeyValuePair<Instance, Vector3>> instances in collisions.Values)
            {
                foreach(KeyValuePair<Instance, Vector3> kv in instances)
                {
                    rayInstances.Add(kv.Key, kv.Value);
                }
            }
            return rayInstances;
        }

        /// <summary>
        /// Check for the nearest raycast collision.
        /// </summary>
        /// <param name="position"></param>
        /// <param name="direction"></param>
        /// <param name="type"></param>
        /// <param name="exclude"></param>
        /// <param name="maxDistance"></param>
        /// <param name="includeChildren"></param>
        /// <returns>An Instance</returns>
        public Instance DetectNearestRaycastIntersection(Vector3 position, Vector3 direction, Type type, Instance exclude = null, float maxDistance = 10000f, bool includeChildren = true)
        {
            return DetectNearestRaycastIntersection(position, direction, type, out Vector3 intersection, exclude, maxDistance, includeChildren);
        }

        /// <summary>
        /// Check for the nearest raycast collision, and give the raycast position as an output.
        /// </summary>
        /// <param name="position"></param>
        /// <param name="direction"></param>
        /// <param name="type"></param>
        /// <param name="intersection"></param>
        /// <param name="exclude"></param>
        /// <param name="maxDistance"></param>
        /// <param name="includeChildren"></param>
        /// <returns>An Instance</returns>
        public Instance DetectNearestRaycastIntersection(Vector3 position, Vector3 direction, Type type, out Vector3 intersection, Instance exclude = null, float maxDistance = 10000f, bool includeChildren = true)
        {
            Dictionary<Instance, Vector3> instances = DetectRaycastIntersections(position, direction, type, exclude, maxDistance, includeChildren);
            if (instances.Count > 0)
            {
                // When nothing is hit, null is returned and intersection is Vector3.Zero, so check
                // the returned instance before using intersection.
                intersection = instances.ElementAt(0).Value;
                return instances.ElementAt(0).Key;
            }
            else
            {
                intersection = Vector3.Zero;
                return null;
            }
        }

        /// <summary>
        /// Simple 2DtoRay3D raycast collision check. Use for mouse input. Positions are relative to your camera. (camera.Position as start)
        /// </summary>
        /// <param name="type"></param>
        /// <param name="maxDistance"></param>
        /// <param name="includeChildren"></param>
        /// <returns>A Dictionary with every instance it hit and the rayhit position.</returns>
        public Dictionary<Instance, Vector3> DetectRaycastIntersections_cursorToWorld(Type type, float maxDistance = 10000f, bool includeChildren = true)
        {
            // Cursor X over UIWidth gives 0..1 across. Y over UIWidth times the aspect ratio is Y
            // over UIHeight, 0..1 down. With UIWidth 32 at 16:9, a cursor at (16, 9) maps to (0.5,
            // 0.5). The ray starts at the camera position and passes through that point.
            float cursorX = Cursor.X / UIWidth;
            float cursorY = Cursor.Y / UIWidth;
            Vector3 cursorPosition = Game.gdf_Window.gdf_PerspectiveCamera.ScreenToWorldPoint(new Vector3(cursorX, cursorY * Game.AspectRatio, 0f));
            Vector3 direction = Methods._3D_DirectionBetweenPoints(Camera.Position, cursorPosition);
            return DetectRaycastIntersections(Camera.Position, direction, type, null, maxDistance, includeChildren);
        }

        /// <summary>
        /// Nearest raycast collision with the mouse. Positions are relative to your camera. (camera.Position as start)
        /// </summary>
        /// <param name="type"></param>
        /// <param name="intersection"></param>
        /// <param name="maxDistance"></param>
        /// <param name="includeChildren"></param>
        /// <returns>An Instance</returns>
        public Instance DetectNearestRaycastIntersection_cursorToWorld(Type type, out Vector3 intersection, float maxDistance = 10000f, bool includeChildren = true)
        {
            // Same cursor-to-ray mapping as DetectRaycastIntersections_cursorToWorld.
            float cursorX = Cursor.X / UIWidth;
            float cursorY = Cursor.Y / UIWidth;
            Vector3 cursorPosition = Game.gdf_Window.gdf_PerspectiveCamera.ScreenToWorldPoint(new Vector3(cursorX, cursorY * Game.AspectRatio, 0f));
            Vector3 direction = Methods._3D_DirectionBetweenPoints(Camera.Position, cursorPosition);
            return DetectNearestRaycastIntersection(Camera.Position, direction, type, out intersection, null, maxDistance, includeChildren);
        }

        /// <summary>
        /// Nearest raycast collision with the mouse. Positions are relative to your camera. (camera.Position as start)
        /// </summary>
        /// <param name="type"></param>
        /// <param name="maxDistance"></param>
        /// <param name="includeChildren"></param>
        /// <returns>An Instance</returns>
        public Instance DetectNearestRaycastIntersection_cursorToWorld(Type type, float maxDistance = 10000f, bool includeChildren = true)
        {
            // Same cursor-to-ray mapping as DetectRaycastIntersections_cursorToWorld; the hit
            // position is discarded.
            float cursorX = Cursor.X / UIWidth;
            float cursorY = Cursor.Y / UIWidth;
            Vector3 cursorPosition = Game.gdf_Window.gdf_PerspectiveCamera.ScreenToWorldPoint(new Vector3(cursorX, cursorY * Game.AspectRatio, 0f));
            Vector3 direction = Methods._3D_DirectionBetweenPoints(Camera.Position, cursorPosition);
            return DetectNearestRaycastIntersection(Camera.Position, direction, type, out Vector3 intersection, null, maxDistance, includeChildren);
        }
        #endregion
        #endregion

        #region Controls

        /// <summary>
        /// Get the 2D position of a 3D position. (Returns a 2D transformed position from the 3D input form the camera matrices.)
        /// </summary>
        /// <param name="worldPosition"></param>
        /// <returns></returns>
        public Vector2 GetWorldTo2Dposition(Vector3 worldPosition)
        {
            // The screen point is scaled by UIWidth and UIHeight into the units used by elements
            // and the cursor, the inverse of the cursor mapping. A point of (0.5, 0.5) becomes
            // (16, 9) with UIWidth 32 at 16:9.
            Vector2 position = Game.gdf_Window.gdf_PerspectiveCamera.WorldToScreenPoint(worldPosition);
            position.X *= UIWidth;
            position.Y *= UIHeight;
            return position;
        }


        /// <summary>
        /// Remove the nodes from the gdf_grid. You should only see your baground like this. Use this if you're overdrawing the other nodes
        /// or want to use your own.
        /// </summary>
        public void RemoveGrid()
        {
            // grid is null afterwards, which gdf_Update checks before resizing the grid.
            grid.Destroy(true);
            grid = null;
        }

        /// <summary>
        /// Returns true when key is down.
        /// </summary>
        public bool GetKey(Key key)
        {
            return Game.Input.GetKey(key);
        }

        /// <summary>
        /// Returns true when key was pressed (only for one gdf_Update cycle).
        /// </summary>
        public bool GetKeyPress(Key key)
        {
            return Game.Input.GetKeyPress(key);
        }

        /// <summary>
        /// Restart the room.
        /// </summary>
        public void Restart()
        {
            Game.RoomRestart();
        }

        #endregion

        #region Scene

        public Dictionary<Color, List<Instance>> CreateInstancesFromImage(Dictionary<Color, Type> instancesToCreate, string filename, out IntVector2 size, int pixelMultiplier = 1, bool platformer = false)
        {
            // Throws before anything is created when the file is missing under Data/Images/maps/.
            Methods.ThrowExceptionWhenFileNotExists("Data/Images/maps/" + filename);

            Dictionary<Color, List<Instance>> createdInstances = new Dictionary<Color, List<Instance>>();

            using Bitmap image = new Bitmap("Data/Images/maps/" + filename);
            // size covers the whole image times pixelMultiplier, whether or not any pixel matched.
            size = new IntVector2(image.Width * pixelMultiplier, image.Height * pixelMultiplier);

            for (int x = 0; x < image.Width; x++)
            {
                for (int y = 0; y < image.Height; y++)
                {
                    System.Drawing.Color systemColor = image.GetPixel(x, y);
                    // The key is built from the pixel's bytes divided by 255, alpha included, so a
                    // map colour matches only a key with those same four values. Pixel (255, 0, 0,
                    // 255) gives Color(1, 0, 0, 1).
                    Color colorKey = new Urho.Color((float)systemColor.R / 255, (float)systemColor.G / 255, (float)systemColor.B / 255, (float)systemColor.A / 255);
                    if (instancesToCreate.ContainsKey(colorKey))
                    {
                        // Pixels are centred on the origin, with the image's top row at +Z. For a
                        // 10x8 image with pixelMultiplier 2, pixel (0, 0) lands at (-10, 0, 8) and
                        // pixel (9, 7) at (8, 0, -6). Width / 2 and Height / 2 are integer
                        // divisions.
                        Vector3 position = new Vector3(pixelMultiplier * (x - (image.Width / 2)), 0, pixelMultiplier * ((image.Height / 2) - y));
                        if(platformer)
                        {
                            // Platformer maps swap Y and Z, so the image stands in the X/Y plane
                            // at Z 0 with its top row highest.
                            position = new Vector3(position.X, position.Z, position.Y);
                        }
                        // Columns are scanned left to right and each column top to bottom, which
                        // is the order instances appear in each list.
                        Instance instance = InstanceCreate(position, instancesToCreate[colorKey]);
                        if (!createdInstances.ContainsKey(colorKey)) createdInstances.Add(colorKey, new List<Instance>());
                        createdInstances[colorKey].Add(instance);
                    }
                }
            }
            return createdInstances;
        }

        public Dictionary<Color, List<Instance>> CreateInstancesFromImage(Dictionary<Color, Type> instancesToCreate, string filename, int pixelMultiplier = 1, bool platformer = false)
        {
            return CreateInstancesFromImage(instancesToCreate, filename, out IntVector2 size, pixelMultiplier, platformer);
        }
        #endregion

        #region 2D GUI

        /// <summary>
        /// Create a new image element on the screen
        /// </summary>
        public Image2d Image2dCreate(string name, string filename, float x, float y, float width, float height, Enums.Depth depth = Enums.Depth._7_Center)
        {
            Image2d image = new Image2d(name, filename, (uint)depth);
            image.X = x;
            image.Y = y;
            image.Size.X = width;
            image.Size.Y = height;

            // Names must be unique among the room's elements; Dictionary.Add throws
            // ArgumentException on a duplicate. The same holds for every create method below.
            gdf_elements2D.Add(name, image);
            return image;
        }

        /// <summary>
        /// Create a new text element on the screen
        /// </summary>
        public Text2d Text2dCreate(string name, string text, float x, float y, float fontsize = 20f, bool alignCenter = false, Enums.Depth depth = Enums.Depth._7_Center)
        {
            Text2d textElement = new Text2d(name, text, (uint)depth);
            textElement.X = x;
            textElement.Y = y;
            textElement.SetFont(fontsize);
            if (alignCenter)
            {
                textElement.SetHorizontalAlignmentCenter();
            }
            textElement.gdf_Update();

            gdf_elements2D.Add(name, textElement);
            return textElement;
        }

        /// <summary>
        /// Create a new button element on the screen
        /// </summary>
        public Button2d Button2dCreate(string name, string filename, float x, float y, float width, float height, Enums.Depth depth = Enums.Depth._7_Center)
        {
            Button2d button = new Button2d(name, filename, (uint)depth);
            button.X = x;
            button.Y = y;
            button.Size = new Vector2(width, height);

            gdf_elements2D.Add(name, button);
            return button;
        }

        /// <summary>
        /// Create a new button element on the screen
        /// </summary>
        public Button2d Button2dCreate(string name, string filename, float x, float y, float width, float height, Color color, string text, Color textColor, float fontSize, float textYoffset = 0f, Enums.Depth depth = Enums.Depth._7_Center)
        {
            Button2d button = new Button2d(name, filename, (uint)depth);
            button.X = x;
            button.Y = y;
            button.Size = new Vector2(width, height);

            button.SetColor(color);

            button.GetText2d().SetText(text);
            button.GetText2d().SetColor(textColor);
            button.GetText2d().SetFont(fontSize);
            button.GetText2d().Offset.Y = textYoffset;

            gdf_elements2D.Add(name, button);
            return button;
        }

        public Slider2d Slider2dCreate(string name, string filenameBackground, string filenameSlider, float x, float y, float width, float height, Enums.Depth depth = Enums.Depth._7_Center)
        {
            Slider2d slider = new Slider2d(name, filenameBackground, filenameSlider, (uint)depth);
            slider.X = x;
            slider.Y = y;
            slider.Size = new Vector2(width, height);
            slider.gdf_Update();

            gdf_elements2D.Add(name, slider);
            return slider;
        }

        /// <summary>
        /// Create a new rectangle element on the screen
        /// </summary>
        public Rectangle2d Rectangle2dCreate(string name, float x, float y, float width, float height, Enums.Depth depth = Enums.Depth._7_Center)
        {
            Rectangle2d rectangle = new Rectangle2d(name, (uint)depth);
            rectangle.X = x;
            rectangle.Y = y;
            rectangle.Size = new Vector2(width, height);
            rectangle.gdf_Update();

            gdf_elements2D.Add(name, rectangle);
            return rectangle;
        }

        /// <summary>
        /// Create a new text input element on the screen
        /// </summary>
        /// <returns></returns>
        public TextInput2d TextInput2dCreate(string name, float x, float y, float width, float height, Enums.Depth depth = Enums.Depth._7_Center)
        {
            TextInput2d textInput = new TextInput2d(name, (uint)depth);
            textInput.X = x;
            textInput.Y = y;
            textInput.Size = new Vector2(width, height);
            textInput.gdf_Update();
            gdf_elements2D.Add(name, textInput);
            return textInput;
        }

        public Progressbar2d Progressbar2dCreate(string name, float x, float y, float width, float height, Enums.Depth depth = Enums.Depth._7_Center)
        {
            Progressbar2d progressbar = new Progressbar2d(name, (uint)depth);
            progressbar.X = x;
            progressbar.Y = y;
            progressbar.Size = new Vector2(width, height);
            progressbar.gdf_Update();
            gdf_elements2D.Add(name, progressbar);
            return progressbar;
        }

        /// <summary>
        /// Destroy an element on the screen
        /// </summary>
        public void Element2dDestroy(string name)
        {
            // An unknown name is ignored. The element is destroyed before its entry is removed.
            if (gdf_elements2D.ContainsKey(name))
            {
                gdf_elements2D[name].Destroy();
                gdf_elements2D.Remove(name);
            }
        }

        /// <summary>
        /// Get all elements that are created on the screen
        /// </summary>
        public gdf_Element2d[] GetElements2d()
        {
            return gdf_elements2D.Values.ToArray();
        }

        /// <summary>
        /// Get a created Image2d
        /// </summary>
        public Image2d GetImage2d(string name)
        {
            // A missing name gives null, but a name that belongs to another kind of element makes
            // the cast throw InvalidCastException. The same holds for the other Get...2d methods
            // below.
            if (gdf_elements2D.ContainsKey(name))
            {
                return (Image2d)gdf_elements2D[name];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Get a created Text2d
        /// </summary>
        /// <returns></returns>
        public Text2d GetText2d(string name)
        {
            if (gdf_elements2D.ContainsKey(name))
            {
                return (Text2d)gdf_elements2D[name];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Get a created Button2d
        /// </summary>
        public Button2d GetButton2d(string name)
        {
            if (gdf_elements2D.ContainsKey(name))
            {
                return (Button2d)gdf_elements2D[name];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Get a created Slider2d
        /// </summary>
        public Slider2d GetSlider2d(string name)
        {
            if (gdf_elements2D.ContainsKey(name))
            {
                return (Slider2d)gdf_elements2D[name];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Get a created Rectangle2d
        /// </summary>
        /// <returns></returns>
        public Rectangle2d GetRectangle2d(string name)
        {
            if (gdf_elements2D.ContainsKey(name))
            {
                return (Rectangle2d)gdf_elements2D[name];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Get a created TextInput2d
        /// </summary>
        public TextInput2d GetTextInput2d(string name)
        {
            if (gdf_elements2D.ContainsKey(name))
            {
                return (TextInput2d)gdf_elements2D[name];
            }
            else
            {
                return null;
            }
        }
        public Progressbar2d GetProgressbar2d(string name)
        {
            if (gdf_elements2D.ContainsKey(name))
            {
                return (Progressbar2d)gdf_elements2D[name];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Check if a created Element2d exists
        /// </summary>
        public bool Element2dExists(string name)
        {
            return gdf_elements2D.ContainsKey(name);
        }

        #endregion
    }
}
