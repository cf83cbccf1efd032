/*
 * Holds a single chat message row: stores the time token used for sorting and shows the user name,
 * local date and time, and text.
 */
namespace DrasaNia
{
    public class ChatMessageBox : GameBehaviour
    {
        public UILabel userNameLabel;
        public UILabel timeLabel;
        public UILabel messageLabel;

        public long TimeToken { get; private set; }

        public void Init(string userName, long timeToken, string message)
        {
            TimeToken = timeToken;

            // The token is converted by PubnubManager.FromUnixTime and then to local time; the
            // date and short time are joined by three spaces.
            var dateTime = PubnubManager.FromUnixTime(timeToken).ToLocalTime();
            var usableDate = dateTime.ToShortDateString() + "   " + dateTime.ToShortTimeString();
            userNameLabel.text = userName;
            timeLabel.text = usableDate;
            messageLabel.text = message;
        }
    }
}
