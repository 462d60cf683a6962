// Stand-in for UrhoSharp: the math types (vectors, quaternion, colour, bounding box, MathHelper)
// that the GDF code calls, computed for real. Components are plain mutable fields.
using System;
using System.Globalization;

namespace Urho
{
    /// <summary>
    /// Two-component float vector.
    /// </summary>
    public partial struct Vector2
    {
        /// <summary>X component.</summary>
        public float X;
        /// <summary>Y component.</summary>
        public float Y;

        /// <summary>The vector (0, 0).</summary>
        public static readonly Vector2 Zero = new Vector2(0, 0);

        /// <summary>Creates a vector from its components.</summary>
        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        /// <summary>Component-wise sum.</summary>
        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.X + b.X, a.Y + b.Y); }
        /// <summary>Exact equality of the components.</summary>
        public static bool operator ==(Vector2 a, Vector2 b) { return a.X == b.X && a.Y == b.Y; }
        /// <summary>Inequality of any component.</summary>
        public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }

        /// <summary>Exact equality with another Vector2.</summary>
        public override bool Equals(object obj) { return obj is Vector2 v && this == v; }
        /// <summary>Hash of the components.</summary>
        public override int GetHashCode() { return X.GetHashCode() * 397 ^ Y.GetHashCode(); }
        /// <summary>Text as "(X, Y)".</summary>
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0}, {1})", X, Y); }
    }

    /// <summary>
    /// Three-component float vector.
    /// </summary>
    public partial struct Vector3
    {
        /// <summary>X component.</summary>
        public float X;
        /// <summary>Y component.</summary>
        public float Y;
        /// <summary>Z component.</summary>
        public float Z;

        /// <summary>The vector (0, 0, 0).</summary>
        public static readonly Vector3 Zero = new Vector3(0, 0, 0);
        /// <summary>The vector (1, 1, 1).</summary>
        public static readonly Vector3 One = new Vector3(1, 1, 1);
        /// <summary>The vector (1, 0, 0).</summary>
        public static readonly Vector3 UnitX = new Vector3(1, 0, 0);
        /// <summary>The vector (0, 1, 0).</summary>
        public static readonly Vector3 UnitY = new Vector3(0, 1, 0);
        /// <summary>The vector (0, 0, 1).</summary>
        public static readonly Vector3 UnitZ = new Vector3(0, 0, 1);

        /// <summary>Creates a vector from its components.</summary>
        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>Copies a vector.</summary>
        public Vector3(Vector3 v) : this(v.X, v.Y, v.Z) {}

        /// <summary>Length of the vector.</summary>
        public float Length { get { return (float)Math.Sqrt(LengthSquared); } }
        /// <summary>Length of the vector (computed exactly here).</summary>
        public float LengthFast { get { return Length; } }
        /// <summary>Squared length of the vector.</summary>
        public float LengthSquared { get { return X * X + Y * Y + Z * Z; } }

        /// <summary>Returns the vector scaled by a factor.</summary>
        public static Vector3 Multiply(Vector3 v, float f) { return v * f; }
        /// <summary>Cross product.</summary>
        public static Vector3 Cross(Vector3 a, Vector3 b) { return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X); }
        /// <summary>Returns the vector scaled to length 1; a zero vector stays zero.</summary>
        public static Vector3 Normalize(Vector3 v)
        {
            float l = v.Length;
            return l > 0 ? v / l : v;
        }

        /// <summary>Component-wise sum.</summary>
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        /// <summary>Component-wise difference.</summary>
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        /// <summary>Component-wise product.</summary>
        public static Vector3 operator *(Vector3 a, Vector3 b) { return new Vector3(a.X * b.X, a.Y * b.Y, a.Z * b.Z); }
        /// <summary>Scales the vector.</summary>
        public static Vector3 operator *(Vector3 a, float f) { return new Vector3(a.X * f, a.Y * f, a.Z * f); }
        /// <summary>Component-wise quotient.</summary>
        public static Vector3 operator /(Vector3 a, Vector3 b) { return new Vector3(a.X / b.X, a.Y / b.Y, a.Z / b.Z); }
        /// <summary>Divides the vector by a scalar.</summary>
        public static Vector3 operator /(Vector3 a, float f) { return new Vector3(a.X / f, a.Y / f, a.Z / f); }
        /// <summary>Exact equality of the components.</summary>
        public static bool operator ==(Vector3 a, Vector3 b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z; }
        /// <summary>Inequality of any component.</summary>
        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }

        /// <summary>Exact equality with another Vector3.</summary>
        public override bool Equals(object obj) { return obj is Vector3 v && this == v; }
        /// <summary>Hash of the components.</summary>
        public override int GetHashCode() { return (X.GetHashCode() * 397 ^ Y.GetHashCode()) * 397 ^ Z.GetHashCode(); }
        /// <summary>Text as "(X, Y, Z)".</summary>
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2})", X, Y, Z); }
    }

    /// <summary>
    /// Four-component float vector.
    /// </summary>
    public partial struct Vector4
    {
        /// <summary>X component.</summary>
        public float X;
        /// <summary>Y component.</summary>
        public float Y;
        /// <summary>Z component.</summary>
        public float Z;
        /// <summary>W component.</summary>
        public float W;

        /// <summary>The vector (1, 1, 1, 1).</summary>
        public static readonly Vector4 One = new Vector4(1, 1, 1, 1);

        /// <summary>Creates a vector from its components.</summary>
        public Vector4(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        /// <summary>Scales the vector.</summary>
        public static Vector4 operator *(Vector4 a, float f) { return new Vector4(a.X * f, a.Y * f, a.Z * f, a.W * f); }
    }

    /// <summary>
    /// Two-component integer vector.
    /// </summary>
    public partial struct IntVector2
    {
        /// <summary>X component.</summary>
        public int X;
        /// <summary>Y component.</summary>
        public int Y;

        /// <summary>Creates a vector from its components.</summary>
        public IntVector2(int x, int y)
        {
            X = x;
            Y = y;
        }
    }

    /// <summary>
    /// Rotation quaternion with plain fields W, X, Y, Z.
    /// </summary>
    public partial struct Quaternion
    {
        /// <summary>X component.</summary>
        public float X;
        /// <summary>Y component.</summary>
        public float Y;
        /// <summary>Z component.</summary>
        public float Z;
        /// <summary>W (real) component.</summary>
        public float W;

        /// <summary>The rotation that does nothing.</summary>
        public static readonly Quaternion Identity = new Quaternion { W = 1 };

        /// <summary>
        /// Rotation from Euler angles in degrees, applied about Z first, then X, then Y
        /// (q = qY * qX * qZ).
        /// </summary>
        public Quaternion(float x, float y, float z)
        {
            this = FromAxisAngle(Vector3.UnitY, y) * FromAxisAngle(Vector3.UnitX, x) * FromAxisAngle(Vector3.UnitZ, z);
        }

        /// <summary>Rotation of angle degrees about a unit axis.</summary>
        internal static Quaternion FromAxisAngle(Vector3 axis, float degrees)
        {
            double half = degrees * Math.PI / 360;
            float s = (float)Math.Sin(half);
            return new Quaternion { W = (float)Math.Cos(half), X = axis.X * s, Y = axis.Y * s, Z = axis.Z * s };
        }

        /// <summary>
        /// Rotation that turns local +Z onto direction while keeping local +Y as close to world +Y
        /// as possible; identity for a zero direction.
        /// </summary>
        internal static Quaternion FromLookDirection(Vector3 direction)
        {
            Vector3 f = Vector3.Normalize(direction);
            if (f.LengthSquared == 0) return Identity;
            Vector3 right = Vector3.Cross(Vector3.UnitY, f);
            // Straight up or down: any right axis will do, take world +X.
            right = right.LengthSquared < 1e-12f ? Vector3.UnitX : Vector3.Normalize(right);
            Vector3 up = Vector3.Cross(f, right);
            // Quaternion from the rotation matrix whose columns are right, up and f.
            float m00 = right.X, m01 = up.X, m02 = f.X, m10 = right.Y, m11 = up.Y, m12 = f.Y, m20 = right.Z, m21 = up.Z, m22 = f.Z;
            float t = m00 + m11 + m22;
            Quaternion q;
            if (t > 0)
            {
                float s = (float)Math.Sqrt(t + 1) * 2;
                q = new Quaternion { W = s / 4, X = (m21 - m12) / s, Y = (m02 - m20) / s, Z = (m10 - m01) / s };
            }
            else if (m00 > m11 && m00 > m22)
            {
                float s = (float)Math.Sqrt(1 + m00 - m11 - m22) * 2;
                q = new Quaternion { W = (m21 - m12) / s, X = s / 4, Y = (m01 + m10) / s, Z = (m02 + m20) / s };
            }
            else if (m11 > m22)
            {
                float s = (float)Math.Sqrt(1 + m11 - m00 - m22) * 2;
                q = new Quaternion { W = (m02 - m20) / s, X = (m01 + m10) / s, Y = s / 4, Z = (m12 + m21) / s };
            }
            else
            {
                float s = (float)Math.Sqrt(1 + m22 - m00 - m11) * 2;
                q = new Quaternion { W = (m10 - m01) / s, X = (m02 + m20) / s, Y = (m12 + m21) / s, Z = s / 4 };
            }
            return q;
        }

        /// <summary>The inverse rotation (conjugate divided by the squared norm).</summary>
        internal Quaternion Inverse()
        {
            float n = W * W + X * X + Y * Y + Z * Z;
            if (n == 0) return Identity;
            return new Quaternion { W = W / n, X = -X / n, Y = -Y / n, Z = -Z / n };
        }

        /// <summary>Composition: b is applied first, then a.</summary>
        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion
            {
                W = a.W * b.W - a.X * b.X - a.Y * b.Y - a.Z * b.Z,
                X = a.W * b.X + a.X * b.W + a.Y * b.Z - a.Z * b.Y,
                Y = a.W * b.Y + a.Y * b.W + a.Z * b.X - a.X * b.Z,
                Z = a.W * b.Z + a.Z * b.W + a.X * b.Y - a.Y * b.X
            };
        }

        /// <summary>Rotates a vector by the quaternion.</summary>
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 u = new Vector3(q.X, q.Y, q.Z);
            Vector3 t = Vector3.Cross(u, v) * 2;
            return v + t * q.W + Vector3.Cross(u, t);
        }
    }

    /// <summary>
    /// RGBA colour with float channels, normally 0..1.
    /// </summary>
    public partial struct Color
    {
        /// <summary>Red channel.</summary>
        public float R;
        /// <summary>Green channel.</summary>
        public float G;
        /// <summary>Blue channel.</summary>
        public float B;
        /// <summary>Alpha channel.</summary>
        public float A;

        /// <summary>Opaque white.</summary>
        public static readonly Color White = new Color(1, 1, 1);
        /// <summary>Opaque black.</summary>
        public static readonly Color Black = new Color(0, 0, 0);
        /// <summary>Opaque red.</summary>
        public static readonly Color Red = new Color(1, 0, 0);
        /// <summary>Opaque green.</summary>
        public static readonly Color Green = new Color(0, 1, 0);
        /// <summary>Opaque yellow.</summary>
        public static readonly Color Yellow = new Color(1, 1, 0);
        /// <summary>Opaque middle gray.</summary>
        public static readonly Color Gray = new Color(0.5f, 0.5f, 0.5f);

        /// <summary>Creates a colour from its channels.</summary>
        public Color(float r, float g, float b, float a = 1f)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        /// <summary>Colour from bytes 0..255 per channel.</summary>
        public static Color FromByteFormat(byte r, byte g, byte b, byte a)
        {
            return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
        }

        /// <summary>
        /// Colour from hexadecimal text "RRGGBB" or "RRGGBBAA", with or without a leading '#'.
        /// </summary>
        public static Color FromHex(string hex)
        {
            string h = hex.TrimStart('#');
            if (h.Length != 6 && h.Length != 8)
                throw new FormatException("Ongeldige hexadecimale kleur: " + hex);
            Func<int, byte> part = i => byte.Parse(h.Substring(i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return FromByteFormat(part(0), part(2), part(4), h.Length == 8 ? part(6) : (byte)255);
        }

        /// <summary>Exact equality of the channels with another Color (Color is used as a dictionary key).</summary>
        public override bool Equals(object obj) { return obj is Color c && R == c.R && G == c.G && B == c.B && A == c.A; }
        /// <summary>Hash of the channels.</summary>
        public override int GetHashCode() { return ((R.GetHashCode() * 397 ^ G.GetHashCode()) * 397 ^ B.GetHashCode()) * 397 ^ A.GetHashCode(); }
    }

    /// <summary>
    /// Axis-aligned box given by its minimum and maximum corners.
    /// </summary>
    public partial struct BoundingBox
    {
        /// <summary>Maximum corner.</summary>
        public Vector3 Max;

        /// <summary>Creates a box from its corners.</summary>
        public BoundingBox(Vector3 min, Vector3 max)
        {
            Max = max;
        }
    }

    /// <summary>
    /// Angle conversions.
    /// </summary>
    public static partial class MathHelper
    {
        /// <summary>Degrees to radians.</summary>
        public static float DegreesToRadians(float degrees) { return (float)(degrees * Math.PI / 180); }
        /// <summary>Radians to degrees.</summary>
        public static double RadiansToDegrees(double radians) { return radians * 180 / Math.PI; }
    }
}
