using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


namespace DrasaNia{

	/// <summary>
	/// A concrete, non-generic subclass fixing the target type to PointOfInterest.
	/// </summary>
	public class PoiPopupSettings:PopupSettings<PointOfInterest>{
	}

	
	/// <summary>
	/// A single button of a popup menu
	/// </summary>
	public class PopupMenuItem<T>{

		/// <summary>
		/// Gets the name of the icon.
		/// </summary>
		/// <value>The name of the icon.</value>
		public string IconName{
			get;
			private set;
		}

		/// <summary>
		/// Gets the label.
		/// </summary>
		/// <value>The label.</value>
		public string Label{
			get;
			private set;
		}

		/// <summary>
		/// Gets the position.
		/// </summary>
		/// <value>The position.</value>
		public PopupButtonPosition position{
			get;
			private set;
		}

		/// <summary>
		/// Gets the action.
		/// </summary>
		/// <value>The action.</value>
		public Action<T> Action{
			get;
			private set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DrasaNia.PopupMenuItem`1"/> class.
		/// </summary>
		/// <param name="label">Label.</param>
		/// <param name="iconName">Icon name.</param>
		/// <param name="pos">Position of the button.</param>
		/// <param name="action">Action that is called when the corresponding button is pressed.</param>
		public PopupMenuItem(string label, string iconName,PopupButtonPosition pos, Action<T> action){
			this.Label = label;
			this.IconName = iconName;
			position = pos;
			Action = action;
		}

		/// <summary>
		/// Calls the corresponding menus action.
		/// </summary>
		/// <param name="target">Target.</param>
		public void ExecuteAction(T target){
			// Throws if the item was built with a null action; the target is passed through
			// unchanged.
			Action(target);
		}
	}

	/// <summary>
	/// Popup settings.
	/// </summary>
	[Serializable]
	public class PopupSettings<T>: IEnumerable<PopupMenuItem<T>>{
		/// <summary>
		/// Items keep insertion order, and duplicates are allowed; position is stored per item, not
		/// enforced here.
		/// </summary>
		List<PopupMenuItem<T>> menuItems;

		/// <summary>
		/// Initializes a new instance of the <see cref="DrasaNia.PopupSettings`1"/> class.
		/// </summary>
		public PopupSettings(){
			// Created in the constructor so Add and enumeration never see a null list.
			menuItems = new List<PopupMenuItem<T>>();
		}

		/// <summary>
		/// The non-generic enumerator reuses the generic one so both yield the same items.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator(){
			return GetEnumerator();
		}

		/// <summary>
		/// Add the specified PopupMenuItem.
		/// </summary>
		/// <param name="item">Item.</param>
		public void Add(PopupMenuItem<T> item){
			menuItems.Add(item);
		}

		/// <summary>
		/// Gets the enumerator.
		/// </summary>
		/// <returns>The enumerator.</returns>
		public IEnumerator<PopupMenuItem<T>> GetEnumerator(){
			// List's enumerator is a struct, so returning it boxes it; enumerating after an Add
			// throws.
			return menuItems.GetEnumerator();
		}
	}


}
