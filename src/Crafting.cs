using System.Collections.Generic;

using ColonySurvival.Client.UI.Ingame;

using Welremex;

/// <summary>
/// The recipes the player can craft by hand from the inventory, as the server sends them.
/// </summary>
public static class Crafting
{
	static readonly List<Recipe> recipes = new List<Recipe>();

	public static IEnumerable<Recipe> Recipes { get { return recipes; } }

	/// <summary>
	/// The layout is an s32 recipe count, then for each recipe: the output item, an s32
	/// requirement count and that many items.
	/// </summary>
	public static void ReadRecipes(ByteReader data)
	{
		recipes.Clear();
		int count = data.ReadS32();
		for (int i = 0; i < count; i++)
			recipes.Add(new Recipe(data));
		InventoryCraftingMenu.Refresh();
	}

	public class Recipe
	{
		readonly InventoryItem output;
		readonly List<InventoryItem> requirements;

		public Recipe(ByteReader data)
		{
			output = new InventoryItem(data);
			int count = data.ReadS32();
			requirements = new List<InventoryItem>(count);
			for (int i = 0; i < count; i++)
				requirements.Add(new InventoryItem(data));
		}

		public InventoryItem Output { get { return output; } }

		public bool HasRequirements
		{
			get
			{
				for (int i = 0; i < requirements.Count; i++)
					if (Inventory.Contains(requirements[i].Type) < requirements[i].Amount)
						return false;
				return true;
			}
		}

		public bool TakeRequirementsFromInventory()
		{
			if (!HasRequirements)
				return false;
			for (int i = 0; i < requirements.Count; i++)
				Inventory.Subtract(requirements[i]);
			return true;
		}

		/// <summary>
		/// Takes the requirements as many times as the inventory holds them and returns that
		/// number of crafts.
		/// </summary>
		public int TakeRequirementsFromInventoryStacked()
		{
			int times = int.MaxValue;
			for (int i = 0; i < requirements.Count; i++)
				times = Welremex.Math.Min(times, Inventory.Contains(requirements[i].Type) / requirements[i].Amount);
			if (times > 0)
				for (int i = 0; i < requirements.Count; i++)
					Inventory.Subtract(requirements[i] * times);
			return times;
		}

		public string GetRequirementsString()
		{
			PopupCraftingLimit.Limit limit = new PopupCraftingLimit.Limit();
			limit.Requirements = requirements;
			return limit.GetRequirementsText();
		}
	}
}
