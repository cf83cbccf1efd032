/*
 * Click handler that asks GUIManager to hide the current popup if it can.
 */
namespace DrasaNia
{
    public class DisableOnClick : GameBehaviour
    {
        public void OnClick()
        {
            GUIManager.HidePopupIfPossible();
        }
    }
}
