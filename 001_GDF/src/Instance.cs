/*
 * Abstract base for game objects, keeping position, speed and facing angles and mirroring them
 * onto three scene nodes under the window's root node. The constructor creates those nodes, so Run
 * must already have made the window. gdf_Initialize builds the collider, model and light
 * components and calls Start; those components stay null until then. Each frame, gdf_InstanceStep
 * applies gravity and speed and then calls Step, and gdf_InstanceEndStep calls EndStep, applies
 * friction, records previous values and wraps angles. The 2D helpers work in the X–Z plane with
 * directions in degrees, where 0 points along +Z and 90 along +X. Collision and raycast queries go
 * through Game.CurrentRoom, and probe helpers move Position temporarily and then restore it.
 */
using System;
using System.Collections.Generic;
using Urho;
using GDF.gdf_Instance;

namespace GDF
{
    public abstract class Instance
    {
        /// <summary>
        /// Horizontal speeds below this count as standing still; direction is then taken from the
        /// cached _2D_currentDirection, because no direction can be derived from a zero vector.
        /// </summary>
        private const float LIMITER = 0.00001F;
        private const float UNDEFINED = float.MinValue;
        public Vector3 FacingDirection = Vector3.Zero;
        public Vector3 FacingDirection_previous = Vector3.Zero;
        public Vector3 Speed = Vector3.Zero;
        public Vector3 Position = Vector3.Zero;
        public Vector3 Position_previous = Vector3.Zero;
        private float _2D_currentDirection;
        public float _2D_Direction_previous;
        public Vector3 StartPosition;
        public Vector3 FacingDirectionSpeed = Vector3.Zero;
        public float _2D_DirectionSpeed;
        public bool IsDestroyed;

        /// <summary>
        /// The components of Position.
        /// </summary>
        public float X { get { return Position.X; } set { Position.X = value; } }
        public float Y { get { return Position.Y; } set { Position.Y = value; } }
        public float Z { get { return Position.Z; } set { Position.Z = value; } }


        /// <summary>
        /// The getter derives the direction from Speed while moving and caches it, so reading it
        /// also refreshes the cache. The setter first normalizes into [0, 360): -30 becomes 330 and
        /// 725 becomes 5. It then rebuilds Speed.X and Speed.Z at the current horizontal speed.
        /// </summary>
        public float _2D_Direction
        {
            get
            {
                float direction = 0;
                if (_2D_SpeedInDirection > LIMITER)
                {
                    direction = Methods._2D_DirectionBetweenPoints(Position, Position + Speed);
                    _2D_currentDirection = direction;
                }
                else
                {
                    direction = _2D_currentDirection;
                }
                return direction;
            }
            set
            {
                value = value % 360;
                while (value < 0) value += 360;
                _2D_MotionSet(value, _2D_SpeedInDirection);
            }
        }
        /// <summary>
        /// Length of the X–Z part of Speed; Speed.Y is ignored. When setting it while nearly
        /// stopped, the cached direction is used: at rest with a cached 90, setting 2 gives Speed.X
        /// 2 and Speed.Z about 0.
        /// </summary>
        public float _2D_SpeedInDirection
        {
            get { return (float)Math.Abs(Math.Sqrt(Speed.X * Speed.X + Speed.Z * Speed.Z)); }
            set
            {
                if (_2D_SpeedInDirection < LIMITER)
                {
                    _2D_MotionSet(_2D_currentDirection, value);
                }
                else
                {
                    _2D_MotionSet(_2D_Direction, value);
                }
            }
        }
        /// <summary>
        /// Projects the horizontal speed onto the yaw FacingDirection.Y by multiplying it by the
        /// cosine of the angle that Methods.DeltaAngle returns. For a delta of 60, speed 4 gives 2;
        /// for 90 it gives 0; above 90 the result turns negative.
        /// </summary>
        public float _2D_SpeedInFacingDirection
        {
            get
            {
                float direction = 0f;
                if (_2D_SpeedInDirection < LIMITER)
                {
                    direction = _2D_currentDirection;
                }
                else
                {
                    direction = _2D_Direction;
                }
                float delta = Methods.DeltaAngle(direction, FacingDirection.Y);
                return (float)(_2D_SpeedInDirection * Math.Cos(MathHelper.DegreesToRadians(delta)));
            }
        }
        public uint FrameCount { get { return frameCount; } }
        public gdf_InstanceCollider Collider { get { return collider; } }
        public gdf_InstanceModel Model { get { return model; } }
        public gdf_InstanceLight Light { get { return light; } }
        public uint Id { get { return id; } }
        /// <summary>
        /// The getter reads only the mesh node, while the setter switches all three nodes together.
        /// </summary>
        public bool gdf_Enabled
        {
            get
            {
                return gdf_Node_Mesh.Enabled;
            }
            set
            {
                gdf_Node_Mesh.Enabled = value;
                gdf_Node_Collider.Enabled = value;
                gdf_Node_Light.Enabled = value;
            }
        }
        /// <summary>
        /// True only when the collider box lies entirely past one edge of a room centred on the
        /// origin; Y is not checked. With room Size.X 20 and collider Size.X 2, X 11.5 gives 10.5
        /// &gt; 10, so it is outside, while X 10.5 still overlaps the room.
        /// </summary>
        public bool _2D_OutsideRoom
        {
            get
            {
                if (Position.X + Collider.Size.X / 2 < -Game.CurrentRoom.Size.X / 2) return true;
                if (Position.Z + Collider.Size.Z / 2 < -Game.CurrentRoom.Size.Z / 2) return true;
                if (Position.X - Collider.Size.X / 2 > Game.CurrentRoom.Size.X / 2) return true;
                if (Position.Z - Collider.Size.Z / 2 > Game.CurrentRoom.Size.Z / 2) return true;
                return false;
            }
        }
        /// <summary>
        /// Friction is clamped to [0, 1] in gdf_InstanceEndStep, and each frame the speeds are
        /// multiplied by 1 - Friction: at 0.1, a speed of 10 becomes 9 and then 8.1. Gravity is
        /// subtracted from Speed.Y once per step.
        /// </summary>
        public float Friction = 0;
        public float Gravity = 0;
        gdf_InstanceCollider collider;
        gdf_InstanceModel model;
        gdf_InstanceLight light;
        uint id;
        uint frameCount = 0;
        public Node gdf_Node_Mesh;
        public Node gdf_Node_Collider;
        public Node gdf_Node_Light;

        /// <summary>
        /// The three nodes are separate children of the root node rather than children of each
        /// other, so each one has to be positioned on its own.
        /// </summary>
        public Instance(uint id)
        {
            this.id = id;

            gdf_Node_Mesh = Game.gdf_Window.gdf_RootNode.CreateChild(Id.ToString(), CreateMode.Local, 0, false);
            gdf_Node_Collider = Game.gdf_Window.gdf_RootNode.CreateChild("collider" + Id, CreateMode.Local, 0, false);
            gdf_Node_Light = Game.gdf_Window.gdf_RootNode.CreateChild("light" + Id, CreateMode.Local, 0, false);
        }

        /// <summary>
        /// The components are created before Start so that Start can use Model, Collider and Light.
        /// The default box is set before Start runs. Each component's gdf_Update comes after Start,
        /// so it sees whatever Start changed.
        /// </summary>
        public void gdf_Initialize()
        {
            collider = new gdf_InstanceCollider(this);
            model = new gdf_InstanceModel(this);
            light = new gdf_InstanceLight(this);

            gdf_Node_Mesh.Position = Position;
            gdf_Node_Collider.Position = Position;
            gdf_Node_Light.Position = Position;

            model.SetBox();

            Start();
            collider.gdf_Update();
            model.gdf_Update();
            light.gdf_Update();
        }

        /// <summary>
        /// Speed is applied in full 3D after gravity. The direction change goes through the
        /// _2D_Direction setter, which rotates Speed.X and Speed.Z at an unchanged magnitude. The
        /// last line re-reads the direction so the cache reflects whatever Speed the Step left
        /// behind.
        /// </summary>
        public void gdf_InstanceStep()
        {
            Speed.Y -= Gravity;
            Position += Speed;
            _2D_Direction += _2D_DirectionSpeed;
            FacingDirection = FacingDirection + FacingDirectionSpeed;
            Step();
            _2D_currentDirection = _2D_Direction;
        }

        /// <summary>
        /// Friction above 1 is clamped to 1, which stops all motion. The previous values are
        /// recorded before FacingDirection is wrapped, so FacingDirection_previous may hold 365
        /// while FacingDirection becomes 5.
        /// </summary>
        public void gdf_InstanceEndStep()
        {
            EndStep();
            if (Friction > 1) Friction = 1;
            if (Friction < 0) Friction = 0;
            Speed = Urho.Vector3.Multiply(Speed, Math.Max(0, 1 - Friction));
            _2D_DirectionSpeed *= Math.Max(0, 1 - Friction);
            FacingDirectionSpeed = Urho.Vector3.Multiply(FacingDirectionSpeed, Math.Max(0, 1 - Friction));
            Position_previous = Position;
            _2D_Direction_previous = _2D_Direction;
            FacingDirection_previous = FacingDirection;
            FacingDirection.X = FacingDirection.X % 360;
            FacingDirection.Y = FacingDirection.Y % 360;
            FacingDirection.Z = FacingDirection.Z % 360;
            while (FacingDirection.X < 0) FacingDirection.X += 360;
            while (FacingDirection.Y < 0) FacingDirection.Y += 360;
            while (FacingDirection.Z < 0) FacingDirection.Z += 360;

            frameCount++;
        }

        public void Update()
        {
            model.gdf_Update();
            collider.gdf_Update();
            light.gdf_Update();
        }

        protected abstract void Start();
        protected abstract void Step();
        protected virtual void EndStep() { }
        public virtual void OnDestroy() { }

        /// <summary>
        /// Removal is handled by the room; the room teardown passes false here so that OnDestroy is
        /// skipped.
        /// </summary>
        public void Destroy(bool callOnDestroy = true) { Game.CurrentRoom.InstanceDestroy(this, callOnDestroy); }

        /// <summary>
        /// Replaces only the horizontal speed and leaves Speed.Y alone. Direction 90 with speed 5
        /// gives Speed.X 5 and Speed.Z about 0. The cached direction is stored without being
        /// normalized.
        /// </summary>
        public void _2D_MotionSet(float direction, float speed)
        {
            Speed.X = (float)Math.Sin(((direction) * Math.PI) / 180) * speed;
            Speed.Z = (float)Math.Cos(((direction) * Math.PI) / 180) * speed;
            _2D_currentDirection = direction;
        }
        /// <summary>
        /// Adds a horizontal vector to the existing speed and leaves the cached direction as it is.
        /// </summary>
        public void _2D_MotionAdd(float direction, float speed)
        {
            direction = direction % 360;
            while (direction < 0) direction += 360;
            Speed.X += (float)Math.Sin(((direction) * Math.PI) / 180) * speed;
            Speed.Z += (float)Math.Cos(((direction) * Math.PI) / 180) * speed;
        }
        public void _2D_PositionAdd(float direction, float length)
        {
            Position = Methods._2D_PositionAdd(Position, direction, length);
        }
        /// <summary>
        /// Tries the move at offsets of 0, then plus and minus multiples of 90/accuracy degrees, up
        /// to but not including 90. It keeps the first attempt that collides with nothing of the
        /// given type. With accuracy 10 the offsets are 0, 9, …, 81. With friction on, the distance
        /// shrinks by cos(offset). If every attempt collides, Position is restored and the instance
        /// does not move.
        /// </summary>
        public void _2D_PositionAddAvoidCollision(Type type, float _2d_direction, float length, bool friction = true, float accuracy = 10, bool includeChildren = true)
        {
            for (float i = 0; i < 90; i += 90 / accuracy)
            {
                Vector3 positionBackup = Position;
                float tempLength = length;
                if (friction)
                {
                    tempLength = length * (float)Math.Cos(MathHelper.DegreesToRadians(i));
                }
                _2D_PositionAdd(_2d_direction + i, tempLength);
                if (!DetectCollision(type, null, includeChildren))
                {
                    break;
                }
                Position = positionBackup;
                _2D_PositionAdd(_2d_direction - i, tempLength);
                if (!DetectCollision(type, null, includeChildren))
                {
                    break;
                }
                Position = positionBackup;
            }
        }
        /// <summary>
        /// The same search as above, but checking against one specific instance instead of a type.
        /// </summary>
        public void _2D_PositionAddAvoidCollision(Instance instance, float _2d_direction, float length, bool friction = true, float accuracy = 10)
        {
            for (float i = 0; i < 90; i += 90 / accuracy)
            {
                Vector3 positionBackup = Position;
                float tempLength = length;
                if (friction)
                {
                    tempLength = length * (float)Math.Cos(MathHelper.DegreesToRadians(i));
                }
                _2D_PositionAdd(_2d_direction + i, tempLength);
                if (!DetectCollision(instance))
                {
                    break;
                }
                Position = positionBackup;
                _2D_PositionAdd(_2d_direction - i, tempLength);
                if (!DetectCollision(instance))
                {
                    break;
                }
                Position = positionBackup;
            }
        }

        public bool GetKey(Key key) { return Game.Input.GetKey(key); }
        public bool GetKeyPress(Key key) { return Game.Input.GetKeyPress(key); }
        /// <summary>
        /// Strict subclass test, so an instance's own type gives false. IsParentOf is true when the
        /// given type derives from this instance's type.
        /// </summary>
        public bool IsChildOf(Type type) { return GetType().IsSubclassOf(type); }
        public bool IsParentOf(Type type) { return type.IsSubclassOf(GetType()); }
        public Instance[] DetectCollisions(Type type, Type exclude = null, bool includeChildren = true)
        {
            return Game.CurrentRoom.DetectCollisions(this, type, exclude, includeChildren);
        }
        /// <summary>
        /// Results from all the listed types are concatenated, so an instance matching two of them
        /// appears twice.
        /// </summary>
        public Instance[] DetectCollisions(List<Type> types, Type exclude = null, bool includeChildren = true)
        {
            List<Instance> instances = new List<Instance>();
            foreach(Type type in types)
            {
                instances.AddRange(Game.CurrentRoom.DetectCollisions(this, type, exclude, includeChildren));
            }
            return instances.ToArray();
        }
        public float DistanceFromCamera() { return Methods._3D_DistanceBetweenPoints(Position, Game.CurrentRoom.Camera.Position); }
        public bool DetectCollision(Instance other)
        {
            return Game.CurrentRoom.DetectCollision(this, other);
        }
        public bool DetectCollision(Type other, Type exclude = null, bool includeChildren = true)
        {
            return DetectCollisions(other, exclude, includeChildren).Length != 0;
        }
        public bool _2D_DirectionFree(float direction, float forward, Type type, Vector3 relativePosition = default(Vector3), bool includeChildren = true)
        {
            return _2D_CollisionsInDirection(direction, forward, type, relativePosition, includeChildren).Length == 0;
        }
        /// <summary>
        /// Moves forward along the direction, adds the relative offset, queries, and restores
        /// Position before returning.
        /// </summary>
        public Instance[] _2D_CollisionsInDirection(float direction, float forward, Type type, Vector3 relativePosition = default(Vector3), bool includeChildren = true)
        {
            Vector3 ownPositionBackup = Position;
            _2D_PositionAdd(direction, forward);
            Position += relativePosition;
            var result = DetectCollisions(type, null, includeChildren);
            Position = ownPositionBackup;
            return result;
        }
        public bool PositionFree(Vector3 position, Type type, bool relativeToOwnPosition = true, bool includeChildren = true)
        {
            return CollisionsAtPosition(position, type, relativeToOwnPosition, includeChildren).Length == 0;
        }
        /// <summary>
        /// Relative by default: from (5,0,5), a position of (1,0,0) checks (6,0,5), while with
        /// relativeToOwnPosition false it checks (1,0,0).
        /// </summary>
        public Instance[] CollisionsAtPosition(Vector3 position, Type type, bool relativeToOwnPosition = true, bool includeChildren = true)
        {
            Vector3 ownPositionBackup = Position;
            Vector3 checkPosition = position;
            if (relativeToOwnPosition)
            {
                checkPosition = position + Position;
            }
            Position = checkPosition;
            var result = DetectCollisions(type, null, includeChildren);
            Position = ownPositionBackup;
            return result;
        }
        public bool CollisionsAtPosition(Vector3 position, Instance instance, bool relativeToOwnPosition = true)
        {
            Vector3 ownPositionBackup = Position;
            Vector3 checkPosition = position;
            if (relativeToOwnPosition)
            {
                checkPosition = position + Position;
            }
            Position = checkPosition;
            bool result = DetectCollision(instance);
            Position = ownPositionBackup;
            return result;
        }
        public Instance DetectNearestRaycastIntersection(Vector3 direction, Type type, float maxDistance = 10000f, bool includeChildren = true)
        {
            return Game.CurrentRoom.DetectNearestRaycastIntersection(Position, direction, type, this, maxDistance, includeChildren);
        }
        public Instance DetectNearestRaycastIntersection(Vector3 direction, Type type, out Vector3 intersection, float maxDistance = 10000f, bool includeChildren = true)
        {
            return Game.CurrentRoom.DetectNearestRaycastIntersection(Position, direction, type, out intersection, this, maxDistance, includeChildren);
        }
        public Dictionary<Instance, Vector3> DetectRaycastIntersections(Vector3 direction, Type type, float maxDistance = 10000f, bool includeChildren = true)
        {
            return Game.CurrentRoom.DetectRaycastIntersections(Position, direction, type, this, maxDistance, includeChildren);
        }
        public Dictionary<Instance, Vector3> DetectRaycastIntersections(Vector3 direction, List<Type> types, float maxDistance = 10000f, bool includeChildren = true)
        {
            Dictionary<Instance, Vector3> result = new Dictionary<Instance, Vector3>();
            foreach (Type type in types)
            {
                foreach (var pair in Game.CurrentRoom.DetectRaycastIntersections(Position, direction, type, this, maxDistance, includeChildren))
                {
                    // An instance hit under two of the listed types is kept once.
                    result[pair.Key] = pair.Value;
                }
            }
            return result;
        }
        public Instance InstanceNearest(Type type, bool includeChildren = true)
        {
            return Game.CurrentRoom.InstanceNearest(Position, type, this, includeChildren);
        }
        public Instance InstanceFurthest(Type type, bool includeChildren = true)
        {
            return Game.CurrentRoom.InstanceFurthest(Position, type, this, includeChildren);
        }
        public float _2D_DistanceToPoint(float X, float Z) { return Math.Abs(Methods._2D_DistanceBetweenPoints(Position, new Vector3(X, 0, Z))); }
        public float _2D_DistanceToPoint(Vector3 point) { return Math.Abs(Methods._2D_DistanceBetweenPoints(Position, point)); }
        public float _2D_DistanceToInstance(Instance instance) { return Math.Abs(Methods._2D_DistanceBetweenPoints(Position, instance.Position)); }
        /// <summary>
        /// Returns float.MaxValue when there is no such instance, so a test like "distance &lt;
        /// range" comes out false.
        /// </summary>
        public float _2D_DistanceToInstance(Type type, bool includeChildren = true)
        {
            var instance = InstanceNearest(type, includeChildren);
            if (instance == null) return Single.MaxValue;
            return Math.Abs(Methods._2D_DistanceBetweenPoints(Position, instance.Position));
        }
        public void DontUpdate()
        {
            Game.CurrentRoom.DontUpdateInstance(this);
        }
    }
}
