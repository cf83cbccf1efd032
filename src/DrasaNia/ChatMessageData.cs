/*
 * Plain chat message holding a sender nickname, its text and a long time token.
 */
namespace DrasaNia{
	 public class ChatMessageData {
		public string nickName;
		public string message;
		public long timeToken;
	}
}
