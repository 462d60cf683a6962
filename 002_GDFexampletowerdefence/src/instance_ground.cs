/*
 * Grass tile with a box collider that room_main's cursor raycast hits. Occupied is set once a
 * tower is built on it, so each tile holds one tower.
 */
using GDF;

namespace GDF_example_towerdefence
{
    public class instance_ground : Instance
    {
        public bool Occupied = false;
        public instance_ground(uint id) : base(id) { }

        protected override void Start()
        {
            Collider.SetBox();
            Model.SetBox();
            Model.SetTexture("grass1.jpg");
        }
        protected override void Step()
        {
        }
    }
}
