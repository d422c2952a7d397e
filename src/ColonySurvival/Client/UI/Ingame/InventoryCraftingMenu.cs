/*
 * Lays out crafting recipes as icon buttons in two lists: craftable recipes (HasRequirements) and
 * the rest, each in its own parent and material. Slots are cloned from a prototype and reused.
 * Each refresh walks Crafting.Recipes once per list, rebinding existing slots in order, cloning
 * new ones when a list grows and clearing leftover slots when it shrinks. The static instance lets
 * any code call Refresh, but it redraws only while the menu is active in the hierarchy. Hovering a
 * slot drives InventoryHover, and clicks go to InventoryMenu.OnClickCrafting.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ColonySurvival.Client.UI.Ingame {

	public class InventoryCraftingMenu : MonoBehaviour {
		/// <summary>
		/// CraftingObject reads the prototype and activeChildren through this field, so it must be
		/// set before any slot is built. Awake and SetActive both assign it.
		/// </summary>
		private static InventoryCraftingMenu instance;

		[SerializeField]
		private GameObject prototype;
		[SerializeField]
		private GameObject hoverMenu;
		[SerializeField]
		private Material activeCraftMaterial;
		[SerializeField]
		private Material inactiveCraftMaterial;
		[SerializeField]
		private RectTransform activeCraftParent;
		[SerializeField]
		private RectTransform inactiveCraftParent;

		private List<CraftingObject> activeChildren = new List<CraftingObject>(10);
		private List<CraftingObject> inactiveChildren = new List<CraftingObject>(10);

		private void Awake() {
			instance = this;
		}
		
		private void InstanceRefresh() {
			// The prototype is enabled while cloning so the copies start active, and it is
			// disabled again at the end.
			prototype.SetActive(true);

			// count is the list size before this pass. Slots below it are rebound, and an index
			// reaching it means a new slot is created.
			int count = activeChildren.Count;
			int index = 0;
			foreach (Crafting.Recipe recipe in Crafting.Recipes) {
				if (recipe.HasRequirements) {
					if (index < count) {
						activeChildren[index].SetRecipe(recipe, activeCraftMaterial, true);
					} else {
						activeChildren.Add(new CraftingObject(activeCraftParent, index, recipe, activeCraftMaterial, true));
					}
					index++;
				}
			}
			// For example, with 8 old slots and 5 matching recipes, slots 5 to 7 are cleared but
			// kept for later reuse.
			for (; index < count; index++) {
				activeChildren[index].Clear();
			}

			count = inactiveChildren.Count;
			index = 0;
			foreach (Crafting.Recipe recipe in Crafting.Recipes) {
				if (!recipe.HasRequirements) {
					if (index < count) {
						inactiveChildren[index].SetRecipe(recipe, inactiveCraftMaterial, false);
					} else {
						inactiveChildren.Add(new CraftingObject(inactiveCraftParent, index, recipe, inactiveCraftMaterial, false));
					}
					index++;
				}
			}
			for (; index < count; index++) {
				inactiveChildren[index].Clear();
			}

			prototype.SetActive(false);
		}

		public void SetActive(bool state) {
			instance = this;
			if (state) {
				InstanceRefresh();
			}
			else {
				// Closing hides the hover menu so it does not linger over the hidden list.
				instance.hoverMenu.SetActive(false);
			}
		}

		public static void Refresh() {
			if (instance != null && instance.gameObject.activeInHierarchy) {
				instance.InstanceRefresh();
			}
		}

		/// <summary>
		/// Wraps one cloned slot and the recipe bound to it. Slots are never destroyed, only
		/// cleared and hidden.
		/// </summary>
		private class CraftingObject  {
			private readonly GameObject gameObject;
			private Crafting.Recipe recipe;
			public bool IsPointerHovering { get; set; }
			public Vector3 Position {
				get {
					return gameObject.transform.position;
				}
			}

			public CraftingObject(RectTransform parent, int index, Crafting.Recipe recipe, Material material, bool isCraftable) {
				gameObject = Instantiate(instance.prototype, parent);
				// The click handler looks up activeChildren at the captured index when clicked,
				// not this object, so it gets whichever recipe is bound there at that moment.
				gameObject.GetComponent<Button>().onClick.AddListener(() => {
					InventoryMenu.OnClickCrafting(instance.activeChildren[index].GetRecipe());
				});
				gameObject.GetComponent<Welremex.UI.UnityAdditions.OnHoverExtension>().onPointerEnter.AddListener(() => OnPointerEnter(this));
				gameObject.GetComponent<Welremex.UI.UnityAdditions.OnHoverExtension>().onPointerExit.AddListener(() => OnPointerExit(this));
				gameObject.transform.localScale = Vector3.one;
				SetRecipe(recipe, material, isCraftable);
			}

			public void SetRecipe(Crafting.Recipe recipe, Material material, bool isCraftable) {
				gameObject.SetActive(true);
				InventoryItem output = recipe.Output;
				Texture2D texture;
				// Item names with no icon fall back to the error icon.
				if (!ItemTypesClient.IconData.TryGetValue(ItemTypes.IndexLookup.GetName(output.Type), out texture)) {
					texture = ItemTypesClient.IconError;
				}
				gameObject.GetComponent<RawImage>().texture = texture;
				gameObject.GetComponent<RawImage>().material = material;
				// The amount label is shown only for outputs above 1.
				gameObject.GetComponentInChildren<Text>().text = output.Amount > 1 ? output.Amount.ToString() : null;
				gameObject.GetComponent<Button>().interactable = isCraftable;
				this.recipe = recipe;
			}

			public Crafting.Recipe GetRecipe() {
				return recipe;
			}

			public void Clear() {
				// Ends a hover in progress so the tooltip does not keep showing a recipe that has
				// been removed.
				if (IsPointerHovering) {
					IsPointerHovering = false;
					OnPointerExit(this);
				}
				if (gameObject.activeSelf) {
					gameObject.GetComponent<RawImage>().texture = null;
					gameObject.GetComponentInChildren<Text>().text = null;
					gameObject.SetActive(false);
				}
				this.recipe = null;
			}
		}

		private static void OnPointerEnter(CraftingObject slot) {
			slot.IsPointerHovering = true;
			InventoryHover.Set(slot.GetRecipe());
		}

		private static void OnPointerExit(CraftingObject slot) {
			slot.IsPointerHovering = false;
			InventoryHover.ResetHover();
		}
	}
}
