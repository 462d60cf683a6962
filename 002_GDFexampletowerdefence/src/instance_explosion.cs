/*
 * A yellow sphere that grows by SizeMultiplier each step while it fades out. Its collider is
 * resized to match, so an enemy overlapping it loses Damage on every step. Start also spawns the
 * smaller orange inner sphere.
 */
using GDF;

namespace GDF_example_towerdefence
{
    public class instance_explosion : Instance
    {
        byte transparency = 255;
        public float SizeMultiplier = 0.25f;
        public float Damage = 10;
        public instance_explosion(uint id) : base(id) { }

        protected override void Start()
        {
            Collider.SetSphere(1);
            Model.SetSphere();
            Model.Size = Urho.Vector3.One;
            Model.DrawShadow = false;
            Model.SetColor(Urho.Color.Yellow);

            Game.CurrentRoom.InstanceCreate(Position, typeof(instance_explosion_inner));
        }
        protected override void Step()
        {
            Model.SetMaterial(Enums.Material.RenderPass_postalpha, Urho.Color.FromByteFormat(transparency, transparency, 0, 255));
            // The byte fades 255, 225, … 45, 15. After the eighth step it drops to 15 and the
            // explosion is destroyed, so with the default 0.25 growth it ends at size 3.
            transparency -= 30;

            Model.Size += Urho.Vector3.One * SizeMultiplier;
            Collider.SetSphere(Model.Size.X);
            if (transparency <= 30)
            {
                Destroy(true);
            }
        }
    }
}
