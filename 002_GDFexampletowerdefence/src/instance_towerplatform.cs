/*
 * Base model with a box collider. Tower.Start creates one under each laser or bomb tower at height
 * 0.5.
 */
using GDF;

namespace GDF_example_towerdefence
{
    public class instance_towerplatform : Instance
    {
        public instance_towerplatform(uint id) : base(id) { }

        protected override void Start()
        {
            Collider.SetBox();
            Model.SetMdl("TowerPlatform.mdl");
            Model.SetTexture("Tower.png");
            Model.Size = Urho.Vector3.One * 0.8f;
        }
        protected override void Step()
        {
        }
    }
}
