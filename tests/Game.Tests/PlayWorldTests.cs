/*
 * Drives whole games through the Player's typed commands: making a new world, loading saved ones,
 * joining a locally hosted server, returning to the main menu, and two players on one host. Run
 * checks each command's output, and Frames pumps engine frames until a condition holds, failing
 * with the screen text once its time runs out. OpenSub copies the server executable, points
 * COLONYSERVER_DLL at the server DLL and opens a main menu sub menu. InWorld is the usual wait
 * target, and ToMainMenu in each finally brings the shared Player back to the base menu. Given a
 * world, ToMainMenu also waits for that world's server.log to report the server stopped.
 */
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;
using ColonySurvival.Client.Scenes;
using ColonySurvival.Client.Scenes.MainMenu.Base;
using General.Networking;
using Player;
using Welremex;
using UnityEngine;
using Xunit;

namespace Game.Tests;

// Issue 10's jobs: playing a world against the server stand-in, from the shared in-process Player's
// main menu, with typed commands. Each test ends on the main menu with its server ended.
public class PlayWorldTests
{
	/// <summary>
	/// Every command returns text; output that starts with "Error" fails the test, with the command
	/// and the output in the message.
	/// </summary>
	static string Run(string line)
	{
		string output = Host.Command(line);
		Assert.False(output.StartsWith("Error"), line + " -> " + output);
		return output;
	}

	// Runs frames until done, failing with the screen's texts after the given time.
	static void Frames(Func<bool> done, double seconds = 20)
	{
		Stopwatch watch = Stopwatch.StartNew();
		while (!done())
		{
			// The deadline is checked before each frame, so a condition that already holds runs no
			// frame; the 5 ms sleep makes the wait span real time.
			Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out: " + Host.Command("text"));
			Host.Frame();
			Thread.Sleep(5);
		}
	}

	/// <summary>
	/// The log sits in the world's save folder; reading it throws if it is absent, so callers that
	/// may run before the server has written it check File.Exists first.
	/// </summary>
	static string Log(string world) => File.ReadAllText("gamedata/savegames/" + world + "/server.log");

	static void OpenSub(SceneStateMainMenu menu)
	{
		PlayerStartTests.Start();
		// The copy overwrites, so calling OpenSub again in one run does not fail.
		File.Copy(Path.Combine(TestSetup.RepoRoot, "colonyserver.x86_64"), "colonyserver.x86_64", true);
		Environment.SetEnvironmentVariable("COLONYSERVER_DLL", ServerTests.ServerDll());
		// Sub menus are opened only from the base menu, so a test left elsewhere fails here.
		Assert.Equal(SceneStateMainMenu.Base, ManagementObject.GetState());
		Run("call MainMenu.Base.ManagementObject LoadMenuSub " + (int)menu);
		Run("frames 2");
	}

	// In first person, the body in loaded ground and the world's chunks meshed.
	static bool InWorld()
	{
		// InWorld holds only when the body is loaded, the first person scene is loaded, and at
		// least one active cached renderer child has a mesh with vertices; the ?. gives null while
		// the renderer object is not there.
		Transform renderers = GameObject.Find("WorldRenderer Cached renderers")?.transform;
		return PlayerBody.IsLoaded && EngineHost.LoadedScenes.Contains(SceneNames.FirstPersonMenu) && renderers != null
			&& Enumerable.Range(0, renderers.childCount).Any(i => renderers.GetChild(i).gameObject.activeSelf
				&& renderers.GetChild(i).GetComponent<MeshFilter>().sharedMesh.vertices.Length > 0);
	}

	static void ToMainMenu(string world = null)
	{
		// Inside a world the menu state is Unloaded, so the game is reloaded to the main menu
		// before waiting for any loaded state.
		if (ManagementObject.GetState() == SceneStateMainMenu.Unloaded)
			GameManager.ReloadToMainMenu();
		Frames(() => ManagementObject.GetState() != SceneStateMainMenu.Unloaded);
		// A sub menu still open is cleared, so the next test starts from the base menu.
		if (ManagementObject.GetState() != SceneStateMainMenu.Base)
			ManagementObject.TryClearMainMenuSub();
		Run("frames 2");
		// The wait for "server stopped" happens only when the world's log exists, and for at most
		// 10 seconds.
		if (world != null && File.Exists("gamedata/savegames/" + world + "/server.log"))
			Frames(() => Log(world).Contains("server stopped"), 10);
	}

	[Fact]
	public void NewWorldStartsTheServerWithItsOptionsAndEntersTheWorld()
	{
		// A random six-hex-digit suffix gives each run a world name no saved world already has.
		string world = "New " + Guid.NewGuid().ToString("N").Substring(0, 6);
		OpenSub(SceneStateMainMenu.Singleplayer);
		try
		{
			Run("set SingleplayerMenu ColonyName " + world);
			Run("set SingleplayerMenu Monsters off");
			Run("set SingleplayerMenu MonstersDaytime on");
			Run("call SingleplayerMenu MakeWorld");
			List<string> steps = new List<string>();
			Frames(() =>
			{
				Match progress = Regex.Match(Host.Command("text"), "ConnectingScreen/Progress: (.*)");
				// A progress line is added only when it differs from the last one kept, so steps
				// lists the connecting stages in order without repeats.
				if (progress.Success && (steps.Count == 0 || steps[^1] != progress.Groups[1].Value))
					steps.Add(progress.Groups[1].Value);
				return InWorld();
			}, 30);
			Assert.Equal(new[] { "Start listening for singeplayer server...", "Starting up server...", "Connected, waiting for world data" }, steps);
			// The menu options show in the server's arguments: Monsters off gives
			// -monsterson=False and MonstersDaytime on gives -monstersday=True, while the seed may
			// be any number.
			Assert.Matches("with \\[-batchmode -nographics -world=" + world + " -seed=\\d+ -monsterson=False -initialSettings=normal -monstersday=True -monstersdouble=False\\]", Log(world));
			// stoneblock has a nonzero index only once the world's type table has been read.
			Assert.NotEqual(0, ItemTypes.IndexLookup.GetIndex("stoneblock"));
			Assert.Contains("HealthBar/percentageText: 100%", Run("text"));
		}
		finally
		{
			ToMainMenu(world);
		}
	}

	[Fact]
	public void LoadWorldListsSortsAndLoadsTheSavedWorlds()
	{
		// Two saved worlds, the later-named one saved earlier.
		(string Name, DateTime Saved)[] saves = { ("Saved B", new DateTime(2020, 1, 2, 3, 4, 0)), ("Saved C", new DateTime(2021, 5, 6, 7, 8, 0)) };
		foreach (var save in saves)
		{
			if (Directory.Exists("gamedata/savegames/" + save.Name))
				Directory.Delete("gamedata/savegames/" + save.Name, true);
			Directory.CreateDirectory("gamedata/savegames/" + save.Name);
			// Both saves hold the same settings with monstersdouble true, and the last write time
			// set next is what the list shows as the date.
			File.WriteAllText("gamedata/savegames/" + save.Name + "/settings.json", "{\"seed\": 3, \"monsterson\": true, \"monstersday\": false, \"monstersdouble\": true, \"initialSettings\": \"normal\", \"ticks\": 0}");
			File.SetLastWriteTime("gamedata/savegames/" + save.Name + "/settings.json", save.Saved);
		}
		OpenSub(SceneStateMainMenu.Singleplayer);
		try
		{
			Run("call SingleplayerMenu SetSubMenuIndex 1");
			Run("frames 1");
			// The rows as the player sees them (sibling order), and as `click LoadingMenuItem#n` counts them.
			List<LoadingMenuItem> Live() => EngineHost.LiveBehaviours().OfType<LoadingMenuItem>().Where(r => EngineHost.IsRunning(r)).ToList();
			string Cell(LoadingMenuItem row, int column) => row.GetComponentsInChildren<UnityEngine.UI.Text>()[column].text;
			string[] Rows(int column)
			{
				Transform container = Live()[0].transform.parent;
				return Enumerable.Range(0, container.childCount).Select(i => container.GetChild(i).GetComponent<LoadingMenuItem>())
					.Where(r => Live().Contains(r)).Select(r => Cell(r, column)).ToArray();
			}
			// The list has one row per folder in savegames, including folders left by other tests.
			Assert.Equal(Directory.GetDirectories("gamedata/savegames").Length, Rows(0).Length);
			string text = Run("text");
			// The Date column shows the settings file's last write time as year-month-day -
			// hour:minute.
			Assert.Contains("ItemPrototype(Clone)/Date: 2020-01-02 - 03:04", text);
			Assert.Contains("ItemPrototype(Clone)/Name: Saved C", text);

			// Each sort command toggles: the first SortAlphabet sorts names ascending and the
			// second descending, the first SortDate puts the newest first and the second the
			// oldest; the date strings sort in time order because of their form.
			Run("call LoadingMenu SortAlphabet");
			Assert.Equal(Rows(0).OrderBy(n => n, StringComparer.CurrentCulture), Rows(0));
			Run("call LoadingMenu SortAlphabet");
			Assert.Equal(Rows(0).OrderByDescending(n => n, StringComparer.CurrentCulture), Rows(0));
			Run("call LoadingMenu SortDate");
			Assert.Equal(Rows(1).OrderByDescending(d => d, StringComparer.CurrentCulture), Rows(1));
			Run("call LoadingMenu SortDate");
			Assert.Equal(Rows(1).OrderBy(d => d, StringComparer.CurrentCulture), Rows(1));

			// click counts rows from 1 in sibling order, so Saved B's position in Rows(0) plus one
			// selects it.
			Run("click LoadingMenuItem#" + (Array.IndexOf(Rows(0), "Saved B") + 1));
			Run("call LoadingMenu LoadWorld");
			Frames(InWorld, 30);
			Assert.Contains("Starting server for world [Saved B] with [-batchmode -nographics -world=Saved B ", Log("Saved B"));
			// The saved world's own settings hold, not the new-world defaults sent with it.
			Assert.Contains("\"monstersdouble\": true", File.ReadAllText("gamedata/savegames/Saved B/settings.json"));
		}
		finally
		{
			ToMainMenu("Saved B");
		}
	}

	[Fact]
	public void JoinLocalEntersAHostedWorldAndFailsBackToTheMainMenuWithoutOne()
	{
		// host stays null until the hosted server starts, and finally kills it only if it started
		// and is still running.
		Process host = null;
		OpenSub(SceneStateMainMenu.Multiplayer);
		try
		{
			// With no server on this machine, ConnectLocalServer shows the failure text and then
			// returns to the base menu with no client left alive.
			Run("call ServerMenuJoinInternet ConnectLocalServer");
			Frames(() => Host.Command("text").Contains("Failed to find steam/singleplayer server running on this computer."), 10);
			Frames(() => ManagementObject.GetState() == SceneStateMainMenu.Base, 10);
			Assert.False(ClientWrapper.IsAlive);

			if (Directory.Exists("gamedata/savegames/Hosted"))
				Directory.Delete("gamedata/savegames/Hosted", true);
			// Runs the server DLL as a separate process for a world named Hosted; the "has id"
			// line in its log is taken as the sign that it is ready.
			host = Process.Start("dotnet", new[] { ServerTests.ServerDll(), "-name=Hosted", "-seed=5" });
			Frames(() => File.Exists("gamedata/savegames/Hosted/server.log") && Log("Hosted").Contains("has id"));
			OpenSub(SceneStateMainMenu.Multiplayer);
			Run("call ServerMenuJoinInternet ConnectLocalServer");
			Frames(InWorld, 30);
			// Joining the local host goes through NetworkLocal.
			Assert.IsType<NetworkLocal>(ClientWrapper.GetManager());
			Assert.Contains("Client local connected", Log("Hosted"));

			// The server closing ends the game too.
			host.Kill();
			Frames(() => ManagementObject.GetState() == SceneStateMainMenu.Base, 10);
			Assert.False(ClientWrapper.IsAlive);
		}
		finally
		{
			if (host != null && !host.HasExited)
				host.Kill();
			host?.WaitForExit();
			ToMainMenu();
		}
	}

	[Fact]
	public void ReturningToTheMainMenuEndsTheGameAndTheServer()
	{
		string world = "Left " + Guid.NewGuid().ToString("N").Substring(0, 6);
		OpenSub(SceneStateMainMenu.Singleplayer);
		try
		{
			Run("set SingleplayerMenu ColonyName " + world);
			Run("call SingleplayerMenu MakeWorld");
			Frames(InWorld, 30);
			// The quick start guide, open on a first game, closes only with F1.
			if (ColonySurvival.Client.UI.Ingame.InGameMenu.Instance.IsActivePopup("QuickStart"))
				Run("key press F1");
			Run("frames 2");
			// Escape opens the escape menu, and its return button handler takes the game back to
			// the main menu.
			Run("key press Escape");
			Run("frames 2");
			Run("call EscapeMenu.ManagementObject OnButtonReturnToMainMenu");
			Run("frames 2");
			Assert.Equal(SceneStateMainMenu.Base, ManagementObject.GetState());
			// Leaving the world clears Data.World, ends the client and unloads the first person
			// scene, and the server then logs that it stopped.
			Assert.Null(Data.World);
			Assert.False(ClientWrapper.IsAlive);
			Assert.DoesNotContain(SceneNames.FirstPersonMenu, EngineHost.LoadedScenes);
			Frames(() => Log(world).Contains("server stopped"), 10);

			// The main menu works again, and the world left is in the load list.
			Run("call MainMenu.Base.ManagementObject LoadMenuSub " + (int)SceneStateMainMenu.Singleplayer);
			Run("frames 2");
			Run("call SingleplayerMenu SetSubMenuIndex 1");
			Run("frames 1");
			Assert.Contains("ItemPrototype(Clone)/Name: " + world, Run("text"));
		}
		finally
		{
			ToMainMenu(world);
		}
	}

	// Issue 15: two players on a host started as the README says: the Player, joined as a local
	// host client, and another client on the host's port speaking the client's packets. Each sees
	// the other move and its name, the other's arrow and the sounds of its shot and block; the
	// host's biome ambience plays; a host ended by a signal sends OnDisconnect.
	[Fact]
	public void PlayersOnAHostSeeAndHearEachOtherUntilTheHostIsStopped()
	{
		// Deleting Shared makes the host create a new world with seed 5 on each run.
		if (Directory.Exists("gamedata/savegames/Shared"))
			Directory.Delete("gamedata/savegames/Shared", true);
		Process host = Process.Start("dotnet", new[] { ServerTests.ServerDll(), "-name=Shared", "-seed=5" });
		Welremex.Networking.TcpClient other = null;
		try
		{
			Frames(() => File.Exists("gamedata/savegames/Shared/server.log") && Log("Shared").Contains("has id"));
			OpenSub(SceneStateMainMenu.Multiplayer);
			Run("call ServerMenuJoinInternet ConnectLocalServer");
			Frames(InWorld, 30);
			// The second client connects on loopback to port 42060, the host's port.
			other = new Welremex.Networking.TcpClient(System.Net.IPAddress.Loopback, 42060, null);
			List<byte[]> received = new List<byte[]>();
			// got moves every waiting packet into received, then checks whether any packet begins
			// with the given message type as its first ushort.
			Func<ClientMessageType, bool> got = type =>
			{
				while (other.PacketWaiting && other.TryReadPacket(out byte[] packet))
					received.Add(packet);
				return received.Any(p => BitConverter.ToUInt16(p, 0) == (ushort)type);
			};
			// Send builds a packet as the message type ushort followed by whatever write appends,
			// the same layout got reads.
			void Send(ServerMessageType type, Action<ByteBuilder> write)
			{
				using (ByteBuilder b = ByteBuilder.Get())
				{
					b.Write((ushort)type);
					write(b);
					other.TrySendPacket(b.ToArray());
				}
			}
			// The visitor names itself and asks for the world as a client does.
			Send(ServerMessageType.SetName, b => b.Write("Visitor"));
			Send(ServerMessageType.RequestWorld, b => { });

			// near is 3 units along x and 1 unit down from the Player's real position.
			Vector3 near = PlayerBody.PositionReal.ToVector3 + new Vector3(3, -1, 0);
			Frames(() =>
			{
				// The position is sent again on every frame until the Player shows the visitor's
				// name tag and the visitor has received a PlayerUpdate.
				Send(ServerMessageType.UpdatePlayerPosition, b => { b.Write(near); b.Write(90f); });
				return Host.Command("text").Contains("NetworkBodyName(Clone)/Name: Visitor") && got(ClientMessageType.PlayerUpdate);
			}, 10);

			Send(ServerMessageType.NewProjectile, b => { b.Write(near); b.Write(Vector3.forward); });
			Vector3Int block = new Vector3Int(near) + new Vector3Int(0, 0, 2);
			Send(ServerMessageType.ChangeBlock, b => { b.Write(block); b.Write(ItemTypes.IndexLookup.GetIndex("log")); });
			// pooledParent is AudioManager's private parent of pooled sources; heard looks for any
			// source, inactive ones included, at the given point converted from real to
			// floating-origin coordinates.
			Transform pool = (Transform)typeof(AudioManager).GetField("pooledParent", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			Func<Vector3, bool> heard = at => pool.GetComponentsInChildren<AudioSource>(true).Any(s => s.transform.position == FloatingOrigin.RealToFake(new Vector3Double(at)));
			// Waits up to 5 seconds for a projectile and for sounds at both the shot's start and
			// the placed block.
			Frames(() => EngineHost.LiveBehaviours().OfType<Projectile>().Any() && heard(near) && heard(block.Vector), 5);

			Data.World.TryGetTypeAt(new Vector3Int(near) + new Vector3Int(0, -1, 0), out ushort ground);
			// The ambient source's name is "Ambient", then the ground type's name with the leading
			// "grass" cut off, then "3".
			AudioSource ambient = GameObject.Find("Ambient" + ItemTypes.IndexLookup.GetName(ground).Substring("grass".Length) + "3").GetComponent<AudioSource>();
			Frames(() => ambient.isPlaying && ambient.volume > 0f, 5);

			// The kill command sends SIGTERM, so the host ends by a signal rather than the forced
			// Process.Kill and can send OnDisconnect first.
			Process.Start("kill", "-TERM " + host.Id).WaitForExit();
			Frames(() => got(ClientMessageType.OnDisconnect) && ManagementObject.GetState() == SceneStateMainMenu.Base, 10);
		}
		finally
		{
			other?.Dispose();
			if (!host.HasExited)
				host.Kill();
			host.WaitForExit();
			ToMainMenu();
		}
	}
}
