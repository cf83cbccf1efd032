using SimpleJSON;
using UnityEngine;

namespace DrasaNia
{
    /// <summary>
    /// Class to facilitate chat message communication between clients. Adapt it to send the data you need between clients using Pubnub
    /// </summary>
    public class PubnubAreaOwnerData
    {
        #region Fields

        public string message;

        #endregion Fields

        #region Methods

        /// <summary>
        /// Serialises as {"msg": message}; receivers read the "msg" key.
        /// </summary>
        public string ToJSONString()
        {
            JSONNode jsonData = new JSONClass();
            jsonData["msg"] = message;
            return jsonData.ToString();
        }

        #endregion Methods
    }
}
