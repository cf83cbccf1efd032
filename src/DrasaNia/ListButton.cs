/*
 * Button that runs the action given to Init when clicked, so Init must come first.
 */
using System;

namespace DrasaNia
{
    public class ListButton : GameBehaviour
    {
        private Action onClick;

        public void Init(Action onClick)
        {
            this.onClick = onClick;
        }

        public void OnClick()
        {
            onClick();
        }
    }
}
