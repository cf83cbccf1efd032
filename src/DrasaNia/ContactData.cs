/*
 * Serializable contact entry holding a name, an avatar name and a number.
 */
using System;



namespace DrasaNia{
	[Serializable]
	public class ContactData {
		public string name;
		public string avatarName;
		public string number;
	}
}
