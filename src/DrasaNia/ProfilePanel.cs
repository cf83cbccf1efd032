using UnityEngine;

namespace DrasaNia
{
	/// <summary>
	/// Has no members; it exists to be attached as a component.
	/// </summary>
	public class ProfilePanel : GameBehaviour {
	
	}

}
