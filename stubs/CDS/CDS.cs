// Stand-in for CDS, the outside collision library GDF's Methods uses, which can't be had here.
// Written from its callers in Methods.cs: axis-aligned boxes, spheres, points and line segments.
using System;

namespace CDS
{
    /// <summary>
    /// The shapes the tests work on.
    /// </summary>
    public static class Primitive
    {
        /// <summary>
        /// A point in space.
        /// </summary>
        public class Point
        {
            /// <summary>Coordinates.</summary>
            public float X, Y, Z;

            /// <summary>Makes a point.</summary>
            public Point(float x, float y, float z) { X = x; Y = y; Z = z; }
        }

        /// <summary>
        /// An axis-aligned box from its smallest to its largest corner.
        /// </summary>
        public class AABB
        {
            /// <summary>Smallest and largest corner.</summary>
            public Point Min, Max;

            /// <summary>Makes a box from its two corners.</summary>
            public AABB(Point min, Point max) { Min = min; Max = max; }
        }

        /// <summary>
        /// A sphere by its centre and radius.
        /// </summary>
        public class Sphere
        {
            /// <summary>Centre.</summary>
            public Point Position;
            /// <summary>Radius.</summary>
            public float Radius;

            /// <summary>Makes a sphere.</summary>
            public Sphere(Point position, float radius) { Position = position; Radius = radius; }
        }

        /// <summary>
        /// A line segment from Start to End.
        /// </summary>
        public class Line
        {
            /// <summary>Ends of the segment.</summary>
            public Point Start, End;

            /// <summary>Makes a segment.</summary>
            public Line(Point start, Point end) { Start = start; End = end; }
        }

        internal static float gdf_Clamp(float v, float min, float max) { return v < min ? min : (v > max ? max : v); }

        internal static float gdf_SquaredDistance(Point a, float x, float y, float z)
        {
            float dx = a.X - x, dy = a.Y - y, dz = a.Z - z;
            return dx * dx + dy * dy + dz * dz;
        }
    }

    /// <summary>
    /// Whether two shapes overlap; touching counts.
    /// </summary>
    public static class Intersects
    {
        /// <summary>Whether two boxes overlap.</summary>
        public static bool AABBAABBIntersect(Primitive.AABB a, Primitive.AABB b)
        {
            return a.Min.X <= b.Max.X && a.Max.X >= b.Min.X && a.Min.Y <= b.Max.Y && a.Max.Y >= b.Min.Y && a.Min.Z <= b.Max.Z && a.Max.Z >= b.Min.Z;
        }

        /// <summary>Whether a sphere and a box overlap.</summary>
        public static bool SphereAABBIntersect(Primitive.AABB box, Primitive.Sphere sphere)
        {
            Primitive.Point c = sphere.Position;
            return Primitive.gdf_SquaredDistance(c, Primitive.gdf_Clamp(c.X, box.Min.X, box.Max.X), Primitive.gdf_Clamp(c.Y, box.Min.Y, box.Max.Y), Primitive.gdf_Clamp(c.Z, box.Min.Z, box.Max.Z)) <= sphere.Radius * sphere.Radius;
        }

        /// <summary>Whether a sphere and a box overlap.</summary>
        public static bool SphereAABBIntersect(Primitive.Sphere sphere, Primitive.AABB box) { return SphereAABBIntersect(box, sphere); }

        /// <summary>Whether two spheres overlap.</summary>
        public static bool SphereSphereIntersect(Primitive.Sphere a, Primitive.Sphere b)
        {
            float r = a.Radius + b.Radius;
            return Primitive.gdf_SquaredDistance(a.Position, b.Position.X, b.Position.Y, b.Position.Z) <= r * r;
        }
    }

    /// <summary>
    /// Whether a point lies within a shape; the surface counts.
    /// </summary>
    public static class Collisions
    {
        /// <summary>Whether the point lies in the box.</summary>
        public static bool PointInAABB(Primitive.AABB box, Primitive.Point p)
        {
            return p.X >= box.Min.X && p.X <= box.Max.X && p.Y >= box.Min.Y && p.Y <= box.Max.Y && p.Z >= box.Min.Z && p.Z <= box.Max.Z;
        }

        /// <summary>Whether the point lies in the sphere.</summary>
        public static bool PointInSphere(Primitive.Sphere sphere, Primitive.Point p)
        {
            return Primitive.gdf_SquaredDistance(p, sphere.Position.X, sphere.Position.Y, sphere.Position.Z) <= sphere.Radius * sphere.Radius;
        }
    }

    /// <summary>
    /// Line segments cast against shapes.
    /// </summary>
    public static class LinesAndRays
    {
        /// <summary>
        /// Whether the segment touches the box; hitPoint is the first point of the segment inside it
        /// (its start when it starts inside), null when it misses.
        /// </summary>
        public static bool LinecastAABB(Primitive.Line line, Primitive.AABB box, out Primitive.Point hitPoint)
        {
            hitPoint = null;
            float[] s = { line.Start.X, line.Start.Y, line.Start.Z }, d = { line.End.X - s[0], line.End.Y - s[1], line.End.Z - s[2] };
            float[] min = { box.Min.X, box.Min.Y, box.Min.Z }, max = { box.Max.X, box.Max.Y, box.Max.Z };
            float tIn = 0, tOut = 1;
            for (int i = 0; i < 3; i++)
            {
                if (d[i] == 0)
                {
                    if (s[i] < min[i] || s[i] > max[i]) return false;
                    continue;
                }
                float t1 = (min[i] - s[i]) / d[i], t2 = (max[i] - s[i]) / d[i];
                tIn = Math.Max(tIn, Math.Min(t1, t2));
                tOut = Math.Min(tOut, Math.Max(t1, t2));
                if (tIn > tOut) return false;
            }
            hitPoint = new Primitive.Point(s[0] + d[0] * tIn, s[1] + d[1] * tIn, s[2] + d[2] * tIn);
            return true;
        }

        /// <summary>
        /// Whether the segment touches the sphere; hitPoint is the first point of the segment inside it
        /// (its start when it starts inside), null when it misses.
        /// </summary>
        public static bool LinecastSphere(Primitive.Line line, Primitive.Sphere sphere, out Primitive.Point hitPoint)
        {
            hitPoint = null;
            Primitive.Point s = line.Start, c = sphere.Position;
            double dx = line.End.X - s.X, dy = line.End.Y - s.Y, dz = line.End.Z - s.Z;
            double mx = s.X - c.X, my = s.Y - c.Y, mz = s.Z - c.Z;
            double a = dx * dx + dy * dy + dz * dz, b = mx * dx + my * dy + mz * dz, k = mx * mx + my * my + mz * mz - (double)sphere.Radius * sphere.Radius;
            double t;
            if (k <= 0) t = 0;
            else
            {
                double disc = b * b - a * k;
                if (a == 0 || disc < 0) return false;
                t = (-b - Math.Sqrt(disc)) / a;
                if (t < 0 || t > 1) return false;
            }
            hitPoint = new Primitive.Point((float)(s.X + dx * t), (float)(s.Y + dy * t), (float)(s.Z + dz * t));
            return true;
        }
    }
}
