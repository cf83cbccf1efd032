/*
 * Sign-up records. SignupData holds the registration fields and passes the email and password on
 * as a LoginData. DebugSignupData builds a SignupData from inspector-set templates, filling the
 * {0} in email, nickname and device id with its id field.
 */
using System;
using UnityEngine;
using SimpleJSON;

namespace DrasaNia
{
    [Serializable]
	public class SignupData{

        public string deviceID;
        public string email;
		public Faction faction;
		public GeoLocation geoPosition;
		public string nickname;
		public string password;
		public string referralCode;

		public LoginData GetLoginData(){
			var loginData = new LoginData ();
			loginData.email = email;
			loginData.password = password;
			return loginData;
		}
	}


    [Serializable]
	public class DebugSignupData
	{
        [SerializeField, Tooltip("This will be used to replace{0}")]
        private string id;
		[SerializeField]
		private string email;
		[SerializeField]
		private Faction faction;
		[SerializeField]
		private string nickname;
		[SerializeField]
		private string password;
		[SerializeField]
		private	string referralCode;
        [SerializeField]
        private string deviceID;
        /// <summary>
        /// With id "7", a nickname template "tester{0}" becomes "tester7". Password and referral
        /// code are copied unchanged, and string.Format throws if a template is null or has a brace
        /// it cannot parse.
        /// </summary>
        public SignupData GetSignupData(GeoLocation geoPosition)
		{
			var signupData = new SignupData();
			signupData.email = string.Format(email, id);
			signupData.faction = faction;
			signupData.geoPosition = geoPosition;
			signupData.nickname = string.Format(nickname, id);
			signupData.password = password;
			signupData.referralCode = referralCode;
            signupData.deviceID = string.Format(deviceID, id);
            return signupData;
		}
	}
}
