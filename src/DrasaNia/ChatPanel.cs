/*
 * Chat panel wrapper that hides its fold button on Awake; ShowFoldButton and HideFoldButton toggle
 * it afterwards.
 */
using UnityEngine;

namespace DrasaNia
{
    public class ChatPanel : GameBehaviour
    {
        public ChatAreaController chatAreaController;
        public GameObject foldButton;

        public void Awake()
        {
            HideFoldButton();
        }

        public void ShowFoldButton()
        {
            foldButton.SetActive(true);
        }

        public void HideFoldButton()
        {
            foldButton.SetActive(false);
        }
    }
}
