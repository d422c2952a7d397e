using System.Collections;
using System.Globalization;
using System.Reflection;
using NPC;
using ColonySurvival.Client.UI.Ingame;
using General.Networking;
using UnityEngine;
using Welremex;
using Welremex.AI.Areas;
using Xunit;
using Vector3Int = Welremex.Vector3Int;

namespace Game.Tests;

// Issue 11's moving, health, building, inventory, crafting-limit and tool jobs, in a world entered
// from the Player's main menu against the server stand-in. Each test stands on its own spot of the
// flat world, facing +z.
public class InGameTestsA : IClassFixture<InGameFixture>
{
	readonly InGameFixture game;

	public InGameTestsA(InGameFixture game)
	{
		this.game = game;
		game.Enter();
	}

	static ushort Type(string name) => ItemTypes.IndexLookup.GetIndex(name);

	static ushort At(int x, int y, int z)
	{
		Data.World.TryGetTypeAt(new Vector3Int(x, y, z), out ushort type);
		return type;
	}

	// The first air layer of the flat world.
	int Ground
	{
		get
		{
			Assert.True(game.WaitUntil(() => Data.World.TryGetTypeAt(new Vector3Int(100, 0, 100), out ushort _), 20), "no ground");
			int y = 0;
			while (y < 32 && At(100, y, 100) != 0)
				y++;
			return y;
		}
	}

	static double Eye => PlayerBody.PositionReal.y;

	// The server is asked to change a block; its BlockChange comes back to the client.
	void Place(int x, int y, int z, string name)
	{
		using (ByteBuilder b = ByteBuilder.Get())
		{
			b.Write((ushort)ServerMessageType.ChangeBlock);
			b.Write(new Vector3Int(x, y, z));
			b.Write(Type(name));
			ClientWrapper.Send(b.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
		}
		Assert.True(game.WaitUntil(() => At(x, y, z) == Type(name), 10), "no BlockChange for " + name);
	}

	// The server puts the player on (x, feet, z); the body settles on what is below.
	void Stand(int x, int z, int feet = -1)
	{
		feet = feet < 0 ? Ground : feet;
		game.Receive(ClientMessageType.ReceivePosition, b => b.Write(new Vector3Double(x, feet, z)));
		Assert.True(game.WaitUntil(() => System.Math.Abs(Eye - feet - 1.008) < 0.02, 5), "did not land: " + PlayerBody.PositionReal);
		game.Frames(3);
	}

	// Moves the mouse until the view is pitched by that many degrees (negative looks down).
	void Pitch(float degrees)
	{
		for (int i = 0; i < 300; i++)
		{
			float now = (float)(System.Math.Asin(Camera.main.transform.forward.y) * 180 / System.Math.PI);
			if (System.Math.Abs(now - degrees) < 2f)
			{
				game.Frames(10);
				return;
			}
			game.Command("axis Mouse Y " + Mathf.Clamp((degrees - now) * 0.3f, -10f, 10f).ToString(CultureInfo.InvariantCulture));
			game.Frames(1);
		}
		Assert.Fail("could not pitch to " + degrees);
	}

	// Stands on (x, z) looking 60 degrees down: at the top of the ground block (x, Ground - 1, z + 1).
	void Aim(int x, int z, int feet = -1)
	{
		Stand(x, z, feet);
		Pitch(-60);
		Assert.True(PlayerBody.TryRaycast(VoxelPhysics.RayCastType.Voxels | VoxelPhysics.RayCastType.HitNonSolidVoxel, out VoxelPhysics.VoxelRayCastHit hit));
		Assert.Equal(new Vector3Int(x, (feet < 0 ? Ground : feet) - 1, z + 1), hit.voxelHit);
	}

	void Press(string key)
	{
		game.Command("key press " + key);
		game.Frames(2);
	}

	void Hold(string key, int frames)
	{
		game.Command("key hold " + key);
		game.Frames(frames);
		game.Command("key release " + key);
		game.Frames(1);
	}

	void GiveInventory(params (string name, int amount)[] items)
	{
		game.Receive(ClientMessageType.InventoryUpdate, b =>
		{
			for (int i = 0; i < Inventory.SIZE; i++)
				(i < items.Length && items[i].name != null ? new InventoryItem(Type(items[i].name), items[i].amount) : InventoryItem.Empty).ToBytes(b);
		});
		game.Frames(1);
	}

	bool PopupOpen(string name) => InGameMenu.Instance.IsActivePopup(name);

	[Fact]
	public void WalkingJumpingAndFlyingMoveTheBodyWhichStopsAtBlocksAndIsSentAndTheWorldFollows()
	{
		int g = Ground;
		Place(20, g, 3, "stoneblock");
		Place(20, g + 1, 3, "stoneblock");
		Stand(20, 0);
		Pitch(0);
		double rest = Eye;
		game.ClearSent();

		// Walking forward stops at the wall's face (z 2.5) less the body's half depth.
		Hold("W", 90);
		Assert.InRange(PlayerBody.PositionReal.z, 2.1, 2.21);
		Assert.Equal(20, PlayerBody.PositionReal.x, 2);
		Assert.Equal(rest, Eye, 2);
		Vector3 sent = game.Sent(ServerMessageType.UpdatePlayerPosition).Last().ReadVector3Single();
		Assert.Equal(rest - 1, sent.y, 2);
		Assert.InRange(sent.z, 1.5, 2.21);

		// A jump rises about a block and lands again.
		game.Command("key press Space");
		double top = rest;
		Assert.True(game.WaitUntil(() => (top = System.Math.Max(top, Eye)) > rest + 0.7 && Eye < rest + 0.01, 3));

		// Flight needs the server's SetFlight; then the body climbs and hangs without gravity.
		Press("F");
		Assert.Contains("/setflight true", game.Command("text"));
		Hold("Q", 30);
		Assert.Equal(rest, Eye, 2);
		game.Receive(ClientMessageType.SetFlight, b => b.Write(true));
		Press("F");
		Hold("Q", 45);
		double flying = Eye;
		Assert.True(flying > rest + 5, "flew to " + flying);
		game.Frames(20);
		Assert.Equal(flying, Eye, 3);

		// Crossing into the next chunk row asks the server for the slab that comes into range.
		game.ClearSent();
		game.Command("key hold W");
		game.Command("key hold LeftShift");
		Assert.True(game.WaitUntil(() => PlayerBody.PositionReal.z > 17, 5));
		game.Command("key release W");
		game.Command("key release LeftShift");
		int slab = 256;
		Assert.Contains(game.Sent(ServerMessageType.RequestChunkBox), r => r.ReadVector3Int().z == slab && r.ReadVector3Int().z == slab + 16);
		Assert.True(game.WaitUntil(() => Data.World.GetChunk(new Vector3Int(16, 0, slab)).chunkType >= ChunkType.Data, 10));
		Assert.Equal(Type("stoneblock"), At(16, 0, slab));
		Press("F");
		Stand(20, 20);
	}

	[Fact]
	public void FallingHurtsThroughTheServerAForceLiftsAndDeathShowsThePopupUntilRespawn()
	{
		Stand(-20, 0);
		double rest = Eye;
		float before = PlayerBody.Health;
		game.ClearSent();

		// A fall of over ten blocks: the damage goes to the server, whose new health comes back.
		game.Receive(ClientMessageType.SetFlight, b => b.Write(true));
		Press("F");
		Hold("Q", 90);
		Assert.True(Eye > rest + 10, "flew to " + Eye);
		Press("F");
		Assert.True(game.WaitUntil(() => Eye < rest + 0.01, 5));
		float damage = Assert.Single(game.Sent(ServerMessageType.TakePlayerDamage)).ReadF32();
		Assert.InRange(damage, 15f, 40f);
		Assert.True(game.WaitUntil(() => PlayerBody.Health == before - damage, 5));
		game.Frames(2);
		Assert.Contains("HealthBar/percentageText: " + (int)(before - damage) + "%", game.Command("text"));

		// A force from the server throws the body up; it lands unhurt.
		game.Receive(ClientMessageType.ReceiveForce, b => b.Write(new Vector3(0f, 8f, 0f)));
		double top = rest;
		Assert.True(game.WaitUntil(() => (top = System.Math.Max(top, Eye)) > rest + 1 && Eye < rest + 0.01, 5));
		Assert.Single(game.Sent(ServerMessageType.TakePlayerDamage));

		// At no health the death popup shows, and only respawning closes it.
		game.Receive(ClientMessageType.SetPlayerHealth, b => b.Write(0f));
		Assert.Single(game.Sent(ServerMessageType.OnPlayerDeath));
		Press("Escape");
		Assert.True(PopupOpen("Death"));
		game.Command("call PopupDeath DoRespawn");
		Assert.Single(game.Sent(ServerMessageType.OnPlayerDeathReset));
		Assert.True(game.WaitUntil(() => PlayerBody.Health == 100f && System.Math.Abs(PlayerBody.PositionReal.x - 0.5) < 0.01, 5));
		Assert.False(InGameMenu.Instance.IsMenu);
		game.Frames(2);
		Assert.Contains("HealthBar/percentageText: 100%", game.Command("text"));
	}

	[Fact]
	public void DiggingTakesTheBlockPlacingPutsItBackAndTorchesFromTheServerLightUp()
	{
		int g = Ground;
		GiveInventory();
		Aim(40, 0);
		Press("Alpha3");
		game.ClearSent();

		// Holding the primary button digs the aimed block: sent, gone here, and its drop held.
		game.Command("key hold Mouse0");
		Assert.True(game.WaitUntil(() => game.Sent(ServerMessageType.ChangeBlock).Count > 0, 5));
		game.Command("key release Mouse0");
		Vector3Int dug = new Vector3Int(40, g - 1, 1);
		ByteReader change = Assert.Single(game.Sent(ServerMessageType.ChangeBlock));
		Assert.Equal(dug, change.ReadVector3Int());
		Assert.Equal(0, change.ReadU16());
		Assert.Equal(0, At(40, g - 1, 1));
		Assert.Equal(new InventoryItem(Type("dirt"), 1), Inventory.GetAt(0));
		Assert.NotEmpty(game.Sent(ServerMessageType.SetInventory));

		// The secondary button puts the held block into the hole.
		game.ClearSent();
		Press("Mouse1");
		change = Assert.Single(game.Sent(ServerMessageType.ChangeBlock));
		Assert.Equal(dug, change.ReadVector3Int());
		Assert.Equal(Type("dirt"), change.ReadU16());
		// (The server's echo of the dig may still arrive first.)
		Assert.True(game.WaitUntil(() => At(40, g - 1, 1) == Type("dirt"), 5));
		Assert.Equal(0, Inventory.GetAt(0).Amount);

		// A torch the server reports gets a light above it; its removal takes the light away.
		Place(42, g, 3, "torchy+");
		Transform lights = GameObject.Find("LightWrapperParent").transform;
		Vector3 expected = FloatingOrigin.RealToFake(new Vector3Double(42, g + 0.16, 3));
		Assert.Contains(Enumerable.Range(0, lights.childCount), i => (lights.GetChild(i).position - expected).magnitude < 0.01f);
		Place(42, g, 3, "air");
		game.Frames(2);
		Assert.DoesNotContain(Enumerable.Range(0, lights.childCount), i => (lights.GetChild(i).position - expected).magnitude < 0.01f);
	}

	// The inventory or stockpile slot with that index, as the Player's commands count live scripts.
	static string Slot(StockpileItem.StockPileItemType type, int index)
	{
		const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
		List<StockpileItem> slots = Player.Commands.LiveInLayoutOrder().OfType<StockpileItem>().Where(EngineHost.IsRunning).ToList();
		int n = slots.FindIndex(item => (StockpileItem.StockPileItemType)typeof(StockpileItem).GetField("Type", flags).GetValue(item) == type
			&& (int)typeof(StockpileItem).GetField("Index", flags).GetValue(item) == index);
		Assert.True(n >= 0, "no slot " + type + " " + index);
		return "StockpileItem#" + (n + 1);
	}

	[Fact]
	public void TheBarShowsTheServersInventoryKeysAndWheelSelectAndTheMenuMovesItemsThroughTheStockpile()
	{
		Stand(60, 0);
		GiveInventory(("dirt", 5), (null, 0), ("stoneblock", 3));
		string text = game.Command("text");
		Assert.Contains("InventoryBar/Slot1/Amount: 5", text);
		Assert.Contains("InventoryBar/Slot3/Amount: 3", text);

		Press("Alpha5");
		Assert.Equal(Type("stoneblock"), Inventory.GetSelectedType());
		game.Command("axis Mouse ScrollWheel -0.1");
		game.Frames(2);
		Assert.Equal(0, Inventory.GetSelectedType());
		Press("Alpha3");
		game.Command("axis Mouse ScrollWheel 0.1");
		game.Frames(2);
		Assert.Equal(BlockTypes.Builtin.BuiltinBlocks.BannerTool, Inventory.GetSelectedType());
		Press("Alpha1");
		Assert.Equal(BlockTypes.Builtin.BuiltinBlocks.CommandTool, Inventory.GetSelectedType());

		// The menu: the dirt goes from the bar into the stockpile and back into another slot.
		Press("I");
		Assert.True(PopupOpen("Inventory"));
		int stored = Stockpile.Count;
		game.ClearSent();
		game.Command("click " + Slot(StockpileItem.StockPileItemType.Inventory, 0));
		Assert.Equal(new InventoryItem(Type("dirt"), 5), Stockpile.DraggedItems);
		Assert.Equal(0, Inventory.GetAt(0).Amount);
		Assert.Contains("Inventory/Dragging/Amount: 5", game.Command("text"));
		game.Command("click " + Slot(StockpileItem.StockPileItemType.Stockpile, stored));
		Assert.True(game.WaitUntil(() => Stockpile.Count == stored + 1 && !Stockpile.IsDraggingQueued, 5));
		Assert.DoesNotContain("Dragging", game.Command("text"));
		Assert.Equal(new InventoryItem(Type("dirt"), 5), Stockpile.GetAt(stored));
		Assert.Equal(0, Stockpile.DraggedItems.Amount);
		game.Command("click " + Slot(StockpileItem.StockPileItemType.Stockpile, stored));
		Assert.True(game.WaitUntil(() => Stockpile.Count == stored && Stockpile.DraggedItems.Amount == 5, 5));
		game.Command("click " + Slot(StockpileItem.StockPileItemType.Inventory, 1));
		Assert.Equal(new InventoryItem(Type("dirt"), 5), Inventory.GetAt(1));
		Assert.Equal(0, Stockpile.DraggedItems.Amount);
		Assert.Single(game.Sent(ServerMessageType.StockpileAddItemsWithCallback));
		Assert.Single(game.Sent(ServerMessageType.StockpileGrabIndex));
		Press("I");
		Assert.False(InGameMenu.Instance.IsMenu);
	}

	[Fact]
	public void AWorkbenchShowsTheServersCraftingLimitsAndAChangedLimitIsSentAndKept()
	{
		int g = Ground;
		Place(80, g, 1, "workbench");
		GiveInventory();
		Stand(80, 0);
		Pitch(-60);
		Press("Alpha3");
		game.ClearSent();

		Press("Mouse1");
		Assert.True(PopupOpen("CraftingLimits"));
		Assert.Single(game.Sent(ServerMessageType.RequestCraftingLimits));
		Assert.True(game.WaitUntil(() => game.Command("text").Split("UsedInput").Length == 3, 5), game.Command("text"));
		Assert.Contains("UsedInput: \"Inf\"", game.Command("text"));

		game.Command("call PopupCraftingLimitItem SetLimit 10");
		ByteReader limit = Assert.Single(game.Sent(ServerMessageType.SetCraftingLimit));
		Assert.Equal(Type("bow"), limit.ReadU16());
		Assert.Equal(10, limit.ReadS32());

		// Opened again, the server's answer shows the new limit.
		Press("Escape");
		Assert.False(InGameMenu.Instance.IsMenu);
		Press("Mouse1");
		Assert.True(game.WaitUntil(() => game.Command("text").Contains("UsedInput: \"10\""), 5), game.Command("text"));
		Press("Escape");
	}

	[Fact]
	public void TheJobToolMarksAnAreaTheServerKeepsAndRemovesAndTheConstructionToolSelectsABox()
	{
		int g = Ground;
		GiveInventory(("constructiontool", 1));
		Press("Alpha1");
		Aim(-40, 10);
		Press("Mouse0");
		Assert.True(PopupOpen("ToolJob"));
		game.Command("call PopupToolJob SetAreaType " + (int)AreaType.WheatFarm);
		Assert.False(InGameMenu.Instance.IsMenu);
		game.ClearSent();

		// Two corners five blocks apart make a 5 x 5 farm on the grass; 3 x 3 is too small.
		Press("Mouse1");
		Aim(-38, 12);
		Assert.Contains("3 x 3 (9)\n    The area is too small", game.Command("text"));
		Press("Mouse1");
		Assert.Empty(game.Sent(ServerMessageType.SelectionMade));
		Aim(-36, 14);
		Assert.Contains("5 x 5 (25)", game.Command("text"));
		Press("Mouse1");
		ByteReader made = Assert.Single(game.Sent(ServerMessageType.SelectionMade));
		Assert.Equal((ushort)SelectionType.WheatFarmer, made.ReadU16());
		Assert.Equal(new Vector3(-38, g, 13), made.ReadVector3Single());
		Assert.Equal(new Vector3(4, 0, 4), made.ReadVector3Single());

		// The server's area data, asked for as on connecting, shows it again.
		AreaTracker.Release();
		AreaTracker.RequestUpdate();
		Assert.True(game.WaitUntil(() => AreaTracker.IsArea(new Vector3Int(-38, g, 13)), 5));

		// Clicking into the area offers its removal, which the server is told.
		Aim(-38, 11);
		Press("Mouse0");
		Assert.True(PopupOpen("AreaSelection"));
		game.Command("call PopupAreaSelection RemoveArea");
		Assert.False(AreaTracker.IsArea(new Vector3Int(-38, g, 13)));
		Assert.Equal((ushort)SelectionType.WheatFarmerDeletion, game.Sent(ServerMessageType.SelectionMade).Last().ReadU16());
		AreaTracker.RequestUpdate();
		Assert.True(game.WaitUntil(() => game.Sent(ServerMessageType.RequestAreaData).Count == 2, 5));
		game.Frames(20);
		Assert.False(AreaTracker.IsArea(new Vector3Int(-38, g, 13)));

		// The construction tool picks its kind, then spans a box between two aimed blocks.
		Press("Alpha3");
		Aim(-50, 10);
		Press("Mouse0");
		Assert.True(PopupOpen("ToolConstruction"));
		game.Command("call PopupToolConstruction SetAreaType " + (int)AreaType.BuildArea);
		Press("Mouse1");
		Aim(-48, 12);
		Assert.Contains("Build Area\n    3 x 1 x 3 (9)", game.Command("text"));
		Press("Mouse1");
		Assert.DoesNotContain("3 x 1 x 3", game.Command("text"));
	}

	[Fact]
	public void TheSaveToolWritesTheBlocksBetweenTwoCornersAndRotationTurnsPlacedBlocks()
	{
		int g = Ground;
		Place(-60, g, 12, "stoneblock");
		Place(-58, g, 15, "stoneblock");
		Place(-58, g + 1, 15, "stoneblock");
		GiveInventory(("savetool", 1), ("furnace", 2));
		Press("Alpha3");
		Aim(-62, 10);
		Press("Mouse1");
		string chat = game.Command("text");
		Assert.True(chat.Contains("Selected first position"), chat);
		Stand(-58, 14);
		Pitch(-30);
		Press("Mouse1");
		Assert.Contains("Saved structure with 1 blocks", game.Command("text"));
		string saved = new DirectoryInfo("gamedata/structures").GetFiles("*.json").OrderBy(f => f.LastWriteTime).Last().FullName;
		Welremex.JSON.JSONNode block = Assert.Single(Welremex.JSON.JSON.Deserialize(saved).LoopArray());
		Assert.Equal((0, 0, -1, "stoneblock"), (block.GetAs<int>("x"), block.GetAs<int>("y"), block.GetAs<int>("z"), block.GetAs<string>("t")));

		// Each press of the rotate key turns the next placed furnace a quarter further.
		Press("Alpha4");
		game.ClearSent();
		Aim(-66, 10);
		Press("Mouse1");
		Press("R");
		Aim(-68, 10);
		Press("Mouse1");
		List<ushort> placed = game.Sent(ServerMessageType.ChangeBlock).Select(r => { r.ReadVector3Int(); return r.ReadU16(); }).ToList();
		ItemTypesClient.RotatableSubTypes turns = ItemTypesClient.RotatableData[Type("furnace")];
		List<ushort> order = new List<ushort> { turns.typeXPlus, turns.typeZPlus, turns.typeXMinus, turns.typeZMinus };
		Assert.Equal(2, placed.Count);
		Assert.Equal((order.IndexOf(placed[0]) + 1) % 4, order.IndexOf(placed[1]));
		Assert.Equal(0, Inventory.GetAt(1).Amount);
	}

	[Fact]
	public void TheBannerToolPlacesTheBannerWhosePopupsRecruitResetAndRemove()
	{
		int g = Ground;
		Press("Alpha2");
		game.ClearSent();
		Aim(-80, 10);
		Press("Mouse1");
		ByteReader change = Assert.Single(game.Sent(ServerMessageType.ChangeBlock));
		Assert.Equal(new Vector3Int(-80, g, 11), change.ReadVector3Int());
		Assert.Equal(BlockTypes.Builtin.BuiltinBlocks.Banner, change.ReadU16());

		// With a banner, the tool opens its popup: recruiting counts a colonist at the server.
		Press("Mouse1");
		Assert.True(PopupOpen("Banner"));
		game.Command("call PopupBanner RecruitColonist");
		Assert.True(game.WaitUntil(() => game.Command("text").Contains("colonistCountDynamic: 1"), 5));
		game.Command("call PopupBanner ClosePopup");

		// Hitting the banner asks to remove it; removing takes the block away.
		Pitch(-60);
		Press("Mouse0");
		Assert.True(PopupOpen("BannerRemoval"));
		game.ClearSent();
		game.Command("call PopupBannerRemoval DoRemove");
		Assert.Equal(0, At(-80, g, 11));
		Assert.Equal(Welremex.Vector3Int.invalidPos, Banner.Location);
		Assert.Single(game.Sent(ServerMessageType.ChangeBlock));

		// A new banner, then a colony reset: no colonists, and the banner may be placed anew.
		Press("Mouse1");
		Press("Mouse1");
		game.Command("call PopupBanner ResetColony");
		Assert.True(game.WaitUntil(() => game.Command("text").Contains("colonistCountDynamic: 0") && Banner.Location == Welremex.Vector3Int.invalidPos, 5));
		game.Command("call PopupBanner ClosePopup");
	}

	// Issue 14: a new colony (the client's initialSettings "normal") starts with a stockpile
	// holding what the recipes and tools use; a player takes the torches into the bar.
	[Fact]
	public void ANewColonyStartsWithAStockpileToTakeItemsFrom()
	{
		Stand(140, 0);
		GiveInventory();
		Press("I");
		List<InventoryItem> stored = Enumerable.Range(0, Stockpile.Count).Select(Stockpile.GetAt).ToList();
		foreach (string name in new[] { "log", "flax", "workbench", "furnace", "constructiontool", "savetool", "bow", "arrow" })
			Assert.Contains(stored, item => item.Type == Type(name));
		int torches = stored.FindIndex(item => item.Type == Type("torch"));
		game.Command("click " + Slot(StockpileItem.StockPileItemType.Stockpile, torches));
		Assert.True(game.WaitUntil(() => Stockpile.DraggedItems.Type == Type("torch"), 5));
		game.Command("click " + Slot(StockpileItem.StockPileItemType.Inventory, 0));
		Assert.Equal(new InventoryItem(Type("torch"), 10), Inventory.GetAt(0));
		Press("I");
	}

	// Issue 20: pointing at a stockpile row shows its item in the tooltip; moving on to another
	// row changes it, and to an empty bar slot hides it.
	[Fact]
	public void PointingAtAStockpileRowShowsItsItemUntilThePointerMovesOn()
	{
		GiveInventory();
		Press("I");
		List<ushort> stored = Enumerable.Range(0, Stockpile.Count).Select(i => Stockpile.GetAt(i).Type).ToList();
		game.Command("hover " + Slot(StockpileItem.StockPileItemType.Stockpile, stored.IndexOf(Type("log"))));
		Assert.Contains("InventoryHover/resultsText: Log", game.Command("text"));
		game.Command("hover " + Slot(StockpileItem.StockPileItemType.Stockpile, stored.IndexOf(Type("flax"))));
		string text = game.Command("text");
		Assert.Contains("InventoryHover/resultsText: Flax", text);
		Assert.DoesNotContain("Log", text);
		game.Command("hover " + Slot(StockpileItem.StockPileItemType.Inventory, 0));
		Assert.DoesNotContain("InventoryHover", game.Command("text"));
		Press("I");
	}

	// Issue 14: the server's banner follows the banner block: a reset takes the block away, and a
	// removed banner is gone when the world is loaded again.
	[Fact]
	public void TheBannerGoesWithItsBlockOnResetAndAfterLoadingTheWorldAgain()
	{
		int g = Ground;
		Press("Alpha2");
		Aim(-100, 10);
		Press("Mouse1");
		Assert.True(game.WaitUntil(() => Banner.Location == new Vector3Int(-100, g, 11), 5));
		Press("Mouse1");
		game.Command("call PopupBanner ResetColony");
		Assert.True(game.WaitUntil(() => At(-100, g, 11) == 0 && Banner.Location == Vector3Int.invalidPos, 5));
		game.Command("call PopupBanner ClosePopup");

		Press("Mouse1");
		Assert.True(game.WaitUntil(() => At(-100, g, 11) == BlockTypes.Builtin.BuiltinBlocks.Banner, 5));
		Pitch(-60);
		Press("Mouse0");
		game.Command("call PopupBannerRemoval DoRemove");
		game.Frames(30);
		game.Reload();
		Assert.Equal(Vector3Int.invalidPos, Banner.Location);
		Assert.Equal(0, At(-100, g, 11));
	}

	// Issue 15: recruited colonists stand around the banner with their idle indicator; an arrow
	// kills one, and a reset takes the others away.
	[Fact]
	public void ColonistsAppearAtTheBannerAnArrowKillsOneAndAResetRemovesThem()
	{
		IDictionary npcs = (IDictionary)typeof(NPCManager).Assembly.GetType("NPC.NPCManagerInternal").GetField("collection", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		game.Command("call InGameMenu ActivatePopup Banner");
		game.Command("call PopupBanner ResetColony");
		Assert.True(game.WaitUntil(() => npcs.Count == 0 && Banner.Location == Vector3Int.invalidPos, 5));
		game.Command("call PopupBanner ClosePopup");
		int g = Ground;
		Press("Alpha2");
		Aim(-120, 10);
		Press("Mouse1");
		Press("Mouse1");
		game.Command("call PopupBanner RecruitColonist");
		game.Command("call PopupBanner RecruitColonist");
		game.Command("call PopupBanner ClosePopup");
		Func<List<Transform>> bodies = () => npcs.Keys.Cast<NPCIdentifier>().Select(npc => npc.TryGetTransform(out Transform body) ? body : null).ToList();
		Assert.True(game.WaitUntil(() => npcs.Count == 2 && bodies().All(body => body.GetComponentInChildren<NPCIndicator>() != null), 5));
		foreach (Transform body in bodies())
			Assert.InRange(Vector3.Distance(FloatingOrigin.FakeToReal(body.position).ToVector3, new Vector3(-120, g, 11)), 1f, 3f);

		// The first colonist stands two blocks along x from the banner; shot at from five blocks.
		GiveInventory(("bow", 1), ("arrow", 5));
		Press("Alpha3");
		Stand(-118, 6);
		Pitch(0);
		Press("Mouse0");
		Assert.True(game.WaitUntil(() => npcs.Count == 1 && game.Command("text").Contains("colonistCountDynamic: 1"), 5));

		game.Command("call InGameMenu ActivatePopup Banner");
		game.Command("call PopupBanner ResetColony");
		Assert.True(game.WaitUntil(() => npcs.Count == 0, 5));
		game.Command("call PopupBanner ClosePopup");
	}
}
