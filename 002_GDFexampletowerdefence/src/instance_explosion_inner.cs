/*
 * Orange inner glow with no collider, spawned by instance_explosion. It grows 0.1 per step while
 * its alpha fades.
 */
using GDF;

namespace GDF_example_towerdefence
{
    public class instance_explosion_inner : Instance
    {
        byte transparency = 127;

        public instance_explosion_inner(uint id) : base(id) { }

        protected override void Start()
        {
            Model.SetSphere();
            Model.Size = Urho.Vector3.One * 0.5f;
            Model.DrawShadow = false;
            Model.SetColor(Urho.Color.FromByteFormat(255, 127, 0, 255));
        }
        protected override void Step()
        {
            Model.SetMaterial(Enums.Material.RenderPass_alpha, Urho.Color.FromByteFormat(255, 127, 0, transparency));
            transparency -= 40;

            Model.Size += Urho.Vector3.One * 0.1f;
            // Alpha goes 127, 87, 47, 7, so it lives three steps and ends at size 0.8.
            if (transparency <= 40)
            {
                Destroy(true);
            }
        }
    }
}
