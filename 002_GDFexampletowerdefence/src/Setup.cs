/*
 * Holds shared tuning values read by room_main, the towers and instance_upgradeRange.
 * UpgradeTowerRange sets both the size of the drawn upgrade circle and the distance test for
 * upgrading.
 */
using GDF;

namespace GDF_example_towerdefence
{
    public class Setup
    {
        public static int PriceLaserTower = 80;
        public static int PriceBombTower = 200;
        public static int PriceUpgradeTower = 500;
        public static int PriceMoneyTower = 400;

        public static float UpgradeTowerRange = 1.65f;

        public static int StartLives = 25;
        public static float StartMoney = 150;
    }
}
