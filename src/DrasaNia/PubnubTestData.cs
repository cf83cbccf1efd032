using SimpleJSON;
using UnityEngine;

namespace DrasaNia
{
    /// <summary>
    /// Class to facilitate chat message communication between clients. Adapt it to send the data you need between clients using Pubnub
    /// </summary>
    public class PubnubTestData
    {
        #region Fields

        public string message;

        #endregion Fields

        #region Methods

        /// <summary>
        /// Sends the player's nickname under "name", not "nickname" as chat messages do.
        /// </summary>
        public string ToJSONString()
        {
            JSONNode jsonData = new JSONClass();
            jsonData["name"] = DrasaNia.GameBehaviour.GameManager.PlayerData.nickName;

            jsonData["msg"] = message;
            return jsonData.ToString(string.Empty);
        }

        #endregion Methods
    }
}
