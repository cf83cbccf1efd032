using System;

namespace Gamelogic
{
	using Version = GamelogicVersion;

	/// <summary>
	/// Use this attribute to specify that an an integer or floating point field must be  non-zero.
	/// </summary>
	//Added In 1.2.0
	[Version(1, 2, 0)]
	public class PositiveAttribute : Attribute
	{
	}
}
