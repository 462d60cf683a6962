/*
 * Bomb tower that leads its target. It predicts where the nearest enemy will be when the bomb
 * arrives, aims there, and gives the bomb an upward speed based on that flight time.
 */
using System;
using GDF;

namespace GDF_example_towerdefence
{
    public class instance_bombtower : Tower
    {
        public instance_bombtower(uint id) : base(id) { }

        protected override void Start()
        {
            base.Start();

            FireInterval = 70;
            Range = 4;
            Target = TowerTarget.Close;
            Damage = 25;

            Model.SetMdl("TowerBomb.mdl");
            Model.SetTexture("Tower.png");
            Model.Size = Urho.Vector3.One;

        }
        protected override void Step()
        {
            base.Step();
            // Upgraded stats are reapplied every frame after the base reload logic, so an upgrade
            // received at any time takes effect from the next reload.
            if (IsUpgraded)
            {
                FireInterval = 50;
                Damage = 30;
                Range = 5;
            }
        }


        protected override void FireWeapon(instance_enemy enemy)
        {
            Sounds.Play("bombfire.wav");

            float bombSpeed = 0.2f;
            float distance = _2D_DistanceToInstance(enemy);
            // Example: an enemy 3 units away gives 3 / 0.2 = 15 frames. At Drivingspeed 0.03 it
            // moves 0.45 along its current facing, and the distance and frame count are then
            // recomputed for that predicted point. Turns along the road are not predicted.
            float framesBeforeImpact = distance / bombSpeed;

            Urho.Vector3 enemyDestination = Methods._2D_PositionAdd(enemy.Position, enemy.FacingDirection.Y, enemy.Drivingspeed * framesBeforeImpact);

            float bombFireDirection = Methods._2D_DirectionBetweenPoints(Position, enemyDestination);

            distance = Methods._2D_DistanceBetweenPoints(Position, enemyDestination);
            framesBeforeImpact = distance / bombSpeed;
            
            instance_bomb bomb = Game.CurrentRoom.InstanceCreate(Position, typeof(instance_bomb)) as instance_bomb;
            bomb._2D_MotionSet(bombFireDirection, bombSpeed);
            bomb.Speed.Y = calculateBombYspeed(framesBeforeImpact,bomb.Gravity);
            bomb.Damage = Damage;
            FacingDirection.Y = bombFireDirection -90;
            FacingDirection.Z = 290 + 45* (bomb.Speed.Y + bombSpeed)/bombSpeed;

        }

        float calculateBombYspeed(float framesBeforeImpact,float gravity)
        {
            float bombYspeed = 0;
            // Adds gravity once for each whole step below frames / 2, that is ceil(frames / 2)
            // times. For example, 15 frames gives 8 × 0.02 = 0.16.
            for (int i = 0; i < framesBeforeImpact / 2.0f; i++)
            {
                bombYspeed += gravity;
            }
            return bombYspeed;
        }



    }
}
