/*
 * Writes the colony statistics on the first-person HUD through static setters that all go through
 * the single Instance. Start registers that Instance and OnDestroy clears it, so callers must not
 * use the setters before Start has run or after the object is destroyed. Stored food and food
 * usage are cached together, so either food setter redraws both food texts. Colonist count, stored
 * food and food use are also pushed to Steam stats.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ColonySurvival.Client.UI.Ingame {

	public class FirstPersonData : MonoBehaviour {
		private static FirstPersonData Instance;

		[SerializeField]
		private Text bedCountDynamic;
		[SerializeField]
		private Text colonistCountDynamic;
		[SerializeField]
		private Text laborerCountDynamic;
		[SerializeField]
		private Text foodCountDynamic;
		[SerializeField]
		private Text foodUsageDynamic;
		[SerializeField]
		private Text arrowCountDynamic;

		/// <summary>
		/// Remembers whether the last redraw was above the multiplier threshold, so the siege sound
		/// plays once on entering siege mode and not on every redraw.
		/// </summary>
		private bool wasSiegeMode;
		private float lastFoodUsage;
		private float lastFoodStored;
		/// <summary>
		/// Starts at 1 so a redraw before SetFoodUsage shows plain usage and does not trigger the
		/// siege sound.
		/// </summary>
		private float lastFoodMultiplier = 1f;

		[SerializeField]
		private void Start(){
			Instance = this;
		}

		[SerializeField]
		private void OnDestroy() {
			Instance = null;
		}

		public static void SetBedCount(int count){
			Instance.bedCountDynamic.text = count.ToString();
		}
		public static void SetColonistCount(int count){
			Instance.colonistCountDynamic.text = count.ToString();
			SteamManager.StatsManager.SetStat("ColonistsAlive", count);
		}
		public static void SetLaborerCount(int count){
			string text;
			// Negative counts are wrapped in red rich-text tags.
			if (count < 0) {
				text = string.Format("<color=red>{0}</color>", count);
			}
			else {
				text = count.ToString();
			}
			Instance.laborerCountDynamic.text = text;
		}

		public static void SetFoodCount(float stored) {
			Instance.lastFoodStored = stored;
			Instance.UpdateFoodTexts();
			SteamManager.StatsManager.SetStat("FoodStored", stored);
		}
		private void UpdateFoodTexts() {
			// The colour depends on usage. With usage 10, a stored amount of 75 shows plain
			// because it is above 70, 60 shows orange because it is above 20, and 20 shows red.
			if (lastFoodStored > 2 * lastFoodUsage + 50) {
				foodCountDynamic.text = lastFoodStored.ToString("N1");
			}
			else if (lastFoodStored > 2 * lastFoodUsage) {
				foodCountDynamic.text = string.Format("<color=orange>{0:N1}</color>", lastFoodStored);
			}
			else {
				foodCountDynamic.text = string.Format("<color=red>{0:N1}</color>", lastFoodStored);
			}

			// Multipliers below 1.01 count as normal, which tolerates float noise around 1. Higher
			// values show usage times the multiplier rounded to a whole number, for example "12.5
			// x 2".
			if (lastFoodMultiplier < 1.01f) {
				foodUsageDynamic.text = string.Format("{0:N1}", lastFoodUsage);
				wasSiegeMode = false;
			}
			else {
				if (!wasSiegeMode) {
					wasSiegeMode = true;
					AudioManager.Play("siegeModeActive");
				}
				foodUsageDynamic.text = string.Format("{0:N1} x <color=red>{1:N0}</color>", lastFoodUsage, lastFoodMultiplier);
			}
		}
		public static void SetFoodUsage(float usage, float multiplier) {
			Instance.lastFoodUsage = usage;
			Instance.lastFoodMultiplier = multiplier;
			Instance.UpdateFoodTexts();
			SteamManager.StatsManager.SetStat("FoodUse", usage);
		}
		public static void SetArrowCount(int count) {
			Instance.arrowCountDynamic.text = count.ToString();
		}
	}
}
