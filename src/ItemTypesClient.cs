/*
 * Keeps the client-side per-item-type tables: textures per block side, rotated variants,
 * destruction times, icon textures and the light callbacks for torches, furnaces and ovens. Clear
 * must run before ProcessType is called for each raw type, because it allocates the collections
 * that ProcessType writes into. InitializeActionTable needs ItemTypes.IndexLookup to already
 * resolve the light type names. SpecialLoad and SpecialRemove then send block placement and
 * removal to the callbacks registered for that type index.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using Welremex;
using UnityEngine;
using Random = Welremex.Random;
using Vector3Int = Welremex.Vector3Int;

public static class ItemTypesClient
{
    /// <summary>
    /// Type indices of the four rotated variants of a rotatable type; a direction whose name is
    /// null in the raw data stays 0.
    /// </summary>
    public struct RotatableSubTypes
    {
        public ushort typeXPlus;
        public ushort typeXMinus;
        public ushort typeZPlus;
        public ushort typeZMinus;
    }

    public static Dictionary<string, Texture2D> IconData = new Dictionary<string, Texture2D>(35);

    public static BitArray HasCustomMesh;

    public static BitArray Rotatable;

    public static ushort[] VerticeCounts;

    public static ushort[] TriCounts;

    public static Texture2D IconError;

    /// <summary>
    /// Keyed by type index; filled by ProcessType and read through DestructionTime, which supplies
    /// a default for missing entries.
    /// </summary>
    private static Dictionary<ushort, long> DestructionTimes;

    public static Dictionary<ushort, RotatableSubTypes> RotatableData;

    /// <summary>
    /// Place and remove callbacks for one group of types; one instance is shared by every type
    /// index in its group.
    /// </summary>
    private class ItemAction
    {
        public Action<Vector3Int, ushort> OnAdd, OnRemove;
    }

    /// <summary>
    /// Indexed directly by type index; a null slot means the type needs no special handling.
    /// </summary>
    private static ItemAction[] ActionTable;

    /// <summary>
    /// The chained assignments point every orientation of a torch, lit furnace or lit oven at the
    /// same ItemAction, so all of them share one add and one remove handler.
    /// </summary>
    public static void InitializeActionTable()
    {
        ActionTable = new ItemAction[ushort.MaxValue];
        ItemAction act = new ItemAction() { OnAdd = LightWrappers.AddTorch, OnRemove = LightWrappers.Remove };
        ActionTable[ItemTypes.IndexLookup.GetIndex("torchx+")] = ActionTable[ItemTypes.IndexLookup.GetIndex("torchx-")] = ActionTable[ItemTypes.IndexLookup.GetIndex("torchz+")] = ActionTable[ItemTypes.IndexLookup.GetIndex("torchz-")] = ActionTable[ItemTypes.IndexLookup.GetIndex("torchy+")] = act;
        act = new ItemAction() { OnAdd = LightWrappers.AddFurnace, OnRemove = LightWrappers.Remove };
        ActionTable[ItemTypes.IndexLookup.GetIndex("furnacelitx+")] = ActionTable[ItemTypes.IndexLookup.GetIndex("furnacelitx-")] = ActionTable[ItemTypes.IndexLookup.GetIndex("furnacelitz+")] = ActionTable[ItemTypes.IndexLookup.GetIndex("furnacelitz-")] = act;
        act = new ItemAction() { OnAdd = LightWrappers.AddOven, OnRemove = LightWrappers.Remove };
        ActionTable[ItemTypes.IndexLookup.GetIndex("ovenlitx+")] = ActionTable[ItemTypes.IndexLookup.GetIndex("ovenlitx-")] = ActionTable[ItemTypes.IndexLookup.GetIndex("ovenlitz+")] = ActionTable[ItemTypes.IndexLookup.GetIndex("ovenlitz-")] = act;
        Log.Write("Initialized ItemTypes actions.");
    }

    /// <summary>
    /// Replaces every table with an empty one, so any data from an earlier load is dropped before
    /// types are processed again.
    /// </summary>
    public static void Clear()
    {
        DestructionTimes = new Dictionary<ushort, long>();
        RotatableData = new Dictionary<ushort, RotatableSubTypes>();
        HasCustomMesh = new BitArray(ushort.MaxValue, false);
        Rotatable = new BitArray(ushort.MaxValue, false);
        VerticeCounts = new ushort[ushort.MaxValue];
        TriCounts = new ushort[ushort.MaxValue];
        Rendering.ClearItemTypes();
    }

    /// <summary>
    /// Each side UV is registered only when its name is set, so a type may set just UVAll or any
    /// mix of single sides.
    /// </summary>
    public static void ProcessType(ItemTypes.ItemTypeRaw rawType)
    {
        string uv = rawType.UVAll;
        if (uv != null)
            Rendering.AddUV(rawType.ItemIndex, Rendering.BlockSide.All, TerrainMaterial.GetUVs(uv));
        uv = rawType.UVXPlus;
        if (uv != null)
            Rendering.AddUV(rawType.ItemIndex, Rendering.BlockSide.XPlus, TerrainMaterial.GetUVs(uv));
        uv = rawType.UVXMinus;
        if (uv != null)
            Rendering.AddUV(rawType.ItemIndex, Rendering.BlockSide.XMinus, TerrainMaterial.GetUVs(uv));
        uv = rawType.GetUVSide("sidey+");
        if (uv != null)
            Rendering.AddUV(rawType.ItemIndex, Rendering.BlockSide.YPlus, TerrainMaterial.GetUVs(uv));
        uv = rawType.GetUVSide("sidey-");
        if (uv != null)
            Rendering.AddUV(rawType.ItemIndex, Rendering.BlockSide.YMinus, TerrainMaterial.GetUVs(uv));
        uv = rawType.UVZPlus;
        if (uv != null)
            Rendering.AddUV(rawType.ItemIndex, Rendering.BlockSide.ZPlus, TerrainMaterial.GetUVs(uv));
        uv = rawType.UVZMinus;
        if (uv != null)
            Rendering.AddUV(rawType.ItemIndex, Rendering.BlockSide.ZMinus, TerrainMaterial.GetUVs(uv));
        
        // Variant names are resolved through IndexLookup here, so the variant types must already
        // have indices. Dictionary.Add throws if the same ItemIndex is processed twice.
        if (rawType.IsRotatable)
        {
            Rotatable[rawType.ItemIndex] = true;
            RotatableSubTypes subTypes = new RotatableSubTypes();
            if (rawType.RotatedXPlus != null)
                subTypes.typeXPlus = ItemTypes.IndexLookup.GetIndex(rawType.RotatedXPlus);
            if (rawType.RotatedXMinus != null)
                subTypes.typeXMinus = ItemTypes.IndexLookup.GetIndex(rawType.RotatedXMinus);
            if (rawType.RotatedZPlus != null)
                subTypes.typeZPlus = ItemTypes.IndexLookup.GetIndex(rawType.RotatedZPlus);
            if (rawType.RotatedZMinus != null)
                subTypes.typeZMinus = ItemTypes.IndexLookup.GetIndex(rawType.RotatedZMinus);
            RotatableData.Add(rawType.ItemIndex, subTypes);
        }
        // The indexer overwrites an earlier value instead of throwing; a stored -1 is read back as
        // the default by DestructionTime.
        DestructionTimes[rawType.ItemIndex] = rawType.DestructionTime;
    }

    public static void LoadIcons()
    {
        // Directory.GetFiles is outside the try block, so a missing icon folder throws out of this
        // method.
        string[] iconFiles = Directory.GetFiles("gamedata/textures/icons");
        foreach (string iconFile in iconFiles) {
            string iconName = Path.GetFileNameWithoutExtension(iconFile);
            try {
                // The 1x1 size is temporary; LoadImage resizes the texture to the image it
                // decodes.
                Texture2D tex = new Texture2D(1, 1, TextureFormat.RGB24, false, false);
                if (!tex.LoadImage(File.ReadAllBytes(iconFile)))
                    throw new InvalidDataException("not a readable image");
                tex.name = iconName;
                tex.wrapMode = TextureWrapMode.Clamp;
                // The file named "error" becomes the fallback icon and is kept out of IconData.
                if (iconName == "error")
                    IconError = tex;
                else
                    IconData.Add(iconName, tex);
            } catch (Exception e) {
                // Failures are logged per file and the loop goes on. This includes a repeated icon
                // name, such as two files that differ only in extension, where IconData.Add
                // throws.
                Log.WriteException("Error while loading icon file named {0}:", e, iconName);
            }
        }
    }

	public static void OnDestroy(Vector3Int position, ushort type)
	{
		//audio
		string sound = ItemTypes.OnAudioRemove(type);
		if (sound != null)
			AudioManager.Play(position.Vector, sound);
		//items
		List<ItemTypes.ItemTypeDrops> itemsToAdd = ItemTypes.RemovalItems(type);
		for (int i = 0; i < itemsToAdd.Count; i++)
		{
			// Each drop is rolled on its own. A chance of 1 always passes, and 0.25 passes for
			// roughly a quarter of rolls.
			if (Random.NextDouble() <= itemsToAdd[i].chance)
			{
				InventoryItem item = itemsToAdd[i].item;
				// Anything Inventory.Add refuses goes to the stockpile instead.
				if (!Inventory.Add(ref item))
					Stockpile.Add(item);
			}
		}
		//block save update
		if (ItemTypes.IsDestructible(type))
			GameAction.RemoveBlock(position);
	}

    public static long DestructionTime(ushort type)
    {
        long destructionTime;
        // A missing entry and -1 both fall back to 400.
        if (!DestructionTimes.TryGetValue(type, out destructionTime) || destructionTime == -1)
        {
            destructionTime = 400L;
        }
        return destructionTime;
    }

    public static bool RequiresSpecialLoad(ushort type)
    {
        return !(ActionTable[type] == null);
    }

    public static void SpecialLoad(Vector3Int position, ushort type)
    {
        ItemAction act = ActionTable[type];
        if (act != null)
        {
            act.OnAdd(position, type);
        }
    }

    public static void SpecialRemove(Vector3Int position, ushort type)
    {
        ItemAction act = ActionTable[type];
        if (act != null)
        {
            act.OnRemove(position, type);
        }
    }
}
