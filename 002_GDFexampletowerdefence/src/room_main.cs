/*
 * Runs the whole match. Start sets up the camera, light, road and ground tiles, HUD and placement
 * marker, and loads or creates the saved highscore. Each Step handles the exit and restart keys
 * and refreshes the HUD. It then either shows game over and saves a better wave count, or handles
 * buying and placing towers, starting waves and spawning enemies. Buying takes two steps: a shop
 * button stores the type and price in towerToPlace and priceToBuy, and a later left click on free
 * ground spends the money and builds the tower.
 */
using System;
using System.Linq;
using GDF;

namespace GDF_example_towerdefence
{
    public class room_main : Room
    {
        /// <summary>
        /// True whenever no enemy is alive. This also holds in the gaps between spawns, so callers
        /// pair it with enemiesToPlace == 0.
        /// </summary>
        bool waveStopped { get { return InstanceCount(typeof(instance_enemy)) == 0; } }

        /// <summary>
        /// Tower type chosen with a shop button and waiting to be placed; null means nothing is
        /// being placed. It is set together with priceToBuy, which is charged only when the tower
        /// is actually built.
        /// </summary>
        Type towerToPlace = null;
        Instance pointOfPlacement;

        int priceToBuy;

        /// <summary>
        /// Enemies still to spawn in the current wave, counted down by the spawner in Step.
        /// </summary>
        int enemiesToPlace;

        /// <summary>
        /// Best wave reached, shown on the HUD and loaded from and saved to dataBase.
        /// </summary>
        int highscore;
        DataBase dataBase;

        protected override void Start()
        {
            Size = Urho.Vector3.One * 40;

            // A fixed camera far from the scene with a 6.5 field of view gives an almost flat,
            // isometric-looking view of the board.
            Camera.SetCameraMode_Free();
            Camera.Position = new Urho.Vector3(-57,57 , -54);
            Camera.Rotation = new Urho.Vector3(36,45, 0);
            Camera.FieldOfView = 6.5f;
            
            Cursor.Visible = true;

            Light.Direction = new Urho.Vector3(-1.05f,-3.2f,1.45f);
            Light.Brightness = 0.6f;
            Light.Ambient = 0.6f;

            // Match state is reset before the HUD is built, because createUI reads Money and Lives
            // for its first labels.
            Level = 0;
            Lives = Setup.StartLives;
            Money = Setup.StartMoney;
            RemoveGrid();

            createLevel();
            createUI();
            
            // The marker must exist before the first Step, which moves it every frame.
            pointOfPlacement = InstanceCreate(0, 0, 0, typeof(instance_pointOfPlacement));
            InstanceCreate(0, 0, 0, typeof(instance_floor));
            dataBase = new DataBase("towerdefence");
            // On the first run the save is created with highscore 0, so the read below finds the
            // key.
            if (dataBase.ExistsOnHD())
            {
                dataBase.Load();
            }
            else
            {
                dataBase.SetInt("highscore", 0);
                dataBase.Save();
            }
            highscore = dataBase.GetInt("highscore");
            
        }

        

        protected override void Step()
        {
            if(Game.Input.GetKey(Urho.Key.Esc))
            {
                Game.Exit();
            }
            if (Game.Input.GetKeyPress(Urho.Key.F5))
            {
                Restart();
            }

            // The HUD is refreshed before game-over and input handling, so the labels show the
            // previous frame's values.
            updateUI();

            if (Lives <= 0) //game over
            {
                // Clamped because several tanks can reach the road's end in the same frame and
                // push Lives below zero.
                Lives = 0;
                // The game-over text also works as a once-only flag: the highscore check and save
                // run only on the first game-over frame.
                if(GetText2d("gameover") == null)
                {
                    Text2d txt = Text2dCreate("gameover", "GAME OVER", 10.7f, 6, 100);
                    txt.SetColor(Urho.Color.Red);
                    // The score is the wave number reached. For example, losing during wave 7
                    // saves 7 if the stored best is lower.
                    if (Level > dataBase.GetInt("highscore"))
                    {
                        dataBase.SetInt("highscore", Level);
                        dataBase.Save();
                    }
                    highscore = dataBase.GetInt("highscore");
                }
            }
            else
            {

                // A raycast from the cursor finds the ground tile under it, up to 10000 units
                // away. Road tiles are never hit, and occupied tiles are rejected below.
                instance_ground ground = DetectNearestRaycastIntersection_cursorToWorld(typeof(instance_ground), 10000) as instance_ground;
                if (ground != null && !ground.Occupied && towerToPlace != null)
                {
                    // The marker sits one unit above the tile; the tower itself is built at height
                    // 0.8 at the tile's X and Z.
                    Urho.Vector3 pos = new Urho.Vector3(ground.Position.X, ground.Position.Y + 1, ground.Position.Z);
                    pointOfPlacement.Position = pos;
                    if (Game.Input.MouseButtonLeft)
                    {
                        InstanceCreate(pos.X, 0.8f, pos.Z, towerToPlace);

                        // Marking the tile, charging the price and clearing towerToPlace together
                        // means one purchase builds exactly one tower on one tile.
                        ground.Occupied = true;
                        Money -= priceToBuy;
                        towerToPlace = null;
                        Sounds.Play("placetower.wav");
                    }
                }
                else
                {
                    // Parked far outside the 40-unit room so it is out of view when there is
                    // nothing to place.
                    pointOfPlacement.Position = Urho.Vector3.One * 1000;
                }

                // Shop buttons only select a tower and are ignored while money is short. A button
                // checked later in the same frame overrides an earlier one.
                if (GetImage2d("buttonCreateLaserTower").MouseButtonLeft && Money >= Setup.PriceLaserTower)
                {
                    towerToPlace = typeof(instance_lasertower);
                    priceToBuy = Setup.PriceLaserTower;
                }

                if (GetImage2d("buttonCreateBombTower").MouseButtonLeft && Money >= Setup.PriceBombTower)
                {
                    towerToPlace = typeof(instance_bombtower);
                    priceToBuy = Setup.PriceBombTower;
                }
                if (GetImage2d("buttonCreateUpgradeTower").MouseButtonLeft && Money >= Setup.PriceUpgradeTower)
                {
                    towerToPlace = typeof(instance_upgradetower);
                    priceToBuy = Setup.PriceUpgradeTower;
                }
                if (GetImage2d("buttonCreateMoneyTower").MouseButtonLeft && Money >= Setup.PriceMoneyTower)
                {
                    towerToPlace = typeof(instance_moneytower);
                    priceToBuy = Setup.PriceMoneyTower;
                }


                // A right click cancels the selection without charging anything.
                if (Game.Input.MouseButtonRight)
                {
                    towerToPlace = null;
                }

                // A new wave can start only when the last one is fully spawned and cleared. Wave n
                // spawns 2n tanks; for example, wave 3 gives 6.
                if (GetImage2d("buttonNextWave").MouseButtonLeft && waveStopped &&  enemiesToPlace == 0)
                {
                    Level++;
                    enemiesToPlace = Level * 2;
                    Sounds.Play("nextwave.wav");
                }

                if (enemiesToPlace > 0)
                {
                    // The spawn gap shrinks by 3 frames per wave, from 67 at wave 1 to 40 at wave
                    // 10, and is held at 2 from wave 23 on.
                    int requiredFrames = Math.Max(2, 70 - (Level*3));
                    // Spawning is tied to the global frame count, so the first tank of a wave can
                    // appear up to requiredFrames − 1 frames after the button press.
                    if (FrameCount % requiredFrames == 0)
                    {
                        // Tanks spawn on the road's starting tile at (-5, 14).
                        instance_enemy enem = InstanceCreate(-5, 0.5f, 14, typeof(instance_enemy)) as instance_enemy;
                        // Speed rises by 0.0052 per wave: 0.0252 at wave 1 and 0.072 at wave 10.
                        enem.Drivingspeed = 0.020f + 0.0052f * Level;
                        enemiesToPlace--;
                    }
                }
            }
        }



        /// <summary>
        /// Builds the fixed map on a one-unit grid at height 0. It lays 37 road tiles as one
        /// connected path from (-5, 14) to (-1, -10), then 32 ground tiles where towers can be
        /// placed. Road tiles must line up exactly, because enemies turn by probing 1.1 units for
        /// road ahead and to each side.
        /// </summary>
        private void createLevel()
        {
            //left vertical
            InstanceCreate(-1, 0, -10, typeof(instance_road));
            InstanceCreate(-1, 0, -9, typeof(instance_road));
            InstanceCreate(-1, 0, -8, typeof(instance_road));
            InstanceCreate(-1, 0, -7, typeof(instance_road));
            InstanceCreate(-1, 0, -6, typeof(instance_road));
            InstanceCreate(-1, 0, -5, typeof(instance_road));
            InstanceCreate(-1, 0, -4, typeof(instance_road));
            InstanceCreate(-1, 0, -3, typeof(instance_road));
            InstanceCreate(-1, 0, -2, typeof(instance_road));
            InstanceCreate(-1, 0, -1, typeof(instance_road));
            InstanceCreate(-1, 0, 0, typeof(instance_road));
            InstanceCreate(-1, 0, 1, typeof(instance_road));
            //up-right horizontal
            InstanceCreate(0, 0, 1, typeof(instance_road));
            InstanceCreate(1, 0, 1, typeof(instance_road));
            InstanceCreate(2, 0, 1, typeof(instance_road));
            InstanceCreate(3, 0, 1, typeof(instance_road));
            //down-right vertical
            InstanceCreate(3, 0, 2, typeof(instance_road));
            InstanceCreate(3, 0, 3, typeof(instance_road));
            InstanceCreate(3, 0, 4, typeof(instance_road));
            InstanceCreate(3, 0, 5, typeof(instance_road));
            InstanceCreate(3, 0, 6, typeof(instance_road));
            //center horizontal
            InstanceCreate(2, 0, 6, typeof(instance_road));
            InstanceCreate(1, 0, 6, typeof(instance_road));
            InstanceCreate(0, 0, 6, typeof(instance_road));
            InstanceCreate(-1, 0, 6, typeof(instance_road));
            InstanceCreate(-2, 0, 6, typeof(instance_road));
            InstanceCreate(-3, 0, 6, typeof(instance_road));
            InstanceCreate(-4, 0, 6, typeof(instance_road));
            InstanceCreate(-5, 0, 6, typeof(instance_road));
            //left vertical down

            InstanceCreate(-5, 0, 7, typeof(instance_road));
            InstanceCreate(-5, 0, 8, typeof(instance_road));
            InstanceCreate(-5, 0, 9, typeof(instance_road));
            InstanceCreate(-5, 0, 10, typeof(instance_road));
            InstanceCreate(-5, 0, 11, typeof(instance_road));
            InstanceCreate(-5, 0, 12, typeof(instance_road));
            InstanceCreate(-5, 0, 13, typeof(instance_road));
            InstanceCreate(-5, 0, 14, typeof(instance_road));

            //right vertical
            InstanceCreate(1, 0, 3, typeof(instance_ground));
            InstanceCreate(0, 0, 3, typeof(instance_ground));
            InstanceCreate(-1, 0, 3, typeof(instance_ground));
            InstanceCreate(-2, 0, 3, typeof(instance_ground));
            InstanceCreate(-3, 0, 3, typeof(instance_ground));
            InstanceCreate(-4, 0, 3, typeof(instance_ground));
            InstanceCreate(-5, 0, 3, typeof(instance_ground));

            InstanceCreate(1, 0, 4, typeof(instance_ground));
            InstanceCreate(0, 0, 4, typeof(instance_ground));
            InstanceCreate(-1, 0, 4, typeof(instance_ground));
            InstanceCreate(-2, 0, 4, typeof(instance_ground));
            InstanceCreate(-3, 0, 4, typeof(instance_ground));
            InstanceCreate(-4, 0, 4, typeof(instance_ground));
            InstanceCreate(-5, 0, 4, typeof(instance_ground));
            //center vertical
            InstanceCreate(-4, 0, 2, typeof(instance_ground));
            InstanceCreate(-5, 0, 2, typeof(instance_ground));
            InstanceCreate(-4, 0, 1, typeof(instance_ground));
            InstanceCreate(-5, 0, 1, typeof(instance_ground));

            InstanceCreate(-3, 0, 1, typeof(instance_ground));
            InstanceCreate(-3, 0, 2, typeof(instance_ground));

            InstanceCreate(-3, 0, 0, typeof(instance_ground));
            InstanceCreate(-4, 0, 0, typeof(instance_ground));
            InstanceCreate(-5, 0, 0, typeof(instance_ground));
            //left center inner vertical
            InstanceCreate(1, 0, -1, typeof(instance_ground));
            InstanceCreate(1, 0, -2, typeof(instance_ground));
            InstanceCreate(1, 0, -3, typeof(instance_ground));
            InstanceCreate(2, 0, -1, typeof(instance_ground));
            InstanceCreate(2, 0, -2, typeof(instance_ground));
            InstanceCreate(2, 0, -3, typeof(instance_ground));
            InstanceCreate(3, 0, -1, typeof(instance_ground));
            InstanceCreate(3, 0, -2, typeof(instance_ground));
            InstanceCreate(3, 0, -3, typeof(instance_ground));

        }

        /// <summary>
        /// Lays out the HUD in UI units with UIWidth 32, all within the bottom band from UIHeight −
        /// 4 down. Step and updateUI look up these element names every frame, so renaming one here
        /// breaks those lookups.
        /// </summary>
        private void createUI()
        {
            UIWidth = 32;
            Image2dCreate("uiBanner", "uibanner.png", 0f, UIHeight - 4, 32, 4);
            Text2dCreate("labelWaves", "ready...", 14.5f, UIHeight - 3.5f, 25);

            Text2dCreate("labelMoney", "Money: " + Money, 24, UIHeight - 3.5f, 18);
            Text2dCreate("labelLives", "Lives: " + Lives, 24, UIHeight - 2.5f, 18);
            // This first highscore text is replaced every frame by updateUI with the stored
            // highscore.
            Text2dCreate("labelHighscore", "Highscore: " + Score, 24, UIHeight - 1.5f, 18);

            Image2dCreate("buttonCreateLaserTower", "buttonlasertower.png", 1, UIHeight - 3f, 4, 1);
            Image2dCreate("buttonCreateBombTower", "buttonbombtower.png", 1, UIHeight - 1.5f, 4, 1);
            Image2dCreate("buttonCreateUpgradeTower", "buttonupgradetower.png", 6, UIHeight - 3f, 4, 1);
            Image2dCreate("buttonCreateMoneyTower", "buttonmoneytower.png", 6, UIHeight - 1.5f, 4, 1);

            Image2dCreate("buttonNextWave","button.png", 13.5f ,UIHeight -1.5f, 5, 1);
            Text2dCreate("nextwave", "next wave", 14.8f, UIHeight - 1.3f, 13);

        }

        /// <summary>
        /// Greys out each shop button that Money cannot afford, using the same price tests as Step,
        /// and refreshes the labels.
        /// </summary>
        private void updateUI()
        {
            if (Money >= Setup.PriceLaserTower)
            {
                GetImage2d("buttonCreateLaserTower").SetColor(Urho.Color.White);
            }
            else
            {
                GetImage2d("buttonCreateLaserTower").SetColor(Urho.Color.Gray);
            }

            if (Money >= Setup.PriceBombTower)
            {
                GetImage2d("buttonCreateBombTower").SetColor(Urho.Color.White);
            }
            else
            {
                GetImage2d("buttonCreateBombTower").SetColor(Urho.Color.Gray);
            }
            if (Money >= Setup.PriceUpgradeTower)
            {
                GetImage2d("buttonCreateUpgradeTower").SetColor(Urho.Color.White);
            }
            else
            {
                GetImage2d("buttonCreateUpgradeTower").SetColor(Urho.Color.Gray);
            }
            if (Money >= Setup.PriceMoneyTower)
            {
                GetImage2d("buttonCreateMoneyTower").SetColor(Urho.Color.White);
            }
            else
            {
                GetImage2d("buttonCreateMoneyTower").SetColor(Urho.Color.Gray);
            }
            GetText2d("labelLives").SetText("Lives: " + Lives);
            GetText2d("labelMoney").SetText("Money: " + Money);
            GetText2d("labelHighscore").SetText("Highscore: " + highscore);

            // The next-wave button is white under the same condition Step uses to allow a new
            // wave.
            if (waveStopped && enemiesToPlace==0)
            {
                GetImage2d("buttonNextWave").SetColor(Urho.Color.White);
            }
            else
            {
                GetImage2d("buttonNextWave").SetColor(Urho.Color.Gray);
            }
            // The wave label keeps its first text until the first wave starts.
            if (Level >= 1)
            {
                GetText2d("labelWaves").SetText("Wave " + Level);
            }

        }




    }
}
