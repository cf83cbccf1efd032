/*
 * Radial popup menu anchored to a geo location. Init creates one button per settings item under
 * the anchor that matches its position, highlights the button a tutorial step expects, and starts
 * the intro animation. Both animations drive a global shader phase and the menu sprite's alpha
 * together. Dismiss plays the animation in reverse and then calls OnAnimationOutDone. Update pins
 * the panel over the stored location each frame.
 */
using DrasaNia;
using Gamelogic;
using Gamelogic.Grids;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DrasaNia
{

	public class PopupWidget : GameBehaviour {

		
		public GameObject popupBasePanel;
		public Transform TopRightAnchor;
		public Transform TopLeftAnchor;
		public Transform BottomRightAnchor;
		public Transform BottomLeftAnchor;
		public UI2DSprite gameMenuSprite;
		public PopupButton popupButtonsPrefabLeft;
		public PopupButton popupButtonsPrefabRight;
		public float animationTime = 1.0f;
		
		private GeoLocation locationToSnapTo;

		public Action OnAnimationOutDone { get; set; }
		private List<PopupButton> buttons = new List<PopupButton> ();
		
		public void Init<T>(PopupSettings<T> settings, T target, GeoLocation location) {
			locationToSnapTo = location;
			int currentCount = 0;
			foreach(var item in settings) {
				PopupButton newButton;
				
				
				// The left prefab is used for the two left corners and the right prefab for the
				// two right corners, so the button layout matches its side.
				if(item.position == PopupButtonPosition.BottomLeft) {
					newButton = GLMonoBehaviour.Instantiate(popupButtonsPrefabLeft, BottomLeftAnchor.gameObject);
				} else if(item.position == PopupButtonPosition.TopLeft) {
					newButton = GLMonoBehaviour.Instantiate(popupButtonsPrefabLeft, TopLeftAnchor.gameObject);
				} else if (item.position == PopupButtonPosition.BottomRight) {

					newButton = GLMonoBehaviour.Instantiate(popupButtonsPrefabRight, BottomRightAnchor.gameObject);
				} else if (item.position == PopupButtonPosition.TopRight) {
					
					newButton = GLMonoBehaviour.Instantiate(popupButtonsPrefabRight, TopRightAnchor.gameObject);
				} else {
					// An item with any other position ends Init at once: buttons already built
					// remain, but later items, the log line and the intro animation are all
					// skipped.
					return;
				}

				// In the tutorial, only the button whose label matches the current step starts its
				// colour tween, which draws the player to the expected action.
				if(GameManager.GameMode == GameMode.Tutorial) {
					if(TutorialManager.CurrentStep == TutorialStep.Step4_1 && item.Label == "Claim" ||
					   TutorialManager.CurrentStep == TutorialStep.Step5_1 && item.Label == "Harvest" ||
					   TutorialManager.CurrentStep == TutorialStep.Step6_1 && item.Label == "Transfer to Base" ||
					   TutorialManager.CurrentStep == TutorialStep.Step7_2 && item.Label == "Block Raid" ||
					   TutorialManager.CurrentStep == TutorialStep.Step8_1 && item.Label == "Start Raid") {
						newButton.GetComponentInChildren<TweenColor>().PlayForward();
					}
				}

				newButton.Init(item, target);
				newButton.ShowButton();
				buttons.Add(newButton);
				currentCount++;
			}
			Console.Log(ConsoleMessageType.GUI, "Popup Instantiated");
			
			// StartCoroutine needs an active object; the coroutine animates over frames while Init
			// returns at once.
			StartCoroutine(AnimateIn());
		}
		
		/// <summary>
		/// Phase and alpha rise with elapsed time, for example to 0.25 after 0.25 s when
		/// animationTime is 1. The loop stops before the fraction reaches 1, so both values are
		/// then set to exactly 1.
		/// </summary>
		private IEnumerator AnimateIn() {
			float time = 0;
			while(time < animationTime) {
				var fraction = time / animationTime;
				SetPhase(fraction);
				SetSpriteAlpha(fraction);
				
				time += Time.deltaTime;
				
				yield return null;
			}

			SetPhase(1);
			SetSpriteAlpha(1);
		}
		
		/// <summary>
		/// Mirror of AnimateIn: after 0.25 s of a 1 s animation both values are 0.75. Both end at
		/// exactly 0 before the completion callback runs.
		/// </summary>
		private IEnumerator AnimateOut() {
			float time = 0;
			while (time < animationTime) {
				var fraction = (time / animationTime);
				SetPhase(1 - fraction);
				SetSpriteAlpha(1 - fraction);
				
				time += Time.deltaTime;
				
				yield return null;
			}
			
			SetPhase(0);
			SetSpriteAlpha(0);

			if (OnAnimationOutDone != null) {
				OnAnimationOutDone();
			}
		}

		private void SetSpriteAlpha(float fraction) {
			var color = gameMenuSprite.color;
			
			// Alpha never falls below 0.01, so at phase 0 the sprite stays just barely visible and
			// is not fully transparent.
			color.a = Mathf.Clamp(fraction, 0.01f, 1);

			gameMenuSprite.color = color;
		}
		
		private void SetPhase(float phase) {
			// The phase is a global shader value, so every material that reads
			// _GameMenuButtonPhase changes with it, not only this popup's.
			Shader.SetGlobalFloat("_GameMenuButtonPhase", phase);
		}
		
		/// <summary>
		/// Destroys every button placed under the four corner anchors.
		/// </summary>
		public void CleanChildren() {
			NGUITools.DestroyChildren(TopLeftAnchor);
			NGUITools.DestroyChildren(TopRightAnchor);
			NGUITools.DestroyChildren(BottomLeftAnchor);
			NGUITools.DestroyChildren(BottomRightAnchor);
		}
		
		public void Dismiss() {
			// An inactive object cannot start a coroutine, so in that case nothing animates and
			// OnAnimationOutDone is never called.
			if (this.gameObject.activeInHierarchy) {
				StartCoroutine(AnimateOut());
			}
		}

		public void Update () {
			// The geo location is converted to a world position again every frame, so the panel
			// follows the map as the view changes.
			GUIManager.PositionOver3D (popupBasePanel.GetComponent<UIWidget>(), Game.GetUnityPosition (locationToSnapTo));
		}
	}

}
