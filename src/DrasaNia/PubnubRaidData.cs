/*
 * Raid event sent over Pubnub. ToResources copies the coin and energy amounts into a new Resources
 * object. ToJSONString writes the same amounts with the raider, area and status.
 */
using System;
using SimpleJSON;
using UnityEngine;

namespace DrasaNia
{
    /// <summary>
    /// Class to facilitate chat message communication between clients. Adapt it to send the data you need between clients using Pubnub
    /// </summary>
    public class PubnubRaidData
    {
        #region Fields

        public string areaID;
        public RaidEventType raidEventType;
        public int coin;
        public int energy;
        public string raiderID;
        #endregion Fields
        #region Methods

        public Resources ToResources()
        {
            Resources resources = new Resources();
            resources.coins = coin;
            resources.energy = energy;
            return resources;
        }
        public string ToJSONString()
        {
            JSONNode jsonData = new JSONClass();
            jsonData["raiderId"] = raiderID;
            jsonData["areaId"] = areaID;
            // The status is the enum member's name in lower case.
            jsonData["status"] = raidEventType.ToString().ToLower();

            // Coin and energy go inside this nested object and are written as strings, not JSON
            // numbers. activityType is always "raid".
            jsonData["resources"] = new JSONClass();

            jsonData["resources"]["coin"] = coin.ToString();
            jsonData["resources"]["energy"] = energy.ToString();
            jsonData["activityType"] = "raid";

            return jsonData.ToString(string.Empty);

        }

        #endregion Methods


    }
}
