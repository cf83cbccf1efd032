/*
 * Holds tunable game constants serialized with the scene, plus GetBlock, which builds a
 * longitude/latitude rectangle of blockSize centered on a location.
 */
using UnityEngine;

namespace DrasaNia
{
    [System.Serializable]
    public class GameSettings
    {
        public Vector2 blockSize = new Vector2(0.014768f, 0.005245f);

        public int areaCoinCapacity = 40;
        public int areaEnergyCapacity = 40;
        public int bankCoinCapacity = 1000;
        public int poiEnergyCapacity = 60;
        public int energyHarvestRate = 1;

        public int experiencePerLevel = 1000;
        public int energyToCoinRatio = 2;

        public int gridHeight = 10;
        public int gridWidth = 10;

        public int maxPlayerCoinsInUI = 120;
        public int maxPlayerEnergyInUI = 120;

        public float defaultTeamSearchRadiusInKM = 25f;

        public int maxPlayerPowerInUI = 100;

        /// <summary>
        /// Example: longitude 10, latitude 50 gives a rect starting at (9.992616, 49.9973775) with
        /// size 0.014768 by 0.005245.
        /// </summary>
        public Rect GetBlock(GeoLocation pos)
        {
            return new Rect(pos.ToVector2() - blockSize / 2, blockSize);
        }
    }
}
