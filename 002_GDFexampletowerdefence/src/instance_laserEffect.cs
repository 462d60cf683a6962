/*
 * Wider bluish glow drawn around the laser beam and placed by the laser tower. It fades out over
 * 30 steps.
 */
using GDF;

namespace GDF_example_towerdefence
{
    public class instance_laserEffect : Instance
    {
        float framesAlive = 30;
        public instance_laserEffect(uint id) : base(id) { }
        protected override void Start()
        {
            Model.SetCylinder();
            Model.SetColor(Urho.Color.White);
            Model.Size.X = 0.1f;
            Model.Size.Z = 0.1f;
            Model.SetMaterial(Enums.Material.RenderPass_postalpha, Urho.Color.FromByteFormat(127, 127, 255, 255));

        }


        protected override void Step()
        {
            // framesAlive is a float, so 30 / 60 × 255 gives 127 on the first step, with blue at
            // that value and red and green at half of it. The == 0 test holds after 30 whole
            // decrements.
            byte brightness = (byte)(framesAlive / 60 * 255);
            Model.SetMaterial(Enums.Material.RenderPass_postalpha, Urho.Color.FromByteFormat((byte)(brightness/2), (byte)(brightness/2), brightness, 255));
            framesAlive--;

            if (framesAlive == 0)
            {
                Destroy(true);
            }
        }
    }
}
