/*
 * A room instance that, on start, becomes a flat 100 by 1 by 100 box textured with grid.png; each
 * step does nothing.
 */
namespace GDF.gdf_Room
{
    public class gdf_Grid : Instance
    {
        public gdf_Grid(uint id) : base(id)
        {

        }

        protected override void Start()
        {
            this.Model.SetBox();
            this.Model.Size = new Urho.Vector3(100f, 1f, 100f);
            this.Model.SetTexture("grid.png", 1f, 1f, 0f);
        }
        
        protected override void Step()
        {
        }
    }
}
