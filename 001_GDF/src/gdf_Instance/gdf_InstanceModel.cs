/*
 * Manages an instance's visible mesh: a StaticModel on the owner's mesh node, its shape, and a
 * material built from a texture or a color plus a technique and shader parameters. Shape setters
 * replace the model and reset the texture to unknown.png, so texture or color must be set after
 * the shape. Material choices are kept in fields and reapplied by updateMaterialParameters, which
 * picks the technique and puts one material into slots 0 to numberOfMaterials-1. gdf_Update
 * places, rotates, scales and pivots the node each frame.
 */
using System;
using Urho;

namespace GDF.gdf_Instance
{
    public class gdf_InstanceModel
    {
        Instance owner;
        /// <summary>
        /// Null after Delete; methods that call into model directly need a shape set first.
        /// </summary>
        public StaticModel model = null;

        Material material;

        Vector3 pivot_direction = Vector3.Zero;
        float pivot_length = 0;

        public Vector3 Rotation;
        public Vector3 Offset;

        public int NumberOfMaterials { get => numberOfMaterials; }

        /// <summary>
        /// Built from mat_diffColor, which SetTexture leaves as it is.
        /// </summary>
        public Color Color { get{ return new Color(mat_diffColor.X, mat_diffColor.Y, mat_diffColor.Z, mat_diffColor.W); } }

        /// <summary>
        /// Null marks a color material, which selects a "NoTexture" technique; a file name selects
        /// a "Diff" technique.
        /// </summary>
        string mat_texture = null;
        Vector4 mat_diffColor = Vector4.One;
        Vector4 mat_specColor = new Vector4(0, 0, 0, 1);

        /// <summary>
        /// Technique suffix; empty is the plain variant.
        /// </summary>
        string mat_technique = "";

        /// <summary>
        /// How many model slots updateMaterialParameters fills; it must not exceed the model's slot
        /// count.
        /// </summary>
        int numberOfMaterials = 1;

        Enums.Shapes shape = Enums.Shapes.Box;
        public Enums.Shapes Shape { get { return shape; } }

        public Vector3 Size = Vector3.One;

        public bool DrawShadow = true;

        public gdf_InstanceModel(Instance owner)
        {
            this.owner = owner;
            // Every new model starts as a box with the unknown.png texture.
            SetBox();
        }

        public void SetShape(Enums.Shapes shape)
        {
            // Mdl and NoShape have no branch here, so passing them changes nothing.
            if (shape == Enums.Shapes.Box) SetBox();
            else if (shape == Enums.Shapes.Cone) SetCone();
            else if (shape == Enums.Shapes.Cylinder) SetCylinder();
            else if (shape == Enums.Shapes.HalfSphere) SetHalfSphere();
            else if (shape == Enums.Shapes.Sphere) SetSphere();
            else if (shape == Enums.Shapes.Torus) SetTorus();
        }
        public void SetBox() {
            setMdlRoot("Models/Box.mdl");
            shape = Enums.Shapes.Box;
        }

        public void SetSphere()
        {
            setMdlRoot("Models/Sphere.mdl");
            shape = Enums.Shapes.Sphere;
        }

        public void SetCone()
        {
            setMdlRoot("Models/Cone.mdl");
            shape = Enums.Shapes.Cone;
        }

        public void SetCylinder()
        {
            setMdlRoot("Models/Cylinder.mdl");
            shape = Enums.Shapes.Cylinder;
        }

        public void SetTorus()
        {
            setMdlRoot("Models/Torus.mdl");
            shape = Enums.Shapes.Torus;
        }

        public void SetHalfSphere() {
            setMdlRoot("HalfSphere.mdl");
            shape = Enums.Shapes.HalfSphere;
        }

        private void setMdlRoot(string mdlFile)
        {
            // Returns without changing anything once the node is deleted; the caller still records
            // the new shape.
            if (owner.gdf_Node_Mesh.IsDeleted) return;
            try
            {
                owner.gdf_Node_Mesh.RemoveAllComponents();
                model = owner.gdf_Node_Mesh.CreateComponent<StaticModel>();
                model.Model = Game.gdf_Window.ResourceCache.GetModel(mdlFile);
                // Resetting the texture also rebuilds the material through
                // updateMaterialParameters, so earlier texture choices are lost on every shape
                // change.
                SetTexture("unknown.png");
            }
            catch
            {
                owner.gdf_Node_Mesh.RemoveAllComponents();
                model = owner.gdf_Node_Mesh.CreateComponent<StaticModel>();
                model.Model = Game.gdf_Window.ResourceCache.GetModel(mdlFile);
                SetTexture("unknown.png");
            }
            
        }

        public void SetMdl(string mdlFile, int numberOfMaterials = 1)
        {
            Methods.ThrowExceptionWhenFileNotExists("Data/Models/" + mdlFile);

            // Set before setMdlRoot, because the SetTexture call inside it already fills this many
            // material slots.
            this.numberOfMaterials = numberOfMaterials;

            setMdlRoot("Models/" + mdlFile);
            shape = Enums.Shapes.Mdl;
        }

        /// <summary>
        /// A length of 0 turns pivoting off; otherwise gdf_Update moves the node along
        /// FacingDirection by this length.
        /// </summary>
        public void Pivot(Vector3 direction, float length)
        {
            pivot_direction = direction;
            pivot_length = length;
        }
        public void Pivot(float length)
        {
            Pivot(Vector3.Zero, length);
        }



        public void SetTexture(string filename, float repeatX = 1, float repeatY = 1, float rotation = 0)
        {
            Methods.ThrowExceptionWhenFileNotExists("Data/Textures/" + filename);

            mat_texture = filename;
            // A new material replaces the old one; the stored diffuse and specular values and the
            // technique are applied to it below.
            material = Material.FromImage(Game.gdf_Window.ResourceCache.GetImage("Textures/" + mat_texture));

            // The repeat values tile the texture: repeatX 2 shows it twice across.
            material.SetUVTransform(new Vector2(0, 0), rotation, new Vector2(repeatX, repeatY));
            if (model != null)
            {
                model.Material = material;
            }
            updateMaterialParameters();
        }

        public void SetColor(Color color)
        {
            // Clearing the texture switches the technique to its "NoTexture" form in
            // updateMaterialParameters.
            mat_texture = null;
            mat_diffColor = new Vector4(color.R, color.G, color.B, color.A);
            
            material = Material.FromColor(color);

            if (model != null)
            {
                try
                {
                    model.Material = material;
                }
                catch
                {
                    model.Material = material;
                }
            }
            updateMaterialParameters();
        }

        public void SetMaterialList(string filename)
        {
            Methods.ThrowExceptionWhenFileNotExists("Data/Models/" + filename);

            try
            {
                // Applies the list directly to the model. The next SetTexture, SetColor or
                // SetMaterial overwrites the slots it filled.
                model.ApplyMaterialList(Game.gdf_Window.ResourceCache.GetResourceFileName("Models/" + filename));
            }
            catch
            {
                throw new Exception("Kan de materialenlijst niet instellen. Controlleer of alle bestanden waar de lijst naar verwijst bestaan.");
            }
        }

        public void SetMaterial(Enums.Material material, Color color, Color reflection, byte reflectiveStrength = 2, byte reflectionSmoothness = 50)
        {
            // Maps the enum to a technique suffix; any other value keeps the previous suffix.
            // Alpha with a texture gives "DiffAlpha", and without one "NoTextureAlpha".
            if (material == Enums.Material.Add)
            {
                mat_technique = "Add";
            }
            if (material == Enums.Material.Multiply)
            {
                mat_technique = "Multiply";
            }
            if (material == Enums.Material.Normal)
            {
                mat_technique = "";
            }
            if (material == Enums.Material.Unlit)
            {
                mat_technique = "Unlit";
            }
            if (material == Enums.Material.Alpha)
            {
                mat_technique = "Alpha";
            }

            // Smoothness is stored in the specular W component and is kept at 1 or more.
            if (reflectionSmoothness < 1) reflectionSmoothness = 1;

            mat_diffColor = new Vector4(color.R, color.G, color.B, color.A);

            // Reflection (0.5,0.5,0.5) at strength 2 with smoothness 50 gives the specular vector
            // (1,1,1,50).
            mat_specColor = new Vector4(reflection.R * reflectiveStrength, reflection.G * reflectiveStrength, reflection.B * reflectiveStrength, reflectionSmoothness);
            updateMaterialParameters();
        }
        public void SetMaterial(Enums.Material material, Color color)
        {
            SetMaterial(material, color, Color.Black);
        }
        public void SetMaterial(Enums.Material material)
        {
            // Turns the stored 0–1 diffuse back into bytes so the current color is kept; 0.5
            // becomes 127 because the byte cast drops the fraction.
            SetMaterial(material, Color.FromByteFormat((byte)(this.mat_diffColor.X * 255), (byte)(this.mat_diffColor.Y * 255), (byte)(this.mat_diffColor.Z * 255), (byte)(this.mat_diffColor.W * 255)), Color.Black);
        }

        /// <summary>
        /// The enum name is used as the file name under Techniques/; an empty slot index throws.
        /// </summary>
        public void SetUrhoTechnique(uint materialIndex, uint techniqueIndex, Enums.Techniques technique)
        {
            Material material = model.GetMaterial(materialIndex);
            if (material == null) throw new Exception("Geen materiaal gevonden op index " + materialIndex);

            Technique nTechnique = Game.gdf_Window.ResourceCache.GetTechnique("Techniques/" + technique.ToString() + ".xml");

            material.SetTechnique(techniqueIndex, nTechnique);
        }

        public void SetUrhoMaterial(uint index, Material material)
        {
            // Bypasses the stored material fields, so the next updateMaterialParameters call
            // overwrites this slot.
            model.SetMaterial(index, material);
        }
        public Material GetUrhoMaterial(uint index)
        {
            return model.GetMaterial(index);
        }

        private void updateMaterialParameters()
        {
            // Does nothing until both a material and a model exist.
            if (material == null || model == null) return;
            if (material.IsDeleted)
            {
                // A deleted material is replaced by whatever slot 0 holds; it throws if that slot
                // is also missing or deleted.
                material = model.GetMaterial(0);
                if (material == null || material.IsDeleted)
                {
                    throw new Exception("Error bij het instellen van het materiaal");
                }
            }

            // Example: a textured material with the Add suffix loads Techniques/DiffAdd.xml; a
            // color material with the plain suffix loads Techniques/NoTexture.xml.
            string techniqueName = mat_technique;
            if (mat_texture == null)
            {
                techniqueName = "NoTexture" + techniqueName;
            }
            else
            {
                techniqueName = "Diff"+techniqueName;
            }

            material.SetTechnique(0, Game.gdf_Window.ResourceCache.GetTechnique("Techniques/" + techniqueName + ".xml"));
            material.SetShaderParameter("MatDiffColor", mat_diffColor);
            material.SetShaderParameter("MatSpecColor", mat_specColor);

            try
            {
                // The same material object goes into each slot, so all of them share one set of
                // parameters.
                for (uint i = 0; i < numberOfMaterials; i++)
                {
                    model.SetMaterial(i, material);
                }
            }
            catch
            {
                throw new Exception("Verkeerde hoeveelheid materialen ingesteld voor model van " + owner.GetType().Name);
            }
        }

        public void Delete()
        {
            // The material field is kept, so gdf_Update does not recreate a model; setting a shape
            // again brings the mesh back.
            owner.gdf_Node_Mesh.RemoveAllComponents();
            shape = Enums.Shapes.NoShape;
            model = null;
        }

        public void ShowInsideFaces()
        {
            if (model != null)
            {
                // Changes only the material in place now; SetTexture and SetColor assign a new
                // material without this setting.
                model.Material.CullMode = CullMode.None;
            }
        }

        public void gdf_Update()
        {
            // Lazily creates the default textured material when none exists.
            if (material == null)
            {
                SetTexture("unknown.png");
            }

            if (model != null)
            {
                if (model.IsDeleted == true)
                {
                    // Once the model is deleted, the node is no longer moved.
                    return;
                }
                model.CastShadows = DrawShadow;
            }
            // Euler angles: the model's own Rotation is added per axis to the owner's
            // FacingDirection.
            Quaternion rotation = new Quaternion(Rotation.X + owner.FacingDirection.X, Rotation.Y + owner.FacingDirection.Y, Rotation.Z + owner.FacingDirection.Z);
            

            owner.gdf_Node_Mesh.Position = owner.Position + Offset;
            owner.gdf_Node_Mesh.Rotation = rotation;
            owner.gdf_Node_Mesh.SetWorldScale(Size);

            if (pivot_length != 0)
            {
                // With a pivot, this position replaces the one set above, moving the mesh by
                // pivot_length from owner.Position + Offset along the facing direction.
                owner.gdf_Node_Mesh.Position = GDF.Methods._3D_PointInDirection(owner.Position + Offset, owner.FacingDirection, pivot_length, pivot_direction);
            }
        }
    }
}
