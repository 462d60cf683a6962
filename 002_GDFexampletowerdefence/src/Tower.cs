/*
 * Base class for the laser and bomb towers. Start puts a platform under the tower and checks for a
 * nearby upgrade disc. Step counts a reload timer down, picks a target and leaves the weapon
 * effect to the subclass's FireWeapon. Subclasses set FireInterval, Range, Target and Damage in
 * their own Start after calling base.Start, and read IsUpgraded in Step.
 */
using System;
using System.Linq;
using GDF;

namespace GDF_example_towerdefence
{
    public abstract class Tower : Instance
    {
        /// <summary>
        /// Set here in Start or by instance_upgradeRange.Start, whichever of the two objects is
        /// created second.
        /// </summary>
        public bool IsUpgraded;

        public enum TowerTarget
        {
            Close,
            First
        }
        protected abstract void FireWeapon(instance_enemy enemy);
        protected int FireInterval = 30;
        protected float Range = 5;
        protected TowerTarget Target = TowerTarget.First;
        protected float Damage = 20;

        /// <summary>
        /// Starts at 30 whatever FireInterval is, so a new tower waits 30 frames before its first
        /// possible shot.
        /// </summary>
        int reload = 30;

        public Tower(uint id) : base(id) { }

        protected override void Start()
        {
            //create towerplatfom at tower position!
            Game.CurrentRoom.InstanceCreate(X, 0.5f, Z, typeof(instance_towerplatform));

            if (_2D_DistanceToInstance(typeof(instance_upgradeRange)) <= Setup.UpgradeTowerRange)
            {
                IsUpgraded = true;
            }
        }

        protected override void Step()
        {
            reload--;
            // Reload is reset only after a shot. With no enemy in range it stays at or below zero,
            // and the tower fires on the first frame an enemy comes in range.
            if (reload <= 0)
            {
                // First fires at the first in-range enemy in the order the room returns them.
                // Close picks the nearest enemy and fires only if that enemy is in range.
                if (Target == TowerTarget.First)
                {
                    foreach (Instance inst in Game.CurrentRoom.GetInstancesByType(typeof(instance_enemy)))
                    {
                        if (_2D_DistanceToInstance(inst) < Range)
                        {
                            FireWeapon(inst as instance_enemy);
                            reload = FireInterval;
                            break;
                        }
                    }
                    
                }
                else if (Target == TowerTarget.Close)
                {
                    instance_enemy closest = InstanceNearest(typeof(instance_enemy)) as instance_enemy;
                    if (closest != null && _2D_DistanceToInstance(closest) < Range )
                    {
                        FireWeapon(closest);
                        reload = FireInterval;
                    }
                }
            }
        }
    }
}
