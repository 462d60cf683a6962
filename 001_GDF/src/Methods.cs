/*
 * Static helpers shared across the game: byte and bit decoding, local network lookups,
 * degree-based 2D/3D geometry, collision tests, value easing, colour blending, console and
 * error-file output, cached spreadsheet reads, and online highscore calls over HTTP. The geometry
 * methods use one heading convention: 0 degrees points along +Z and 90 degrees along +X, with
 * pitch in X and heading in Y. The collision helpers turn an Instance's Position and Collider into
 * CDS primitives, centred on the position with Collider.Size as full extents. TestVector keeps its
 * state in static fields and is meant to be called once per frame. The spreadsheet reader caches
 * each file after the first read.
 */
using ExcelDataReader;
using Newtonsoft.Json;
using Urho;

using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;
using System.Windows.Forms;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;



using static CDS.Primitive;
using static CDS.Intersects;
using static CDS.Collisions;
using CDS;
using System.Diagnostics;

namespace GDF
{
    public class Methods
    {
        /// <summary>
        /// Slots for TestVector, addressed by its index argument, so valid indexes are 0 to 9; a
        /// slot that is still Vector3.Zero is treated as unset.
        /// </summary>
        static Vector3[] testVector = new Vector3[10];
        /// <summary>
        /// Ensures the key help text is printed only once per process, on the first TestVector
        /// call.
        /// </summary>
        static bool testVectorMessageDisplayed = false;
        /// <summary>
        /// The slot that keyboard edits currently apply to; Ctrl plus a digit changes it, and it
        /// starts at slot 1.
        /// </summary>
        static uint activeTestVector = 1;


        /// <summary>
        /// Copies the three components into a CDS point so the CDS intersection routines can be
        /// used with engine vectors.
        /// </summary>
        private static CDS.Primitive.Point VtoP(Vector3 vector)
        { return new CDS.Primitive.Point(vector.X, vector.Y, vector.Z); }

        /// <summary>
        /// Reverse of VtoP, used to hand CDS hit points back as engine vectors.
        /// </summary>
        private static Vector3 PtoV(CDS.Primitive.Point point)
        { return new Vector3(point.X, point.Y, point.Z); }


        /// <summary>
        /// Converts 2 bytes to a short(Int16)
        /// </summary>
        public static short ToShort(byte byte1, byte byte2)
        {
            // Little-endian: byte1 is the low byte. Example: (0x34, 0x12) gives 0x1234 = 4660, and
            // (0xFF, 0xFF) gives 65535, which the unchecked cast wraps to -1.
            return (short)((byte2 << 8) + byte1);
        }

        /// <summary>
        /// Converts 2 bytes to a short(Int16)
        /// </summary>
        public static short ToShort(byte[] bytes)
        {
            // Reads only the first two entries; an array shorter than two throws
            // IndexOutOfRangeException.
            return ToShort(bytes[0], bytes[1]);
        }

        /// <summary>
        /// Converts 4 bytes to a float(Single)
        /// </summary>
        public static float ToFloat(byte byte1, byte byte2, byte byte3, byte byte4)
        {
            byte[] bytes = new byte[] { byte1, byte2, byte3, byte4 };
            return ToFloat(bytes);
        }
        /// <summary>
        /// Converts 4 bytes to a float(Single)
        /// </summary>
        public static float ToFloat(byte[] bytes)
        {
            // BitConverter uses the machine's byte order and reads the first four bytes; an array
            // with fewer than four throws.
            return BitConverter.ToSingle(bytes, 0);
        }

        /// <summary>
        /// Converts 4 bytes to a int(integer)
        /// </summary>
        public static int ToInt(byte[] bytes)
        {
            return BitConverter.ToInt32(bytes, 0);
        }

        /// <summary>
        /// Converts 4 bytes to a uint(unsigned integer)
        /// </summary>
        public static uint ToUint(byte[] bytes)
        {
            return BitConverter.ToUInt32(bytes, 0);
        }

        /// <summary>
        /// Converts 4 bytes to a uint(unsigned integer)
        /// </summary>
        public static uint ToUint(byte byte1, byte byte2, byte byte3, byte byte4)
        {
            byte[] bytes = new byte[] { byte1, byte2, byte3, byte4 };
            return ToUint(bytes);
        }

        /// <summary>
        /// Converts a bitarray to an array of bytes
        /// </summary>
        public static byte[] ToByteArray(System.Collections.BitArray bits, int start, int length)
        {
            // Rounds up to whole bytes. Example: length 10 gives 1 + 1 = 2 bytes, and length 16
            // gives exactly 2; length 0 gives an empty array.
            int numBytes = length / 8 + (length % 8 == 0 ? 0 : 1);
            byte[] bytes = new byte[numBytes];

            for (int i = 0; i < length; i++)
            {
                int maskPos = (i % 8);
                int bytePos = i / 8;

                // Bits are packed least-significant first: bits[start] becomes bit 0 of bytes[0],
                // and bits[start + 8] becomes bit 0 of bytes[1]; unused high bits of the last byte
                // stay 0.
                int mask = (bits[i + start] ? 1 : 0) << maskPos;
                bytes[bytePos] |= (byte)mask;
            }
            return bytes;
        }

        public static string LocalIPv4_ethernet
        {
            get
            {
                // Returns the first match in the order the interfaces are enumerated. It must be
                // an IPv4 address on an Ethernet adapter that is up, and its text must start with
                // the configured host network prefix. The check is a plain string prefix, not a
                // subnet mask.
                foreach (NetworkInterface item in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (item.OperationalStatus == OperationalStatus.Up)
                        if (item.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                            foreach (UnicastIPAddressInformation ip in item.GetIPProperties().UnicastAddresses)
                                if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                                    if (ip.Address.ToString().StartsWith(Game.Settings.UDP.HostNetwork))
                                        return ip.Address.ToString();
                }
                // Reached when no adapter qualifies, so callers get an empty string instead of
                // null.
                return "";
            }
        }

        /// <summary>
        /// Convert connection information temporarily to strings that can't destroy the stream encoding/structure
        /// </summary>
        public static string Base64Encode(string plainText)
        {
            // The text is UTF-8 encoded before Base64, so any characters survive, and Base64Decode
            // reverses this exactly. The query methods below use it to carry SQL in a URL
            // parameter.
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(plainTextBytes);
        }
        /// <summary>
        /// Convert connection information temporarily to strings that can't destroy the stream encoding/structure, to back to connection information
        /// </summary>
        public static string Base64Decode(string base64EncodedData)
        {
            var base64EncodedBytes = Convert.FromBase64String(base64EncodedData);
            return Encoding.UTF8.GetString(base64EncodedBytes);
        }

        public static string GetDefaultMacAddress()
        {
            // Picks the first interface that is up and not loopback; PhysicalAddress.ToString
            // gives hex digits without separators. Returns null when no interface qualifies.
            return NetworkInterface.GetAllNetworkInterfaces()
            .Where(nic => nic.OperationalStatus == OperationalStatus.Up && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            .Select(nic => nic.GetPhysicalAddress().ToString())
            .FirstOrDefault();
        }

        public static Vector3 _2D_PositionAdd(Vector3 start, float direction, float length)
        {
            // Normalising first keeps the heading in 0..360; sin and cos would give the same
            // result either way.
            direction = CorrectAngle(direction);
            Vector3 target = new Vector3(start.X, start.Y, start.Z);
            target.X += SinDeg(direction) * length;
            // Heading 0 moves along +Z and heading 90 along +X. Example: start (0,0,0), direction
            // 90, length 5 gives (5,0,0). Y is never changed.
            target.Z += CosDeg(direction) * length;
            return target;
        }

        public static float _2D_DistanceBetweenPoints(Vector3 point1, Vector3 point2)
        {
            // Horizontal distance only: the Y difference is ignored, so points stacked vertically
            // have distance 0.
            return (float)Math.Sqrt(Math.Pow(point2.X - point1.X, 2) + Math.Pow(point2.Z - point1.Z, 2));
        }

        public static float _2D_DirectionBetweenPoints(Vector3 point1, Vector3 point2)
        {
            float direction = 0;

            // Atan2 of (p1 - p2) gives the angle pointing back from point2 to point1. The steps
            // below turn it into the heading from point1 to point2.
            double radians = Math.Atan2(point1.Z - point2.Z, point1.X - point2.X);
            direction = (float)((radians / Math.PI) * 180);

            // Converts the maths angle into the heading convention of _2D_PositionAdd. Example: p1
            // at the origin and p2 = (0,0,10) gives atan2(-10, 0) = -90, then 180 + 90 = 270, plus
            // 90 = 360, mod 360 = 0, which is +Z. p2 = (10,0,0) gives 180, then 0, then 90, which
            // is +X.
            direction = 180 - direction;
            direction += 90;
            direction %= 360;
            while (direction < 0)
                direction += 360;

            return direction;
        }

        /* https://gamedev.stackexchange.com/a/54281
         * s = sqrt( (x2 - x1)^2 + (y2 - y1)^2 + (z2 - z1)^2 )
         */
        public static float _3D_DistanceBetweenPoints(Vector3 point1, Vector3 point2)
        {
            float xs = point2.X - point1.X;
            float ys = point2.Y - point1.Y;
            float zs = point2.Z - point1.Z;
            float result = (float)Math.Sqrt(xs * xs + ys * ys + zs * zs);
            return Math.Abs(result);
        }

        public static Vector3 _3D_DirectionBetweenPoints(Vector3 point1, Vector3 point2)
        {
            Vector3 result = Vector3.Zero;
            // Y holds the heading from point1 to point2, in the same convention that
            // _3D_PointInDirection reads.
            result.Y = _2D_DirectionBetweenPoints(point1, point2);


            float deltaDistance = Methods._2D_DistanceBetweenPoints(point1, point2);
            float deltaHeigth = point1.Y - point2.Y;
            // X is the pitch in degrees and is positive when point2 is lower than point1, which
            // matches _3D_PointInDirection, where positive X points downward. With no horizontal
            // distance the division gives ±infinity, so the pitch is ±90; if the heights are also
            // equal, the result is NaN.
            result.X = (float)(Math.Atan(deltaHeigth / deltaDistance) / Math.PI * 180);

            return result;
        }

        /// <param name="distance">The distance to calculate the new position</param>
        /// <param name="offsetDirection">If the new position is placed too high or too low, you can change this parameter. The 3D position will move to left or right, without effecting X and Z of the vector(position), only the Y(up/down) vector will be changed</param>
        /// <returns>The new position calculated by relative rotation and possibly direction offsets</returns>
        public static Vector3 _3D_PointInDirection(Vector3 origin, Vector3 direction, float distance, Vector3 offsetDirection = default)
        {
            // Both rotations are wrapped into 0..360 before the trigonometry; the results would be
            // the same without it, but the offsets stay in a readable range.
            direction = CorrectRotation(direction);
            offsetDirection = CorrectRotation(offsetDirection);

            // The +180 flips the pitch terms. At pitch 0, rotX = 0 and rotY = -1; at pitch 90,
            // rotX = -1 and rotY = 0, so a positive X pitch moves the point downward.
            float rotX = (float)Math.Sin((direction.X + offsetDirection.X + 180) * Math.PI / 180);
            float rotY = (float)Math.Cos((direction.X + offsetDirection.X + 180) * Math.PI / 180);
            // The sideways shift comes first: offsetDirection.Y moves the start perpendicular to
            // the heading (heading + 90) by sin(offset.Y) × distance. An offset of 0 leaves it
            // unchanged.
            Vector3 point = new Vector3(origin);
            // 2D
            point = _2D_PositionAdd(point, direction.Y + 90, (float)Math.Sin(offsetDirection.Y * Math.PI / 180) * distance);
            // Y rotation
            point.X += ((float)Math.Sin((direction.Y + 180) * Math.PI / 180) * distance * rotY);
            // The +180 here cancels the -1 that rotY has at pitch 0, so the heading matches
            // _2D_PositionAdd. Example: direction (0,90,0) and distance 10 gives X += sin(270) ×
            // 10 × -1 = +10, i.e. (10,0,0).
            point.Z += ((float)Math.Cos((direction.Y + 180) * Math.PI / 180) * distance * rotY);
            // XF rotation
            point.Y += distance * rotX;

            return point;
        }

        /// <summary>
        /// Gets the next value in a value flow, from 'from' to 'to'
        /// </summary>
        public static float Flow(float from, float to, float steps, float minimalDifference = 0)
        {
            float delta = to - from;
            // The target is returned outright when the gap is already smaller than
            // minimalDifference or when steps is 3 or less. This means a flow always ends exactly
            // on the target instead of approaching it forever.
            if ((Math.Abs(delta) < minimalDifference) || steps <= 3 || delta == float.NaN)
            {
                return to;
            }

            float change_per_step = delta / steps;
            // Advances three steps' worth of the gap per call. Example: from 0 to 10 with 10 steps
            // gives 1 per step, so the result is 3. The next call, from 3 with 10 steps, gives 3 +
            // 2.1 = 5.1.
            return from + change_per_step * 3;
        }
        public static Vector3 FlowPosition(Vector3 from, Vector3 to, float steps, float minimalDifference = 0)
        {
            return new Vector3(
                Flow(from.X, to.X, steps, minimalDifference),
                Flow(from.Y, to.Y, steps, minimalDifference),
                Flow(from.Z, to.Z, steps, minimalDifference)
            );
        }
        public static Vector3 FlowRotation(Vector3 from, Vector3 to, float steps, float minimalDifference = 0)
        {
            // DeltaRotation gives the shortest signed turn per axis, so each axis eases the short
            // way round. The eased value can leave 0..360: from 350 to 10 gives a delta of 20 and
            // a target of 370, which with 10 steps yields 356.
            Vector3 add = DeltaRotation(from, to);
            Vector3 newTo = new Vector3(from.X + add.X, from.Y + add.Y, from.Z + add.Z);
            return new Vector3(
                Flow(from.X, newTo.X, steps, minimalDifference),
                Flow(from.Y, newTo.Y, steps, minimalDifference),
                Flow(from.Z, newTo.Z, steps, minimalDifference)
            );
        }
        public static float FlowAngle(float from, float to, float steps, float minimalDifference = 0)
        {
            float add = DeltaAngle(from, to);
            // Same shortest-turn idea for a single angle. Example: from 10 to 350 gives a delta of
            // -20, so the value eases toward -10 rather than turning 340 degrees. The result is
            // not wrapped.
            return Flow(from, from + add, steps, minimalDifference);
        }


        /// <returns>Whether an instance is within another instance or not. Assumes both instances are boxes or spheres, mixing both</returns>
        public static bool DetectIntersection(Instance instance1, Instance instance2)
        {
            // Either shape being NoShape means no intersection. Before any exact test, a cheap
            // horizontal check rejects pairs whose centres are farther apart than the sum of both
            // Size vector lengths. That sum exceeds the true reach, because Size is a full extent,
            // so it only skips pairs that cannot touch.
            if (instance1.Collider.Shape == Enums.Shapes.NoShape) return false;
            else
                if (instance2.Collider.Shape == Enums.Shapes.NoShape) return false;
            else
                if (Math.Abs(Methods._2D_DistanceBetweenPoints(instance1.Position, instance2.Position)) > (instance1.Collider.Size.LengthFast + instance2.Collider.Size.LengthFast))
            {
                return false;
            }
            else
            if ((instance1.Collider.Shape == Enums.Shapes.Sphere) && (instance2.Collider.Shape == Enums.Shapes.Box))
            {
                // The box is axis-aligned, centred on Position, and spans half the Size either
                // way, so any rotation of the instance is ignored.
                AABB box = new AABB(VtoP(instance2.Position - (instance2.Collider.Size / 2)), VtoP(instance2.Position + (instance2.Collider.Size / 2)));
                // A sphere collider uses only Size.X as its diameter; Size.Y and Size.Z are
                // ignored.
                CDS.Primitive.Sphere sphere = new CDS.Primitive.Sphere(VtoP(instance1.Position), instance1.Collider.Size.X / 2);
                return SphereAABBIntersect(box, sphere);
            }
            else
            if ((instance1.Collider.Shape == Enums.Shapes.Box) && (instance2.Collider.Shape == Enums.Shapes.Sphere))
            {
                AABB box = new AABB(VtoP(instance1.Position - (instance1.Collider.Size / 2)), VtoP(instance1.Position + (instance1.Collider.Size / 2)));
                CDS.Primitive.Sphere sphere = new CDS.Primitive.Sphere(VtoP(instance2.Position), instance2.Collider.Size.X / 2);
                return SphereAABBIntersect(box, sphere);
            }
            else
            if ((instance1.Collider.Shape == Enums.Shapes.Sphere) && (instance2.Collider.Shape == Enums.Shapes.Sphere))
            {
                CDS.Primitive.Sphere sphere1 = new CDS.Primitive.Sphere(VtoP(instance1.Position), instance1.Collider.Size.X / 2);
                CDS.Primitive.Sphere sphere2 = new CDS.Primitive.Sphere(VtoP(instance2.Position), instance2.Collider.Size.X / 2);
                return SphereSphereIntersect(sphere1, sphere2);
            }
            else
            if ((instance1.Collider.Shape == Enums.Shapes.Box) && (instance2.Collider.Shape == Enums.Shapes.Box))
            {
                AABB box1 = new AABB(VtoP(instance1.Position - (instance1.Collider.Size / 2)), VtoP(instance1.Position + (instance1.Collider.Size / 2)));
                AABB box2 = new AABB(VtoP(instance2.Position - (instance2.Collider.Size / 2)), VtoP(instance2.Position + (instance2.Collider.Size / 2)));
                return AABBAABBIntersect(box1, box2);
            }

            // Reached only by shape combinations not handled above.
            return false;
        }

        /// <summary>
        /// Whether a point is inside an instance or not
        /// </summary>
        public static bool PointInInstance(Vector3 position, Instance instance)
        {
            if (instance.Collider.Shape == Enums.Shapes.Box)
            {
                // The box is built the same way as in DetectIntersection, centred and
                // axis-aligned, so point tests agree with the pairwise tests.
                AABB box = new AABB(VtoP(instance.Position - instance.Collider.Size / 2), VtoP(instance.Position + instance.Collider.Size / 2));
                return PointInAABB(box, VtoP(position));
            }
            else
            if (instance.Collider.Shape == Enums.Shapes.Sphere)
            {
                CDS.Primitive.Sphere sphere = new CDS.Primitive.Sphere(VtoP(instance.Position), instance.Collider.Size.X / 2);
                return PointInSphere(sphere, VtoP(position));
            }

            // NoShape and any other shape value contain no points.
            return false;
        }

        /// <summary>
        /// Whether or not the instance is in the boundings of a box
        /// </summary>
        public static bool AABBintersectsInstance(Vector3 aabb_min, Vector3 aabb_max, Instance instance)
        {
            if (instance.Collider.Shape == Enums.Shapes.NoShape) return false;
            else
            {
                // The caller's box is taken as given; aabb_min is expected to be at or below
                // aabb_max on every axis for the CDS test to make sense.
                AABB box1 = new AABB(VtoP(aabb_min), VtoP(aabb_max));
                if (instance.Collider.Shape == Enums.Shapes.Box)
                {
                    AABB box2 = new AABB(VtoP(instance.Position - instance.Collider.Size / 2), VtoP(instance.Position + instance.Collider.Size / 2));
                    return AABBAABBIntersect(box1, box2);
                }
                else
                if (instance.Collider.Shape == Enums.Shapes.Sphere)
                {
                    CDS.Primitive.Sphere s = new CDS.Primitive.Sphere(VtoP(instance.Position), instance.Collider.Size.X / 2);
                    return SphereAABBIntersect(box1, s);
                }
            }

            return false;
        }

        /// <summary>
        /// Whether or not the instance is in the boundings of a sphere
        /// </summary>
        public static bool SphereIntersectsInstance(Vector3 position, float radius, Instance instance)
        {
            if (instance.Collider.Shape == Enums.Shapes.NoShape) return false;
            else
            {
                // The query sphere takes its radius directly, while the instance's sphere uses
                // half of Size.X.
                CDS.Primitive.Sphere s1 = new CDS.Primitive.Sphere(VtoP(position), radius);
                if (instance.Collider.Shape == Enums.Shapes.Box)
                {
                    AABB box2 = new AABB(VtoP(instance.Position - instance.Collider.Size / 2), VtoP(instance.Position + instance.Collider.Size / 2));
                    return SphereAABBIntersect(s1, box2);
                }
                else
                if (instance.Collider.Shape == Enums.Shapes.Sphere)
                {
                    CDS.Primitive.Sphere s2 = new CDS.Primitive.Sphere(VtoP(instance.Position), instance.Collider.Size.X / 2);
                    return SphereSphereIntersect(s1, s2);
                }
            }

            return false;
        }

        /// <summary>
        /// Whether or not the instance is in the boundings of a ray
        /// </summary>
        public static bool RaycastIntersectsInstance(Vector3 position, Vector3 direction, float maxDistance, Instance instance, out Vector3 intersection)
        {
            bool hit = false;
            intersection = Vector3.Zero;
            // Stays null on a miss; it is converted only when hit is true, so intersection is
            // Vector3.Zero whenever the method returns false.
            Point hitPoint = null;
            if (instance.Collider.Shape == Enums.Shapes.NoShape) return false;
            else
            {
                Point start = VtoP(position);
                // The ray is cut into a finite segment ending at maxDistance along direction (X
                // pitch, Y heading, as in _3D_PointInDirection). Hits beyond that length are not
                // reported.
                Point end = VtoP(Methods._3D_PointInDirection(position, direction, maxDistance));
                Line line = new Line(start, end);
                if (instance.Collider.Shape == Enums.Shapes.Box)
                {
                    AABB box = new AABB(VtoP(instance.Position - (instance.Collider.Size / 2)), VtoP(instance.Position + (instance.Collider.Size / 2)));
                    hit = LinesAndRays.LinecastAABB(line, box, out hitPoint);
                }
                // Shapes are exclusive, so at most one of these two tests runs; other shapes leave
                // hit false.
                if (instance.Collider.Shape == Enums.Shapes.Sphere)
                {
                    CDS.Primitive.Sphere sphere = new CDS.Primitive.Sphere(VtoP(instance.Position), instance.Collider.Size.X / 2);
                    hit = LinesAndRays.LinecastSphere(line, sphere, out hitPoint);
                }

                if (hit)
                {
                    // The hit point comes from the CDS linecast routine, in world coordinates like
                    // the segment it was given.
                    intersection = PtoV(hitPoint);
                }
                return hit;
            }
        }


        /// <summary>
        /// Makes sure the angle is between 0 and 360
        /// </summary>
        public static float CorrectAngle(float angle)
        {
            // In C#, % keeps the sign of the dividend, so negatives need the loop. Example: -30 %
            // 360 = -30, then +360 = 330; 725 gives 5. NaN or infinite input gives NaN.
            float result = angle % 360;
            while (result < 0)
                result += 360;
            return result;
        }


        /// <summary>
        /// Makes sure the rotation for x, y, z is between 0 and 360
        /// </summary>
        public static Vector3 CorrectRotation(Vector3 rotation)
        {
            return new Vector3(CorrectAngle(rotation.X), CorrectAngle(rotation.Y), CorrectAngle(rotation.Z));
        }

        /// <returns>Returns the delta between 2 angles</returns>
        public static float DeltaAngle(float from, float to)
        {
            var df = Urho.MathHelper.DegreesToRadians(from);
            var dt = Urho.MathHelper.DegreesToRadians(to);
            // Atan2 of the sine and cosine of the difference yields the signed shortest turn in
            // (-180, 180]. Example: from 350 to 10 gives +20, and from 10 to 350 gives -20.
            var delta = Math.Atan2(Math.Sin(dt - df), Math.Cos(dt - df));
            return (float)Urho.MathHelper.RadiansToDegrees(delta);
        }

        /// <returns>Returns the delta between 2 rotations</returns>
        public static Vector3 DeltaRotation(Vector3 from, Vector3 to)
        {
            return new Vector3(DeltaAngle(from.X, to.X), DeltaAngle(from.Y, to.Y), DeltaAngle(from.Z, to.Z));
        }


        /// <returns>The Sin of an angle</returns>
        public static float SinDeg(float input)
        {
            return (float)Math.Sin(input * Math.PI / 180);
        }

        /// <returns>The Cos of an angle</returns>
        public static float CosDeg(float input)
        {
            return (float)Math.Cos(input * Math.PI / 180);
        }


        public static void ThrowExceptionWhenFileNotExists(string filepath)
        {
            if (File.Exists(filepath) == false)
            {
                throw new FileNotFoundException("The file doesn't exist: " + filepath);
            }
        }

        public static float Map(float value, float from1, float to1, float from2, float to2)
        {
            // Linear remap with no clamping. Example: Map(5, 0, 10, 100, 200) = 150, and Map(15,
            // 0, 10, 100, 200) = 250. When from1 equals to1, the float division gives infinity or
            // NaN. Use Cap to clamp the result.
            return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
        }

        public static float Cap(float value, float min, float max)
        {
            float result = value;
            // The max check runs last, so when min is above max the result is max. Example: Cap(5,
            // 10, 0) becomes 10, then 0.
            if (result < min)
                result = min;
            if (result > max)
                result = max;
            return result;
        }
        public static Color ChangeColorIntensity(Color color, float change)
        {
            Vector4 variableColor = new Vector4(color.R, color.G, color.B, color.A);
            // Scales all four channels, alpha included, so an intensity of 0.5 also halves the
            // opacity; use ChangeColorAlpha to touch only alpha.
            variableColor *= change;
            return new Color(variableColor.X, variableColor.Y, variableColor.Z, variableColor.W);
        }
        public static Color ChangeColorAlpha(Color color, float change)
        {
            Vector4 variableColor = new Vector4(color.R, color.G, color.B, color.A);
            variableColor.W *= change;
            return new Color(variableColor.X, variableColor.Y, variableColor.Z, variableColor.W);
        }
        public static Color ChangeColorToColor(Color color1, Color color2, float factor)
        {
            // Linear blend per channel: factor 0 gives color1 and factor 1 gives color2. Example:
            // red 1.0 to 0.0 at factor 0.25 gives 0.75.
            float newR = (color1.R * (1.0f - factor)) + (color2.R * factor);
            float newG = (color1.G * (1.0f - factor)) + (color2.G * factor);
            float newB = (color1.B * (1.0f - factor)) + (color2.B * factor);
            float newA = (color1.A * (1.0f - factor)) + (color2.A * factor);
            // Channels go through FromByteFormat, so each is scaled by 255 and truncated: 0.75
            // becomes 191.25, which becomes 191. A fraction of a step is lost compared with the
            // float input.
            return Color.FromByteFormat((byte)(newR * 255), (byte)(newG * 255), (byte)(newB * 255), (byte)(newA * 255));
        }


        public static void WriteConsoleMessage(string message, System.ConsoleColor color = ConsoleColor.Gray, bool makeNewLine = true)
        {
            Console.ForegroundColor = color;

            if (makeNewLine)
                Console.WriteLine(message);
            else
                Console.Write(message);

            // Always resets to Gray afterwards, not to whatever colour was set before the call.
            Console.ForegroundColor = System.ConsoleColor.Gray;
        }


        /// <summary>
        /// Locate an empty position for an instance at a length
        /// </summary>
        /// <param name="_2d_direction">The horizontal angle where the empty position should be</param>
        /// <param name="length">The distance from this position the empty position has to be found</param>
        /// <param name="avoid">The classtypes the empty position may not touch</param>
        /// <param name="friction">Try to scan for empty positions closer to this position if there is space</param>
        /// <param name="accuracy">The times the scan is taking place between this position and left/right of this position</param>
        /// <param name="scanClockwise">Wheter to scan clockwise for an empty position</param>
        /// <param name="scanCounterClockwise">Wheter to scan counterclockwise for an empty position</param>
        /// <param name="scanDegrees">The amount of degrees to scan in horizontal directions</param>
        /// <param name="includeChildren">Recursively search for avoid classtypes in children</param>
        public static Vector3 _2D_ScanForEmptyPosition(Instance instance, float _2d_direction, float length, List<Type> avoid, bool friction = true, float accuracy = 10f, bool scanClockwise = true, bool scanCounterClockwise = true, float scanDegrees = 90, bool includeChildren = true)
        {
            Vector3 result = instance.Position;
            Vector3 origPos = instance.Position;

            // Scans outward from the requested heading in steps of scanDegrees / accuracy. The
            // defaults give 9-degree steps at 0, 9, …, 81, which is ten rounds. With scanDegrees 0
            // nothing is scanned and the original position is returned.
            for (float i = 0; i < scanDegrees; i += scanDegrees / accuracy)
            {
                float calcLength = length;
                if (friction)
                {
                    // Friction shortens the reach as the angle widens. Example: at 60 degrees the
                    // length is cos 60 = 0.5 of the requested length, and at 0 it is the full
                    // length.
                    calcLength = length * (float)Math.Cos(MathHelper.DegreesToRadians(i));
                }

                // Each candidate is tested by really moving the instance with its own
                // _2D_PositionAdd and asking DetectCollisions. An empty result means the spot
                // touches none of the avoid types.
                if (scanClockwise)
                {
                    instance._2D_PositionAdd(_2d_direction + i, calcLength);
                    if (instance.DetectCollisions(avoid, null, includeChildren).Length == 0)
                    {
                        result = instance.Position;
                        // The instance is always put back at its original position, whether or not
                        // a spot was found, so the method only reports a position. The caller must
                        // move the instance itself.
                        instance.Position = origPos;
                        return result;
                    }
                    instance.Position = origPos;
                }

                if (scanCounterClockwise)
                {
                    // At i = 0 this tests the same heading as the clockwise branch. From then on
                    // it mirrors it on the other side, so the two directions alternate and the
                    // nearest free angle on either side wins.
                    instance._2D_PositionAdd(_2d_direction - i, calcLength);
                    if (instance.DetectCollisions(avoid, null, includeChildren).Length == 0)
                    {
                        result = instance.Position;
                        instance.Position = origPos;
                        return result;
                    }
                    instance.Position = origPos;
                }
            }
            // When nothing is free, this is the unchanged starting position. Callers can detect
            // failure by comparing it with instance.Position.
            return result;
        }


        /// <summary>
        /// Move the vector to easily tweat vector values by pressing keyboard buttons
        /// </summary>
        public static Vector3 TestVector(Vector3 startValue, float change = 0.05f, uint index = 1)
        {
            // A slot is seeded from startValue only while it is exactly zero, so a slot edited
            // back to (0,0,0) is reseeded on the next call.
            if (testVector[index] == Vector3.Zero)
                testVector[index] = startValue;
            if (!testVectorMessageDisplayed)
            {
                Console.WriteLine("TestVector enabled");
                Console.WriteLine("Use keys 1, 2, 3, 4, 5, 6 for changes");
                Console.WriteLine("Use enter to copy to clipboard");
                testVectorMessageDisplayed = true;
            }
            if (Game.Input.GetKey(Key.LeftCtrl))
            {
                // Holding left Ctrl turns digit keys into slot selection (0–9) instead of edits.
                // The current value is returned unchanged that frame, so the digits do not also
                // nudge it.
                uint activeTestVectorOrigValue = activeTestVector;
                if (Game.Input.GetKeyPress(Key.N1) || Game.Input.GetKeyPress(Key.KP_1))
                    activeTestVector = 1;
                if (Game.Input.GetKeyPress(Key.N2) || Game.Input.GetKeyPress(Key.KP_2))
                    activeTestVector = 2;
                if (Game.Input.GetKeyPress(Key.N3) || Game.Input.GetKeyPress(Key.KP_3))
                    activeTestVector = 3;
                if (Game.Input.GetKeyPress(Key.N4) || Game.Input.GetKeyPress(Key.KP_4))
                    activeTestVector = 4;
                if (Game.Input.GetKeyPress(Key.N5) || Game.Input.GetKeyPress(Key.KP_5))
                    activeTestVector = 5;
                if (Game.Input.GetKeyPress(Key.N6) || Game.Input.GetKeyPress(Key.KP_6))
                    activeTestVector = 6;
                if (Game.Input.GetKeyPress(Key.N7) || Game.Input.GetKeyPress(Key.KP_7))
                    activeTestVector = 7;
                if (Game.Input.GetKeyPress(Key.N8) || Game.Input.GetKeyPress(Key.KP_8))
                    activeTestVector = 8;
                if (Game.Input.GetKeyPress(Key.N9) || Game.Input.GetKeyPress(Key.KP_9))
                    activeTestVector = 9;
                if (Game.Input.GetKeyPress(Key.N0) || Game.Input.GetKeyPress(Key.KP_0))
                    activeTestVector = 0;
                if (activeTestVector != activeTestVectorOrigValue)
                {
                    Console.WriteLine("Active testvector: " + activeTestVector);
                }
                // Only the active slot reacts to edits; every other index simply returns its
                // stored value, which is why several TestVector calls can share the keyboard.
                return testVector[index];
            }
            else
                if (activeTestVector != index)
                return testVector[index];

            // Kept to detect whether this call changed the value, so the console prints only on
            // real changes.
            Vector3 origValue = testVector[index];
            // Left Shift gives fine adjustment at one tenth of the step; it combines with Alt.
            if (Game.Input.GetKey(Key.LeftShift))
                change *= 0.1f;
            // With Alt held, each key press changes the value once; without Alt, a held key
            // changes it on every call, which is every frame. Keys 1/2, 3/4 and 5/6 lower/raise X,
            // Y and Z. The keypad columns (4/1, 5/2, 6/3) do the same.
            if (Game.Input.GetKey(Key.LeftAlt))
            {
                if (Game.Input.GetKeyPress(Key.N1) || Game.Input.GetKeyPress(Key.KP_4))
                    testVector[index].X -= change;
                if (Game.Input.GetKeyPress(Key.N2) || Game.Input.GetKeyPress(Key.KP_1))
                    testVector[index].X += change;
                if (Game.Input.GetKeyPress(Key.N3) || Game.Input.GetKeyPress(Key.KP_5))
                    testVector[index].Y -= change;
                if (Game.Input.GetKeyPress(Key.N4) || Game.Input.GetKeyPress(Key.KP_2))
                    testVector[index].Y += change;
                if (Game.Input.GetKeyPress(Key.N5) || Game.Input.GetKeyPress(Key.KP_6))
                    testVector[index].Z -= change;
                if (Game.Input.GetKeyPress(Key.N6) || Game.Input.GetKeyPress(Key.KP_3))
                    testVector[index].Z += change;
            }
            else
            {
                if (Game.Input.GetKey(Key.N1) || Game.Input.GetKey(Key.KP_4))
                    testVector[index].X -= change;
                if (Game.Input.GetKey(Key.N2) || Game.Input.GetKey(Key.KP_1))
                    testVector[index].X += change;
                if (Game.Input.GetKey(Key.N3) || Game.Input.GetKey(Key.KP_5))
                    testVector[index].Y -= change;
                if (Game.Input.GetKey(Key.N4) || Game.Input.GetKey(Key.KP_2))
                    testVector[index].Y += change;
                if (Game.Input.GetKey(Key.N5) || Game.Input.GetKey(Key.KP_6))
                    testVector[index].Z -= change;
                if (Game.Input.GetKey(Key.N6) || Game.Input.GetKey(Key.KP_3))
                    testVector[index].Z += change;
            }
            if (origValue != testVector[index])
            {
                Console.WriteLine(testVector[index].ToString());
            }
            if (Game.Input.GetKeyPress(Key.Return))
            {
                // Formats the value as C# source text with two decimals. The comma replacement
                // keeps the decimal point valid in locales that use a decimal comma.
                Clipboard.SetText("new Vector3(" + testVector[index].X.ToString("0.00").Replace(",", ".") + "f, " + testVector[index].Y.ToString("0.00").Replace(",", ".") + "f, " + testVector[index].Z.ToString("0.00").Replace(",", ".") + "f)");
                Console.WriteLine("Copied to clipboard");
            }
            return testVector[index];
        }
        public static Vector3 TestVector(float change = 0.05f, uint index = 1)
        {
            return TestVector(Vector3.One, change, index);
        }


        /// <summary>
        /// Writes an error to the console and a log file
        /// </summary>
        public static void WriteError(string message)
        {
            Directory.CreateDirectory("Data/Log");
            // Directory.CreateDirectory does nothing if the folder already exists. The paths are
            // relative, so the log lands under the process's working directory.
            StreamWriter sw = new StreamWriter(File.OpenWrite("Data/Log/errors.txt"));
            // OpenWrite does not truncate, so moving to the end makes each call append instead of
            // overwriting earlier entries.
            sw.BaseStream.Position = sw.BaseStream.Length;
            sw.WriteLine("Error - " + DateTime.Now.ToShortTimeString());
            sw.WriteLine(message);
            sw.WriteLine();
            sw.Flush();
            sw.Close();
            Console.WriteLine(message);
        }
        public static void WriteError(Exception e)
        {
            WriteError(e.Message + Environment.NewLine + e.StackTrace + Environment.NewLine + Environment.NewLine);
        }

        static Dictionary<string, ExcelFileCache> excelFiles = new Dictionary<string, ExcelFileCache>();
        /// <summary>
        /// Loads a whole workbook once and keeps it in memory as sheet index → row index → column
        /// index → cell value, all counted from 0. The file is read from the Data folder, relative
        /// to the working directory.
        /// </summary>
        class ExcelFileCache
        {
            string filename;
            public Dictionary<int, Dictionary<int, Dictionary<int, object>>> Sheetvalues = new Dictionary<int, Dictionary<int, Dictionary<int, object>>>();
            public ExcelFileCache(string filename)
            {
                this.filename = filename;
                using (var stream = File.Open("Data/" + filename, FileMode.Open, FileAccess.Read))
                {
                    using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(stream))
                    {
                        int sheet = 0;
                        do
                        {
                            // Sheets are numbered in the order the reader returns them; NextResult
                            // moves to the next sheet.
                            if (!Sheetvalues.ContainsKey(sheet))
                                Sheetvalues.Add(sheet, new Dictionary<int, Dictionary<int, object>>());
                            int row = 0;
                            while (reader.Read())
                            {
                                if (!Sheetvalues[sheet].ContainsKey(row))
                                    Sheetvalues[sheet].Add(row, new Dictionary<int, object>());
                                for (int column = 0; column < reader.FieldCount; column++)
                                {
                                    object value = reader.GetValue(column);
                                    // A row stops at its first empty or null cell, so cells to the
                                    // right of a gap are never stored. The row number still
                                    // advances, which keeps later rows aligned with the sheet.
                                    if (value == null || value.ToString() == "")
                                    {
                                        break;
                                    }
                                    Sheetvalues[sheet][row].Add(column, value);
                                }
                                row++;
                            }
                            sheet++;
                        }
                        while (reader.NextResult());
                    }
                }
            }
        }
        public static object ReadExcelCell(string filename, int row, int column, int sheet = 0)
        {
            if (!excelFiles.ContainsKey(filename))
            {
                // The first request for a file parses the whole workbook; later requests, even for
                // other sheets, are served from memory. Changes to the file after that are not
                // seen.
                excelFiles.Add(filename, new ExcelFileCache(filename));
            }


            // Indexing the nested dictionaries throws KeyNotFoundException for a sheet, row or
            // column that was never stored, including any cell after a gap in its row.
            return excelFiles[filename].Sheetvalues[sheet][row][column];
        }
        public static object ReadExcelCell(string filename, int row, char column, int sheet = 0)
        {
            char letter = column.ToString().ToLower()[0];
            int asciCode = Convert.ToInt32(letter);
            // Maps a single column letter to its index regardless of case: 'A' or 'a' gives 0 and
            // 'C' gives 2. Only columns A to Z can be addressed this way.
            int index = asciCode - 97;
            return ReadExcelCell(filename, row, index, sheet);
        }

        public static string WebResponse(string URL)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URL);
            request.UserAgent = "GDF";
            request.Method = "GET";
            request.Accept = "text/html";
            using HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            // GetResponse throws a WebException for error status codes, so this point is reached
            // only with a successful response.
            var s = new StreamReader(response.GetResponseStream());
            string results = "";
            while (!s.EndOfStream)
            {
                // Lines are concatenated without separators, so a multi-line body comes back as
                // one string with its line breaks removed.
                results += s.ReadLine();
            }
            s.Dispose();
            return results;
        }

        public static bool ExecuteQueryOnGdfDb(string query)
        {
            string URL = "http://highscores.example/gdf/dbHandler/executeQuery.php?query=" + Base64Encode(query);

            // Success means the endpoint answered with exactly the text "ok"; any other body,
            // extra whitespace included, counts as failure.
            return WebResponse(URL) == "ok";
        }

        public static string ReadQueryOnGdfDb(string query)
        {
            string URL = "http://highscores.example/gdf/dbHandler/readQuery.php?query=" + Base64Encode(query);

            return WebResponse(URL);
        }

        private static string EscapeSqlString(string value)
        {
            if (value == null)
                return value;
            // Doubles backslashes and single quotes so the value stays inside a single-quoted SQL
            // literal. Example: O'Neil becomes O''Neil. A null stays null, which C# string
            // concatenation turns into an empty literal ''.
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        public static bool HighscoreOnline_InsertNew(string spelnaam, string level, int score, int tijdsduur, string spelernaam)
        {
            // Text values are escaped and quoted, while score and duration are inserted as plain
            // integers. The statement is Base64-encoded by ExecuteQueryOnGdfDb before it is sent.
            return ExecuteQueryOnGdfDb(@"INSERT INTO Highscore (Spelnaam, Level, Score, Tijdsduur, Spelernaam) VALUES ('" + EscapeSqlString(spelnaam) + "', '" + EscapeSqlString(level) + "', " + score + ", " + tijdsduur + ", '" + EscapeSqlString(spelernaam) + "')");
        }

        public static List<Highscore> HighscoreOnline_GetRecords(string spelnaam, string level = "1", int limit = 10)
        {
            // Ranks by score, highest first, and breaks ties by the shorter duration. At most
            // limit rows are requested. Level is compared as text, so the default "1" must match
            // the stored string.
            string response = ReadQueryOnGdfDb("SELECT * FROM Highscore WHERE Spelnaam = '" + EscapeSqlString(spelnaam) + "' AND Level = '" + EscapeSqlString(level) + "' ORDER BY Score DESC, Tijdsduur ASC LIMIT " + limit);

            // The endpoint's reply is expected to be a JSON array whose objects map onto
            // Highscore; any other text makes JsonConvert throw.
            return JsonConvert.DeserializeObject<List<Highscore>>(response);
        }
    }
}
