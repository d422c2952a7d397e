// Stand-in for the game's server: a small recipe table by type name, for hand crafting and for the job kinds whose limits the client asks for.
using System.Collections.Generic;
using General.Networking;

namespace ColonyServer
{
	public class Recipe
	{
		public readonly List<InventoryItem> Results = new List<InventoryItem>();
		public readonly List<InventoryItem> Requirements = new List<InventoryItem>();
	}

	public static class Recipes
	{
		/// <summary>
		/// "kind: results = requirements", each side a list of "name amount" pairs. A recipe that
		/// names a type missing from the type table is left out.
		/// </summary>
		static readonly string[] Table =
		{
			"hand: coatedplanks 2 = log 1",
			"hand: axe 1 = log 1, stoneblock 1",
			"hand: pickaxe 1 = log 1, stoneblock 2",
			"hand: bed 1 = coatedplanks 2, flax 2",
			"crafting: bow 1 = log 2, flax 1",
			"crafting: arrow 4 = log 1, stoneblock 1",
			"smelting: bricks 1 = clay 2",
			"baking: berry 2 = berry 1, log 1",
			"grinding: sand 2 = stoneblock 1",
			"minting: goldcoin 5 = clay 1",
			"shopping: berry 10 = goldcoin 5",
		};

		/// <summary>
		/// The recipe kind each limits request asks for; "hand" is the player's own crafting.
		/// </summary>
		public static string KindOf(ServerMessageType request)
		{
			switch (request)
			{
				case ServerMessageType.RequestCraftingLimits: return "crafting";
				case ServerMessageType.RequestSmeltingLimits: return "smelting";
				case ServerMessageType.RequestBakingLimits: return "baking";
				case ServerMessageType.RequestGrindingLimits: return "grinding";
				case ServerMessageType.RequestMintingLimits: return "minting";
				case ServerMessageType.RequestShoppingLimits: return "shopping";
			}
			return null;
		}

		public static List<Recipe> Get(string kind)
		{
			List<Recipe> recipes = new List<Recipe>();
			foreach (string line in Table)
			{
				int colon = line.IndexOf(':');
				if (line.Substring(0, colon) != kind)
				{
					continue;
				}
				string[] sides = line.Substring(colon + 1).Split('=');
				Recipe recipe = new Recipe();
				if (Parse(sides[0], recipe.Results) && Parse(sides[1], recipe.Requirements))
				{
					recipes.Add(recipe);
				}
			}
			return recipes;
		}

		/// <summary>
		/// Reads "name amount" pairs into items; false when a name is missing from the type table.
		/// </summary>
		public static bool Parse(string side, List<InventoryItem> items)
		{
			foreach (string pair in side.Split(','))
			{
				string[] parts = pair.Trim().Split(' ');
				ushort type;
				if (!ItemTypes.IndexLookup.TryGetIndex(parts[0], out type))
				{
					return false;
				}
				items.Add(new InventoryItem(type, int.Parse(parts[1])));
			}
			return true;
		}
	}
}
