/*
 * Laser tower that fires at the first enemy in range every 30 frames. It draws a beam from just
 * above the tower to the enemy and subtracts Damage from the enemy's Health at once, with no
 * projectile.
 */
using System;
using GDF;

namespace GDF_example_towerdefence
{
    public class instance_lasertower : Tower
    {
        public instance_lasertower(uint id) : base(id) { }

        protected override void Start()
        {
            base.Start();

            FireInterval = 30;
            Range = 5;
            Target = TowerTarget.First;
            Damage = 20;

            Model.SetMdl("Tower.mdl");
            Model.SetTexture("TowerRed.png");
            Model.Size = Urho.Vector3.One * 1;

        }
        protected override void Step()
        {
            base.Step();
            // The upgrade shortens the interval to 20 and extends the range to 6; damage stays at
            // 20.
            if (IsUpgraded)
            {
                FireInterval = 20;
                Range = 6;
            }
        }

        protected override void FireWeapon(instance_enemy enemy)
        {
            Sounds.Play("laser.wav");

            Urho.Vector3 positionOffset = new Urho.Vector3(0, 0.15f, 0);
            // The beam is centred halfway between the muzzle, 0.15 above the tower, and the enemy.
            // Adding 90 to the pitch turns the cylinder's long Y axis along that line, and the
            // tower model turns to face the same way.
            Urho.Vector3 instancePosition = (Position + positionOffset + enemy.Position) / 2.0f;
            Urho.Vector3 direction = Methods._3D_DirectionBetweenPoints(Position + positionOffset, enemy.Position);
            direction.X += 90;
            FacingDirection.Y = direction.Y - 90;
            FacingDirection.Z = 90 - direction.X;


            // Beam length uses only the horizontal distance.
            float distance = _2D_DistanceToInstance(enemy);

            Instance laser = Game.CurrentRoom.InstanceCreate(instancePosition, typeof(instance_laser));
            laser.FacingDirection = direction;
            laser.Model.Size.Y = distance;
            laser.Update();

            Instance effect = Game.CurrentRoom.InstanceCreate(instancePosition, typeof(instance_laserEffect));
            effect.FacingDirection = direction;
            effect.Model.Size.Y = distance;
            effect.Update();

            enemy.Health -= Damage;
        }

    }
}
