/*
 * Passive tower whose only effect is the instance_upgradeRange it spawns at its own position in
 * Start. It has no Step logic.
 */
using GDF;

namespace GDF_example_towerdefence
{
    public class instance_upgradetower : Instance
    {
        public instance_upgradetower(uint id) : base(id) { }

        protected override void Start()
        {
            Collider.SetBox();
            Model.SetMdl("TowerUpgrade.mdl");
            Model.SetTexture("TowerGreen.png");
            Model.Size = Urho.Vector3.One * 0.8f;
             Position.Y -= 0.2f;

            Game.CurrentRoom.InstanceCreate(Position, typeof(instance_upgradeRange));
        }
        protected override void Step()
        {
        }
    }
}
