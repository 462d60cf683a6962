/*
 * Drives a tank along the road tiles and turns it at corners. When the road ends, the tank is
 * removed and a life is lost. Each step it also loses Health to overlapping explosions, and at
 * zero it pays the room a kill reward and is destroyed. Lasers and bombs lower Health directly
 * from their own code.
 */
using System;
using System.Linq;
using GDF;

namespace GDF_example_towerdefence
{
    public class instance_enemy : Instance
    {
        public float Drivingspeed = 0.03f;
        public float Health = 100;
        public instance_enemy(uint id) : base(id) { }

        protected override void Start()
        {
            Collider.SetSphere(1);
            Model.SetMdl("Recon_Tank.mdl");
            Model.SetTexture("tank.png");
            FacingDirection.Y = 180;

        }
        protected override void Step()
        {
            _2D_PositionAdd(FacingDirection.Y, Drivingspeed);

            // DirectionFree of road means there is no road tile within 1.1 units that way. The
            // tank keeps going while road lies ahead; otherwise it turns toward whichever side
            // still has road, checking the −90 side first.
            if (_2D_DirectionFree(FacingDirection.Y, 1.1f, typeof(instance_road)))
            {
                if (!_2D_DirectionFree(FacingDirection.Y - 90, 1.1f, typeof(instance_road)))
                {
                    FacingDirection.Y -= 90;
                }
                else
                {
                    if (!_2D_DirectionFree(FacingDirection.Y + 90, 1.1f, typeof(instance_road)))
                    {
                        FacingDirection.Y += 90;
                    }
                    else
                    {
                        // No road ahead, left or right means the end of the road: removed without
                        // the kill effect and a life is lost, and no kill is paid.
                        Destroy(false);
                        Game.CurrentRoom.Lives--;
                        return;
                    }
                }

            }

            // Damage is taken on every step an explosion overlaps the tank, not once per
            // explosion.
            foreach (instance_explosion col in DetectCollisions(typeof(instance_explosion)))
            {
                Health -= col.Damage;
            }

            if (Health <= 0)
            {
                Destroy(true);
                // Reward example: wave 5 with one money tower gives 2 + 1 + (int)(9 − 2.5) = 9.
                // From wave 17 on, the wave bonus is 0.
                int baseReward = 2 + Game.CurrentRoom.InstanceCount(typeof(instance_moneytower));

                Game.CurrentRoom.Money += baseReward + (int)Math.Max(0, 9 - Game.CurrentRoom.Level / 2.0f);
            }
        }

        public override void OnDestroy()
        {
            // Tank explosions are only visual, with zero damage and a small growth rate.
            instance_explosion exp = Game.CurrentRoom.InstanceCreate(Position, typeof(instance_explosion)) as instance_explosion;
            exp.Damage = 0;
            exp.SizeMultiplier = 0.1f;
            Sounds.Play("explosiontank.wav");
        }
    }
}
