/*
 * A green box object with a crate texture. Its collider matches its box model, and it has no
 * per-frame behaviour.
 */
namespace GDF_start
{
    public class instance_block : GDF.Instance
    {
        public instance_block(uint id) : base(id)
        {
       
        }
        protected override void Start()
        {
            // Both the collider and the model are set to boxes, so the collision shape matches
            // what is drawn.
            Collider.SetBox();
            Model.SetBox();
            Model.SetColor(Urho.Color.Green);
            Model.SetTexture("crate.jpg");
        }
        protected override void Step()
        {
        }
    }
}
