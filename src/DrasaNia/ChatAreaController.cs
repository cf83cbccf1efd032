/*
 * Runs a three-tab chat view for the national, regional and local channels, each with its own area
 * sprite, scrolling message table, tab button and label. Reset sets the faction header and hides
 * everything; a Show method then enables one area and one table, records that tab's channel as
 * active and highlights its tab. PublishMessage sends input to the active channel, while
 * UpdateChatMessage and UpdateChatHistory add incoming messages to a given table, which orders
 * them with CompareTime. Start must run before messages arrive, because it sets the comparers and
 * creates the message list.
 */
using Facebook.Unity;
using Gamelogic;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DrasaNia
{
    public class ChatAreaController : GameBehaviour
    {
        [Header("Faction")]
        public UI2DSprite factionIconSprite;

        public UILabel factionNameLabel;

        [Header("Areas")]
        public UI2DSprite countryArea;

        public UI2DSprite localArea;
        public UI2DSprite teamArea;

        [Header("Grids")]
        public UITable nationalGridArea;
        public UITable regionalGridArea;
        public UITable localGridArea;

        [Header("Channel")]
        public UILabel channelNameLabel;

        [Header("Input")]
        public UIInput inputMessage;

        [Header("Prefabs")]
        public ChatMessageBox messageBoxPrefab;

        [Header("Tabs")]
        public GameObject activeImage;
        public UIButton countryButton;
        public UIButton teamButton;
        public UIButton localButton;

        [Header("Buttons Text")]
        public UILabel nationalButtonText;
        public UILabel regionalButtonText;
        public UILabel localButtonText;

        [Header("Colors")]
        public Color activeColor;

        private string activeChannel;

        /// <summary>
        /// Every message box created by UpdateChatMessage across all tables; entries are only ever
        /// added.
        /// </summary>
        private List<ChatMessageBox> chatMessages;

        public void Start()
        {
            // Each table gets CompareTime as its custom comparer, used when it repositions its
            // messages.
            nationalGridArea.onCustomSort = CompareTime;
            regionalGridArea.onCustomSort = CompareTime;
            localGridArea.onCustomSort = CompareTime;
            chatMessages = new List<ChatMessageBox>();
        }

        private static int CompareTime(Transform x, Transform y)
        {
            var xMessage = x.GetComponent<ChatMessageBox>();
            var yMessage = y.GetComponent<ChatMessageBox>();
            // The negated difference puts later tokens first: x=10 and y=20 give 10, so the result
            // 1 places x after y and the newest message leads. Only the sign is returned, because
            // the long difference does not fit the int result.
            var difference = -(xMessage.TimeToken - yMessage.TimeToken);
            return difference >= 0 ? (difference > 0) ? 1 : 0 : -1;
        }

        /// <summary>
        /// Shows the faction icon and a "#NAME" header, then hides all areas and tables, so no tab
        /// is visible until a Show method is called.
        /// </summary>
        public void Reset(Sprite factionIcon, string factionName)
        {
            factionIconSprite.sprite2D = factionIcon;
            factionNameLabel.text = "#" + factionName.ToUpper();

            DisableAreas();
            DisableChatGrids();
        }

        private void DisableAreas()
        {
            countryArea.gameObject.SetActive(false);
            localArea.gameObject.SetActive(false);
            teamArea.gameObject.SetActive(false);
        }

        private void DisableChatGrids()
        {
            ToggleGridComponents(nationalGridArea, false);
            ToggleGridComponents(regionalGridArea, false);
            ToggleGridComponents(localGridArea, false);
        }

        /// <summary>
        /// Switches the table's object together with its panel, scroll view and drag-scroll
        /// components; each table needs all three components, or GetComponent yields null and this
        /// throws.
        /// </summary>
        private void ToggleGridComponents(UITable grid, bool enableComponents)
        {
            grid.gameObject.SetActive(enableComponents);
            grid.GetComponent<UIPanel>().enabled = enableComponents;
            grid.GetComponent<UIScrollView>().enabled = enableComponents;
            grid.GetComponent<UIDragScrollView>().enabled = enableComponents;
        }

        /// <summary>
        /// Drops the first five characters of the channel name, splits the rest on underscores and
        /// lists the pieces in reverse order, comma-separated and uppercased. A name shorter than
        /// five characters makes Substring throw.
        /// </summary>
        private string ChannelNameToDisplayName(string s)
        {
            return s.Substring(5).Split('_').Reverse().ToCommaSeparateList().Replace(",", ", ").ToUpper();
        }

        public void ShowNational()
        {
            Console.Log(ConsoleMessageType.GUI, "Chat: National");

            // Clearing all areas and tables first leaves only this tab's area and table visible;
            // ShowRegional and ShowLocal follow the same pattern.
            DisableAreas();
            DisableChatGrids();
            countryArea.gameObject.SetActive(true);
            ToggleGridComponents(nationalGridArea, true);

            channelNameLabel.text = ChannelNameToDisplayName(GameBehaviour.PubnubManager.NationalChannel);
            activeImage.transform.position = countryButton.transform.position;
            // Remembered so that PublishMessage sends to the tab now shown.
            activeChannel = GameBehaviour.PubnubManager.NationalChannel;

            nationalButtonText.color = activeColor;
            regionalButtonText.color = Color.white;
            localButtonText.color = Color.white;
        }

        public void ShowRegional()
        {
            Console.Log(ConsoleMessageType.GUI, "Chat: Regional");

            DisableAreas();
            DisableChatGrids();
            // This tab shows localArea and places the highlight on teamButton.
            localArea.gameObject.SetActive(true);
            channelNameLabel.text = ChannelNameToDisplayName(GameBehaviour.PubnubManager.RegionalChannel);
            ToggleGridComponents(regionalGridArea, true);

            activeImage.transform.position = teamButton.transform.position;
            activeChannel = GameBehaviour.PubnubManager.RegionalChannel;

            nationalButtonText.color = Color.white;
            regionalButtonText.color = activeColor;
            localButtonText.color = Color.white;
        }

        public void ShowLocal()
        {
            Console.Log(ConsoleMessageType.GUI, "Chat: Local");

            DisableAreas();
            DisableChatGrids();
            // This tab shows teamArea and places the highlight on localButton.
            teamArea.gameObject.SetActive(true);
            channelNameLabel.text = ChannelNameToDisplayName(GameBehaviour.PubnubManager.LocalChannel);
            ToggleGridComponents(localGridArea, true);

            activeImage.transform.position = localButton.transform.position;
            activeChannel = GameBehaviour.PubnubManager.LocalChannel;

            nationalButtonText.color = Color.white;
            regionalButtonText.color = Color.white;
            localButtonText.color = activeColor;
        }

        public void PublishMessage()
        {
            var input = inputMessage.value;
            // Null or empty input sends nothing and leaves the field as it is; otherwise the field
            // is cleared after publishing.
            if (string.IsNullOrEmpty(input))
            {
                return;
            }

            GameBehaviour.PubnubManager.PublishToChatChannel(activeChannel, new PubnubChatData { channel = activeChannel, message = input });
            inputMessage.value = string.Empty;
        }

        public void UpdateChatMessage(UITable gridParent, ChatMessageData chatMessageData)
        {
            gridParent.enabled = true;
            // The new box is parented to the table, reset to the local origin, named after its
            // time token and filled; the table is then repositioned so the comparer can place it
            // among earlier messages.
            var newMessage = GLMonoBehaviour.Instantiate<ChatMessageBox>(messageBoxPrefab, gridParent.gameObject);
            newMessage.transform.ResetLocal();
            newMessage.name = chatMessageData.timeToken.ToString();
            newMessage.Init(chatMessageData.nickName, chatMessageData.timeToken, chatMessageData.message);

            chatMessages.Add(newMessage);
            gridParent.Reposition();
        }

        public void UpdateChatHistory(UITable gridObject, List<ChatMessageData> chatmessageDatas)
        {
            // Each entry goes through UpdateChatMessage, so the table repositions once per
            // message; an empty list changes nothing.
            foreach(var cm in chatmessageDatas)
            {
                Console.Log(ConsoleMessageType.Pubnub, gridObject.name + ": " + cm.message);
                UpdateChatMessage(gridObject, cm);
            }
        }

        private void SetAnchors(ChatMessageBox newMessage, ChatMessageBox previousMessage)
        {
            var prevUsernameLabel = previousMessage.userNameLabel;

            prevUsernameLabel.topAnchor.target = newMessage.messageLabel.gameObject.transform;
            prevUsernameLabel.topAnchor.relative = 0;
            prevUsernameLabel.height = 30;
            prevUsernameLabel.ResetAnchors();
        }
    }
}
