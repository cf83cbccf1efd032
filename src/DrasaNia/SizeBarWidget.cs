/*
 * Animated value bar. Init sets the value, maximum, bar width and label at once. UpdateBarValue
 * sets a new target clamped to 0..max and restarts the easing. Update then moves the shown value
 * toward that target until they match.
 */
using UnityEngine;
using Gamelogic;

namespace DrasaNia
{
	public class SizeBarWidget : GameBehaviour {
		public UI2DSprite backgroundBarSprite;
		public UILabel valueLabel;
		public UILabel maxValueLabel;

		public string separetor = string.Empty;
		public int minBarWidth;
		public int maxBarWidth;

		
		private int currentValue;
		private int maxValue;
		
		private int targetValue;
		private float delta;


		public float animationDuration = 0.6f;
		
		public void Init(int value, int max) {
			currentValue = value;
			maxValue = max;
			targetValue = Mathf.Clamp (currentValue, 0, maxValue);
			// Width scales with value/max inside the min and max width. For example, value 30, max
			// 120 and maxBarWidth 200 give 50 before the clamp.
			backgroundBarSprite.width = Mathf.Clamp(currentValue*maxBarWidth/maxValue, minBarWidth, maxBarWidth); 
			valueLabel.text = Mathf.RoundToInt (currentValue).ToString ();
		}
		
		public void UpdateBarValue(int value) {
			// A new target resets delta, so each change eases out again from its start.
			targetValue = Mathf.Clamp (value, 0, maxValue);
			delta = 0;
		}
		
		private void Update() {
			if (currentValue != targetValue) {
				// Each frame lerps from the value already moved, with a growing delta, so steps
				// shrink and the motion eases out. Once delta reaches 1 after animationDuration,
				// Lerp returns the target exactly.
				currentValue = Mathf.RoundToInt(Mathf.Lerp(currentValue, targetValue, delta));
				backgroundBarSprite.width = Mathf.Clamp(currentValue*maxBarWidth/maxValue, minBarWidth, maxBarWidth); 
				valueLabel.text = Mathf.RoundToInt(currentValue).ToString ();
				delta += Time.deltaTime / animationDuration;
			}
		}
		
		
	}
}
