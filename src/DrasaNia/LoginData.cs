/*
 * Serializable pair of email and password credentials.
 */
namespace DrasaNia
{
    [System.Serializable]
	public class LoginData {
		public string email, password;
	}
}
