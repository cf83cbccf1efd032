namespace DrasaNia
{
	/// <summary>
	/// Stored in the prefs as its int value.
	/// </summary>
	public enum RunMode
	{
		Signup,
		Tutorial,
		Game
	}
}
