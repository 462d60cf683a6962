// Stand-in for UrhoSharp: the components the GDF code puts on nodes (Octree, Light, Zone, Camera,
// StaticModel and the shapes). They keep their settings; the camera projects for real.
using System;
using System.Collections.Generic;
using System.IO;

namespace Urho
{
    /// <summary>
    /// Spatial partition of a scene; needed by the real renderer, here only present.
    /// </summary>
    public partial class Octree : Component
    {
    }

    /// <summary>
    /// Kind of light source.
    /// </summary>
    public enum LightType
    {
        /// <summary>Parallel light from a direction.</summary>
        Directional
    }

    /// <summary>
    /// Shadow cascade splits of a directional light.
    /// </summary>
    public partial struct CascadeParameters
    {
        /// <summary>Far distance of split 1.</summary>
        public float Split1;
        /// <summary>Far distance of split 2.</summary>
        public float Split2;
        /// <summary>Far distance of split 3.</summary>
        public float Split3;
        /// <summary>Far distance of split 4.</summary>
        public float Split4;
        /// <summary>Start of the shadow fade as a fraction of the range.</summary>
        public float FadeStart;
        /// <summary>Automatic depth bias adjustment strength.</summary>
        public float BiasAutoAdjust;

        /// <summary>Creates cascade parameters.</summary>
        public CascadeParameters(float split1, float split2, float split3, float split4, float fadeStart, float biasAutoAdjust = 1f)
        {
            Split1 = split1;
            Split2 = split2;
            Split3 = split3;
            Split4 = split4;
            FadeStart = fadeStart;
            BiasAutoAdjust = biasAutoAdjust;
        }
    }

    /// <summary>
    /// Shadow depth bias of a light.
    /// </summary>
    public partial struct BiasParameters
    {
        /// <summary>Constant depth bias.</summary>
        public float ConstantBias;
        /// <summary>Slope-scaled depth bias.</summary>
        public float SlopeScaledBias;
        /// <summary>Normal offset.</summary>
        public float NormalOffset;

        /// <summary>Creates bias parameters.</summary>
        public BiasParameters(float constantBias, float slopeScaledBias, float normalOffset)
        {
            ConstantBias = constantBias;
            SlopeScaledBias = slopeScaledBias;
            NormalOffset = normalOffset;
        }
    }

    /// <summary>
    /// Base of the components that would be drawn.
    /// </summary>
    public partial class Drawable : Component
    {
        /// <summary>Whether the drawable casts shadows.</summary>
        public bool CastShadows { get; set; }
    }

    /// <summary>
    /// A light source; it shines along its node's direction.
    /// </summary>
    public partial class Light : Drawable
    {
        /// <summary>Kind of light.</summary>
        public LightType LightType { get; set; }
        /// <summary>Range of a point or spot light.</summary>
        public float Range { get; set; }
        /// <summary>Brightness multiplier.</summary>
        public float Brightness { get; set; } = 1f;
        /// <summary>Light colour.</summary>
        public Color Color { get; set; } = Color.White;
        /// <summary>Darkness of the shadows, 0 (black) to 1 (none).</summary>
        public float ShadowIntensity { get; set; }
        /// <summary>Shadow cascade splits.</summary>
        public CascadeParameters ShadowCascade { get; set; }
        /// <summary>Shadow depth bias.</summary>
        public BiasParameters ShadowBias { get; set; }
    }

    /// <summary>
    /// A region with ambient light and fog.
    /// </summary>
    public partial class Zone : Component
    {
        BoundingBox boundingBox = new BoundingBox(new Vector3(-10, -10, -10), new Vector3(10, 10, 10));

        /// <summary>Ambient light colour.</summary>
        public Color AmbientColor { get; set; } = new Color(0.1f, 0.1f, 0.1f);
        /// <summary>Fog colour.</summary>
        public Color FogColor { get; set; }
        /// <summary>Distance where the fog starts.</summary>
        public float FogStart { get; set; }
        /// <summary>Distance where the fog is full.</summary>
        public float FogEnd { get; set; }
        /// <summary>The zone's region in its node's space.</summary>
        public BoundingBox BoundingBox { get { return boundingBox; } }

        /// <summary>Sets the zone's region.</summary>
        public void SetBoundingBox(BoundingBox box)
        {
            boundingBox = box;
        }
    }

    /// <summary>
    /// A perspective camera that looks along its node's +Z with +Y up. Screen coordinates run
    /// 0..1 from the left and from the top.
    /// </summary>
    public partial class Camera : Component
    {
        /// <summary>Vertical field of view in degrees.</summary>
        public float Fov { get; set; } = 45f;
        /// <summary>Near clip distance.</summary>
        public float NearClip { get; set; } = 0.1f;
        /// <summary>Far clip distance.</summary>
        public float FarClip { get; set; } = 1000f;
        /// <summary>Whether the rendered image is flipped vertically; a render setting that the projection here does not use.</summary>
        public bool FlipVertical { get; set; }

        /// <summary>Width divided by height of the application's window; 1 without one.</summary>
        float aspectRatio
        {
            get
            {
                Graphics g = Node?.Scene?.Context?.Application?.Graphics;
                return g == null || g.Width <= 0 || g.Height <= 0 ? 1f : (float)g.Width / g.Height;
            }
        }

        /// <summary>Half the view's height at distance 1.</summary>
        float halfHeight { get { return (float)Math.Tan(Fov * Math.PI / 360); } }

        /// <summary>Projects a world point to screen coordinates (0..1, y down).</summary>
        public Vector2 WorldToScreenPoint(Vector3 worldPos)
        {
            Vector3 c = Node.WorldRotation.Inverse() * (worldPos - Node.WorldPosition);
            float h = halfHeight;
            float x = c.X / (c.Z * h * aspectRatio);
            float y = c.Y / (c.Z * h);
            return new Vector2((x + 1) / 2, (1 - y) / 2);
        }

        /// <summary>
        /// The point at distance screenPos.Z along the ray through screen point (X, Y); the ray
        /// starts on the near plane, so a distance of 0 gives a point on the near plane.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 screenPos)
        {
            float h = halfHeight;
            Vector3 local = new Vector3((screenPos.X * 2 - 1) * h * aspectRatio, (1 - screenPos.Y * 2) * h, 1);
            Quaternion rotation = Node.WorldRotation;
            Vector3 origin = Node.WorldPosition + rotation * (local * NearClip);
            return origin + Vector3.Normalize(rotation * local) * screenPos.Z;
        }
    }

    /// <summary>
    /// A component that would draw a model with one material per geometry.
    /// </summary>
    public partial class StaticModel : Drawable
    {
        readonly List<Material> materials = new List<Material>();

        /// <summary>The model to draw.</summary>
        public Model Model { get; set; }

        /// <summary>The first geometry's material; setting it sets every geometry's material.</summary>
        public Material Material
        {
            get { return GetMaterial(0); }
            set
            {
                if (materials.Count == 0) materials.Add(value);
                for (int i = 0; i < materials.Count; i++) materials[i] = value;
            }
        }

        /// <summary>Sets the material of one geometry.</summary>
        public bool SetMaterial(uint index, Material material)
        {
            while (materials.Count <= index) materials.Add(null);
            materials[(int)index] = material;
            return true;
        }

        /// <summary>The material of one geometry, or null.</summary>
        public Material GetMaterial(uint index)
        {
            return index < materials.Count ? materials[(int)index] : null;
        }

        /// <summary>
        /// Reads a text file with one material resource name per line and sets them on the
        /// geometries in that order. Throws when the list or a material it names is missing.
        /// </summary>
        public void ApplyMaterialList(string fileName)
        {
            ResourceCache cache = Scene.Context.Application.ResourceCache;
            string path = File.Exists(fileName) ? fileName : cache.GetResourceFileName(fileName);
            if (path == "")
                throw new FileNotFoundException("Materialenlijst niet gevonden: " + fileName);
            uint index = 0;
            foreach (string line in File.ReadAllLines(path))
            {
                if (line.Trim() == "") continue;
                Material material = cache.GetMaterial(line.Trim());
                if (material == null)
                    throw new FileNotFoundException("Materiaal niet gevonden: " + line.Trim());
                SetMaterial(index++, material);
            }
        }
    }
}

namespace Urho.Shapes
{
    /// <summary>
    /// A static model of one of the engine's built-in shapes, coloured by Color.
    /// </summary>
    public abstract partial class Shape : StaticModel
    {
        Color color = Color.White;

        /// <summary>Name of the built-in model, e.g. "Models/Box.mdl".</summary>
        internal abstract string ModelName { get; }

        /// <summary>The shape's colour; setting it gives the shape a plain material of that colour.</summary>
        public Color Color
        {
            get { return color; }
            set
            {
                color = value;
                Material = Material.FromColor(value);
            }
        }

        internal override void OnAttached()
        {
            Model = ResourceCache.GetBuiltin(ModelName) as Model;
        }
    }

    /// <summary>
    /// A unit box.
    /// </summary>
    public partial class Box : Shape
    {
        internal override string ModelName { get { return "Models/Box.mdl"; } }
    }

    /// <summary>
    /// A sphere of diameter 1.
    /// </summary>
    public partial class Sphere : Shape
    {
        internal override string ModelName { get { return "Models/Sphere.mdl"; } }
    }
}
