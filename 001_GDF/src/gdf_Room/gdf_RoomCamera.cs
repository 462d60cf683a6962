/*
 * Drives an Urho camera node by mode. The SetCameraMode_ methods store a target instance, offsets
 * and axis locks. gdf_Update then works out the target position and rotation for the active mode
 * on each call and writes them to the node. Rotation is exposed as Euler angles converted from the
 * node quaternion, and each single-axis setter rebuilds the whole rotation. FlowToNewPosition
 * makes the following updates ease toward the target through Methods.FlowPosition and FlowRotation
 * instead of snapping, counting down one step per update.
 */
using System;
using System.Linq;
using Urho;

using static Urho.Key;
using GDF;
using Math_Implementation;

namespace GDF.gdf_Room
{
    /// <summary>
    /// Visually and non-visually displays the camera in the 3D environment.
    /// </summary>
    public class gdf_RoomCamera
    {
        #region Variables
        private Urho.Node cameraNode;
        private Urho.Camera camera;

        /// <summary>
        /// Radius of the third-person orbit around the target; set only by
        /// SetCameraMode_ThirdPerson.
        /// </summary>
        private float distance = 10;
        /// <summary>
        /// Fixed camera position used in LookAt mode.
        /// </summary>
        private Urho.Vector3 lookAt_fromPosition = Urho.Vector3.Zero;

        private Instance target;

        /// <summary>
        /// The flag turns on easing. The step count is handed to the Flow methods and goes down by
        /// one per gdf_Update until it reaches 1.
        /// </summary>
        private bool flowToPosition = false;
        private int flowToPositionSteps = 0;

        #region Camera Modes
        private Enums.CameraModes cameraMode = Enums.CameraModes.ThirdPerson;

        /// <summary>
        /// Added to the target position. The mode setters change only Y, so X and Z stay 0. The
        /// constructor's third-person call replaces the starting Y of 5 with 1.
        /// </summary>
        private Urho.Vector3 offset = new Vector3(0,5,0);
        /// <summary>
        /// Only X is set by the mode methods; Y and Z stay 0 and add nothing to the target's
        /// facing.
        /// </summary>
        private Urho.Vector3 rotationOffset = Urho.Vector3.Zero;

        /// <summary>
        /// When true, getFirstAndThirdPersonRotation makes that axis follow the target's facing
        /// direction plus the offset. When false, that axis uses the offset alone.
        /// </summary>
        private bool lockXrotation = true;
        private bool lockZrotation = true;
        #endregion
        #endregion

        #region -- Properties --
        /// <summary>
        /// Gets/sets the camera position.
        /// </summary>
        public Urho.Vector3 Position
        {
            get
            {
                return this.cameraNode.Position;
            }
            set
            {
                this.cameraNode.Position = value;
            }
        }

        /// <summary>
        /// Gets/sets the camera rotation.
        /// </summary>
        public Urho.Vector3 Rotation
        {
            get
            {
                // The node quaternion is converted to Euler angles through MI_Quaternion.ToEuler.
                // The setter goes the other way through Urho's Euler quaternion constructor.
                MI_Quaternion euler = new MI_Quaternion(this.cameraNode.Rotation.X, this.cameraNode.Rotation.Y, this.cameraNode.Rotation.Z, this.cameraNode.Rotation.W);
                MI_Vector3 converted = euler.ToEuler();
                return new Urho.Vector3(converted.X, converted.Y, converted.Z);
            }

            set
            {
                this.cameraNode.Rotation = new Urho.Quaternion(value.X, value.Y, value.Z);
            }
        }

        public float FieldOfView
        {
            get { return this.camera.Fov; }
            set { this.camera.Fov = value; }
        }

        /// <summary>
        /// Gets/sets the camera position on the X axis.
        /// </summary>
        public float X
        {
            get
            {
                return this.Position.X;
            }
            set
            {
                // Rebuilds the whole position, keeping the current Y and Z.
                this.cameraNode.Position = new Urho.Vector3(value, this.Y, this.Z);
            }
        }

        /// <summary>
        /// Gets/sets the camera position on the Y axis.
        /// </summary>
        public float Y
        {
            get
            {
                return this.Position.Y;
            }
            set
            {
                this.cameraNode.Position = new Urho.Vector3(this.X, value, this.Z);
            }
        }

        /// <summary>
        /// Gets/sets the camera position on the Z axis.
        /// </summary>
        public float Z
        {
            get
            {
                return this.Position.Z;
            }
            set
            {
                this.cameraNode.Position = new Urho.Vector3(this.X, this.Y, value);
            }
        }

        /// <summary>
        /// Gets/sets the camera rotation on the X axis.
        /// </summary>
        public float Rotation_X
        {
            get
            {
                return Rotation.X;
            }
            set
            {
                // Reads the other two axes back through the Euler conversion and writes all three.
                // Each single-axis change is therefore a full read, convert and write of the
                // rotation.
                Rotation = new Urho.Vector3(value, this.Rotation_Y, this.Rotation_Z);
            }
        }

        /// <summary>
        /// Gets/sets the camera rotation on the Y axis.
        /// </summary>
        public float Rotation_Y
        {
            get
            {
                return Rotation.Y;
            }
            set
            {
                Rotation = new Urho.Vector3(this.Rotation_X, value, this.Rotation_Z);
            }
        }

        /// <summary>
        /// Gets/sets the camera rotation on the Z axis.
        /// </summary>
        public float Rotation_Z
        {
            get
            {
                return Rotation.Z;
            }
            set
            {
                Rotation = new Urho.Vector3(this.Rotation_X, this.Rotation_Y, value);
            }
        }

        /// <summary>
        /// Gets/sets the camera near clipping distance.
        /// </summary>
        public float ClippingNearDistance
        {
            get
            {
                return this.camera.NearClip;
            }
            set
            {
                this.camera.NearClip = value;
            }
        }

        /// <summary>
        /// Gets/sets the camera far clipping distance.
        /// </summary>
        public float ClippingFarDistance
        {
            get
            {
                return this.camera.FarClip;
            }
            set
            {
                this.camera.FarClip = value;
            }
        }
        #endregion

        #region -- Functions --
        /// <summary>
        /// Sets the camera mode to Free.
        /// </summary>
        public void SetCameraMode_Free()
        {
            this.cameraMode = Enums.CameraModes.Free;
        }

        /// <summary>
        /// Sets the camera mode to First person.
        /// </summary>
        /// <param name="target">Target to follow with the camera.</param>
        /// <param name="yOffset">Y-axis offset from target position</param>
        /// <param name="xRotation">Optional: x-axis rotation offset from target position.</param>
        public void SetCameraMode_FirstPerson(Instance target, float yOffset = 0, float xRotation = 0, bool lockXrotation = true, bool lockZrotation = true)
        {
            this.cameraMode = Enums.CameraModes.FirstPerson;
            this.target = target;
            // Only offset Y and rotation offset X are replaced. Other mode settings such as
            // distance and lookAt_fromPosition keep their last values.
            this.offset.Y = yOffset;
            this.rotationOffset.X = xRotation;

            this.lockXrotation = lockXrotation;
            this.lockZrotation = lockZrotation;
        }

        /// <summary>
        /// Sets the camera mode to Third person.
        /// </summary>
        /// <param name="target">Target to follow with the camera.</param>
        /// <param name="yOffset">Y-axis offset from target position</param>
        /// <param name="distance">Distance from object.</param>
        /// <param name="rotation_X">X-axis rotation offset from target position.</param>
        public void SetCameraMode_ThirdPerson(Instance target, float yOffset = 1, float distance = 10, float rotation_X = 20, bool lockXrotation = true, bool lockZrotation = true)
        {
            this.cameraMode = Enums.CameraModes.ThirdPerson;
            this.target = target;
            this.offset.Y = yOffset;
            this.distance = distance;
            this.rotationOffset.X = rotation_X;

            this.lockXrotation = lockXrotation;
            this.lockZrotation = lockZrotation;

            // Resets roll on the node at once, before the next update recomputes rotation.
            this.Rotation_Z = 0;
        }

        /// <summary>
        /// Sets the camera mode to Look At.
        /// </summary>
        /// <param name="target">Target to look at by the camera.</param>
        /// <param name="yOffset">Y-axis offset from target position</param>
        /// <param name="fromPosition">Position from where the camera looks at target.</param>
        public void SetCameraMode_LookAt(Instance target, Urho.Vector3 fromPosition, float yOffset = 1)
        {
            this.cameraMode = Enums.CameraModes.LookAt;
            this.target = target;
            this.offset.Y = yOffset;
            this.lookAt_fromPosition = fromPosition;

            // Roll is cleared here; LookAt rotation is then set from
            // Methods._3D_DirectionBetweenPoints on each update.
            this.Rotation_Z = 0;
        }

        /// <summary>
        /// Sets the camera mode to Controlled. Can be controlled by the keys T (forward), G (back), F (left), H (right), I (up), K (down), J/L (turn) and Y/U (tilt).
        /// </summary>
        public void SetCameraMode_Controlled()
        {
            this.cameraMode = Enums.CameraModes.Controlled;

            // Clears roll. After this, only the keys in the Controlled branch of gdf_Update move
            // or turn the camera.
            this.Rotation_Z = 0;
        }


        /// <summary>
        /// Set the camera position with flow.
        /// </summary>
        /// <param name="steps">The higher the amount of steps, the slower the camera will flow.</param>
        public void FlowToNewPosition(int steps)
        {
            // Easing lasts for that many gdf_Update calls in a non-Free mode. Free mode leaves
            // both the flag and the count untouched.
            this.flowToPosition = true;
            this.flowToPositionSteps = steps;
        }
        #endregion

        public gdf_RoomCamera(Urho.Node cameraNode, Urho.Camera camera)
        {
            this.cameraNode = cameraNode;
            this.camera = camera;

            // Starts in third person with no target, so the first gdf_Update takes the room's
            // first instance as target.
            this.SetCameraMode_ThirdPerson(null, 1, 10,20);
        }

        public void gdf_Update()
        {
            // In Free mode the node is left wherever it is, and the easing countdown below is
            // skipped.
            if(this.cameraMode == Enums.CameraModes.Free)
            {

            }
            else
            {
                // A missing or removed target is replaced by the room's first instance. With an
                // empty room the update stops here and leaves the camera unchanged.
                if (this.target == null || !Game.CurrentRoom.InstanceExists(this.target.Id))
                {
                    if (Game.CurrentRoom.InstanceCount() > 0)
                    {
                        this.target = Game.CurrentRoom.GetInstances()[0];
                    }
                    else
                    {
                        return;
                    }
                }

                // Checks the target again: if it is no longer in the room, it is cleared and
                // replaced by the first instance when there is one.
                if (!Game.CurrentRoom.InstanceExists(this.target.Id))
                {
                    this.target = null;

                    if (Game.CurrentRoom.GetInstances().Length > 0)
                    {
                        this.target = Game.CurrentRoom.GetInstances()[0];
                    }
                }

                if(this.target == null)
                {
                    return;
                }

                if (this.cameraMode == Enums.CameraModes.FirstPerson)
                {
                    var rotationTarget = this.getFirstAndThirdPersonRotation();

                    // Easing applies only while the camera is away from the origin. A camera still
                    // at Vector3.Zero snaps straight to its target on the first update.
                    if (this.flowToPosition && this.Position != Urho.Vector3.Zero)
                    {
                        this.cameraNode.Position = Methods.FlowPosition(this.cameraNode.Position, this.target.Position + this.offset, this.flowToPositionSteps);
                        this.Rotation = Methods.FlowRotation(this.Rotation, rotationTarget, this.flowToPositionSteps);
                    }
                    else
                    {
                        this.Position = this.target.Position + this.offset;
                        this.Rotation = rotationTarget;
                    }
                }

                if (this.cameraMode == Enums.CameraModes.ThirdPerson)
                {
                    // Uses the camera's current pitch r at an angle of 180 - r degrees. The sine
                    // gives the height factor and the cosine the horizontal factor. With r = 20:
                    // sin 160° ≈ 0.342 and cos 160° ≈ -0.940.
                    var bovenOnder = Math.Sin((-this.Rotation.X + 180) * Math.PI / 180);
                    var links = Math.Cos((-this.Rotation.X + 180) * Math.PI / 180);

                    var rotationTarget = this.getFirstAndThirdPersonRotation();

                    // Orbits the target by its facing yaw. For yaw 0, distance 10 and pitch 20: X
                    // stays at the target, Y = target + 3.42 + offset 1, and Z = target - 9.40.
                    // This puts the camera above and behind on -Z.
                    var positionTarget = new Urho.Vector3(target.Position.X - (float)Math.Sin(-rotationTarget.Y * Math.PI / 180) * this.distance * (float)links, target.Position.Y + (float)bovenOnder * this.distance, target.Position.Z + (float)Math.Cos(-rotationTarget.Y * Math.PI / 180) * this.distance * (float)links) + this.offset;

                    if (this.flowToPosition && this.Position != Urho.Vector3.Zero)
                    {
                        this.Rotation = Methods.FlowRotation(this.Rotation, rotationTarget, this.flowToPositionSteps);
                        this.Position = Methods.FlowPosition(this.Position, positionTarget, this.flowToPositionSteps);
                    }
                    else
                    {
                        this.Rotation = rotationTarget;
                        this.Position = positionTarget;
                    }
                }

                if (this.cameraMode == Enums.CameraModes.LookAt)
                {
                    if (this.flowToPosition && this.Position != Urho.Vector3.Zero)
                    {
                        this.Position = Methods.FlowPosition(this.Position, this.lookAt_fromPosition, this.flowToPositionSteps);
                        // Each eased step aims from the position just eased, not from
                        // lookAt_fromPosition, at the target raised by offset.Y.
                        this.Rotation = Methods.FlowRotation(this.Rotation, Methods._3D_DirectionBetweenPoints(this.Position, new Urho.Vector3(this.target.Position.X, this.target.Position.Y + this.offset.Y, this.target.Position.Z)), this.flowToPositionSteps);
                    }
                    else
                    {
                        this.Position = this.lookAt_fromPosition;
                        this.Rotation = Methods._3D_DirectionBetweenPoints(this.Position, new Urho.Vector3(this.target.Position.X, this.target.Position.Y + this.offset.Y, this.target.Position.Z));

                    }
                }

                if (this.cameraMode == Enums.CameraModes.Controlled)
                {
                    if (Game.Input.GetKey(Key.F))
                        this.cameraNode.Position = Methods._2D_PositionAdd(this.cameraNode.Position, this.Rotation_Y - 90, 0.5f);

                    if (Game.Input.GetKey(Key.H))
                        this.cameraNode.Position = Methods._2D_PositionAdd(this.cameraNode.Position, this.Rotation_Y + 90, 0.5f);

                    if (Game.Input.GetKey(Key.T))
                        this.cameraNode.Position = Methods._2D_PositionAdd(this.cameraNode.Position, this.Rotation_Y, 0.5f);

                    if (Game.Input.GetKey(Key.G))
                        this.cameraNode.Position = Methods._2D_PositionAdd(this.cameraNode.Position, this.Rotation_Y - 180, 0.5f);

                    if (Game.Input.GetKey(Key.J))
                        this.Rotation_Y -= 1.5f;

                    if (Game.Input.GetKey(Key.L))
                        this.Rotation_Y += 1.5f;

                    if (Game.Input.GetKey(Key.I))
                        this.cameraNode.Position = new Urho.Vector3(this.X, this.Y + 0.5f, this.Z);

                    if (Game.Input.GetKey(Key.K))
                        this.cameraNode.Position = new Urho.Vector3(this.X, this.Y - 0.5f, this.Z);

                    if (Game.Input.GetKey(Key.Y))
                        this.Rotation_X -= 1.5f;

                    if (Game.Input.GetKey(Key.U))
                        this.Rotation_X += 1.5f;
                }

                // Counts down the easing. FlowToNewPosition(3) eases on three updates with steps
                // 3, 2 and 1, turns the flag off on the third, and leaves steps at 1.
                if (this.flowToPositionSteps > 1)
                {
                    this.flowToPositionSteps--;
                }
                else
                {
                    this.flowToPosition = false;
                }
            }
        }

        /// <summary>
        /// Yaw always follows the target's facing Y. Pitch and roll follow the target's facing only
        /// when their lock is set, otherwise they are just the offsets. With the third-person
        /// defaults, pitch is facing X + 20. Needs a non-null target.
        /// </summary>
        private Urho.Vector3 getFirstAndThirdPersonRotation()
        {
            var rot_x = this.Rotation_X;
            var rot_y = this.Rotation_Y;
            var rot_z = this.Rotation_Z;

            if (this.lockXrotation)
                rot_x = this.target.FacingDirection.X + this.rotationOffset.X;
            else
                rot_x = this.rotationOffset.X;

            rot_y = this.target.FacingDirection.Y + this.rotationOffset.Y;

            if (this.lockZrotation)
                rot_z = this.target.FacingDirection.Z + this.rotationOffset.Z;
            else
                rot_z = this.rotationOffset.Z;

            return new Urho.Vector3(rot_x, rot_y, rot_z);
        }
    }
}
