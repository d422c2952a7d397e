/*
 * A slot in the inventory or stockpile grid. A click is forwarded to InventoryMenu with the slot's
 * Index and mouse button, and Type picks the handler. Hovering shows the tooltip for the current
 * item type, and type 0 shows nothing.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ColonySurvival.Client.UI.Ingame
{
	public class StockpileItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
	{
		public void SetIndex(int i)
		{
			this.Index = i;
		}

		public void SetType(ushort itemType)
		{
			if (this.itemType != itemType)
			{
				this.itemType = itemType;
				// Replays exit and enter so an open tooltip switches to the new type. Both
				// handlers ignore their argument, so passing null works.
				if (this.isPointerHovering)
				{
					this.OnPointerExit(null);
					this.OnPointerEnter(null);
				}
			}
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			this.isPointerHovering = true;
			if (this.itemType != 0)
			{
				InventoryHover.Set(this.itemType);
			}
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			this.isPointerHovering = false;
			InventoryHover.ResetHover();
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (this.Type == StockpileItem.StockPileItemType.Inventory)
			{
				InventoryMenu.OnClickInventory(this.Index, eventData.button);
			}
			else
			{
				InventoryMenu.OnClickStockpile(this.Index, eventData.button);
			}
			// Clears the UI selection so the clicked slot does not stay selected.
			EventSystem.current.SetSelectedGameObject(null);
		}

		[SerializeField]
		private int Index;

		[SerializeField]
		private StockpileItem.StockPileItemType Type;

		private ushort itemType;

		private bool isPointerHovering;

		[Serializable]
		public enum StockPileItemType
		{
			Inventory,
			Stockpile
		}
	}
}
