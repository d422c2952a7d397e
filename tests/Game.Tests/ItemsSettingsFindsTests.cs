/*
 * Checks four behaviours against files under gamedata. A version check with no cache folder and no
 * version file must write the current client version. A tracker check on another file, made after
 * the client's own check, must still run an updater registered in between. AutoSerialize must
 * rewrite only its own section of a settings file, and an inventory add that overflows must send a
 * single SetInventory message. The tests share the working directory and the static client and
 * item-type state, so each one restores what it changed in a finally block.
 */
using System.Reflection;
using General.Settings;
using General.Networking;
using Welremex;
using Welremex.JSON;
using Xunit;

namespace Game.Tests;

// Issue 24's finds in the version check, the settings helper, item types and the inventory.
public class ItemsSettingsFindsTests
{
	const string VersionFile = "gamedata/savegames/clientversion.json";

	[Fact]
	public void AFirstStartWithoutACacheFolderReachesTheCurrentVersion()
	{
		// With neither the version file nor the cache folder present, CheckVersion takes the
		// first-start path.
		File.Delete(VersionFile);
		if (Directory.Exists("gamedata/cache"))
			Directory.Delete("gamedata/cache", true);
		try
		{
			VersionTrackerClient.CheckVersion();
			Assert.True(new VersionTracker.Version(JSON.Deserialize(VersionFile)["version"]) == VersionTrackerClient.CurrentVersion);
		}
		finally
		{
			// The first-start updater deletes the cache folder, so it is made again for the tests
			// that expect it.
			Directory.CreateDirectory("gamedata/cache");
			File.Delete(VersionFile);
		}
	}

	[Fact]
	public void AVersionCheckOfAnotherFileAfterTheClientsRunsItsUpdater()
	{
		const string other = "gamedata/savegames/otherversion.json";
		bool ran = false;
		try
		{
			// The client's check runs first, so the updater registered below is added after the
			// client file has already been handled.
			VersionTrackerClient.CheckVersion();
			VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 0, 0), new VersionTracker.Version(1, 0, 0), node => ran = true);
			VersionTracker.CheckVersion(other, new VersionTracker.Version(1, 0, 0));
			Assert.True(ran);
		}
		finally
		{
			Directory.CreateDirectory("gamedata/cache");
			File.Delete(VersionFile);
			File.Delete(other);
		}
	}

	[AutoVariable]
	class Shots : VariablesHelper
	{
		/// <summary>
		/// AutoSerialize writes Width under the "Shots" section named in the base constructor.
		/// </summary>
		public int Width;

		public Shots(string file) : base(file, "Shots")
		{
		}
	}

	[Fact]
	public void AutoSerializeKeepsTheRestOfTheFile()
	{
		const string file = "gamedata/savegames/findsettings.json";
		// The unrelated Other section lets the assertion show that saving moves Width from 2 to 5
		// while Kept stays 1.
		File.WriteAllText(file, "{\"Other\": {\"Kept\": 1}, \"Shots\": {\"Width\": 2}}");
		try
		{
			Shots shots = new Shots(file);
			shots.Width = 5;
			shots.AutoSerialize();
			JSONNode root = JSON.Deserialize(file);
			Assert.Equal((1, 5), (root["Other"].GetAs<int>("Kept"), root["Shots"].GetAs<int>("Width")));
		}
		finally
		{
			File.Delete(file);
		}
	}

	[Fact]
	public void ATypesNumberHeldByASavedNameIsNotShared()
	{
		string original = File.ReadAllText("gamedata/types.json");
		try
		{
			// Gives dirt the saved number 0, which the table read next assigns to air.
			File.WriteAllText("gamedata/types.json", original.Replace("\"dirt\": {", "\"dirt\": {\"number\": 0, "));
			using ByteBuilder table = ByteBuilder.Get();
			// A one-entry table that maps air to 0, read through the byte overload of ReadTypes.
			table.Write("{\"air\": 0}");
			ItemTypes.ReadTypes(ByteReader.Get(table.ToArray()));
			Assert.Equal("air", ItemTypes.IndexLookup.GetName(0));
			// The name lookup returns dirt for dirt's index only if dirt was not also given 0.
			Assert.Equal("dirt", ItemTypes.IndexLookup.GetName(ItemTypes.IndexLookup.GetIndex("dirt")));
		}
		finally
		{
			File.WriteAllText("gamedata/types.json", original);
		}
	}

	class Capture : NetworkAbstracter
	{
		/// <summary>
		/// Keeps each payload instead of sending it, so the test can read the message back.
		/// </summary>
		public readonly List<byte[]> Sent = new();
		public override void Send(byte[] data, NetworkMessageReliability reliability) => Sent.Add(data);
	}

	/// <summary>
	/// Writes InventoryItem.Empty into every slot in the byte form LoadFromBytes reads; finally
	/// calls it again to clear what the test added.
	/// </summary>
	static void LoadInventory()
	{
		using ByteBuilder slots = ByteBuilder.Get();
		for (int i = 0; i < Inventory.SIZE; i++)
			InventoryItem.Empty.ToBytes(slots);
		Inventory.LoadFromBytes(ByteReader.Get(slots.ToArray()));
	}

	[Fact]
	public void AnAddBeyondTheFreeRoomSendsWhatFit()
	{
		Capture net = new Capture();
		// Release and GetManager make a fresh wrapper, and reflection puts Capture into its
		// private manager field, so the message from Inventory.Add lands in net.Sent.
		ClientWrapper.Release();
		ClientWrapper.GetManager();
		object wrapper = typeof(ClientWrapper).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		typeof(ClientWrapper).GetField("manager", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(wrapper, net);
		// Without types an item weighs the default 0.02, so a slot holds 50.
		typeof(ItemTypes).GetMethod("Reset", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
		LoadInventory();
		try
		{
			// At 50 per slot, SIZE * 50 + 10 is 10 more than the empty inventory holds, so Add
			// returns false and leaves 10 in item.Amount.
			InventoryItem item = new InventoryItem(3, Inventory.SIZE * 50 + 10);
			Assert.False(Inventory.Add(ref item));
			Assert.Equal(10, item.Amount);
			ByteReader sent = ByteReader.Get(Assert.Single(net.Sent));
			// The message is the SetInventory type as a ushort, followed by SIZE items, each of
			// type 3 with amount 50.
			Assert.Equal((ushort)ServerMessageType.SetInventory, sent.ReadU16());
			for (int i = 0; i < Inventory.SIZE; i++)
				Assert.True(new InventoryItem(sent) == new InventoryItem(3, 50));
		}
		finally
		{
			LoadInventory();
			ClientWrapper.Release();
		}
	}
}
