/*
 * Click handler that asks the linked info popup to close, subject to its tutorial check.
 */
namespace DrasaNia
{
    public class DisableGameInfoPopupBoxes : GameBehaviour
    {
        public GameInfoPopupBoxes gameInfoPopupBoxes;

        public void OnClick()
        {
            gameInfoPopupBoxes.DismissIfPossible();
        }
    }
}
