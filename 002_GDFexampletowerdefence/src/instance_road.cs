/*
 * Road tile with a box collider. Enemies steer by probing for these ahead and to the sides.
 */
using GDF;

namespace GDF_example_towerdefence
{
    public class instance_road : Instance
    {
        public instance_road(uint id) : base(id) { }

        protected override void Start()
        {
            Collider.SetBox();
            Model.SetBox();
            Model.SetTexture("floor.jpg");
            }
        protected override void Step()
        {
        }
    }
}
