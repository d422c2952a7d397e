using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace ColonySurvival.Client.UI.Ingame
{
    /// <summary>
    /// Class for simple UI inventory bar
    /// </summary>
    public class InventoryBar : Popup
    {
		public InventoryBar()
		{
			
		}

		[SerializeField]
		List<GameObject> InventorySpots;
		
		[SerializeField]
		GameObject SpecialSpot0;
		
		[SerializeField]
		GameObject SpecialSpot1;
		
		[SerializeField]
		GameObject SelectionSpot;

		[SerializeField]
		void Update()
		{				
			// If the inventory has updated we want to update our inventory icons
			if(!Inventory.IsInterfaceSynchronized)
			{
				// Loop
				for(int i = 0; i < Inventory.SIZE; i++)
				{
					// Grab data
					ushort type = Inventory.GetTypeAt(i);
					
					// Grab icon
					Texture2D iconTexture = null;
					// Type 0 is an empty slot and keeps a null texture; a known type without an
					// icon shows IconError.
					if(type != 0 && !ItemTypesClient.IconData.TryGetValue(ItemTypes.IndexLookup.GetName(type), out iconTexture))
						iconTexture = ItemTypesClient.IconError;
					
					// Get in UI form and update
					InventorySpots[i].GetComponent<StockpileItem>().SetType(type);
					InventorySpots[i].GetComponent<RawImage>().texture = iconTexture;
					// Empty slots are drawn at quarter opacity.
					InventorySpots[i].GetComponent<RawImage>().color = iconTexture == null ? new Color(1.0f, 1.0f, 1.0f, 0.25f) : new Color(1.0f, 1.0f, 1.0f, 1.0f);

					// Update stacks
					int amount = Inventory.GetAmountAt(i);
					// Counts of 0 or 1 show no number.
					InventorySpots[i].GetComponentInChildren<Text>(true).text = amount <= 1 ? null : amount.ToString();
				}
				
				// Sync'ed
				Inventory.IsInterfaceSynchronized = true;
			}
		}

		// Set index
		public void SetIndex(int newIndex)
		{
			Vector3 pos = this.SelectionSpot.GetComponent<RectTransform>().localPosition;
			// Slots are 65 apart starting at -162.5, e.g. index 2 gives -32.5; negative indices
			// move a further 50 left.
			pos.x = -162.5f + newIndex*65f;
			if(newIndex < 0)
				pos.x -= 50.0f;
			this.SelectionSpot.GetComponent<RectTransform>().localPosition = pos;
		}

		public override string GetPopupIdentifier()
		{
			return "InventoryBar";
		}
    }
}
