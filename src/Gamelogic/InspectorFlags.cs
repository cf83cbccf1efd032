using System;
using UnityEngine;

namespace Gamelogic
{
	using Version = GamelogicVersion;

	//Added In 1.4.3
	/// <summary>
	/// Use this attribute on an int to display it as a mask BitMask in the Inspector. 
	/// An example of its use is: 
	/// 
	/// <code>
	/// [InspectorFlags] public Direction direction,
	/// </code>
	/// 
	/// where Direction is defined as
	/// 
	/// <code>
	/// [Flags] public enum Direction 
	/// {
	/// 	None = 0x0, 
	/// 	North = 0x1,
	/// 	South = 0x2,
	/// 	East = 0x4,
	/// 	West = 0x8
	/// }
	///</code>
	/// </summary>
	[Version(1, 4, 3)]
	public class InspectorFlags : PropertyAttribute
	{
	}
}
