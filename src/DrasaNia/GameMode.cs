/*
 * Four game modes, from None to Game, in this order.
 */
namespace DrasaNia
{
	public enum GameMode
	{
		None,
		Menus,
		Tutorial,
		Game
	}
}
