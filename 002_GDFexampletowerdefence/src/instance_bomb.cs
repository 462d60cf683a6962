using GDF;

namespace GDF_example_towerdefence
{
    /// <summary>
    /// Projectile from the bomb tower that falls under gravity and bursts on an enemy, on the road
    /// or after 1000 frames.
    /// </summary>
    public class instance_bomb : Instance
    {
        int framesAlive = 1000;
        public float Damage = 50;

        public instance_bomb(uint id) : base(id) { }

        protected override void Start()
        {
            Collider.SetSphere(1);
            Model.SetCylinder();
            Model.SetColor(Urho.Color.Black);
            Model.Size = Urho.Vector3.One * 0.1f;
            Gravity = 0.02f;
        }
        protected override void Step()
        {
            if (DetectCollision(typeof(instance_road)))
            {
                Destroy(true);
            }
            // Only the first enemy hit takes direct damage, once: the bomb bursts on the hit, and
            // others are hit by the explosion only.
            Instance[] instances = DetectCollisions(typeof(instance_enemy));
            if (instances.Length != 0)
            {
                (instances[0] as instance_enemy).Health -= Damage;
                Destroy(true);
            }

            framesAlive--;
            if (framesAlive == 0)
            {
                Destroy(false);
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            instance_explosion exp = Game.CurrentRoom.InstanceCreate(Position, typeof(instance_explosion)) as instance_explosion;
            // Splash damage is a fifth of the direct damage and the blast grows with it: 25 damage
            // gives 5 splash and about 0.36 growth per frame.
            exp.Damage = Damage / 5.0f;
            exp.SizeMultiplier = Damage / 70.0f;

            Sounds.Play("explosionbomb.wav");
        }
    }
}
