/*
 * Drives the in-game client through server messages, keys and console commands and checks what it
 * shows, sends and changes. Each test gets the shared fixture, which the constructor brings into
 * the world. Server traffic is injected with Receive and handled at once, so most assertions
 * follow it directly without waiting. Outgoing traffic is read from game.Sent, usually after
 * ClearSent. Reflection reads private static fields for the pooled audio, the received clock ticks
 * and the shader keywords.
 */
using System.Reflection;
using ColonySurvival.Client.UI.Ingame;
using General.Networking;
using NPC;
using Player;
using UnityEngine;
using Welremex;
using Xunit;
using FirstPerson = ColonySurvival.Client.Scenes.Ingame.FirstPerson;
using MainMenu = ColonySurvival.Client.Scenes.MainMenu.Base;

namespace Game.Tests;

// Issue 11's chat, others in the world, colony data, sound and sky, escape menu, screenshots and
// interface keys, in a world entered from the Player's start against the server stand-in.
public class InGameTestsB : IClassFixture<InGameFixture>
{
	/// <summary>
	/// One fixture is shared by every test in the class, so world, colony and menu state carries
	/// from one test to the next.
	/// </summary>
	readonly InGameFixture game;

	public InGameTestsB(InGameFixture game)
	{
		this.game = game;
		// xUnit builds a new instance for each test, so Enter runs before every test, including
		// after the escape-menu test has returned to the main menu.
		game.Enter();
	}

	// A message from the server, handed to the client as its network queue does.
	static void Receive(ClientMessageType type, Action<ByteBuilder> write)
	{
		using ByteBuilder b = ByteBuilder.Get();
		b.Write((ushort)type);
		write(b);
		ClientWrapper.ProcessMessage(new Message(b.ToArray(), default));
	}

	/// <summary>
	/// Two frames by default give the key time to take effect; the F5 check passes 5 so the debug
	/// text can fill in.
	/// </summary>
	void Press(string key, int frames = 2)
	{
		game.Command("key press " + key);
		game.Frames(frames);
	}

	/// <summary>
	/// Say ends with the chat closed again; the first test checks IsTyping is false right after it.
	/// </summary>
	void Say(string line)
	{
		Press("T");
		Assert.True(ChatBox.IsTyping);
		game.Command("set ChatBox inputField " + line);
		game.Frames(2);
	}

	string Screen() => Host.Command("text");

	[Fact]
	public void ChatLinesGoToTheServerAndItsEchoShowsWhileCommandsStayLocal()
	{
		game.ClearSent();
		Say("hello colony");
		Assert.Equal("hello colony", Assert.Single(game.Sent(ServerMessageType.Chat)).ReadString());
		Assert.False(ChatBox.IsTyping);
		// Waits up to 10 for the server's echo, shown as a ChatBox line with a sender prefix
		// before the text.
		Assert.True(game.WaitUntil(() => System.Text.RegularExpressions.Regex.IsMatch(Screen(), "ChatBox/Lines/.+: .+: hello colony"), 10));

		Say("/reloadvariablesclient");
		// There is still a single Chat message, the earlier line, because ClearSent was not called
		// again: the slash command never reaches the server.
		Assert.Single(game.Sent(ServerMessageType.Chat));
	}

	[Fact]
	public void OthersInTheWorldAppearMoveAndLeave()
	{
		Vector3 near = PlayerBody.PositionFake + new Vector3(3, 0, 0);
		// NPCPosition payload order is NPC type, id, position in floating-origin (fake)
		// coordinates, then facing.
		Action<int, NPCType> npcAt = (id, type) => Receive(ClientMessageType.NPCPosition, b => { b.Write((ushort)type); b.Write(id); b.Write(near); b.Write(Vector3.forward); });
		npcAt(901, NPCType.Laborer);
		npcAt(902, NPCType.Zombie);
		// The first position for an id creates its body, so 901 can be looked up at once.
		Assert.True(((NPCIdentifier)901).TryGetTransform(out Transform body));
		Receive(ClientMessageType.NPCIndicator, b => { b.Write((byte)NPCIndicatorType.NoFuel); b.Write(901); b.Write(5f); });
		Assert.Same(body, body.GetComponentInChildren<NPCIndicator>().transform.parent);

		Receive(ClientMessageType.NPCRagdoll, b => b.Write(901));
		Receive(ClientMessageType.NPCRemoval, b => b.Write(902));
		// A ragdoll and a removal both take the NPC out of the manager, but the ragdolled body's
		// first child stays active.
		Assert.False(NPCManager.Exists(901) || NPCManager.Exists(902));
		Assert.True(body.GetChild(0).gameObject.activeSelf);

		NetworkID other = new NetworkID(new Steamworks.CSteamID(77));
		// PlayerUpdate carries position, a float, then the other player's id. The name label is
		// checked only after a second update and two frames.
		Action moved = () => Receive(ClientMessageType.PlayerUpdate, b => { b.Write(near); b.Write(90f); other.GetBytes(b); });
		moved();
		Receive(ClientMessageType.SetNetworkedName, b => { other.GetBytes(b); b.Write("Visitor"); });
		moved();
		game.Frames(2);
		Assert.Contains("NetworkBodyName(Clone)/Name: Visitor", Screen());

		Func<int> arrows = () => EngineHost.LiveBehaviours().OfType<Projectile>().Count();
		int before = arrows();
		// Payload is weapon type, update kind, projectile id, position, direction. Position adds
		// one live Projectile; Destroy removes it after a frame.
		Action<WeaponUpdateType> arrow = update => Receive(ClientMessageType.ProjectileUpdate, b => { b.Write((byte)WeaponType.Arrow); b.Write((byte)update); b.Write(31); b.Write(near); b.Write(Vector3.up); });
		arrow(WeaponUpdateType.Position);
		Assert.Equal(before + 1, arrows());
		arrow(WeaponUpdateType.Destroy);
		game.Frames(1);
		Assert.Equal(before, arrows());
	}

	[Fact]
	public void ColonyFiguresFollowTheServer()
	{
		game.Command("call InGameMenu ActivatePopup Banner");
		game.Command("call PopupBanner RecruitColonist");
		// A single recruit should show one colonist, one laborer and a food usage of 1.0.
		string[] counts = { "colonistCountDynamic: 1", "laborerCountDynamic: 1", "foodUsageDynamic: 1.0" };
		Assert.True(game.WaitUntil(() => counts.All(Screen().Contains), 10));
		game.Command("call PopupBanner ClosePopup");

		// The stockpile update lists one item, four berries, which the food figure shows as 4.0.
		Receive(ClientMessageType.StockpileUpdate, b => { b.Write(1); new InventoryItem(ItemTypes.IndexLookup.GetIndex("berry"), 4).ToBytes(b); });
		Receive(ClientMessageType.DataBedCount, b => b.Write(2));
		Receive(ClientMessageType.DataLaborerCount, b => b.Write(-3));
		Receive(ClientMessageType.DataFoodUsage, b => { b.Write(1.5f); b.Write(2f); });
		string shown = Screen();
		Assert.Contains("bedCountDynamic: 2", shown);
		Assert.Contains("foodCountDynamic: <color=orange>4.0</color>", shown);
		Assert.Contains("laborerCountDynamic: <color=red>-3</color>", shown);
		Assert.Contains("foodUsageDynamic: 1.5 x <color=red>2</color>", shown);
	}

	[Fact]
	public void SoundsPlayWhereTheServerSaysAndTheSkyFollowsItsTime()
	{
		Vector3 at = new Vector3(5, 9, 5);
		Receive(ClientMessageType.PlayAudio, b => { b.Write(at); b.Write("placeBlock"); });
		// The pooled audio parent is private, so reflection reads it. The played source should sit
		// at the fake position of the real point sent.
		Transform pool = (Transform)typeof(AudioManager).GetField("pooledParent", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		Assert.Contains(pool.GetComponentsInChildren<AudioSource>(true), s => s.transform.position == FloatingOrigin.RealToFake(at));

		Receive(ClientMessageType.ReceiveBiomeData, b => { b.Write(true); b.Write((byte)1); b.Write("temperate"); b.Write(0.8f); });
		game.Frames(5);
		AudioSource ambient = GameObject.Find("Ambienttemperate3").GetComponent<AudioSource>();
		Assert.True(ambient.isPlaying && ambient.volume > 0f);

		// The server's clock starts at 8:00 and runs a game minute a second.
		Assert.True(game.WaitUntil(() => TOD_Sky.Instance.Cycle.Ticks > 0, 5));
		long start = TOD_Sky.Instance.Cycle.Ticks;
		// Seen right after the first ticks arrive, the hour lies between 8 and 9.
		Assert.InRange(TOD_Sky.Instance.Cycle.Hour, 8f, 9f);
		Assert.True(game.WaitUntil(() => TOD_Sky.Instance.Cycle.Ticks >= start + TimeSpan.TicksPerMinute, 5));

		// A jump of more than three hours is taken at once, not swept through (sent right after the
		// server's own time, so that this does not arrive in between).
		FieldInfo received = typeof(TimeCycle).GetField("TicksNow", BindingFlags.NonPublic | BindingFlags.Static);
		long last = (long)received.GetValue(null);
		Assert.True(game.WaitUntil(() => (long)received.GetValue(null) != last, 5));
		// Midnight of the current day plus one day and twelve hours is noon tomorrow. Starting at
		// 8:00 on day 0, that is 12:00 on day 1, a 28-hour jump.
		long noon = start - start % TimeSpan.TicksPerDay + TimeSpan.TicksPerDay + 12 * TimeSpan.TicksPerHour;
		Receive(ClientMessageType.ReceiveTimeData, b => b.Write(noon));
		game.Frames(1);
		// One frame later the hour is already 12 within 0.01, so the jump was not swept through.
		Assert.InRange(TOD_Sky.Instance.Cycle.Hour, 11.99f, 12.01f);
	}

	[Fact]
	public void EscapeMenuOpensClosesShowsSettingsAndReturnsToTheMainMenu()
	{
		Press("Escape");
		// The state is a flag set; the escape menu adds its flag to FirstPerson and unlocks the
		// cursor.
		Assert.Equal(FirstPerson.SceneStateIngame.FirstPerson | FirstPerson.SceneStateIngame.EscapeMenu, FirstPerson.ManagementObject.GetState());
		Assert.False(CursorWrapper.IsLocked);
		Press("Escape");
		Assert.Equal(FirstPerson.SceneStateIngame.FirstPerson, FirstPerson.ManagementObject.GetState());
		Assert.True(CursorWrapper.IsLocked && FirstPerson.ManagementObject.GetInventoryBar().gameObject.activeSelf);

		Press("Escape");
		game.Command("call EscapeMenu.ManagementObject OnButtonSettings");
		game.Frames(2);
		game.Command("set VideoFieldOfView setting 80");
		game.Command("call SettingsVideo InstanceApply");
		Assert.Equal(80f, Camera.main.fieldOfView);
		// The field of view is put back to 60 before leaving the settings.
		game.Command("set VideoFieldOfView setting 60");
		game.Command("call SettingsVideo InstanceApply");
		Press("Escape");
		Assert.DoesNotContain("Scenes/MainMenu/Settings", Host.Command("list"));
		Assert.Contains("Scenes/EscapeMenu", Host.Command("list"));

		// Returning to the main menu closes the connection and unloads the in-game scene.
		game.Command("call EscapeMenu.ManagementObject OnButtonReturnToMainMenu");
		game.Frames(2);
		Assert.Equal(MainMenu.SceneStateMainMenu.Base, MainMenu.ManagementObject.GetState());
		Assert.False(ClientWrapper.IsAlive);
		Assert.DoesNotContain("Scenes/Ingame/FirstPerson", Host.Command("list"));
	}

	[Fact]
	public void ScreenshotKeyWritesPngWithTheInterfaceOrTheConfiguredTypeWithout()
	{
		const string settings = "gamedata/settings/client.json";
		string original = File.ReadAllText(settings);
		// The folder is cleared so Assert.Single sees only the file this test writes.
		if (Directory.Exists("gamedata/screenshots"))
			Directory.Delete("gamedata/screenshots", true);
		try
		{
			Press("F11");
			byte[] png = File.ReadAllBytes(Assert.Single(Directory.GetFiles("gamedata/screenshots", "screen_*.png")));
			// The file must begin with the first four bytes of the PNG signature.
			Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));

			// String.Replace changes nothing when the exact text is absent, so these edits depend
			// on the file's current formatting.
			File.WriteAllText(settings, original.Replace("\"CaptureInterface\": true", "\"CaptureInterface\": false")
				.Replace("\"NoInterfaceFileType\": \"png\"", "\"NoInterfaceFileType\": \"jpg\"")
				.Replace("\"NoInterfaceResolutionX\": 1920", "\"NoInterfaceResolutionX\": 320"));
			// The client rereads its variables file, so the next F11 uses the edited capture
			// settings.
			Say("/reloadvariablesclient");
			Press("F11");
			Texture2D jpg = new Texture2D(1, 1);
			Assert.True(jpg.LoadImage(File.ReadAllBytes(Assert.Single(Directory.GetFiles("gamedata/screenshots", "screen_*.jpg")))));
			// The width follows the edited NoInterfaceResolutionX.
			Assert.Equal((320, 1080), (jpg.width, jpg.height));
		}
		finally
		{
			File.WriteAllText(settings, original);
			// The finally block restores the file and reloads the variables directly, even if an
			// assertion failed.
			General.Settings.VariablesHelper.ReloadVariables();
		}
	}

	[Fact]
	public void InterfaceKeysToggleTheirPartsAndChangeTheView()
	{
		GameObject menu = InGameMenu.Instance.gameObject;
		Press("F4");
		Assert.False(menu.activeSelf);
		Press("F4");
		Assert.True(menu.activeSelf);

		Press("F5", 5);
		Assert.Matches("InGameMenu/DebugStats/New Game Object: DayTime = [1-9]", Screen());
		Press("F5");
		Assert.DoesNotContain("DayTime", Screen());

		Press("F6");
		game.Command("set ShaderFeatures Height false");
		// Shader keeps its enabled global keywords in a private set; toggling Height adds or
		// removes PIP_HEIGHTMAP in it.
		HashSet<string> keywords = (HashSet<string>)typeof(Shader).GetField("globalKeywords", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		Assert.DoesNotContain("PIP_HEIGHTMAP", keywords);
		game.Command("set ShaderFeatures Height true");
		Assert.Contains("PIP_HEIGHTMAP", keywords);
		Press("F6");
		// After the second F6, ShaderFeatures may appear only on lines marked inactive.
		Assert.DoesNotContain("ShaderFeatures", Host.Command("list").Split('\n').Where(l => !l.Contains("(inactive)")));

		Camera.main.fieldOfView = 70f;
		Press("KeypadMinus");
		Assert.Equal(71f, Camera.main.fieldOfView);
		Press("KeypadPlus");
		Press("KeypadPlus");
		// Minus widens the view by one and each Plus narrows it by one: 70, 71, 70, 69. Multiply
		// then resets it to 60.
		Assert.Equal(69f, Camera.main.fieldOfView);
		Press("KeypadMultiply");
		Assert.Equal(60f, Camera.main.fieldOfView);

		Press("F1");
		Assert.True(InGameMenu.Instance.IsActivePopup("QuickStart"));
		Press("Escape");
		// Escape leaves the QuickStart popup open; only F1 closes it again.
		Assert.True(InGameMenu.Instance.IsActivePopup("QuickStart"));
		Press("F1");
		Assert.False(InGameMenu.Instance.IsMenu);

		Press("F10");
		Assert.NotEmpty(Directory.GetFiles("gamedata/heapdump", "dump_*.txt"));
	}

	// Issue 14: "/setflight true" in the chat is the server's command that allows flying; false
	// takes it away again.
	[Fact]
	public void SetflightInTheChatAllowsFlying()
	{
		Say("/setflight true");
		Assert.True(game.WaitUntil(() => PlayerController.AllowsFlight, 5));
		Say("/setflight false");
		Assert.True(game.WaitUntil(() => !PlayerController.AllowsFlight, 5));
		// Neither command appears as a chat line on screen.
		Assert.DoesNotContain(": /setflight", Screen());
	}
}
