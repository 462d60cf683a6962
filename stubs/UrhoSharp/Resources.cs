// Stand-in for UrhoSharp: resources (Model, Technique, Image, Material) and the ResourceCache
// that finds them: the engine's built-in ones by name, the project's own as files under the
// application's resource folders. No file content is parsed; nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;

namespace Urho
{
    /// <summary>
    /// Base of everything the resource cache hands out.
    /// </summary>
    public partial class Resource
    {
        /// <summary>Resource name, e.g. "Models/Box.mdl"; empty for one made in code.</summary>
        public string Name { get; internal set; } = "";
    }

    /// <summary>
    /// A 3D model (the stand-in keeps only its name).
    /// </summary>
    public partial class Model : Resource
    {
    }

    /// <summary>
    /// A rendering technique (the stand-in keeps only its name).
    /// </summary>
    public partial class Technique : Resource
    {
    }

    /// <summary>
    /// An image file (the stand-in keeps only its name).
    /// </summary>
    public partial class Image : Resource
    {
    }

    /// <summary>
    /// Which faces of a material's geometry are culled.
    /// </summary>
    public enum CullMode
    {
        /// <summary>No culling: both sides are drawn.</summary>
        None
    }

    /// <summary>
    /// Surface description: techniques, shader parameters, a diffuse image and UV transform.
    /// </summary>
    public partial class Material : Resource
    {
        readonly Dictionary<uint, Technique> techniques = new Dictionary<uint, Technique>();
        readonly Dictionary<string, Vector4> shaderParameters = new Dictionary<string, Vector4>();

        /// <summary>Face culling mode.</summary>
        public CullMode CullMode { get; set; }
        /// <summary>The diffuse image, or null.</summary>
        public Image DiffuseImage { get; private set; }
        /// <summary>UV repeat set by SetUVTransform.</summary>
        public Vector2 UVRepeat { get; private set; } = new Vector2(1, 1);
        /// <summary>Whether the engine freed the material; the stand-in never frees one.</summary>
        public bool IsDeleted { get { return false; } }

        /// <summary>A material of one colour with the "NoTexture" technique.</summary>
        public static Material FromColor(Color color)
        {
            Material m = new Material();
            m.SetTechnique(0, ResourceCache.GetBuiltin("Techniques/NoTexture.xml") as Technique);
            m.SetShaderParameter("MatDiffColor", new Vector4(color.R, color.G, color.B, color.A));
            return m;
        }

        /// <summary>A material that shows an image with the "Diff" technique.</summary>
        public static Material FromImage(Image image)
        {
            Material m = new Material { DiffuseImage = image };
            m.SetTechnique(0, ResourceCache.GetBuiltin("Techniques/Diff.xml") as Technique);
            return m;
        }

        /// <summary>Sets the technique at an index.</summary>
        public void SetTechnique(uint index, Technique tech, uint qualityLevel = 0, float lodDistance = 0f)
        {
            techniques[index] = tech;
        }

        /// <summary>The technique at an index, or null.</summary>
        public Technique GetTechnique(uint index)
        {
            techniques.TryGetValue(index, out Technique t);
            return t;
        }

        /// <summary>Sets a shader parameter.</summary>
        public void SetShaderParameter(string name, Vector4 value)
        {
            shaderParameters[name] = value;
        }

        /// <summary>A shader parameter's value; (0, 0, 0, 0) when never set.</summary>
        public Vector4 GetShaderParameter(string name)
        {
            shaderParameters.TryGetValue(name, out Vector4 v);
            return v;
        }

        /// <summary>Sets the texture coordinate offset, rotation (degrees) and repeat.</summary>
        public void SetUVTransform(Vector2 offset, float rotation, Vector2 repeat)
        {
            UVRepeat = repeat;
        }
    }

    /// <summary>
    /// Finds and caches resources by name: first as a file under one of the application's
    /// resource folders (relative to the working directory), then among the engine's built-in
    /// resources. A name found in neither gives null, as in Urho.
    /// </summary>
    public partial class ResourceCache
    {
        static readonly Dictionary<string, Resource> builtins = new Dictionary<string, Resource>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Resource> loaded = new Dictionary<string, Resource>(StringComparer.OrdinalIgnoreCase);
        readonly string[] resourceFolders;

        static ResourceCache()
        {
            foreach (string shape in new[] { "Box", "Sphere", "Cone", "Cylinder", "Torus" })
                builtins.Add("Models/" + shape + ".mdl", new Model { Name = "Models/" + shape + ".mdl" });
            // The techniques gdf_InstanceModel builds: NoTexture or Diff, then a blend kind.
            foreach (string texture in new[] { "NoTexture", "Diff" })
                foreach (string kind in new[] { "", "Add", "Multiply", "Unlit", "Alpha", "UnlitAlpha" })
                    builtins.Add("Techniques/" + texture + kind + ".xml", new Technique { Name = "Techniques/" + texture + kind + ".xml" });
        }

        internal ResourceCache(string[] resourceFolders)
        {
            this.resourceFolders = resourceFolders;
        }

        /// <summary>The built-in resource of that name, or null.</summary>
        internal static Resource GetBuiltin(string name)
        {
            builtins.TryGetValue(name, out Resource r);
            return r;
        }

        /// <summary>
        /// Full path of the file for a resource name under the resource folders, or "" when there
        /// is none.
        /// </summary>
        public string GetResourceFileName(string name)
        {
            if (string.IsNullOrEmpty(name)) return "";
            foreach (string folder in resourceFolders)
            {
                string path = Path.GetFullPath(Path.Combine(folder, name));
                if (File.Exists(path)) return path;
            }
            return "";
        }

        /// <summary>The model of that name, or null.</summary>
        public Model GetModel(string name) { return get<Model>(name); }
        /// <summary>The technique of that name, or null.</summary>
        public Technique GetTechnique(string name) { return get<Technique>(name); }
        /// <summary>The image of that name, or null.</summary>
        public Image GetImage(string name) { return get<Image>(name); }
        /// <summary>The material of that name, or null.</summary>
        public Material GetMaterial(string name) { return get<Material>(name); }

        /// <summary>A project file first (loaded once, then cached), else a built-in, else null.</summary>
        T get<T>(string name) where T : Resource, new()
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (loaded.TryGetValue(name, out Resource r)) return r as T;
            if (GetResourceFileName(name) != "")
            {
                T resource = new T { Name = name };
                loaded[name] = resource;
                return resource;
            }
            return GetBuiltin(name) as T;
        }
    }
}
