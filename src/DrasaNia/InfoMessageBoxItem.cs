/*
 * Message line with a text label and an optional icon.
 */
using UnityEngine;

namespace DrasaNia
{
    public class InfoMessageBoxItem : GameBehaviour
    {
        public UI2DSprite icon;
        public UILabel label;

        public InfoMessageBoxItem()
        {
        }

        public void Init(string textLabel, Sprite image = null)
        {
            // Without an image, the icon object is deactivated; an image passed in a later call
            // does not reactivate it.
            if (image != null)
            {
                icon.sprite2D = image;
            }
            else
            {
                icon.gameObject.SetActive(false);
            }
            label.text = textLabel;
        }
    }
}
