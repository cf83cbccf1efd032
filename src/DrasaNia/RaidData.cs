using System;
using SimpleJSON;
using UnityEngine;

namespace DrasaNia
{
    [Serializable]
    /// <summary>
    /// Class to track a Raid. This object is used in objects like MapIcon
    /// </summary>
    public class RaidData
    {
        public string id;
        public int coinRate;
        public int energyRate;
        public bool isBeingRaided;

        /// <summary>
        /// Takes the "result" node of the whole document; the overload below unwraps a further
        /// "result" only when it is not the id node of an end message.
        /// </summary>
        public static RaidData FromJson(string json)
        {
            return FromJson(JSON.Parse(json)["result"]);
        }

        public static RaidData FromJson(JSONNode jsonData)
        {
            if (jsonData.HasKey("result") && !jsonData.HasKey("attackEnd"))
            {
                jsonData = jsonData["result"];
            }

            // An "attackEnd" key marks the end of a raid, which carries stolen amounts. Any other
            // message is read as a raid start with zero rates.
            var ended = jsonData.HasKey("attackEnd"); //we check if this message is to advertise an end event for the raid
            if (ended)
            {
                var rates = jsonData["resourceStolen"];
                // In the end case the id comes from a nested "result"._id, while a start reads _id
                // directly.
                return new RaidData
                {
                    id = jsonData["result"]["_id"],
                    coinRate = rates["coin"].AsInt,
                    energyRate = rates["energy"].AsInt,
                    isBeingRaided = false
                };
            }
            else
            {
                return new RaidData
                {
                    id = jsonData["_id"],
                    coinRate = 0,
                    energyRate = 0,
                    isBeingRaided = true
                };
            }
        }
    }
}
