using System;
using UnityEngine;

namespace Gamelogic
{
	using Version = GamelogicVersion;

	/// <summary>
	/// Use this attribute to specify that an an integer or floating point field must be  non-negative. In 
	/// the Unity Editor the value will be limited to be non-negative.
	/// </summary>
	//Added In 1.2.0
	[Version(1, 2, 0)]
	public class NonNegativeAttribute : PropertyAttribute
	{
	}
}
