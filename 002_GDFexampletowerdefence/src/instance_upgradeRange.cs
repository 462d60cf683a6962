/*
 * Flat green translucent disc showing an upgrade tower's reach; its diameter is twice
 * UpgradeTowerRange. Its Start upgrades towers already within that range, and towers built later
 * check for the disc in their own Start, so build order does not matter.
 */
using GDF;

namespace GDF_example_towerdefence
{
    public class instance_upgradeRange : Instance
    {
        public instance_upgradeRange(uint id) : base(id) { }

        protected override void Start()
        {
            Model.SetCylinder();
            Model.Size = new Urho.Vector3(Setup.UpgradeTowerRange * 2, 0.1f, Setup.UpgradeTowerRange * 2);
            Model.SetColor(Urho.Color.Green);
            Model.SetMaterial(Enums.Material.RenderPass_postalpha, Urho.Color.FromByteFormat(0, 15, 0, 50));

            foreach (Tower inst in Game.CurrentRoom.GetInstancesByType(typeof(Tower)))
            {
                if (_2D_DistanceToInstance(inst) <= Setup.UpgradeTowerRange)
                {
                    inst.IsUpgraded = true;
                }
            }
        }

        protected override void Step()
        {
        }
    }
}
