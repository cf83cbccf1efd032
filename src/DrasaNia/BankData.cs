/*
 * Serializable record of one user's energy and coin amounts under an ID.
 */
using System;

namespace DrasaNia{
	[Serializable]
	public class BankData {
		public string id;
		public string user;
		public int energy;
		public int coin;
	}
}
