/*
 * Two test classes drive the in-process Player through typed commands. The menu tests step back to
 * the base main menu, open a page, act on it, and check the live state, the text shown and the
 * files written; finally blocks restore those files and settings for later tests. The in-game
 * tests share one InGameFixture: they stand the body on the flat ground, give it an item, press
 * keys, and read back the packets that were captured on their way to the server.
 */
using System.Text.Json;
using ColonySurvival.Client.Scenes.MainMenu.Base;
using General.Networking;
using Player;
using UnityEngine;
using Welremex;
using Welremex.AI.Areas;
using Welremex.UI.SettingsMenu;
using Xunit;
using Vector3Int = Welremex.Vector3Int;

namespace Game.Tests;

// Issue 16's slips that show on the main menu's pages, run through the Player's typed commands.
public class ClientSlipsMenuTests
{
	static string Run(string line)
	{
		string output = Host.Command(line);
		Assert.False(output.StartsWith("Error"), line + " -> " + output);
		return output;
	}

	static void Open(SceneStateMainMenu menu)
	{
		PlayerStartTests.Start();
		// Up to three Escape presses back out of a page an earlier test left open; the loop stops
		// as soon as the base menu shows.
		for (int i = 0; i < 3 && ManagementObject.GetState() != SceneStateMainMenu.Base; i++)
			Leave();
		// The page is chosen by its enum's integer value, and two frames let it build before the
		// test acts on it.
		Run("call MainMenu.Base.ManagementObject LoadMenuSub " + (int)menu);
		Run("frames 2");
	}

	static void Leave()
	{
		Run("key press Escape");
		Run("frames 2");
	}

	[Fact]
	public void ARebindIsSavedWhenTheVideoPageIsChosen()
	{
		Open(SceneStateMainMenu.Settings);
		Run("call SettingsMenu SetSubMenuIndex 2");
		Run("call SettingsGameplay SetKeyMappingSettings");
		Run("frames 1");
		// The row object's suffix is Escape's place in the saved bindings' key order plus one; if
		// Escape is the fourth key, SettingsGameplayKey#4 is called.
		int row = SavedVariables.Get.KeyBindings.Keys.ToList().IndexOf(InputManager.KeyEntries.Escape) + 1;
		try
		{
			Run("call SettingsGameplayKey#" + row + " OnSetButton");
			Run("key press F2");
			Run("frames 2");
			// Switching to page 0 comes before the checks, so both the live mapping and
			// client.json's controls entry must hold F2 afterwards.
			Run("call SettingsMenu SetSubMenuIndex 0");
			Assert.Equal(KeyCode.F2, InputManager.GetKeyMapped(InputManager.KeyEntries.Escape));
			Assert.Equal("F2", JsonDocument.Parse(File.ReadAllText("gamedata/savegames/client.json")).RootElement.GetProperty("controls").GetProperty("Escape").GetString());
		}
		finally
		{
			// The bindings are reset to a copy of the defaults and saved, so F2 stays bound
			// neither in memory nor on disk, even if an assert failed.
			SavedVariables.Get.KeyBindings = new Dictionary<InputManager.KeyEntries, KeyCode>(SavedVariables.Get.DefaultKeyBindings);
			SavedVariables.Get.Serialize();
			Leave();
		}
	}

	[Fact]
	public void AnUnappliedVideoEditEndsWithTheSettingsMenu()
	{
		Open(SceneStateMainMenu.Settings);
		int saved = SavedVariables.Get.FieldOfView;
		// The value written always differs from the saved one (80 when 90 is saved, else 90);
		// leaving without applying must keep the saved value in SettingsVideo and on the reopened
		// page.
		Run("set VideoFieldOfView setting " + (saved == 90 ? 80 : 90));
		Leave();
		Assert.Equal(saved, SettingsVideo.FieldOfView);
		Open(SceneStateMainMenu.Settings);
		Assert.Contains("VideoPage/FieldOfView: " + saved, Run("text"));
		Leave();
	}

	[Fact]
	public void AChangelogOfOneEntryShowsIt()
	{
		const string index = "gamedata/changelogs/index.json";
		string all = File.ReadAllText(index);
		try
		{
			// A one-entry index is written, and finally puts the read text back.
			File.WriteAllText(index, "[\"0.2.0\"]");
			Open(SceneStateMainMenu.Info);
			Run("call InfoMenuManager SetIndex 2");
			Run("frames 1");
			Assert.Contains("Changelog/Text: 0.2.0", Run("text"));
		}
		finally
		{
			File.WriteAllText(index, all);
			Leave();
			Leave();
		}
	}

	[Fact]
	public void ATexturesCacheNameIsTheOneAnEarlierStartGaveIt()
	{
		// The name is fixed by the key alone, so a file written at one start is found at the next.
		MaterialCache.Key key = new MaterialCache.Key();
		key.SetChannel(MaterialCache.Key.Channel.RGB, (byte)128);
		Assert.Equal("-106245400661826124.cache", key.GetCacheName());
	}
}

// Issue 16's slips in a world entered from the Player, against the server stand-in.
public class ClientSlipsInGameTests : IClassFixture<InGameFixture>
{
	readonly InGameFixture game;

	public ClientSlipsInGameTests(InGameFixture game)
	{
		// xUnit builds a new instance for each test, so every test re-enters the shared world and
		// starts with its popups closed.
		this.game = game;
		game.Enter();
	}

	// Stands on (x, z) of the flat world's top, looking down as far as the view goes (88 degrees).
	int StandLookingDown(double x, double z)
	{
		int g = game.Ground();
		game.Receive(ClientMessageType.ReceivePosition, b => b.Write(new Vector3Double(x, g, z)));
		// This waits up to five seconds for the body to settle at that height; the result is not
		// asserted.
		Assert.True(game.WaitUntil(() => System.Math.Abs(PlayerBody.PositionReal.y - g - 1.008) < 0.02, 5));
		for (int i = 0; i < 30; i++)
		{
			game.Command("axis Mouse Y -10");
			game.Frames(1);
		}
		game.Frames(10);
		return g;
	}

	void Give(string name)
	{
		game.Receive(ClientMessageType.InventoryUpdate, b =>
		{
			// Only slot 0 is filled, with one of the named item; null empties every slot.
			for (int i = 0; i < Inventory.SIZE; i++)
				(i == 0 && name != null ? new InventoryItem(ItemTypes.IndexLookup.GetIndex(name), 1) : InventoryItem.Empty).ToBytes(b);
		});
		game.Command("key press Alpha3");
		game.Frames(2);
	}

	[Fact]
	public void LookingDownFromABlockBorderDigsTheBlockBelow()
	{
		int g = StandLookingDown(0.5, 0.5);
		Give(null);
		game.ClearSent();
		game.Command("key hold Mouse0");
		Assert.True(game.WaitUntil(() => game.Sent(ServerMessageType.ChangeBlock).Count > 0, 5));
		game.Command("key release Mouse0");
		game.Frames(1);
		// x 0.5 is the border of blocks 0 and 1 (it goes to 0); the view tips just past z 0.5.
		Assert.Equal(new Vector3Int(0, g - 1, 1), game.Sent(ServerMessageType.ChangeBlock)[0].ReadVector3Int());
	}

	[Fact]
	public void TheConstructionToolsConfirmedAreaIsSentKeptAndComesBackFromTheServer()
	{
		int g = StandLookingDown(30, 30);
		Give("constructiontool");
		game.Command("key press Mouse0");
		game.Frames(2);
		game.Command("call PopupToolConstruction SetAreaType " + (int)AreaType.BuildArea);
		game.Command("key press Mouse1");
		game.Frames(2);
		StandLookingDown(32, 31);
		game.ClearSent();
		game.Command("key press Mouse1");
		game.Frames(2);
		ByteReader made = Assert.Single(game.Sent(ServerMessageType.SelectionMade));
		Assert.Equal((ushort)SelectionType.BuildArea, made.ReadU16());
		// The clicks at (30, 30) and (32, 31) on layer g - 1 give a centre of x 31 and z 30.5 and
		// a size of 2 by 1: 32 - 30 = 2 and 31 - 30 = 1.
		Assert.Equal(new Vector3(31, g - 1, 30.5f), made.ReadVector3Single());
		Assert.Equal(new Vector3(2, 0, 1), made.ReadVector3Single());
		Assert.True(AreaTracker.IsArea(new Vector3Int(31, g - 1, 31)));

		// Once the local tracker is emptied, the area can only come back from the server's reply
		// to RequestUpdate.
		AreaTracker.Release();
		AreaTracker.RequestUpdate();
		Assert.True(game.WaitUntil(() => AreaTracker.IsArea(new Vector3Int(31, g - 1, 31)), 5));
	}
}
