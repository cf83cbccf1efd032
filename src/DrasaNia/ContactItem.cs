/*
 * Contact row showing a name and email, with an invite button that sends an invite to the
 * displayed email.
 */
using UnityEngine;

namespace DrasaNia
{
    public class ContactItem : GameBehaviour
    {
        public UILabel contactNameLabel;
        public UILabel contactEmailLabel;
        public UITexture contactAvatar;
        public ListButton inviteButton;
        private int invitesLeft;

        public void Init(string contactName, Texture2D photo, string email)
        {
            contactNameLabel.text = contactName;
            contactEmailLabel.text = email;
            // Without a photo, the avatar keeps the texture the prefab already has.
            if (photo != null)
            {
                contactAvatar.mainTexture = photo;
            }
            // Invite reads the address back from the email label, so it uses the text set above.
            inviteButton.Init(Invite);
        }

        private void Invite()
        {
            GameBehaviour.WWWManager.InviteFriend(contactEmailLabel.text);
        }
    }
}
