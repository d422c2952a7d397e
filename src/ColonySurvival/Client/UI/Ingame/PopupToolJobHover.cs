/*
 * Shows a tooltip built from three translated keys while the pointer is over this element, and
 * tracks hovering so the tooltip can be cleared on disable.
 */
using Welremex.UI.Localization;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ColonySurvival.Client.UI.Ingame
{
	public class PopupToolJobHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		public void OnPointerEnter(PointerEventData eventData)
		{
			this.isPointerHovering = true;
			InventoryHover.Set(Locale.GetTranslation(this.HoverA), Locale.GetTranslation(this.HoverB), Locale.GetTranslation(this.HoverC));
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			this.isPointerHovering = false;
			InventoryHover.ResetHover();
		}

		private void OnDisable()
		{
			// Clears the tooltip only if this element set it, so disabling the element while it is
			// not hovered leaves another element's tooltip alone.
			if (this.isPointerHovering)
			{
				InventoryHover.ResetHover();
				this.isPointerHovering = false;
			}
		}

		[SerializeField]
		private string HoverA;

		[SerializeField]
		private string HoverB;

		[SerializeField]
		private string HoverC;

		private bool isPointerHovering;
	}
}
