namespace DrasaNia{

	/// <summary>
	/// Resources for a given user
	/// </summary>
	public class Resources{ 

		//how many Coins the user has
		public int coins;

		//how much energy the user has
		public int energy;

	}

}
