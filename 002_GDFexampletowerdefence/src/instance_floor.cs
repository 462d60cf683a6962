/*
 * Flat 40 × 40 textured slab without a collider, matching the 40-unit room. room_main creates it
 * once under the map tiles.
 */
using GDF;

namespace GDF_example_towerdefence
{
    public class instance_floor : Instance
    {
        public bool Occupied = false;
        public instance_floor(uint id) : base(id) { }

        protected override void Start()
        {
            Model.SetBox();
            Model.SetTexture("IMGP5487_seamless.jpg");
            Model.Size = new Urho.Vector3(40, 0.1f, 40);
        }
        protected override void Step()
        {
        }
    }
}
