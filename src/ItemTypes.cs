/*
 * Loads item type definitions from gamedata/types.json into static per-index tables and answers
 * per-type queries such as flags, stack size, drops and audio. Each ReadTypes overload clears the
 * static state and runs the before-load hooks. It then registers a saved name-to-index table, so
 * existing indices keep their values, and ReadTypesShared gives every remaining name an index.
 * Each JSON entry becomes an ItemTypeRaw whose properties fall back along its parentType chain
 * through rawByName, and auto-rotatable types gain four rotated child entries. Every raw entry
 * then goes through the OnProcessType hooks, where ProcessType builds the compact ItemType, and
 * rawByName is dropped afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Welremex;
using Welremex.JSON;

public static class ItemTypes
{
	/// <summary>
	/// One drop given when a block of this type is removed: an item stack and its chance, where 1.0
	/// is what the defaults in OnRemoveItems use.
	/// </summary>
	public struct ItemTypeDrops
	{
		public InventoryItem item;

		public double chance;

		public ItemTypeDrops(ushort type, int amount, double chance)
		{
			this.item = new InventoryItem(type, amount);
			this.chance = chance;
		}
	}

	/// <summary>
	/// Compact per-index record built once from an ItemTypeRaw, so later queries read stored values
	/// instead of walking the raw parent chain.
	/// </summary>
	public struct ItemType
	{
		public ItemTypes.ItemTypeFlags flags;

		public List<ItemTypes.ItemTypeDrops> onRemoveItems;

		public ushort maxStackSize;

		public float fuelValue;

		public float nutritionalValue;

		public string onPlaceAudio;

		public string onRemoveAudio;

		/// <summary>
		/// Besides its own fields, this writes into the shared Solids and customData tables at the
		/// raw entry's index, so ItemTypes.Reset must have created them first; customData.Add
		/// throws on a repeated index, and ProcessType catches and logs that.
		/// </summary>
		public ItemType(ItemTypes.ItemTypeRaw raw)
		{
			// Starts from None so a flag is set only when its raw property is true.
			this.flags = ItemTypes.ItemTypeFlags.None;
			if (raw.IsDestructible)
			{
				this.flags |= ItemTypes.ItemTypeFlags.isDestructible;
			}
			else
			{
				this.flags &= ~ItemTypes.ItemTypeFlags.isDestructible;
			}
			if (raw.IsFertile)
			{
				this.flags |= ItemTypes.ItemTypeFlags.isFertile;
			}
			else
			{
				this.flags &= ~ItemTypes.ItemTypeFlags.isFertile;
			}
			if (raw.IsPlaceable)
			{
				this.flags |= ItemTypes.ItemTypeFlags.isPlaceable;
			}
			else
			{
				this.flags &= ~ItemTypes.ItemTypeFlags.isPlaceable;
			}
			if (raw.NeedsBase)
			{
				this.flags |= ItemTypes.ItemTypeFlags.needsBase;
			}
			else
			{
				this.flags &= ~ItemTypes.ItemTypeFlags.needsBase;
			}
			this.onPlaceAudio = raw.OnPlaceAudio;
			this.onRemoveAudio = raw.OnRemoveAudio;
			this.fuelValue = raw.FuelValue;
			this.maxStackSize = raw.MaxStackSize;
			this.nutritionalValue = raw.NutritionalValue;
			this.onRemoveItems = raw.OnRemoveItems;
			// Solids starts all true after Reset, so indices that are never processed stay solid.
			ItemTypes.Solids[raw.ItemIndex] = raw.IsSolid;
			// CustomDataNode may come from an ancestor; a type with no customData anywhere in its
			// chain gets no entry, and GetCustomData then throws KeyNotFoundException for it.
			if (raw.CustomDataNode != null)
			{
				ItemTypes.customData.Add(raw.ItemIndex, raw.CustomDataNode);
			}
		}
	}

	/// <summary>
	/// Drop entry as written in JSON, with the type kept as a name rather than an index.
	/// </summary>
	public struct ItemTypeRawDrops
	{
		public string type;

		public int amount;

		public double chance;

		public ItemTypeRawDrops(JSONNode node)
		{
			this.type = node["type"].GetAs<string>();
			this.amount = node["amount"].GetAs<int>();
			this.chance = node["chance"].GetAs<float>();
		}

		public ItemTypeRawDrops(string type, int amount, double chance)
		{
			this.type = type;
			this.amount = amount;
			this.chance = chance;
		}
	}

	/// <summary>
	/// Unprocessed view over one types.json entry. Most properties look first at the entry's own
	/// description and then, when recursion is allowed, at each ancestor named by parentType, and
	/// fall back to a default. Rotated variants made during loading hold only parentType and
	/// rotated themselves and inherit everything else.
	/// </summary>
	public class ItemTypeRaw
	{
		public string name;

		public JSONNode description;

		public bool IsDestructible
		{
			get
			{
				return this.PropertyOrDefault("isDestructible", true, true);
			}
		}

		public bool IsAutoRotatable
		{
			get
			{
				// Not inherited, because recursion is false: children of an auto-rotatable type,
				// including its rotated variants, are not themselves auto-rotatable.
				return this.PropertyOrDefault("isAutoRotatable", false, false);
			}
		}

		public bool IsRotatable
		{
			get
			{
				// Auto-rotatable implies rotatable; the explicit isRotatable flag is also read
				// without inheritance.
				return this.IsAutoRotatable || this.PropertyOrDefault("isRotatable", false, false);
			}
		}

		public bool IsSolid
		{
			get
			{
				return this.PropertyOrDefault("isSolid", true, true);
			}
		}

		public bool IsFertile
		{
			get
			{
				return this.PropertyOrDefault("isFertile", false, true);
			}
		}

		public bool IsPlaceable
		{
			get
			{
				return this.PropertyOrDefault("isPlaceable", true, true);
			}
		}

		public bool NeedsBase
		{
			get
			{
				return this.PropertyOrDefault("needsBase", false, true);
			}
		}

		public int NPCLimit
		{
			get
			{
				// int.MaxValue when neither this entry nor any ancestor sets npcLimit.
				return this.PropertyOrDefault("npcLimit", int.MaxValue, true);
			}
		}

		public float FuelValue
		{
			get
			{
				return this.PropertyOrDefault("fuelValue", 0f, true);
			}
		}

		public ushort MaxStackSize
		{
			get
			{
				// Falls back to DefaultMaxStack, 50, through the whole chain.
				return this.PropertyOrDefault<ushort>("maxStackSize", ItemTypes.DefaultMaxStack, true);
			}
		}

		public float NutritionalValue
		{
			get
			{
				return this.PropertyOrDefault("nutritionalValue", 0f, true);
			}
		}

		public string ParentType
		{
			get
			{
				// Only this entry's own parentType counts, the same key TryGetParent follows.
				return this.PropertyOrDefault<string>("parentType", null, false);
			}
		}

		public string OnRemoveAudio
		{
			get
			{
				return this.PropertyOrDefault<string>("onRemoveAudio", null, true);
			}
		}

		public string OnPlaceAudio
		{
			get
			{
				return this.PropertyOrDefault<string>("onPlaceAudio", null, true);
			}
		}

		public long DestructionTime
		{
			get
			{
				// -1 when no entry in the chain sets destructionTime.
				return this.PropertyOrDefault("destructionTime", -1, true);
			}
		}

		public ushort ItemIndex
		{
			get
			{
				// Registers the name with IndexLookup if it has no index yet, so reading this
				// property can allocate an index.
				return ItemTypes.IndexLookup.GetOrGenerate(this.name);
			}
		}

		/// <summary>
		/// Returns the nearest customData node, starting at this entry and moving up parentType
		/// links; null when none of them has one.
		/// </summary>
		public JSONNode CustomDataNode
		{
			get
			{
				ItemTypes.ItemTypeRaw itemTypeRaw = this;
				ItemTypes.ItemTypeRaw current;
				do
				{
					current = itemTypeRaw;
					if (current.description.HasChild("customData"))
					{
						return current.description["customData"];
					}
				}
				while (current.TryGetParent(out itemTypeRaw));
				return null;
			}
		}

		/// <summary>
		/// The four rotated variant names are read and written on this entry only; ReadTypesShared
		/// sets them for auto-rotatable types as the base name plus x+, x-, z+ or z-.
		/// </summary>
		public string RotatedXPlus
		{
			get
			{
				return this.PropertyOrDefault<string>("rotatablex+", null, false);
			}
			set
			{
				this.description.SetAs<string>("rotatablex+", value);
			}
		}

		public string RotatedXMinus
		{
			get
			{
				return this.PropertyOrDefault<string>("rotatablex-", null, false);
			}
			set
			{
				this.description.SetAs<string>("rotatablex-", value);
			}
		}

		public string RotatedZPlus
		{
			get
			{
				return this.PropertyOrDefault<string>("rotatablez+", null, false);
			}
			set
			{
				this.description.SetAs<string>("rotatablez+", value);
			}
		}

		public string RotatedZMinus
		{
			get
			{
				return this.PropertyOrDefault<string>("rotatablez-", null, false);
			}
			set
			{
				this.description.SetAs<string>("rotatablez-", value);
			}
		}

		/// <summary>
		/// Returns the sideall value of the nearest entry that defines it, with the literal SELF
		/// replaced by that defining entry's name. Example: a variant cratex+ whose parent crate
		/// has sideall SELF gets depth 1 and returns crate.
		/// </summary>
		public string UVAll
		{
			get
			{
				int depth;
				if (this.TryGetPropertyDepth("sideall", out depth))
				{
					ItemTypes.ItemTypeRaw itemTypeRaw = this;
					// Walks exactly depth parent links to reach the entry that TryGetPropertyDepth
					// found.
					while (depth > 0)
					{
						itemTypeRaw = ItemTypes.rawByName[itemTypeRaw.description.GetAs<string>("parentType")];
						depth--;
					}
					string side = itemTypeRaw.description.GetAs<string>("sideall");
					if (side == "SELF")
					{
						side = itemTypeRaw.name;
					}
					return side;
				}
				return null;
			}
		}

		/// <summary>
		/// rotated is read only from this entry's own description and holds the quarter turns
		/// ReadTypesShared gave the variant. The x+ face takes the side that was turned into it: 0
		/// keeps sidex+, 1 takes sidez+, 2 takes sidex-, 3 takes sidez-. With no rotated key, or a
		/// value outside 0 to 3, the unrotated side is used.
		/// </summary>
		public string UVXPlus
		{
			get
			{
				int quarterTurns;
				if (this.description.TryGetAs<int>("rotated", out quarterTurns))
				{
					switch (quarterTurns)
					{
					case 0:
						return this.GetUVSide("sidex+");
					case 1:
						return this.GetUVSide("sidez+");
					case 2:
						return this.GetUVSide("sidex-");
					case 3:
						return this.GetUVSide("sidez-");
					}
				}
				return this.GetUVSide("sidex+");
			}
		}

		/// <summary>
		/// Same quarter-turn mapping for the x- face: 0 gives sidex-, 1 sidez-, 2 sidex+, 3 sidez+.
		/// </summary>
		public string UVXMinus
		{
			get
			{
				int quarterTurns;
				if (this.description.TryGetAs<int>("rotated", out quarterTurns))
				{
					switch (quarterTurns)
					{
					case 0:
						return this.GetUVSide("sidex-");
					case 1:
						return this.GetUVSide("sidez-");
					case 2:
						return this.GetUVSide("sidex+");
					case 3:
						return this.GetUVSide("sidez+");
					}
				}
				return this.GetUVSide("sidex-");
			}
		}

		/// <summary>
		/// For the z+ face: 0 gives sidez+, 1 sidex-, 2 sidez-, 3 sidex+.
		/// </summary>
		public string UVZPlus
		{
			get
			{
				int quarterTurns;
				if (this.description.TryGetAs<int>("rotated", out quarterTurns))
				{
					switch (quarterTurns)
					{
					case 0:
						return this.GetUVSide("sidez+");
					case 1:
						return this.GetUVSide("sidex-");
					case 2:
						return this.GetUVSide("sidez-");
					case 3:
						return this.GetUVSide("sidex+");
					}
				}
				return this.GetUVSide("sidez+");
			}
		}

		/// <summary>
		/// For the z- face: 0 gives sidez-, 1 sidex+, 2 sidez+, 3 sidex-.
		/// </summary>
		public string UVZMinus
		{
			get
			{
				int quarterTurns;
				if (this.description.TryGetAs<int>("rotated", out quarterTurns))
				{
					switch (quarterTurns)
					{
					case 0:
						return this.GetUVSide("sidez-");
					case 1:
						return this.GetUVSide("sidex+");
					case 2:
						return this.GetUVSide("sidez+");
					case 3:
						return this.GetUVSide("sidex-");
					}
				}
				return this.GetUVSide("sidez-");
			}
		}

		/// <summary>
		/// Builds the drop list from the single nearest entry in the chain that sets any drop key.
		/// If no entry sets one, the drop is one item of the root ancestor's type at chance 1.0, so
		/// rotated variants drop their base type. On the chosen entry, an onRemove array wins over
		/// the three single fields.
		/// </summary>
		public List<ItemTypes.ItemTypeDrops> OnRemoveItems
		{
			get
			{
				// int.MaxValue means no drop key was found, and each hit lowers it so the closest
				// definition wins. Example: onRemoveType on the parent (depth 1) and
				// onRemoveAmount on the grandparent (depth 2) give 1, so only the parent is read
				// and the amount falls back to 1.
				int dropDepth = int.MaxValue;
				int depth;
				if (this.TryGetPropertyDepth("onRemoveType", out depth))
				{
					dropDepth = Welremex.Math.Min(dropDepth, depth);
				}
				if (this.TryGetPropertyDepth("onRemoveAmount", out depth))
				{
					dropDepth = Welremex.Math.Min(dropDepth, depth);
				}
				if (this.TryGetPropertyDepth("onRemoveChance", out depth))
				{
					dropDepth = Welremex.Math.Min(dropDepth, depth);
				}
				if (this.TryGetPropertyDepth("onRemove", out depth))
				{
					dropDepth = Welremex.Math.Min(dropDepth, depth);
				}
				ItemTypes.ItemTypeRaw itemTypeRaw = this;
				ItemTypes.ItemTypeRaw parent;
				List<ItemTypes.ItemTypeDrops> list;
				if (dropDepth == int.MaxValue)
				{
					while (itemTypeRaw.TryGetParent(out parent))
					{
						itemTypeRaw = parent;
					}
					list = new List<ItemTypes.ItemTypeDrops>();
					// GetIndex throws ArgumentException for a name with no index; names of
					// types.json entries were all registered during loading.
					list.Add(new ItemTypes.ItemTypeDrops(ItemTypes.IndexLookup.GetIndex(itemTypeRaw.name), 1, 1.0));
					return list;
				}
				for (int i = dropDepth; i > 0; i--)
				{
					itemTypeRaw = ItemTypes.rawByName[itemTypeRaw.description.GetAs<string>("parentType")];
				}
				if (itemTypeRaw.description.HasChild("onRemove"))
				{
					JSONNode onRemove = itemTypeRaw.description["onRemove"];
					List<ItemTypes.ItemTypeDrops> drops = new List<ItemTypes.ItemTypeDrops>(onRemove.ChildCount);
					foreach (JSONNode dropNode in onRemove.LoopArray())
					{
						// Drop type names get an index on demand, so a name that is not in
						// types.json still receives one.
						drops.Add(new ItemTypes.ItemTypeDrops(ItemTypes.IndexLookup.GetOrGenerate(dropNode.GetAs<string>("type")), dropNode.GetAs<int>("amount"), dropNode.GetAs<double>("chance")));
					}
					return drops;
				}
				list = new List<ItemTypes.ItemTypeDrops>();
				// The single fields are read without inheritance from the chosen entry, defaulting
				// to that entry's name, amount 1 and chance 1.0.
				list.Add(new ItemTypes.ItemTypeDrops(ItemTypes.IndexLookup.GetOrGenerate(itemTypeRaw.PropertyOrDefault<string>("onRemoveType", itemTypeRaw.name, false)), itemTypeRaw.PropertyOrDefault<int>("onRemoveAmount", 1, false), itemTypeRaw.PropertyOrDefault<double>("onRemoveChance", 1.0, false)));
				return list;
			}
		}

		public ItemTypeRaw(string itemName, JSONNode description)
		{
			this.name = itemName;
			this.description = description;
		}

		/// <summary>
		/// The new description holds only parentType, so everything else is inherited from parent;
		/// callers add keys such as rotated afterwards.
		/// </summary>
		public ItemTypeRaw(string itemName, ItemTypes.ItemTypeRaw parent)
		{
			this.name = itemName;
			this.description = new JSONNode(NodeType.Object).SetAs<string>("parentType", parent.name);
		}

		/// <summary>
		/// Returns a per-face side only when key is defined at the same depth as sideall or closer.
		/// When sideall is nearer, null is returned. Example: the parent sets sidex+ (depth 1) and
		/// this entry sets sideall (depth 0), so 1 &gt; 0 gives null.
		/// </summary>
		public string GetUVSide(string key)
		{
			int sideAllDepth;
			if (!this.TryGetPropertyDepth("sideall", out sideAllDepth))
			{
				sideAllDepth = int.MaxValue;
			}
			int keyDepth;
			if (this.TryGetPropertyDepth(key, out keyDepth) && keyDepth <= sideAllDepth)
			{
				return this.PropertyOrDefault<string>(key, null, true);
			}
			return null;
		}

		/// <summary>
		/// The default is used only when no node is found; a found node is converted with
		/// GetAs&lt;T&gt;.
		/// </summary>
		private T PropertyOrDefault<T>(string name, T defaultProperty, bool recursion = true)
		{
			JSONNode property;
			if (this.TryGetProperty(name, out property, recursion))
			{
				return property.GetAs<T>();
			}
			return defaultProperty;
		}

		/// <summary>
		/// depth counts the parent links from this entry to the first entry whose own description
		/// has name: 0 for this entry, 1 for its parent. Its value means nothing when false is
		/// returned.
		/// </summary>
		private bool TryGetPropertyDepth(string name, out int depth)
		{
			ItemTypes.ItemTypeRaw itemTypeRaw = this;
			depth = 0;
			while (!itemTypeRaw.description.HasChild(name))
			{
				if (!itemTypeRaw.TryGetParent(out itemTypeRaw))
				{
					return false;
				}
				depth++;
			}
			return true;
		}

		/// <summary>
		/// Each pass tests one entry and, only when recursion is allowed, moves one parent up; the
		/// loop ends at the first hit or at an entry without parentType.
		/// </summary>
		private bool TryGetProperty(string name, out JSONNode property, bool recursion = true)
		{
			ItemTypes.ItemTypeRaw itemTypeRaw = this;
			while (!itemTypeRaw.description.GetChild(name, out property))
			{
				if (!recursion || !itemTypeRaw.TryGetParent(out itemTypeRaw))
				{
					property = null;
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Resolves parentType through rawByName, so it only works while ReadTypesShared has that
		/// dictionary filled; a parentType that names no entry throws KeyNotFoundException.
		/// </summary>
		public bool TryGetParent(out ItemTypes.ItemTypeRaw parent)
		{
			string key;
			if (this.description.TryGetAs<string>("parentType", out key))
			{
				parent = ItemTypes.rawByName[key];
				return true;
			}
			parent = null;
			return false;
		}
	}

	/// <summary>
	/// Two-way map between type names and ushort indices; RegisterUnchecked writes both
	/// dictionaries together, so each is the inverse of the other.
	/// </summary>
	public static class IndexLookup
	{
		private static Dictionary<string, ushort> StringLookupTable;

		private static Dictionary<ushort, string> IndexLookupTable;

		/// <summary>
		/// Start of the search for a free index; every index below it is taken, because
		/// GetOrGenerate only moves it past taken indices.
		/// </summary>
		private static ushort FirstUnusedIndex;

		private static bool DebugIndexAllocations;

		/// <summary>
		/// Must run before any lookup, since the tables start out null.
		/// </summary>
		public static void Reset()
		{
			ItemTypes.IndexLookup.StringLookupTable = new Dictionary<string, ushort>();
			ItemTypes.IndexLookup.IndexLookupTable = new Dictionary<ushort, string>();
			ItemTypes.IndexLookup.FirstUnusedIndex = 0;
		}

		/// <summary>
		/// Writes name-to-index pairs in the shape both ReadTypes overloads pass back into
		/// Register.
		/// </summary>
		public static JSONNode ToJSON()
		{
			JSONNode table = new JSONNode(NodeType.Object);
			foreach (KeyValuePair<string, ushort> keyValuePair in ItemTypes.IndexLookup.StringLookupTable)
			{
				table.SetAs<ushort>(keyValuePair.Key, keyValuePair.Value);
			}
			return table;
		}

		public static ushort GetIndex(string name)
		{
			ushort result;
			if (!ItemTypes.IndexLookup.StringLookupTable.TryGetValue(name, out result))
			{
				Log.WriteError<string>("Could not find index of type {0}", name);
				throw new ArgumentException();
			}
			return result;
		}

		public static bool TryGetIndex(string name, out ushort index)
		{
			return ItemTypes.IndexLookup.StringLookupTable.TryGetValue(name, out index);
		}

		/// <summary>
		/// Unknown indices fall back to their number as text, so 7 becomes "7" instead of throwing.
		/// </summary>
		public static string GetName(ushort index)
		{
			string result;
			if (ItemTypes.IndexLookup.IndexLookupTable.TryGetValue(index, out result))
			{
				return result;
			}
			return index.ToString();
		}

		/// <summary>
		/// The index comes from, in order: an existing entry, the "number" field of the name's
		/// types.json entry unless another name holds that index, then the lowest free index at or
		/// above FirstUnusedIndex. Example: with 0, 1 and 3 loaded from a save, new names get 2 and
		/// then 4.
		/// </summary>
		public static ushort GetOrGenerate(string name)
		{
			ushort index;
			if (!ItemTypes.IndexLookup.StringLookupTable.TryGetValue(name, out index))
			{
				JSONNode jsonnode;
				// A number that another name already holds falls through to allocation without any
				// error.
				if (ItemTypes.RootTypesNode != null && ItemTypes.RootTypesNode.GetChild(name, out jsonnode) && jsonnode != null && jsonnode.GetChild("number", out jsonnode) && !ItemTypes.IndexLookup.IndexLookupTable.ContainsKey(jsonnode.GetAs<ushort>()))
				{
					index = jsonnode.GetAs<ushort>();
				}
				else
				{
					while (ItemTypes.IndexLookup.IndexLookupTable.ContainsKey(ItemTypes.IndexLookup.FirstUnusedIndex))
					{
						ItemTypes.IndexLookup.FirstUnusedIndex += 1;
					}
					// Post-increment hands out the free index and moves the search start past it.
					index = ItemTypes.IndexLookup.FirstUnusedIndex++;
                }
                ItemTypes.IndexLookup.RegisterUnchecked(name, index);
			}
			return index;
		}

		/// <summary>
		/// Unlike GetOrGenerate, this rejects a name or index that is already present by logging
		/// and throwing ArgumentException, so a saved table that repeats an index stops ReadTypes.
		/// </summary>
		public static void Register(string name, ushort index)
		{
			if (!ItemTypes.IndexLookup.StringLookupTable.ContainsKey(name) && !ItemTypes.IndexLookup.IndexLookupTable.ContainsKey(index))
			{
				ItemTypes.IndexLookup.RegisterUnchecked(name, index);
				return;
			}
			Log.WriteError<ushort, string>("Could not register index/name combo {0}:{1}, as one of them is already registered.", index, name);
			throw new ArgumentException("Already exists");
		}

		/// <summary>
		/// Overwrites without checks; callers make sure neither the name nor the index is
		/// registered.
		/// </summary>
		private static void RegisterUnchecked(string name, ushort index)
		{
			ItemTypes.IndexLookup.StringLookupTable[name] = index;
			ItemTypes.IndexLookup.IndexLookupTable[index] = name;
			if (ItemTypes.IndexLookup.DebugIndexAllocations)
			{
				Log.Write<string, ushort>("Registered type [{0}] to index [{1}]", name, index);
			}
		}
	}

	/// <summary>
	/// Bits packed into ItemType.flags and tested by IsDestructible, IsPlaceable, IsFertile and
	/// NeedsBase.
	/// </summary>
	[Flags]
	public enum ItemTypeFlags : byte
	{
		None = 0,
		isDestructible = 1,
		isFertile = 2,
		isPlaceable = 4,
		needsBase = 8
	}

	/// <summary>
	/// Filled by ProcessType. Queries that index it directly throw KeyNotFoundException for
	/// unprocessed indices, while OnAudioRemove, OnAudioPlace, MaxStack and GetWeight use
	/// TryGetValue and fall back.
	/// </summary>
	private static Dictionary<ushort, ItemTypes.ItemType> typeByUShort;

	private static Dictionary<ushort, JSONNode> customData;

	/// <summary>
	/// The parsed types.json, kept after loading so GetOrGenerate can read number fields; it is
	/// null from Reset until the parse.
	/// </summary>
	private static JSONNode RootTypesNode;

	/// <summary>
	/// Resolves parentType names to raw entries; ReadTypesShared sets it and clears it again after
	/// a successful load.
	/// </summary>
	private static Dictionary<string, ItemTypes.ItemTypeRaw> rawByName;

	/// <summary>
	/// One bit per index, sized ushort.MaxValue, so it covers indices 0 to 65534.
	/// </summary>
	public static BitArray Solids;

	private const int DefaultMaxStack = 50;

	/// <summary>
	/// Weight for unknown types; it equals 1 / DefaultMaxStack.
	/// </summary>
	private const float DefaultWeight = 0.02f;

	/// <summary>
	/// Called for each raw entry, including the rotated variants, while rawByName is still set, so
	/// hooks can follow parent links.
	/// </summary>
	public static List<Action<ItemTypes.ItemTypeRaw>> OnProcessType;

	public static List<Action> OnBeforeLoadingTypes;

	/// <summary>
	/// Run after built-in block indices are resolved, whether or not types.json loaded.
	/// </summary>
	public static List<Action> OnAfterLoadingTypes;

	public static bool IsDestructible(ushort type)
	{
		return (typeByUShort[type].flags & ItemTypes.ItemTypeFlags.isDestructible) != ItemTypes.ItemTypeFlags.None;
	}

	public static bool IsPlaceable(ushort type)
	{
		return (typeByUShort[type].flags & ItemTypes.ItemTypeFlags.isPlaceable) != ItemTypes.ItemTypeFlags.None;
	}

	public static float FoodValue(ushort type)
	{
		return typeByUShort[type].nutritionalValue;
	}

	public static string OnAudioRemove(ushort type)
	{
		ItemTypes.ItemType itemType;
		if (typeByUShort.TryGetValue(type, out itemType))
		{
			return itemType.onRemoveAudio;
		}
		return null;
	}

	public static string OnAudioPlace(ushort type)
	{
		ItemTypes.ItemType itemType;
		if (typeByUShort.TryGetValue(type, out itemType))
		{
			return itemType.onPlaceAudio;
		}
		return null;
	}

	/// <summary>
	/// Only the first character is upper-cased; for an unregistered index the name is its number,
	/// which ToUpper leaves unchanged.
	/// </summary>
	public static string GetNamePrintable(ushort type)
	{
		string name = ItemTypes.IndexLookup.GetName(type);
		char[] chars = name.ToCharArray();
		chars[0] = char.ToUpper(chars[0]);
		return new string(chars);
	}

	public static float GetFuelValue(ushort type)
	{
		return typeByUShort[type].fuelValue;
	}

	public static bool IsFertile(ushort type)
	{
		return (typeByUShort[type].flags & ItemTypes.ItemTypeFlags.isFertile) != ItemTypes.ItemTypeFlags.None;
	}

	public static JSONNode GetCustomData(ushort type)
	{
		return customData[type];
	}

	public static JSONNode GetCustomData(string typeName)
	{
		return ItemTypes.GetCustomData(ItemTypes.IndexLookup.GetIndex(typeName));
	}

	public static int MaxStack(ushort type)
	{
		ItemTypes.ItemType itemType;
		ushort result;
		if (typeByUShort.TryGetValue(type, out itemType))
		{
			result = itemType.maxStackSize;
		}
		else
		{
			result = ItemTypes.DefaultMaxStack;
		}
		return result;
	}

	/// <summary>
	/// Weight is the reciprocal of the stack size, so a full stack weighs 1: a maxStackSize of 50
	/// gives 0.02 per item, and 50 × 0.02 = 1.
	/// </summary>
	public static float GetWeight(ushort type)
	{
		ItemTypes.ItemType itemType;
		return (!typeByUShort.TryGetValue(type, out itemType)) ? ItemTypes.DefaultWeight : (1f / itemType.maxStackSize);
	}

	public static bool NeedsBase(ushort type)
	{
		return (typeByUShort[type].flags & ItemTypes.ItemTypeFlags.needsBase) != ItemTypes.ItemTypeFlags.None;
	}

	public static List<ItemTypes.ItemTypeDrops> RemovalItems(ushort type)
	{
		return typeByUShort[type].onRemoveItems;
	}

	/// <summary>
	/// Reading ItemIndex may allocate an index. A failure on one type, such as a repeated key in
	/// typeByUShort or customData, is logged and loading goes on with the next entry.
	/// </summary>
	private static void ProcessType(ItemTypes.ItemTypeRaw itemTypeRaw)
	{
		try
		{
			ItemTypes.typeByUShort.Add(itemTypeRaw.ItemIndex, new ItemTypes.ItemType(itemTypeRaw));
		}
		catch (Exception e)
		{
			Log.WriteException("Failed to parse type:", e);
		}
	}

	/// <summary>
	/// Clears what ReadTypes rebuilds; rawByName and the hook lists are left as they are.
	/// </summary>
	private static void Reset()
	{
		ItemTypes.typeByUShort = new Dictionary<ushort, ItemTypes.ItemType>();
		ItemTypes.customData = new Dictionary<ushort, JSONNode>();
		ItemTypes.RootTypesNode = null;
		ItemTypes.Solids = new BitArray(ushort.MaxValue, true);
		ItemTypes.IndexLookup.Reset();
	}

	/// <summary>
	/// Sends the name-to-index table as one JSON string, in the form ReadTypes(ByteReader) reads
	/// back.
	/// </summary>
	public static void WriteIndexLookup(ByteBuilder b)
	{
		// Invariant culture keeps number formatting independent of the machine's settings.
		using (StringWriter stringWriter = new StringWriter(CultureInfo.InvariantCulture))
		{
			JSON.SerializeToWriter(ItemTypes.IndexLookup.ToJSON(), stringWriter);
			stringWriter.Flush();
			b.Write(stringWriter.GetStringBuilder().ToString());
		}
	}

	/// <summary>
	/// For an existing world, saved indices are registered before types.json is read so they keep
	/// their values, and the world's own table is preferred over the shared one. New worlds skip
	/// this, so their indices come from number fields or allocation. The resulting table is then
	/// written to the world folder, which is created if needed.
	/// </summary>
	public static void ReadTypes(string worldName, bool isNewWorld)
	{
		ItemTypes.Reset();
		foreach (Action hook in ItemTypes.OnBeforeLoadingTypes)
		{
			hook();
		}
		string tablePath = string.Format("gamedata/savegames/{0}/itemTypeTable.json", worldName);
		if (!isNewWorld)
		{
			JSONNode table = null;
			bool tableLoaded = false;
			if (File.Exists(tablePath) && JSON.Deserialize(tablePath, out table, false))
			{
				tableLoaded = true;
			}
			else if (File.Exists("gamedata/savegames/itemTypeTable.json") && JSON.Deserialize("gamedata/savegames/itemTypeTable.json", out table, false))
			{
				tableLoaded = true;
			}
			if (tableLoaded)
			{
				foreach (KeyValuePair<string, JSONNode> keyValuePair in table.LoopObject())
				{
					ushort index = keyValuePair.Value.GetAs<ushort>();
					ItemTypes.IndexLookup.Register(keyValuePair.Key, index);
				}
			}
		}
		ItemTypes.ReadTypesShared();
		Directory.CreateDirectory(string.Format("gamedata/savegames/{0}/", worldName));
		JSON.Serialize(tablePath, ItemTypes.IndexLookup.ToJSON());
	}

	/// <summary>
	/// Same sequence as the world overload, but the table comes from the reader and nothing is
	/// saved.
	/// </summary>
	public static void ReadTypes(ByteReader reader)
	{
		ItemTypes.Reset();
		foreach (Action hook in ItemTypes.OnBeforeLoadingTypes)
		{
			hook();
		}
		using (StreamReader streamReader = reader.ReadStringAsReader())
		{
			JSONNode table = JSON.DeserializeFromReader(streamReader);
			foreach (KeyValuePair<string, JSONNode> keyValuePair in table.LoopObject())
			{
				ushort index = keyValuePair.Value.GetAs<ushort>();
				ItemTypes.IndexLookup.Register(keyValuePair.Key, index);
			}
		}
		ItemTypes.ReadTypesShared();
	}

	/// <summary>
	/// Works in three passes: register each top-level name and wrap it in a raw entry, add rotated
	/// variants, then run the OnProcessType hooks. Every name must be in rawByName before any hook
	/// runs, because inherited properties look up parents there.
	/// </summary>
	private static void ReadTypesShared()
	{
		// If types.json cannot be read, no types are processed, but built-in indices are still
		// resolved and the after-load hooks still run.
		if (JSON.Deserialize("gamedata/types.json", out ItemTypes.RootTypesNode, true))
		{
			ItemTypes.rawByName = new Dictionary<string, ItemTypes.ItemTypeRaw>();
			List<ItemTypes.ItemTypeRaw> list = new List<ItemTypes.ItemTypeRaw>();
			foreach (KeyValuePair<string, JSONNode> keyValuePair in ItemTypes.RootTypesNode.LoopObject())
			{
				ItemTypes.IndexLookup.GetOrGenerate(keyValuePair.Key);
				ItemTypes.ItemTypeRaw itemTypeRaw = new ItemTypes.ItemTypeRaw(keyValuePair.Key, keyValuePair.Value);
				ItemTypes.rawByName.Add(keyValuePair.Key, itemTypeRaw);
				list.Add(itemTypeRaw);
			}
			// An index loop over a growing list, so variants appended here are visited too; their
			// IsAutoRotatable is false, so they add nothing.
			for (int i = 0; i < list.Count; i++)
			{
				ItemTypes.ItemTypeRaw baseType = list[i];
				if (baseType.IsAutoRotatable)
				{
					// The variant names are stored on the base and given indices before the
					// variant entries exist.
					baseType.RotatedXPlus = baseType.name + "x+";
					baseType.RotatedXMinus = baseType.name + "x-";
					baseType.RotatedZPlus = baseType.name + "z+";
					baseType.RotatedZMinus = baseType.name + "z-";
					ItemTypes.IndexLookup.GetOrGenerate(baseType.RotatedXPlus);
					ItemTypes.IndexLookup.GetOrGenerate(baseType.RotatedXMinus);
					ItemTypes.IndexLookup.GetOrGenerate(baseType.RotatedZPlus);
					ItemTypes.IndexLookup.GetOrGenerate(baseType.RotatedZMinus);
					// Each name gets a fixed quarter-turn count: x+ 0, z- 1, x- 2, z+ 3. The
					// indexer assignment replaces any types.json entry of the same name.
					ItemTypes.ItemTypeRaw variant = new ItemTypes.ItemTypeRaw(baseType.name + "x+", baseType);
					variant.description.SetAs<int>("rotated", 0);
					list.Add(variant);
					ItemTypes.rawByName[variant.name] = variant;
					variant = new ItemTypes.ItemTypeRaw(baseType.name + "z-", baseType);
					variant.description.SetAs<int>("rotated", 1);
					list.Add(variant);
					ItemTypes.rawByName[variant.name] = variant;
					variant = new ItemTypes.ItemTypeRaw(baseType.name + "x-", baseType);
					variant.description.SetAs<int>("rotated", 2);
					list.Add(variant);
					ItemTypes.rawByName[variant.name] = variant;
					variant = new ItemTypes.ItemTypeRaw(baseType.name + "z+", baseType);
					variant.description.SetAs<int>("rotated", 3);
					list.Add(variant);
					ItemTypes.rawByName[variant.name] = variant;
				}
			}
			// Processing order follows rawByName's enumeration rather than the list; a hook that
			// adds to rawByName while this loop runs makes the enumeration throw.
			foreach (ItemTypes.ItemTypeRaw raw in ItemTypes.rawByName.Values)
			{
				foreach (Action<ItemTypes.ItemTypeRaw> hook in ItemTypes.OnProcessType)
				{
					hook(raw);
				}
			}
			// After this, TryGetParent and every inherited raw property can no longer resolve
			// parents.
			ItemTypes.rawByName = null;
			// Counts only the types that ProcessType added successfully.
			Log.Write<int>("[Initializing] Read {0} types", ItemTypes.typeByUShort.Count);
		}
		BlockTypes.Builtin.BuiltinBlocks.ResolveIndices();
		foreach (Action hook in ItemTypes.OnAfterLoadingTypes)
		{
			hook();
		}
	}

	static ItemTypes()
	{
		// ProcessType is the first hook, so hooks appended later run after it for each entry.
		ItemTypes.OnProcessType = new List<Action<ItemTypes.ItemTypeRaw>> { ItemTypes.ProcessType };
		ItemTypes.OnBeforeLoadingTypes = new List<Action>();
		ItemTypes.OnAfterLoadingTypes = new List<Action>();
	}
}
