using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace ColonySurvival.Client.UI.Ingame
{
    public class InventoryMenu : Popup
    {
		static InventoryMenu instance;

		[SerializeField]
		// Dragging icon transform
		private RectTransform draggingTransform;
		
		[SerializeField]
		// Dragging icon
		private RawImage draggingImage;
		
		[SerializeField]
		// Dragging amount
		private Text draggingText;
		
		[SerializeField]
		// Menu that holds the stockpile panel
		private InventoryStockpileMenu stockpileMenu;

		[SerializeField]
		// Menu that holds the crafting spots
		private InventoryCraftingMenu craftingMenu;

		public InventoryMenu()
		{
			
		}

		[SerializeField]
		private void Awake()
		{
			instance = this;    
		}

		[SerializeField]
		void Update()
		{
			// Update dragging object
			this.UpdateDraggedPosition();
		}

		public override string GetPopupIdentifier()
		{
			return "Inventory";
		}

		public override bool TrySetPopupState(bool state)
		{
			if(this.gameObject.activeSelf != state)
			{
				// Set sub menus
				this.craftingMenu.SetActive(state);

				// Set sub menu
				this.gameObject.SetActive(state);

				// Swap to most used tab
				if(state)
					this.stockpileMenu.SetActive();
			}
			
			return true;
		}

		#region Dragging

		void UpdateDraggedPosition()
		{
			if(this.draggingTransform.gameObject.activeSelf)
			{
				// Get position
				Vector3 position = Input.mousePosition;

				this.draggingTransform.position = position;
			}
		}

		void InstanceClearDragging()
		{
			// Clear internally
			Stockpile.ClearDragging();

			// Deactivate visual
			this.draggingTransform.gameObject.SetActive(false);

			// Clear visual values
			this.draggingImage.texture = null;
			this.draggingText.text = null;
		}

		void InstanceSetDragging(InventoryItem spot)
		{
			// Set internally
			Stockpile.SetDragging(spot);

			// Set visually
			if(spot.Type > 0 & spot.Amount > 0)
			{
				// Enable
				this.draggingTransform.gameObject.SetActive(true);

				// Icon
				Texture2D iconTexture;
				if(!ItemTypesClient.IconData.TryGetValue(ItemTypes.IndexLookup.GetName(spot.Type), out iconTexture))
					iconTexture = ItemTypesClient.IconError;
				this.draggingImage.texture = iconTexture;

				// Update stacks
				this.draggingText.text = spot.Amount <= 1 ? null : spot.Amount.ToString();

				// Update position
				this.UpdateDraggedPosition();
			}
			else // Invalid dragged, disable
				this.draggingTransform.gameObject.SetActive(false);
		}

		#endregion
		#region Callbacks

		public static void Release()
		{
			// Free cache
			instance = null;
		}

		public static void UpdateDragged()
		{
			if(instance != null)
				instance.InstanceSetDragging(Stockpile.DraggedItems);
		}

		public static void OnClickCrafting(Crafting.Recipe recipe)
		{
			// Check for no dragging
			if(Stockpile.IsDraggingQueued)
				return;
			
			// Get current results
			InventoryItem results	= recipe.Output;
			InventoryItem dragging	= Stockpile.DraggedItems;
			
			// Check for weird
			if((dragging.Type != 0) & (dragging.Type != results.Type))
				return;
			
			// Check for empty dragged case
			if(dragging.Type == 0)
			{
				// Try this crafting stacked
				if(InputManager.GetKeyState(InputManager.KeyEntries.StackCrafting))
				{
					// Take resources from inventory
					int amt = recipe.TakeRequirementsFromInventoryStacked();
							
					// Set
					instance.InstanceSetDragging(results * amt);
				}
				// Just 1 amt recipe
				else if(recipe.TakeRequirementsFromInventory())
					instance.InstanceSetDragging(results);
			}
			// Check for in range
			else
			{
				// Test max stacks
				int maxStack = Welremex.Math.RoundToInt(1.0f / ItemTypes.GetWeight(results.Type));				
				// Refuses to craft if the result would go past the stack limit.
				if(results.Amount + dragging.Amount > maxStack)
					return;
				
				// Try to take from inventory
				if(recipe.TakeRequirementsFromInventory())
					instance.InstanceSetDragging(dragging + results.Amount);
			}
		}
		
		public static void OnClickInventory(int index, PointerEventData.InputButton input)
		{
			// Check for no dragging
			if(Stockpile.IsDraggingQueued)
				return;

			// Get current spot
			InventoryItem item = Inventory.GetAt(index);
			
			// Get current dragged
			InventoryItem dragging = Stockpile.DraggedItems;
			
			// Empty case
			if(dragging.Amount == 0)
			{
				// Non-empty item
				if(item.Amount > 0)
				{
					// How much to take
					int halfAmount = Welremex.Math.Max(1, item.Amount/2);
					if(halfAmount >= item.Amount || input == PointerEventData.InputButton.Left) // Take all
					{
						// Clear
						Inventory.SetAt(index, InventoryItem.Empty);
						
						// Set
						instance.InstanceSetDragging(item);
					}
					else if(input == PointerEventData.InputButton.Right) // Take half
					{
						// Subtract
						Inventory.SetAt(index, item - halfAmount);
						
						// Set
						instance.InstanceSetDragging(new InventoryItem(item.Type, halfAmount));
					}
				}
			}
			// Non-empty dragged but empty to
			else if(item.Amount == 0)
			{
				// A single dragged item or a left click drops everything into the empty slot;
				// right click drops one.
				if(dragging.Amount == 1 || input == PointerEventData.InputButton.Left)
				{
					// Set all
					Inventory.SetAt(index, dragging);
					
					// Clear
					instance.InstanceClearDragging();
				}
				else if(input == PointerEventData.InputButton.Right)
				{
					// Add 1 from dragged
					Inventory.SetAt(index, dragging.Type, 1);
					
					// Subtract
					instance.InstanceSetDragging(dragging - 1);
				}
			}
			// Non-empty mixed case
			else
			{
				// Check for same type
				if(item.Type == dragging.Type)
				{
					// Check for floored stack
					int maxStack = Welremex.Math.RoundToInt(1.0f / ItemTypes.GetWeight(item.Type));
					
					// No dice
					if(maxStack <= item.Amount)
						return;
					
					// How much we want to drop
					int amount = (input == PointerEventData.InputButton.Left) ? dragging.Amount : 1;
					
					// Check for overflow
					if(item.Amount + amount > maxStack)
					{
						// Clamp to max
						Inventory.SetAt(index, dragging.Type, maxStack);
						
						// Set dragging as non-empty
						instance.InstanceSetDragging(item + (amount - maxStack));
					}
					else // Default case, add
					{
						// Set item new amount
						Inventory.SetAt(index, dragging.Type, item.Amount + amount);
						
						// Setting remainder
						if(amount == dragging.Amount)
							instance.InstanceClearDragging();
						else
							instance.InstanceSetDragging(new InventoryItem(dragging.Type, dragging.Amount - amount));
					}
				}
				// Swap
				else
				{
					// Do swap
					Inventory.SetAt(index, dragging);
					instance.InstanceSetDragging(item);
				}
			}
		}

		public static void OnClickStockpile(int index, PointerEventData.InputButton input)
		{
			// Check for no dragging
			if(Stockpile.IsDraggingQueued)
				return;
			
			// Get current dragged items
			InventoryItem dragging = Stockpile.DraggedItems;
			
			// We're dragging something
			if(dragging.Amount > 0)
			{
				// Empty out case
				if(input == PointerEventData.InputButton.Left || dragging.Amount == 1)
					Stockpile.AddWithCallback(dragging, InventoryItem.Empty);
				// Single drop
				else if(input == PointerEventData.InputButton.Right)
					Stockpile.AddWithCallback(new InventoryItem(dragging.Type, 1), dragging - 1);
			}
			// Just taking something
			else
			{
				// Bounds checking incase what we get is weird
				if(index < 0 || index >= Stockpile.Count)
					return;
				
				// Grab actual
				InventoryItem item = Stockpile.GetAt(index);
				
				// Check for floored stack
				int grabAmount = Welremex.Math.RoundToInt(1.0f / ItemTypes.GetWeight(item.Type));
				// Takes at most one stack limit and never more than is stored.
				grabAmount = Welremex.Math.Min(grabAmount, item.Amount);
				
				// Half it
				if(input == PointerEventData.InputButton.Right)
					grabAmount /= 2;
				// Halving 1 gives 0, so at least one item is always requested.
				grabAmount = Welremex.Math.Max(1, grabAmount);
				
				// Try to grab
				Stockpile.SendGrabDragging(index, grabAmount);
			}
		}

		#endregion
    }
}
