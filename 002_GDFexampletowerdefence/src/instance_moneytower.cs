/*
 * Passive tower with no Step logic. Each kill pays one extra coin for every money tower in the
 * room (see instance_enemy). It is lowered 0.2 so it sits on the ground.
 */
using GDF;

namespace GDF_example_towerdefence
{
    public class instance_moneytower : Instance
    {
        public instance_moneytower(uint id) : base(id) { }

        protected override void Start()
        {
            Collider.SetBox();
            Model.SetMdl("TowerMoney.mdl");
            Model.SetTexture("TowerGreen.png");
            Model.Size = Urho.Vector3.One * 0.8f;
             Position.Y -= 0.2f;
              
        }
        protected override void Step()
        {
        }
    }
}
