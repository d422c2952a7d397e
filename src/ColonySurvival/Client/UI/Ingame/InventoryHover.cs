/*
 * Shows a tooltip of results, requirements and usage text that follows the mouse. Static Set
 * overloads for recipes, crafting limits and item types all end in the three-string Set.
 * InGameMenu.Awake registers the single Instance through RegisterInstance, and until then Set and
 * ResetHover only log a warning.
 */
using UnityEngine;
using UnityEngine.UI;
using Welremex;
using Welremex.UI.Localization;

namespace ColonySurvival.Client.UI.Ingame {

	public class InventoryHover : MonoBehaviour {

		[SerializeField]
		private Text resultsText;
		[SerializeField]
		private Text requirementsText;
		[SerializeField]
		private Text usageText;

		private static InventoryHover Instance;

		public static void Set(Crafting.Recipe recipe) {
			// The amount is appended in parentheses only when it is not 1, for example "Name (4)".
			Set(recipe.Output.Amount == 1
				? string.Format("{0}", Locale.GetTypeTranslation(recipe.Output.Type))
				: string.Format("{0} ({1})", Locale.GetTypeTranslation(recipe.Output.Type), recipe.Output.Amount),
				recipe.GetRequirementsString(),
				Locale.GetTypeUse(recipe.Output.Type));
		}
		public static void Set(PopupCraftingLimit.Limit limit) {
			Set(limit.GetResultsText(), limit.GetRequirementsText(), limit.GetUsageText());
		}
		public static void Set(ushort type) {
			string usageText = null;
			// A food value line appears only for items with positive food value. For item types,
			// the use text fills the requirements slot.
			if (ItemTypes.FoodValue(type) > 0) {
				usageText = string.Format("{0} ({1})", Locale.GetTranslation("popup.inventory.foodvalue"), ItemTypes.FoodValue(type));
			}
			Set(Locale.GetTypeTranslation(type), Locale.GetTypeUse(type), usageText);
		}
		public static void Set(string results, string requirements, string usage) {
			if (Instance == null) {
				Log.WriteWarning("InventoryHover.Instance not set.");
				return;
			}
			Instance.gameObject.SetActive(true);
			Instance.resultsText.text = results;
			Instance.requirementsText.text = requirements;
			Instance.usageText.text = usage;
			// Calling Update right away places the tooltip at the cursor in the same frame it
			// appears.
			Instance.Update();
		}
		public static void ResetHover() {
			if (Instance == null) {
				Log.WriteWarning("InventoryHover.Instance not set.");
				return;
			}
			Instance.gameObject.SetActive(false);
		}

		public void RegisterInstance() {
			Instance = this;
		}

		private void Update() {
			if (Application.isFocused) {
				// Offsets the tooltip 5 units right and up from the cursor. It is not moved while
				// the application is unfocused.
				transform.position = Input.mousePosition + new Vector3(5, 5);
			}
		}
	}
}
