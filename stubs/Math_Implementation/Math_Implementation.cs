// Stand-in for Math_Implementation, an outside math library that can't be had here. Written from its
// caller gdf_RoomCamera: it turns a rotation quaternion back into Euler angles in degrees.
using System;

namespace Math_Implementation
{
    /// <summary>
    /// A vector of three floats.
    /// </summary>
    public struct MI_Vector3
    {
        /// <summary>Components.</summary>
        public float X, Y, Z;

        /// <summary>Makes a vector.</summary>
        public MI_Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
    }

    /// <summary>
    /// A rotation quaternion (w is the cosine of half the angle).
    /// </summary>
    public struct MI_Quaternion
    {
        /// <summary>Components.</summary>
        public float X, Y, Z, W;

        /// <summary>Makes a quaternion from its components.</summary>
        public MI_Quaternion(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }

        /// <summary>
        /// Euler angles in degrees for a rotation about Z, then X, then Y (q = qY * qX * qZ), the inverse
        /// of Urho's Quaternion(x, y, z). X lies in [-90, 90]; at X = ±90 the whole turn about the
        /// vertical goes to Y and Z is 0.
        /// </summary>
        public MI_Vector3 ToEuler()
        {
            double n = Math.Sqrt((double)X * X + (double)Y * Y + (double)Z * Z + (double)W * W);
            double x = X / n, y = Y / n, z = Z / n, w = W / n, deg = 180 / Math.PI;
            double sinX = 2 * (w * x - y * z), r10 = 2 * (x * y + w * z), r11 = 1 - 2 * (x * x + z * z), cosX = Math.Sqrt(r10 * r10 + r11 * r11);
            if (cosX < 1e-6)
            {
                return new MI_Vector3((float)(Math.Sign(sinX) * 90), (float)(Math.Atan2(2 * (w * y - x * z), 1 - 2 * (y * y + z * z)) * deg), 0);
            }
            return new MI_Vector3((float)(Math.Atan2(sinX, cosX) * deg), (float)(Math.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y)) * deg), (float)(Math.Atan2(r10, r11) * deg));
        }
    }
}
