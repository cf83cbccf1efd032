/*
 * Sign-in form. Init can prefill the email and password from the debug settings. SubmitData sends
 * the typed values straight to WWWManager.Login with no local checks.
 */
using UnityEngine;

namespace DrasaNia
{
	public class SignInPanel : GameBehaviour {
		public UIInput emailInput;
		public UIInput password1Input;

		public void Init() {
			if (GameManager.debugSettings.autoFillSignIn) {
				var data = GameManager.debugSettings.defaultSignup.GetSignupData(GameManager.GetPlayerGeoLocation());
				emailInput.value = data.email;
				password1Input.value = data.password;
			}
		}
		
		public void SubmitData() {
			
			var loginData = new LoginData {email = emailInput.value, password = password1Input.value };
			WWWManager.Login(loginData);
		}
	}
}
