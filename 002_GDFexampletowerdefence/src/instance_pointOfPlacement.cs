/*
 * Green translucent cone that room_main moves above the hovered free ground tile while a tower is
 * chosen, and parks at (1000, 1000, 1000) otherwise.
 */
using GDF;

namespace GDF_example_towerdefence
{
    public class instance_pointOfPlacement : Instance
    {
        public instance_pointOfPlacement(uint id) : base(id) { }

        protected override void Start()
        {
           
            Model.SetCone();
            Model.Size = new Urho.Vector3(0.9f, 0.9f, 0.9f);
            Model.SetColor(Urho.Color.FromByteFormat(0, 255, 0, 255));
            Model.SetMaterial(Enums.Material.RenderPass_postalpha);
        }
        protected override void Step()
        {
        }
    }
}
