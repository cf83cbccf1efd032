/*
 * Invite panel that tracks the number of invites left, sends email invites typed by the player and
 * fills the contact list.
 */
using Gamelogic;
using System.Linq;
using UnityEngine;

namespace DrasaNia
{
    public class InviteFriendsPanel : GameBehaviour
    {
        public UIInput email;
        public UILabel invitesRemainingMessage;
        public ContactListPanel contactListPanel;
        public int invitesLeft;

        public void Init(Faction faction)
        {
            // Each Init resets the count to ten.
            invitesLeft = 10;
            GetComponent<FactionLookSetter>().UpdateFactionLook(faction);
            invitesRemainingMessage.text = "Number of invites remaining: " + invitesLeft;
            // Contacts are grouped by the first letter of the first name (a space when it is
            // empty), and at most ten are taken from each group; contacts without email are
            // dropped later, so a group can show fewer.
            contactListPanel.Init(Contacts.ContactsList.GroupBy(c => string.IsNullOrEmpty(c.FirstName) ? ' ' : c.FirstName[0]).Select(g => g.Take(10)).SelectMany(c => c));
        }

        public void DecInvitesLeft()
        {
            invitesLeft--;
            invitesRemainingMessage.text = "Number of invites remaining: " + invitesLeft;
        }

        public void Invite()
        {
            // The count is only checked here; DecInvitesLeft is what lowers it.
            if (invitesLeft > 0)
            {
                var emailValidator = new EmailValidator("Email");
                if (emailValidator.Validate(email.value))
                {
                    WWWManager.InviteFriend(email.value);
                }
            }
            else
            {
                GUIManager.ShowError("You don't have any invites left.", GUIManager.DoNothing);
            }
        }
    }
}
