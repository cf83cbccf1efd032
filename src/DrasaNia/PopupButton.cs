/*
 * One button in a popup menu. Init copies the item's label, sprite and position, and it captures
 * the inspected object in a closure. ShowButton reads the label that Init stored, so it must come
 * after Init. A click runs the action and then asks the GUI manager to hide the popup.
 */
using UnityEngine;
using System;

namespace DrasaNia
{
	public class PopupButton : GameBehaviour {
		public UI2DSprite icon;
		public UILabel label;
		public PopupButtonPosition position;

		private string labelText;
		private Action action;
		
		public void Init<T>(PopupMenuItem<T> menuItem, T inspectedObject) {
			labelText = menuItem.Label;
			icon.sprite2D = GUIManager.GetPopupSprite (menuItem.IconName);
			
			position = menuItem.position;
			
			action = () => menuItem.ExecuteAction(inspectedObject);
		}
		
		public void ShowButton() {
			label.text = labelText.ToUpper();
		}
		
		public void OnClick() {
			action ();
			DismissPopup ();
		}
		
		private void DismissPopup() {
			GUIManager.HidePopupIfPossible();
		}
	}
}
