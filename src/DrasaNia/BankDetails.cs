using System.Collections.Generic;

namespace DrasaNia
{
	/// <summary>
	/// A bank POI and the players who hold money in it.
	/// </summary>
	public class BankDetails
	{
		public string id;
		public List<AccountHolder> accountHolders;
	}

	public class AccountHolder
	{
		public string userName;
		public int coin;
		public int energy;
	}
}
