/*
 * The two factions, Human and Evolved, in that order.
 */
namespace DrasaNia
{
	public enum Faction
	{
		Human,
		Evolved
	}
}
