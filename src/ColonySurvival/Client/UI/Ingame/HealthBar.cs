/*
 * Mirrors the static DesiredPercentage, set by other code, into a percent label and a sliding bar,
 * and redraws only when the value changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ColonySurvival.Client.UI.Ingame {

	public class HealthBar : MonoBehaviour {
		[SerializeField]
		private Text percentageText;
		[SerializeField]
		private RectTransform existingHealth;

		public static float DesiredPercentage;
		/// <summary>
		/// Starting at MaxValue forces the first Update to draw.
		/// </summary>
		private float activePercentage = float.MaxValue;

		[SerializeField]
		private void Update() {
			if(activePercentage != DesiredPercentage) {
				activePercentage = DesiredPercentage;
				percentageText.text = string.Format("{0}%", (int)Mathf.Clamp(DesiredPercentage,0,100));
				// Shifts the bar left by 1.25 units per missing percent, so 60 gives -50. The
				// label is clamped, but this offset uses the raw value.
				existingHealth.anchoredPosition = new Vector2((100 - activePercentage) * -1.25f, 0);
			}
		}
	}
}
