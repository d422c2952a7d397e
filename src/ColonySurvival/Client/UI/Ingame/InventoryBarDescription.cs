/*
 * Shows a description with a dark backing for three seconds after SetText, then fades both out
 * over one second and deactivates the object.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ColonySurvival.Client.UI.Ingame {

	public class InventoryBarDescription : MonoBehaviour {
		const float VisualTime = 3f;
		const float FadeOutTime = 1f;
		const float VisualTotalTime = VisualTime + FadeOutTime;

		[SerializeField]
		private Text descriptionText;
		[SerializeField]
		private Image descriptionImage;

		private double TimeEnabled;

		public void SetText(string text) {
			if (text == null) {
				// Null cuts the display short by moving the start back so the fade begins now. Min
				// keeps a fade or hide that is already underway, for example one shown 1 s ago
				// becomes now minus 3.
				TimeEnabled = System.Math.Min(Welremex.Time.SecondsSinceStartDouble - VisualTime, TimeEnabled);
				return;
			}
			gameObject.SetActive(true);
			descriptionText.text = text;
			TimeEnabled = Welremex.Time.SecondsSinceStartDouble;
			SetAlpha(1f);
		}

		private void SetAlpha(float alpha) {
			descriptionText.color = new Color(1f, 1f, 1f, alpha);
			// The backing is black at 70% of the text alpha.
			descriptionImage.color = new Color(0f, 0f, 0f, alpha * 0.7f);
		}

		[SerializeField]
		private void Update() {
			float elapsed = (float)(Welremex.Time.SecondsSinceStartDouble - TimeEnabled);
			if (elapsed < VisualTime) {
				return;
			}
			if (elapsed < VisualTotalTime) {
				// Alpha falls linearly, so 3.5 s elapsed gives 0.5.
				SetAlpha(1f - (elapsed - VisualTime) / FadeOutTime);
			} else {
				gameObject.SetActive(false);
			}
		}
	}
}
