/*
 * Message dialog whose OK and Cancel hide the message through GUIManager, then call the dismiss
 * handler with true or false.
 */
using System;

namespace DrasaNia
{
    public class MessageBox : GameBehaviour
    {
        public UILabel label;

        Action<bool> dismissHandler;

        public void Init(string text, Action<bool> dismissHandler = null)
        {
            label.text = text;
            // A null handler becomes GameManager.DoNothing, so both buttons can call it without a
            // check.
            if (dismissHandler == null)
            {
                dismissHandler = GameManager.DoNothing;
            }
            this.dismissHandler = dismissHandler;
        }

        public void OnOK()
        {
            GUIManager.HideMessage();
            dismissHandler(true);
        }

        public void OnCancel()
        {
            GUIManager.HideMessage();
            dismissHandler(false);
        }
    }
}
