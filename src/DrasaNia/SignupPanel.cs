/*
 * Sign-up form. Start limits the characters typed into the email, nickname and password fields.
 * Init applies the faction look and the referral code. SubmitData validates the fields and shows
 * the terms message. Accepting the terms calls MakeSignupRequest, which sends the form to
 * WWWManager.Signup. The Facebook path fills in email and passwords and goes straight to the terms
 * message.
 */
using UnityEngine;

namespace DrasaNia
{
	public class SignupPanel : GameBehaviour {
		public UIInput emailInput;
		public UIInput nicknameInput;
		public UIInput password1Input;
		public UIInput password2Input;
		public UIInput referralCodeInput;

		public void Start() {
			// The referral code field gets no character filter; the other four fields share the
			// one rule below.
			emailInput.onValidate = ValidateLegalCharacters;
			nicknameInput.onValidate = ValidateLegalCharacters;
			password1Input.onValidate = ValidateLegalCharacters;
			password2Input.onValidate = ValidateLegalCharacters;
		}
		
		/// <summary>
		/// UIInput calls this for each character typed, and returning '\0' drops it. Only ASCII
		/// letters, digits and the characters . _ - @ get through, so a typed space or "é" is
		/// rejected.
		/// </summary>
		public char ValidateLegalCharacters(string str, int charIndex, char ch) {
			if ((ch >= 'A') && (ch <= 'Z'))
				return ch;
			
			if ((ch >= 'a') && (ch <= 'z'))
				return ch;
			
			if ((ch >= '0') && (ch <= '9'))
				return ch;
			
			if (ch == '.')
				return ch;
			
			if (ch == '_')
				return ch;

			if (ch == '-')
				return ch;
			if (ch == '@')
				return ch;
			return '\0';
		}

		public void Init(string referralCode, Faction faction) {
			GetComponent<FactionLookSetter>().UpdateFactionLook (faction);
			referralCodeInput.value = referralCode;
			// In debug autofill mode, every field is set from the default signup data, which also
			// replaces the referralCode argument.
			if (GameManager.debugSettings.autoFillSignup) {
				var data = GameManager.debugSettings.defaultSignup.GetSignupData(GameManager.GetPlayerGeoLocation());
				nicknameInput.value = data.nickname;
				emailInput.value = data.email;
				password1Input.value = data.password;
				password2Input.value = data.password;
				referralCodeInput.value = data.referralCode;

			}

		}
		
		public void SubmitData() {
			// The checks run in order and stop at the first failure. Each failure shows its own
			// error, so only one error appears: nickname 4 to 100 characters, then the email
			// check, then password 4 to 100 characters, then that both passwords match.
			var nicknameValidator = new StringLengthValidator ("Nick name", 4, 100);
			if (!nicknameValidator.Validate (nicknameInput.value)) {
				return;
			}

			var emailValidator = new EmailValidator ("Email");
			if (!emailValidator.Validate (emailInput.value)) {
				return;
			}
			var passwordValidator = new StringLengthValidator ("Password", 4, 100);
			if (!passwordValidator.Validate (password1Input.value)) {
				return;
			}
			if (password1Input.value != password2Input.value) {
				GUIManager.ShowError ("Passwords do not match.", DoNothing);
				return;
			}

			// Nothing is sent yet; the request goes out only when the terms message calls back
			// with true.
			GUIManager.ShowMessage ("By signing up you accept our terms and conditions and privacy policy.", OnTermsButtonClicked);
		}

		/// <summary>
		/// This path skips every validator, and the nickname stays whatever the field already
		/// holds.
		/// </summary>
		public void SubmitDataWithFacebookLogin(LoginData loginData) {
			emailInput.value = loginData.email;
			password1Input.value = loginData.password;
			password2Input.value = loginData.password;
			GUIManager.ShowMessage ("By signing up you accept our terms and conditions and privacy policy.", OnTermsButtonClicked);
		}
	
		public void OnSignupWithFacebookButtonClicked() {
			GameManager.FacebookSignup ();
		}
		
		public void OnTermsButtonClicked(bool accept) {
			if (accept) {
				MakeSignupRequest ();
			} else {
				GUIManager.HideMessage ();
			}
		}

		public void MakeSignupRequest() {

			// The faction comes from GameManager.PlayerData, not from the faction passed to Init.
			var signupData = new SignupData {
				faction = GameManager.PlayerData.Faction,
				nickname = nicknameInput.value,
				email = emailInput.value, 
				password = password1Input.value,
				geoPosition = GameManager.GetPlayerGeoLocation(),
				referralCode = referralCodeInput.value,
				deviceID = GameManager.GetDeviceID()
			};
			WWWManager.Signup(signupData);
		}
	}
}
