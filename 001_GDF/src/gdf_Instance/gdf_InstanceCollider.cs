/*
 * Stores an instance's collision shape (none, sphere or box) and its size. It can also show that
 * shape as a translucent green preview on the owner's collider node. Every change of shape or
 * visibility rebuilds the preview by clearing that node's components. gdf_Update keeps the node on
 * the owner's position and at Size world scale each frame. Shape and size are kept while the
 * preview is hidden, so setting Visible later shows the current shape.
 */
using Urho;
using Urho.Shapes;

namespace GDF.gdf_Instance
{
    public class gdf_InstanceCollider
    {
        Instance owner;

        Enums.Shapes shape;
        public Enums.Shapes Shape { get { return shape; } }


        Vector3 size = Vector3.One;
        public Vector3 Size { get { return size; } }

        bool visible = false;
        public bool Visible
        {
            get { return visible; }
            set {
                visible = value;
                resetShape();
            }
        }

        public gdf_InstanceCollider(Instance owner)
        {
            this.shape = Enums.Shapes.NoShape;
            this.owner = owner;
        }

        public void SetSphere(float diameter = 1)
        {
            shape = Enums.Shapes.Sphere;
            // A diameter of 2 gives the size (2,2,2), which gdf_Update applies as the node's world
            // scale.
            size = Vector3.One * diameter;
            resetShape();
        }

        public void SetBox(Vector3 size)
        {
            shape = Enums.Shapes.Box;
            this.size = size;
            resetShape();
        }

        public void SetBox()
        {
            SetBox(Vector3.One);
        }

        public void Delete()
        {
            // Resets the shape and takes an existing preview away with it.
            shape = Enums.Shapes.NoShape;
            resetShape();
        }





        private void resetShape()
        {
            // A deleted node gets no preview, but the shape and size fields above it are already
            // updated.
            if (owner.gdf_Node_Collider.IsDeleted) return;
            // Clears every component on the collider node, so that node should hold nothing but
            // this preview.
            owner.gdf_Node_Collider.RemoveAllComponents();

            // A hidden collider or NoShape leaves the node empty.
            if (Visible)
            {
                if (shape == Enums.Shapes.Box)
                {
                    var c = owner.gdf_Node_Collider.CreateComponent<Box>();
                    // An alpha of 92 out of 255 makes the preview see-through.
                    c.Color = Color.FromByteFormat(0, 255, 0, 92);
                    c.CastShadows = false;
                    c.Material = createMaterial();
                }

                if (shape == Enums.Shapes.Sphere)
                {
                    var c = owner.gdf_Node_Collider.CreateComponent<Sphere>();
                    c.Color = Color.FromByteFormat(0, 255, 0, 92);
                    c.CastShadows = false;
                    c.Material = createMaterial();
                }
            }
        }

        /// <summary>
        /// A new material is made on every rebuild; the unlit alpha technique with a diffuse alpha
        /// of 0.3 keeps the preview translucent and unaffected by lights.
        /// </summary>
        private Material createMaterial()
        {
            Material materiaal = Material.FromColor(Color.Green);
            materiaal.SetTechnique(0, Game.gdf_Window.ResourceCache.GetTechnique("Techniques/NoTextureUnlitAlpha.xml"), 0, 0);
            materiaal.SetShaderParameter("MatDiffColor", new Vector4(0, 1, 0, 0.3f));
            materiaal.SetShaderParameter("MatSpecColor", new Vector4(0, 0, 0, 1f));
            return materiaal;
        }

        public void gdf_Update()
        {
            if (owner.gdf_Node_Collider != null && owner.gdf_Node_Collider.IsDeleted) return;

            owner.gdf_Node_Collider.Position = owner.Position;
            // World scale is set, so the preview matches Size regardless of any parent node's
            // scale.
            owner.gdf_Node_Collider.SetWorldScale(Size);
        }
    }
}
