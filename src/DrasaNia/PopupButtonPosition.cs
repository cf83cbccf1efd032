/*
 * The four corners, named for placing popup buttons.
 */
namespace DrasaNia
{
	public enum PopupButtonPosition
	{
		TopLeft,
		TopRight,
		BottomLeft,
		BottomRight
	}
}
