/*
 * Fills a grid with the stockpile contents and keeps at least 60 slots, so the grid looks full
 * even for a small stockpile. Slots are cloned from a prototype under contentParent and reused
 * across refreshes. Items fill slots in stockpile order, and any remaining slots are set to empty.
 * Start sets the static instance, and Refresh redraws only while the menu is active.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ColonySurvival.Client.UI.Ingame {

	public class InventoryStockpileMenu : MonoBehaviour {
		private const int MinimumItems = 60;

		[SerializeField]
		private RectTransform contentParent;
		[SerializeField]
		private GameObject prototype;

		private static InventoryStockpileMenu instance;

		[SerializeField]
		private void Start() {
			instance = this;
		}

		public void SetActive() {
			InstanceRefresh();
		}

		private void InstanceRefresh() {
			prototype.SetActive(true);

			int childCount = contentParent.childCount;
			// Pads to 60 slots before filling, and childCount tracks the total after padding.
			while (childCount < MinimumItems) {
				NewObject(childCount++);
			}
			int i;
			for (i = 0; i < Stockpile.Count; i++) {
				GameObject slot;
				InventoryItem spot = Stockpile.GetAt(i);
				// When there are more items than slots, a new slot is cloned for that index.
				if (i >= childCount) {
					slot = NewObject(i);
				} else {
					slot = contentParent.GetChild(i).gameObject;
				}
				SetObject(slot, spot);
			}
			for (; i < childCount; i++) {
				SetObject(contentParent.GetChild(i).gameObject, InventoryItem.Empty);
			}

			prototype.SetActive(false);
		}

		private static void SetObject(GameObject slot, InventoryItem spot) {
			Texture2D texture = null;
			string text = null;
			// An empty slot gets no icon and no amount, but its type is still passed to
			// StockpileItem.
			if (spot != InventoryItem.Empty) {
				if (!ItemTypesClient.IconData.TryGetValue(ItemTypes.IndexLookup.GetName(spot.Type), out texture)) {
					texture = ItemTypesClient.IconError;
				}
				text = spot.Amount > 1 ? spot.Amount.ToString() : null;
			}
			slot.GetComponent<StockpileItem>().SetType(spot.Type);
			slot.GetComponent<RawImage>().texture = texture;
			slot.GetComponentInChildren<Text>().text = text;
		}

		private GameObject NewObject(int i) {
			GameObject slot = Instantiate(prototype, contentParent);
			// The slot keeps its grid index, which StockpileItem receives here.
			slot.GetComponent<StockpileItem>().SetIndex(i);
			slot.transform.localScale = Vector3.one;
			return slot;
		}

		public static void Refresh() {
			if (instance != null && instance.gameObject.activeInHierarchy) {
				instance.InstanceRefresh();
			}
		}
	}
}
