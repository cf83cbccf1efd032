using System;
using SimpleJSON;
using UnityEngine;

namespace DrasaNia
{
    /// <summary>
    /// Class to facilitate chat message communication between clients. Adapt it to send the data you need between clients using Pubnub
    /// </summary>
    public class PubnubChatData
    {
        #region Fields

        public string message;
        public string channel;

        #endregion Fields

        #region Methods

        /// <summary>
        /// Nickname and time are taken when serialising, not when the message is made. The time is
        /// local, short-format and culture-dependent.
        /// </summary>
        public string ToJSONString()
        {
            JSONNode jsonData = new JSONClass();
            jsonData["channel"] = channel;
            jsonData["nickname"] = DrasaNia.Managers.GameManager.PlayerData.nickName;
            jsonData["msg"] = message;
            jsonData["time"] = DateTime.Now.ToShortTimeString();
            // Passing an empty prefix to ToString gives the compact form used for sending.
            return jsonData.ToString(string.Empty);
        }

        #endregion Methods
    }
}
