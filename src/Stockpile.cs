using System.Collections.Generic;
using System.Linq;

using ColonySurvival.Client.UI.Ingame;

using General.Networking;

using Welremex;

/// <summary>
/// Client copy of the colony stockpile. The server owns the contents: additions and grabs are
/// only sent, and the server answers with StockpileUpdate and SetGrabbingItems.
/// </summary>
public static class Stockpile
{
	static readonly List<InventoryItem> storage = new List<InventoryItem>();
	static InventoryItem dragging;
	/// <summary>
	/// Set while a grab or an add waits for the server's SetGrabbingItems answer.
	/// </summary>
	static bool draggingQueued;

	public static int Count { get { return storage.Count; } }

	public static InventoryItem DraggedItems { get { return dragging; } }

	public static bool IsDraggingQueued { get { return draggingQueued; } }

	public static InventoryItem GetAt(int index) { return storage[index]; }

	public static void RequestServer()
	{
		using (ByteBuilder bb = ByteBuilder.Get())
		{
			bb.Write((ushort)ServerMessageType.RequestStockpile);
			ClientWrapper.Send(bb.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
		}
	}

	/// <summary>
	/// The layout is an s32 count followed by that many items.
	/// </summary>
	public static void LoadFromBytes(ByteReader data)
	{
		storage.Clear();
		int count = data.ReadS32();
		for (int i = 0; i < count; i++)
			storage.Add(new InventoryItem(data));
		InventoryStockpileMenu.Refresh();
		FirstPersonData.SetFoodCount(storage.Sum(InventoryItem.FuncGetFoodValue));
	}

	/// <summary>
	/// The server's answer to a grab or an add: one item, which becomes the dragged item.
	/// </summary>
	public static void SetGrabbingItems(ByteReader data)
	{
		dragging = new InventoryItem(data);
		draggingQueued = false;
		InventoryMenu.UpdateDragged();
	}

	public static void SetDragging(InventoryItem item)
	{
		dragging = item;
	}

	public static void ClearDragging()
	{
		dragging = InventoryItem.Empty;
	}

	/// <summary>
	/// The message layout is a ushort message id followed by the item.
	/// </summary>
	public static void Add(InventoryItem item)
	{
		using (ByteBuilder bb = ByteBuilder.Get())
		{
			bb.Write((ushort)ServerMessageType.StockpileAddItems);
			item.ToBytes(bb);
			ClientWrapper.Send(bb.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
		}
	}

	/// <summary>
	/// Adds item to the stockpile; the server then sends callback back as the new dragged item.
	/// The message layout is a ushort message id, the item, then the callback item.
	/// </summary>
	public static void AddWithCallback(InventoryItem item, InventoryItem callback)
	{
		draggingQueued = true;
		using (ByteBuilder bb = ByteBuilder.Get())
		{
			bb.Write((ushort)ServerMessageType.StockpileAddItemsWithCallback);
			item.ToBytes(bb);
			callback.ToBytes(bb);
			ClientWrapper.Send(bb.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
		}
	}

	/// <summary>
	/// Asks to take amount items from stockpile position index; the server sends back what was
	/// taken as the new dragged item. The message layout is a ushort message id, then the index
	/// and the amount as s32.
	/// </summary>
	public static void SendGrabDragging(int index, int amount)
	{
		draggingQueued = true;
		using (ByteBuilder bb = ByteBuilder.Get())
		{
			bb.Write((ushort)ServerMessageType.StockpileGrabIndex);
			bb.Write(index);
			bb.Write(amount);
			ClientWrapper.Send(bb.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
		}
	}
}
