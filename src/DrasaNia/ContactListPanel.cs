/*
 * Builds contact rows under the grid root, one for each contact that has an email address, and
 * stretches each row to this panel's width.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Gamelogic;

namespace DrasaNia
{
    public class ContactListPanel : GameBehaviour
    {
        public GameObject gridRootController;
        public ContactItem contactItemPrefab;

        public void Init(IEnumerable<Contact> contacts)
        {
            foreach (var contact in contacts)
            {
                // Contacts with a null or empty email list are skipped; only the first address is
                // shown and used for invites.
                if (contact.Emailes != null && contact.Emailes.Count > 0)
                {
                    var item = GLMonoBehaviour.Instantiate<ContactItem>(contactItemPrefab, gridRootController);
                    SetAnchors(item);
                    item.Init(contact.FirstName + " " + contact.LastName, contact.PhotoTexture, contact.Emailes[0]);
                }
            }
        }

        /// <summary>
        /// Anchors the left and right edges of the row's background sprite to this panel.
        /// </summary>
        private void SetAnchors(ContactItem contactItem)
        {
            var background = contactItem.GetComponent<UI2DSprite>();
            background.leftAnchor.target = gameObject.transform;
            background.rightAnchor.target = gameObject.transform;
        }
    }
}
