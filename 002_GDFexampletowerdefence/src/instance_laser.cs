/*
 * Short red beam cylinder whose position, facing and length are set by the laser tower.
 */
using GDF;

namespace GDF_example_towerdefence
{
    public class instance_laser : Instance
    {
        int framesAlive = 10;

        public instance_laser(uint id) : base(id) { }
        protected override void Start()
        {
            Model.SetCylinder();
            Model.SetColor(Urho.Color.Red);
            Model.Size.X = 0.05f;
            Model.Size.Z = 0.05f;
            Model.SetMaterial(Enums.Material.ParallaxMat_specular, Urho.Color.Red);
        }


        protected override void Step()
        {
            // Brightness falls linearly from 255 with 10 frames left to 25 with 1 left, and the
            // beam is destroyed after its tenth step.
            byte brightness = (byte)(framesAlive / 10.0f * 255);
            Model.SetMaterial(Enums.Material.ParallaxMat_specular, Urho.Color.FromByteFormat(brightness, 0, 0, 255));
            framesAlive--;

            if (framesAlive == 0)
            {
                Destroy(true);
            }
        }
    }
}
