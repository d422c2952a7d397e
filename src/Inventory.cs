/*
 * Holds the player's eight item slots on the client and mirrors local changes to the server. Add
 * and Subtract move amounts between slots, capped per type by a stack size derived from item
 * weight. Each mutating method clears the interface sync flag and calls SendUpdate, which sends
 * the whole inventory and refreshes the crafting menu. LoadFromBytes replaces all slots from a
 * message without sending anything back. The selection index runs from -2 to 7, where the two
 * negative values stand for tools rather than slots.
 */
using System.Collections.Generic;

using BlockTypes.Builtin;

using ColonySurvival.Client.Scenes;
using ColonySurvival.Client.Scenes.Ingame.FirstPerson;

using Welremex;
using Welremex.AI.Areas;
using Welremex.Networking;
using Welremex.Tools;
using Welremex.UI.Localization;

public static class Inventory
{
    public const int SIZE = 8;

    /// <summary>
    /// Always exactly SIZE entries, created in the static constructor; an empty slot is a default
    /// InventoryItem, and Add treats type 0 as empty.
    /// </summary>
    static readonly List<InventoryItem> storage;
    /// <summary>
    /// -2 and -1 select the command and banner tools, 0 to 7 a storage slot.
    /// </summary>
    static int idxSelected;
    /// <summary>
    /// Cleared on every storage change; only the IsInterfaceSynchronized setter sets it back.
    /// </summary>
    static bool interfaceSynced;

    static Inventory()
    {
        storage = new List<InventoryItem>(SIZE);
        for (int i = 0; i < SIZE; ++i)
            storage.Add(new InventoryItem());
    }

    public static bool IsInterfaceSynchronized { get { return interfaceSynced; } set { interfaceSynced = value; } }

    /// <summary>
    /// Resets the selection and the sync flag but leaves the slot contents as they are.
    /// </summary>
    public static void Release()
    {
        idxSelected = 0;
        interfaceSynced = false;
    }

    public static void RequestServer()
    {
        using (ByteBuilder bb = ByteBuilder.Get())
        {
            bb.Write((ushort)General.Networking.ServerMessageType.RequestInventory);
            ClientWrapper.Send(bb.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
        }
    }

    public static bool Subtract(InventoryItem item)
    {
        return Subtract(item.Type, item.Amount);
    }

    /// <summary>
    /// Fails without changing anything when the total of that type is below amount. Otherwise it
    /// takes from matching slots in index order and empties any slot that reaches zero. Example:
    /// slots of 3 and 4 of one type, subtract 5: the first gives 3 and becomes empty, the second
    /// gives 2 and keeps 2.
    /// </summary>
    public static bool Subtract(ushort type, int amount)
    {
        if (Contains(type) < amount)
            return false;

        int prevAmount = amount;
        for (int i = 0; i < SIZE; i++)
        {
            InventoryItem item = storage[i];
            if (item.Type == type)
            {
                int sub = Welremex.Math.Min(amount, item.Amount);
                amount -= sub;
                item -= sub;

                storage[i] = item.Amount > 0 ? item : new InventoryItem();

                if (amount <= 0)
                {
                    interfaceSynced = false;
                    SendUpdate();
                    return true;
                }
            }
        }
        if (prevAmount != amount)
        {
            interfaceSynced = false;
            SendUpdate();
        }
        return false;
    }

    /// <summary>
    /// item is passed by ref and holds what did not fit when the call returns; it is empty on
    /// success. Type 0 or a non-positive amount counts as success with nothing stored. Existing
    /// stacks of the same type below the cap are topped up first, then empty slots are used.
    /// </summary>
    public static bool Add(ref InventoryItem item)
    {
        if (item.Type == 0 || item.Amount <= 0)
            return true;
        // Stack cap example: weight 0.01 gives 100 per slot; weight 0.3 gives 1 / 0.3 = 3.33,
        // rounded to 3.
        int storageMax = UnityEngine.Mathf.RoundToInt(1f / ItemTypes.GetWeight(item.Type)); // floor? seems to behave like round
        int prevAmount = item.Amount;

        for (int i = 0; i < SIZE; i++)
        {
            InventoryItem slot = storage[i];
            if (slot.Type == item.Type && slot.Amount < storageMax)
            {
                // Tops up this stack and carries the rest forward. item + slot.Amount - storageMax
                // is the surplus beyond the cap.
                if ((slot.Amount + item.Amount) > storageMax)
                {
                    storage[i] = new InventoryItem(slot.Type, storageMax);
                    // Example with cap 100: a slot of 80 and an item of 50 give a full slot of 100
                    // and a remaining item of 50 + 80 - 100 = 30.
                    item = item + slot.Amount - storageMax;
                }
                else
                {
                    storage[i] = slot + item.Amount;
                    item = new InventoryItem();
                    SendUpdate();
                    interfaceSynced = false;
                    return true;
                }
            }
        }

        // Remaining items fill empty slots. A partial fill that runs out of slots still sends the
        // change before returning false.
        for (int i = 0; i < SIZE; i++)
            if (storage[i].Type == 0)
            {
                // Each empty slot takes at most one full stack; with cap 100, an item of 250 fills
                // three empty slots with 100, 100 and 50.
                int add = Welremex.Math.Min(storageMax, item.Amount);
                storage[i] = new InventoryItem(item.Type, add);
                item = item - add;
                if (item.Amount <= 0)
                {
                    SendUpdate();
                    interfaceSynced = false;
                    return true;
                }
            }

        if (prevAmount != item.Amount)
        {
            interfaceSynced = false;
            SendUpdate();
        }
        return false;
    }

    /// <summary>
    /// i is a slot index from 0 to SIZE - 1; the negative tool indices are not valid here.
    /// </summary>
    public static InventoryItem GetAt(int i) { return storage[i]; }
    public static ushort GetTypeAt(int i) { return storage[i].Type; }
    public static int GetAmountAt(int i) { return storage[i].Amount; }

    public static void SetAt(int index, ushort type, int amount)
    {
        SetAt(index, new InventoryItem(type, amount));
    }

    /// <summary>
    /// Overwrites the slot as given and sends the whole inventory.
    /// </summary>
    public static void SetAt(int index, InventoryItem spot)
    {
        storage[index] = spot;
        interfaceSynced = false;
        SendUpdate();
    }

    /// <summary>
    /// Subtract treats the result as the total amount of type across all slots.
    /// </summary>
    public static int Contains(ushort type)
    {
        return storage.SumWhere(InventoryItem.FuncTypeEquals, new InventoryItem(type, 1), InventoryItem.FuncGetAmount);
    }

    public static int GetSelectedAmount()
    {
        // A tool selection counts as one item.
        return idxSelected < 0 ? 1 : storage[idxSelected].Amount;

    }

    public static ushort GetSelectedType()
    {
        if (idxSelected == -2) return BuiltinBlocks.CommandTool;
        if (idxSelected == -1) return BuiltinBlocks.BannerTool;
        return storage[idxSelected].Type;
    }

    /// <summary>
    /// Reads SIZE items in slot order and does not call SendUpdate, so loading does not send the
    /// inventory back to the server.
    /// </summary>
    public static void LoadFromBytes(ByteReader d)
    {
        for (int i = 0; i < SIZE; i++)
            storage[i] = new InventoryItem(d);
        interfaceSynced = false;
    }

    public static void ScrollDown()
    {
        // Selection cycles -2, -1, 0 to 7 and wraps: down from 7 goes to -2, and up from -2 goes
        // to 7.
        Select(idxSelected == 7 ? -2 : idxSelected + 1);
    }

    public static void ScrollUp()
    {
        Select(idxSelected == -2 ? 7 : idxSelected - 1);
    }

    /// <summary>
    /// Expects -2 to 7. Area jobs are shown for the construction and command tools, and the
    /// selection of whichever of those two tools is not chosen is cleared. An empty slot of type 0
    /// shows no description.
    /// </summary>
    public static void Select(int i)
    {
        idxSelected = i;

        ushort selection = GetSelectedType();
        if (selection == BuiltinBlocks.ConstructionTool || selection == BuiltinBlocks.CommandTool)
            AreaTracker.SetActiveJobs();
        else
            AreaTracker.SetActiveNone();

        if (selection != BuiltinBlocks.CommandTool)
            ToolJobs.ClearSelection();
        if (selection != BuiltinBlocks.ConstructionTool)
            ToolConstruction.ClearSelection();

        // notify the gui that something happened
        ManagementObject.GetInventoryBar().SetIndex(i);
        ManagementObject.SetInventoryBarDescription(selection == 0 ? null : Locale.GetTypeTranslation(selection));
    }

    public static void SubtractSelected()
    {
        // Tool selections hold no items, so nothing is removed.
        if (idxSelected < 0)
            return;
        InventoryItem b = storage[idxSelected];
        b -= 1;
        storage[idxSelected] = b.Amount > 0 ? b : new InventoryItem();
        interfaceSynced = false;
        SendUpdate();
    }

    /// <summary>
    /// Sends the full slot list, not only the changed slot.
    /// </summary>
    static void SendUpdate()
    {
        ClientWrapper.Send(GetBytes(), NetworkMessageReliability.ReliableWithBuffering);
        ColonySurvival.Client.UI.Ingame.InventoryCraftingMenu.Refresh();
    }

    static byte[] GetBytes()
    {
        using (ByteBuilder bb = ByteBuilder.Get())
        {
            // Layout: the SetInventory message type as a ushort, then each slot's own encoding in
            // index order 0 to 7.
            bb.Write((ushort)General.Networking.ServerMessageType.SetInventory);
            for (int i = 0; i < SIZE; i++)
                storage[i].ToBytes(bb);
            return bb.ToArray();
        }
    }
}
