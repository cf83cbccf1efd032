/*
 * Serializable player state: resources, carry limits, progression, last known position and
 * identity.
 */
using System;

namespace DrasaNia
{
    [Serializable]
    public class PlayerData
    {
        public int totalCoins;
        public int totalEnergy;
        public int carriedCoins;
        public int carriedEnergy;
        public int coinsCarryLimit;
        public int energyCarryLimit;
        public int experience;
        public int level;
        public int power;

        public float lon;
        public float lat;
        public float rotation;
        public float lastPositionUpdateTime =0;

        public string nickName = string.Empty;

        /// <summary>
        /// Backed by a nullable field, so reading it before any assignment throws because .Value
        /// has no value. Every set is logged.
        /// </summary>
        public Faction Faction
        {
            get { return faction.Value; }

            set
            {
                Console.Log(ConsoleMessageType.Game, "Faction set: " + value);
                faction = value;
            }
        }

        public string ID
        {
            get { return id; }
            set { id = value; }
        }

        Faction? faction;
        string id;
        TeamData team;
    }
}
