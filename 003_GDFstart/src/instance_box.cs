using Urho;
using Urho.Shapes;
using GDF;

namespace GDF_start
{
    public class instance_box : Instance
    {
        /// <summary>
        /// The id is passed to the base unchanged; this class keeps no state of its own.
        /// </summary>
        public instance_box(uint id) : base(id)
        {
        }

        /// <summary>
        /// Function which is called after instance is created.
        /// </summary>
        protected override void Start()
        {
            // The collision volume and the visible model are set separately, so both calls are
            // needed for a solid, visible box.
            Collider.SetBox();
            Model.SetBox();
            Model.SetTexture("crate.jpg", 1);
        }

        /// <summary>
        /// Function which is called in each frame.
        /// </summary>
        protected override void Step()
        {
        }
    }
}
