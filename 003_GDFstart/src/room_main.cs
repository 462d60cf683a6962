/*
 * The first room: it creates one block when it starts and exits the game on Escape.
 */
namespace GDF_start
{
    public class room_main : GDF.Room
    {
        protected override void Start()
        {
            InstanceCreate(0,0.5f, 0, typeof(instance_block));
        }
        protected override void Step()
        {
            // Polled on each Step.
            if (GDF.Game.Input.GetKey(Urho.Key.Esc))
                GDF.Game.Exit();
        }
    }
}
