/*
 * Tests client-side stockpile and crafting handling without a running game or server. The
 * constructor swaps ClientWrapper's network manager, through reflection, for a CaptureNetwork that
 * records outgoing packets, and resets item types. Server messages are built with ByteBuilder and
 * passed to ClientWrapper.ProcessMessage as if they had been received. Menus are assembled from
 * bare GameObjects with private fields set by reflection and Start or Awake called by hand.
 * Dispose feeds empty updates and clears the menu singletons, so static state does not carry into
 * later tests.
 */
using System.Reflection;
using ColonySurvival.Client.UI.Ingame;
using General.Networking;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Welremex;
using Xunit;

namespace Game.Tests;

public class StockpileCraftingTests : IDisposable
{
	class CaptureNetwork : NetworkAbstracter
	{
		public readonly List<byte[]> Sent = new();
		/// <summary>
		/// Packets are recorded instead of sent, so tests can decode exactly what would have gone
		/// out.
		/// </summary>
		public override void Send(byte[] data, NetworkMessageReliability reliability) => Sent.Add(data);
	}

	readonly CaptureNetwork net = new();
	// The objects a test makes, destroyed after it so that later tests don't find them.
	readonly List<GameObject> made = new();

	GameObject Made(string name)
	{
		GameObject obj = new GameObject(name);
		made.Add(obj);
		return obj;
	}

	public StockpileCraftingTests()
	{
		// Release followed by GetManager forces a fresh wrapper instance, whose private manager is
		// then replaced with the capture network.
		ClientWrapper.Release();
		ClientWrapper.GetManager();
		object wrapper = typeof(ClientWrapper).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		typeof(ClientWrapper).GetField("manager", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(wrapper, net);
		typeof(ItemTypes).GetMethod("Reset", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
	}

	public void Dispose()
	{
		// In turn these send an empty stockpile (count 0), no recipes, Inventory.SIZE empty slots
		// and nothing grabbed, which resets the static state these tests change.
		Receive(ClientMessageType.StockpileUpdate, bb => bb.Write(0));
		Receive(ClientMessageType.ReceiveCraftingRecipes, bb => bb.Write(0));
		Receive(ClientMessageType.InventoryUpdate, bb => { for (int i = 0; i < Inventory.SIZE; i++) InventoryItem.Empty.ToBytes(bb); });
		Receive(ClientMessageType.SetGrabbingItems, bb => InventoryItem.Empty.ToBytes(bb));
		// The singletons are cleared so that the next test's menus can register as the instance.
		SetField(typeof(InventoryStockpileMenu), null, "instance", null);
		SetField(typeof(InventoryMenu), null, "instance", null);
		// Objects are destroyed immediately because no frame runs to carry out a deferred destroy.
		made.ForEach(UnityEngine.Object.DestroyImmediate);
		ClientWrapper.Release();
	}

	static void Receive(ClientMessageType type, Action<ByteBuilder> write)
	{
		using ByteBuilder bb = ByteBuilder.Get();
		bb.Write((ushort)type);
		write(bb);
		// The sender argument is left at its default.
		ClientWrapper.ProcessMessage(new Message(bb.ToArray(), default));
	}

	static void WriteItems(ByteBuilder bb, params InventoryItem[] items)
	{
		// The count is written first, followed by each item, matching how lists are read in the
		// messages built here.
		bb.Write(items.Length);
		foreach (InventoryItem item in items)
			item.ToBytes(bb);
	}

	static void SetField(Type type, object target, string name, object value) =>
		type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).SetValue(target, value);

	static T Component<T>(GameObject owner, string name) where T : Component
	{
		GameObject obj = new GameObject(name);
		obj.transform.SetParent(owner.transform);
		return obj.AddComponent<T>();
	}

	[Fact]
	public void StockpileIsReceivedShownAndGrabbed()
	{
		GameObject root = Made("stockpile");
		InventoryStockpileMenu menu = root.AddComponent<InventoryStockpileMenu>();
		GameObject prototype = Made("slot");
		prototype.AddComponent<StockpileItem>();
		prototype.AddComponent<RawImage>();
		Component<Text>(prototype, "amount");
		SetField(typeof(InventoryStockpileMenu), menu, "prototype", prototype);
		SetField(typeof(InventoryStockpileMenu), menu, "contentParent", Component<RectTransform>(root, "content"));
		// No engine loop runs, so Start is called directly to build the slots from the prototype.
		typeof(InventoryStockpileMenu).GetMethod("Start", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(menu, null);

		Receive(ClientMessageType.StockpileUpdate, bb => WriteItems(bb, new InventoryItem(5, 7), new InventoryItem(6, 1)));

		Assert.Equal(2, Stockpile.Count);
		Assert.True(Stockpile.GetAt(0) == new InventoryItem(5, 7));
		Transform content = root.transform.GetChild(0);
		// Sixty slots are built even though only two items arrived. The first shows "7", while an
		// amount of 1 and an empty slot both show no text.
		Assert.Equal(60, content.childCount);
		Assert.Equal(new[] { "7", "", "" }, Enumerable.Range(0, 3).Select(i => content.GetChild(i).GetComponentInChildren<Text>().text));

		// A right click on slot 0 holding 7 asks the server for 3. The drag stays queued until
		// SetGrabbingItems answers.
		InventoryMenu.OnClickStockpile(0, PointerEventData.InputButton.Right);
		Assert.True(Stockpile.IsDraggingQueued);
		ByteReader sent = ByteReader.Get(net.Sent.Single());
		Assert.Equal((ushort)ServerMessageType.StockpileGrabIndex, sent.ReadU16());
		Assert.Equal((0, 3), (sent.ReadS32(), sent.ReadS32()));

		Receive(ClientMessageType.SetGrabbingItems, bb => new InventoryItem(5, 3).ToBytes(bb));
		Assert.False(Stockpile.IsDraggingQueued);
		Assert.True(Stockpile.DraggedItems == new InventoryItem(5, 3));
	}

	[Fact]
	public void RecipesCraftFromTheInventoryWhenItHoldsTheRequirements()
	{
		GameObject root = Made("inventory");
		InventoryMenu inventoryMenu = root.AddComponent<InventoryMenu>();
		SetField(typeof(InventoryMenu), inventoryMenu, "draggingTransform", Component<RectTransform>(root, "dragging"));
		SetField(typeof(InventoryMenu), inventoryMenu, "draggingImage", Component<RawImage>(root, "icon"));
		SetField(typeof(InventoryMenu), inventoryMenu, "draggingText", Component<Text>(root, "amount"));
		// Awake is called by hand because no engine loop runs it.
		typeof(InventoryMenu).GetMethod("Awake", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(inventoryMenu, null);

		// Slots 0 and 1 hold 9 of item 1 and 5 of item 2, and every other slot is empty.
		Receive(ClientMessageType.InventoryUpdate, bb =>
		{
			new InventoryItem(1, 9).ToBytes(bb);
			new InventoryItem(2, 5).ToBytes(bb);
			for (int i = 2; i < Inventory.SIZE; i++)
				InventoryItem.Empty.ToBytes(bb);
		});
		// The first recipe makes 2 of item 10 from 2 of item 1 and 1 of item 2. The second needs
		// item 3, which the inventory lacks, so only the first has its requirements.
		Receive(ClientMessageType.ReceiveCraftingRecipes, bb =>
		{
			bb.Write(2);
			new InventoryItem(10, 2).ToBytes(bb);
			WriteItems(bb, new InventoryItem(1, 2), new InventoryItem(2, 1));
			new InventoryItem(11, 1).ToBytes(bb);
			WriteItems(bb, new InventoryItem(3, 1));
		});
		Crafting.Recipe[] recipes = Crafting.Recipes.ToArray();
		Assert.Equal(new[] { true, false }, recipes.Select(r => r.HasRequirements));

		InventoryMenu.OnClickCrafting(recipes[1]);
		Assert.Equal(0, Stockpile.DraggedItems.Amount);
		// A recipe without its requirements drags nothing and sends nothing.
		Assert.Empty(net.Sent);

		InventoryMenu.OnClickCrafting(recipes[0]);
		Assert.True(Stockpile.DraggedItems == new InventoryItem(10, 2));
		// Crafting takes the inputs out of the inventory: 9 − 2 = 7 and 5 − 1 = 4.
		Assert.Equal((7, 4), (Inventory.Contains(1), Inventory.Contains(2)));

		// Holding the stack-crafting key crafts as often as the requirements allow.
		Stockpile.ClearDragging();
		// The key is held across a frame start so that input sees it during the click, then
		// released the same way.
		EngineHost.HoldKey(KeyCode.LeftShift);
		EngineHost.BeginFrame();
		InventoryMenu.OnClickCrafting(recipes[0]);
		EngineHost.ReleaseKey(KeyCode.LeftShift);
		EngineHost.BeginFrame();
		// The crafts allowed are min(7 / 2, 4 / 1) = 3, giving 3 × 2 = 6 of item 10 and leaving 1
		// of each input.
		Assert.True(Stockpile.DraggedItems == new InventoryItem(10, 6));
		Assert.Equal((1, 1), (Inventory.Contains(1), Inventory.Contains(2)));
		// One of item 1 is less than the 2 needed, so the recipe no longer qualifies.
		Assert.False(recipes[0].HasRequirements);
	}
}
