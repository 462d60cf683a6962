using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using GDF;
using GDF_example_towerdefence;
using Urho;
using Xunit;

namespace GDF.Tests
{
    /// <summary>
    /// Playing tower defence through 002's room_main behind the version check, and the version check
    /// itself.
    /// </summary>
    public class GameTests
    {
        const int Laser = 0, Bomb = 1, Upgrade = 2, Money = 3;

        /// <summary>Starts room_main with no saved highscore and runs its first frame.</summary>
        static room_main Begin()
        {
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data/towerdefence.json"));
            room_main room = Harness.Start<room_main>();
            Harness.Step();
            return room;
        }

        static void ClickAt(float x, float y)
        {
            Harness.MoveCursor(x, y);
            Harness.Click();
        }

        /// <summary>Clicks the top face of the tile at (x, 0, z) as the camera shows it.</summary>
        static void ClickTile(int x, int z)
        {
            Vector2 p = Harness.Room.GetWorldTo2Dposition(new Vector3(x, 0.5f, z));
            ClickAt(p.X, p.Y);
        }

        /// <summary>Clicks a shop button (0 laser, 1 bomb, 2 upgrade, 3 money), then a tile.</summary>
        static void Buy(int kind, int x, int z)
        {
            ClickAt(kind < 2 ? 3 : 8, Harness.Room.UIHeight - (kind % 2 == 0 ? 2.5f : 1));
            ClickTile(x, z);
        }

        static void NextWave() { ClickAt(16, Harness.Room.UIHeight - 1); }

        /// <summary>The engine element shown on screen for a 2D element of the room.</summary>
        static UIElement Shown(string name)
        {
            foreach (UIElement e in Harness.Window.UI.Root.Children)
            {
                if (e.Name == name) return e;
            }
            return null;
        }

        static string TextOf(string name) { return ((Text)Shown(name)).Value; }

        /// <summary>The instance of a type standing on the tile at (x, z), or null.</summary>
        static Instance At(Type type, int x, int z)
        {
            foreach (Instance i in Harness.Room.GetInstancesByType(type))
            {
                if (Math.Abs(i.X - x) < 0.01f && Math.Abs(i.Z - z) < 0.01f) return i;
            }
            return null;
        }

        static int SavedHighscore()
        {
            DataBase db = new DataBase("towerdefence");
            db.Load();
            return db.GetInt("highscore");
        }

        /// <summary>A protected field of a tower.</summary>
        static object Field(object o, string name)
        {
            return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>Tower defence: buy a laser tower, start wave 1 and let the tower kill both tanks.</summary>
        [Fact]
        public void PlayOneWave()
        {
            room_main room = Begin();
            Assert.Equal(37, room.InstanceCount(typeof(instance_road)));
            Assert.Equal(32, room.InstanceCount(typeof(instance_ground)));
            Assert.Equal("Money: 150", TextOf("labelMoney"));
            Assert.Equal("Lives: 25", TextOf("labelLives"));
            Assert.Equal(Color.White, Shown("buttonCreateLaserTower").Color);

            Buy(Laser, -4, 4);
            Assert.NotNull(At(typeof(instance_lasertower), -4, 4));
            Assert.True(((instance_ground)At(typeof(instance_ground), -4, 4)).Occupied);
            Assert.Equal(70, room.Money);
            Assert.Equal(Color.Gray, Shown("buttonCreateLaserTower").Color);

            NextWave();
            Assert.Equal(1, room.Level);
            HashSet<Instance> tanks = new HashSet<Instance>();
            bool laserSeen = false;
            for (int f = 0; f < 3000 && !(f > 100 && room.InstanceCount(typeof(instance_enemy)) == 0); f++)
            {
                Harness.Step();
                tanks.UnionWith(room.GetInstancesByType(typeof(instance_enemy)));
                laserSeen |= room.InstanceExists(typeof(instance_laser));
            }
            Assert.Equal(2, tanks.Count);
            Assert.True(laserSeen);
            Assert.Equal(25, room.Lives);
            Assert.Equal(90, room.Money);
            Harness.Step();
            Assert.Equal("Money: 90", TextOf("labelMoney"));
            Assert.Equal("Wave 1", TextOf("labelWaves"));
        }

        /// <summary>
        /// Tower defence: tanks keep to the road and turn at its corners; one at the road's end costs a life;
        /// at 0 lives GAME OVER shows, play stops, the wave is saved as highscore (never lowered)
        /// and shown; F5 restarts the room.
        /// </summary>
        [Fact]
        public void TanksThatEscapeEndTheGame()
        {
            room_main room = Begin();
            room.Lives = 2;
            NextWave();
            List<float> turns = new List<float>();
            instance_enemy first = null;
            for (int f = 0; f < 3000 && !(f > 100 && room.InstanceCount(typeof(instance_enemy)) == 0); f++)
            {
                Harness.Step();
                foreach (Instance tank in room.GetInstancesByType(typeof(instance_enemy)))
                {
                    Assert.NotNull(At(typeof(instance_road), (int)Math.Round(tank.X), (int)Math.Round(tank.Z)));
                    if (tank.IsDestroyed)
                    {
                        Assert.InRange(tank.Z, -10.5f, -9.5f);
                    }
                }
                first = first ?? (instance_enemy)room.GetInstanceByType(typeof(instance_enemy));
                if (first != null && (turns.Count == 0 || turns[turns.Count - 1] != first.FacingDirection.Y)) turns.Add(first.FacingDirection.Y);
            }
            Assert.Equal(new float[] { 180, 90, 180, 270, 180 }, turns);
            Assert.Equal(0, room.Lives);
            Assert.Equal("GAME OVER", TextOf("gameover"));
            Assert.Equal(1, SavedHighscore());
            Harness.Step();
            Assert.Equal("Highscore: 1", TextOf("labelHighscore"));
            NextWave();
            Buy(Laser, -4, 4);
            Assert.Equal(1, room.Level);
            Assert.False(room.InstanceExists(typeof(instance_lasertower)));

            Harness.Input.SetKeyDown(Key.F5, true);
            Harness.Step();
            Harness.Input.SetKeyDown(Key.F5, false);
            Harness.Step(2);
            room_main again = (room_main)Harness.Room;
            Assert.NotSame(room, again);
            Assert.Equal(new object[] { 25, 150f, 0 }, new object[] { again.Lives, again.Money, again.Level });
            Assert.Null(Shown("gameover"));
            Assert.Equal("Highscore: 1", TextOf("labelHighscore"));
            again.Lives = 0;
            Harness.Step(2);
            Assert.Equal("GAME OVER", TextOf("gameover"));
            Assert.Equal(1, SavedHighscore());
        }

        /// <summary>
        /// Tower defence: each tower kind charges its price; an upgrade tower upgrades towers in range, built
        /// before or after it; a laser hits at once; a bomb explodes with a fifth of its damage,
        /// and on a tank after one hit; a money tower raises the kill reward.
        /// </summary>
        [Fact]
        public void TowerKindsDoTheirWork()
        {
            room_main room = Begin();
            room.Money = 5000;
            Buy(Laser, -4, 4);
            Buy(Bomb, -2, 4);
            Buy(Upgrade, -1, 4);
            Buy(Laser, 0, 4);
            Buy(Money, 1, 3);
            Assert.Equal(5000 - 80 - 200 - 500 - 80 - 400, room.Money);
            Tower far = (Tower)At(typeof(instance_lasertower), -4, 4);
            Tower bomber = (Tower)At(typeof(instance_bombtower), -2, 4);
            Tower near = (Tower)At(typeof(instance_lasertower), 0, 4);
            Assert.Equal(new[] { false, true, true }, new[] { far.IsUpgraded, bomber.IsUpgraded, near.IsUpgraded });
            Assert.Equal(new object[] { 5f, 5f, 6f }, new[] { Field(far, "Range"), Field(bomber, "Range"), Field(near, "Range") });

            NextWave();
            instance_bomb bomb = null;
            bool firstLaser = true, exploded = false;
            for (int f = 0; f < 3000 && !(f > 100 && room.InstanceCount(typeof(instance_enemy)) == 0); f++)
            {
                Harness.Step();
                if (firstLaser && room.InstanceExists(typeof(instance_laser)))
                {
                    firstLaser = false;
                    Assert.Equal(80, ((instance_enemy)room.GetInstanceByType(typeof(instance_enemy))).Health);
                }
                bomb = bomb ?? (instance_bomb)room.GetInstanceByType(typeof(instance_bomb));
                if (bomb != null && bomb.IsDestroyed && !exploded)
                {
                    exploded = true;
                    Assert.Equal(30, bomb.Damage);
                    instance_explosion blast = (instance_explosion)room.InstanceNearest(bomb.Position, typeof(instance_explosion));
                    Assert.Equal(6, blast.Damage);
                    Assert.Equal(bomb.Position, blast.Position);
                }
            }
            Assert.True(exploded);
            Assert.Equal(25, room.Lives);
            Assert.Equal(5000 - 1260 + 2 * 11, room.Money);

            // A bomb falling onto a tank, above the road, hits it once and bursts.
            instance_enemy tank = (instance_enemy)room.InstanceCreate(-5, 0.5f, 14, typeof(instance_enemy));
            bomb = (instance_bomb)room.InstanceCreate(-5, 1.3f, 14, typeof(instance_bomb));
            Harness.Step();
            Assert.Equal(new object[] { 50f, true }, new object[] { tank.Health, bomb.IsDestroyed });
        }

        /// <summary>
        /// Tower defence: an unaffordable button selects nothing, a right click drops the selection, a taken
        /// tile takes no second tower; wave n sends 2n tanks and "next wave" does nothing while a wave
        /// runs.
        /// </summary>
        [Fact]
        public void ShopAndWaveButtonRefuse()
        {
            room_main room = Begin();
            Buy(Bomb, -3, 4);
            ClickAt(3, room.UIHeight - 2.5f);
            Harness.Input.SetMouseButtonDown(MouseButton.Right, true);
            Harness.Step();
            Harness.Input.SetMouseButtonDown(MouseButton.Right, false);
            ClickTile(-3, 4);
            Assert.Equal(150, room.Money);
            Assert.Equal(0, room.InstanceCount(typeof(Tower)));

            Buy(Laser, -3, 4);
            room.Money = 1000;
            Buy(Laser, -3, 4);
            Assert.Equal(1000, room.Money);
            Assert.Equal(1, room.InstanceCount(typeof(Tower)));

            room.Level = 2;
            NextWave();
            HashSet<Instance> tanks = new HashSet<Instance>();
            for (int f = 0; f < 400; f++)
            {
                Harness.Step();
                tanks.UnionWith(room.GetInstancesByType(typeof(instance_enemy)));
                if (f == 200)
                {
                    NextWave();
                    Assert.Equal(Color.Gray, Shown("buttonNextWave").Color);
                }
            }
            Assert.Equal(3, room.Level);
            Assert.Equal(6, tanks.Count);
        }

        /// <summary>
        /// The version check asks the version server, which is refused here, so every
        /// question throws, a registration key file included.
        /// </summary>
        [Fact]
        public void VersionCheckRefuses()
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            Assert.Throws<WebException>(() => VersionControl.VersionIsActive);
            File.WriteAllText("registrationkey.txt", "GDF-TEST-KEY\n");
            try
            {
                Assert.Throws<WebException>(() => VersionControl.RegisteredTo);
            }
            finally
            {
                File.Delete("registrationkey.txt");
            }
        }
    }
}
