/*
 * Starts server processes as listed hosts, signs a user in through environment settings read by
 * SteamManager.Initialize, and drives the shared in-process Player through the multiplayer menus.
 * The tests cover listing and sorting servers, joining, stats and rich presence, refusal by a full
 * server, and a connect timeout. Hosts owns the server processes and the servers setting for the
 * length of a using block. Frames advances the engine while it polls, whereas Wait only sleeps.
 * Two tests start a separate Player process through RunPlayer, feed it console commands and match
 * its output.
 */
using System.Diagnostics;
using System.Text;
using ColonySurvival.Client.Scenes;
using ColonySurvival.Client.Scenes.MainMenu.Base;
using General.Settings;
using Player;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests;

// Issue 8's jobs. Game servers are the server stand-in run as hosts on the Steam side; the user is
// signed in by the Steam stand-in's setting, as the loading screen does. The in-process Player is
// shared with the other classes, so each test signs out and ends on the main menu; starting with
// -serverID= or without Steam takes a Player process of its own.
public class SteamTests
{
	/// <summary>
	/// The user setting takes an "id:name" pair.
	/// </summary>
	const string User = "76561190000000141:Tester";
	/// <summary>
	/// The offset equals the query port Alpha is given in every test, 27141, and this sum is the id
	/// the rich presence and -serverID= must carry.
	/// </summary>
	const ulong AlphaID = SteamStandIn.GameServerIDBase + 27141;

	/// <summary>
	/// Holds the server processes for a using block. The constructor returns only once every server
	/// has logged its id, and Dispose kills whatever is still running.
	/// </summary>
	sealed class Hosts : IDisposable
	{
		readonly List<Process> servers = new List<Process>();

		public Hosts(params (string Name, int Port, int MaxPlayers)[] hosts)
		{
			foreach (var host in hosts)
			{
				// The old save is removed so that a server.log left from an earlier run cannot
				// satisfy the "has id" wait before the new server is ready.
				if (Directory.Exists("gamedata/savegames/" + host.Name))
					Directory.Delete("gamedata/savegames/" + host.Name, true);
				servers.Add(Process.Start("dotnet", new[] { ServerTests.ServerDll(), "-name=" + host.Name, "-queryport=" + host.Port, "-maxplayers=" + host.MaxPlayers, "-seed=5" }));
			}
			foreach (var host in hosts)
				Wait(() => File.Exists("gamedata/savegames/" + host.Name + "/server.log") && File.ReadAllText("gamedata/savegames/" + host.Name + "/server.log").Contains("has id"));
			Environment.SetEnvironmentVariable(SteamStandIn.ServersSetting, string.Join(",", hosts.Select(h => "127.0.0.1:" + h.Port)));
		}

		public void Kill(int index)
		{
			servers[index].Kill();
			// Waiting for exit makes sure the port no longer answers when the caller goes on.
			servers[index].WaitForExit();
		}

		public void Dispose()
		{
			// The setting is cleared before the processes go, so later list queries find no
			// servers.
			Environment.SetEnvironmentVariable(SteamStandIn.ServersSetting, null);
			foreach (Process server in servers)
			{
				// A server already stopped by Kill is not killed again, but every process is still
				// waited on and disposed.
				if (!server.HasExited)
					server.Kill();
				server.WaitForExit();
				server.Dispose();
			}
		}
	}

	/// <summary>
	/// Polls every 20 ms. The timeout is checked before each sleep, and its message comes from
	/// shown, which defaults to the current UI dump.
	/// </summary>
	static void Wait(Func<bool> done, double seconds = 20, Func<string> shown = null)
	{
		Stopwatch watch = Stopwatch.StartNew();
		while (!done())
		{
			Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out: " + (shown ?? (() => Host.Command("text")))());
			Thread.Sleep(20);
		}
	}

	// Runs frames until done.
	static void Frames(Func<bool> done, double seconds = 20)
	{
		// Each poll renders one frame first, so the UI keeps progressing while the condition is
		// awaited.
		Wait(() => { Host.Frame(); return done(); }, seconds);
	}

	static string Run(string line)
	{
		string output = Host.Command(line);
		Assert.False(output.StartsWith("Error"), line + " -> " + output);
		return output;
	}

	static List<ServerMenuItem> Rows()
	{
		// Only rows whose behaviour is running count; rows from a replaced list drop out here.
		List<ServerMenuItem> rows = EngineHost.LiveBehaviours().OfType<ServerMenuItem>().Where(r => EngineHost.IsRunning(r)).ToList();
		if (rows.Count == 0)
			return rows;
		Transform container = rows[0].transform.parent;
		// Rows are reordered by sibling index under the first row's parent, so the list matches
		// screen order. Any row under a different parent is dropped.
		return Enumerable.Range(0, container.childCount).Select(i => container.GetChild(i).GetComponent<ServerMenuItem>()).Where(r => rows.Contains(r)).ToList();
	}

	static string[] Column(int column)
	{
		// By the asserts below, Text child 0 is the name, 1 the players as "current/max", and 2
		// the ping.
		return Rows().Select(r => r.GetComponentsInChildren<Text>()[column].text).ToArray();
	}

	// Signs in as the loading screen does; SignOutToMainMenu signs out again.
	static void SignIn()
	{
		Environment.SetEnvironmentVariable(SteamStandIn.UserSetting, User);
		SteamManager.Initialize();
		// Initialize reads the user setting set just above, and the sign-in must take effect.
		Assert.True(SteamManager.IsSteam);
	}

	static void SignOutToMainMenu()
	{
		// A test that ended in a game leaves the main menu unloaded, so it is reloaded first.
		if (ManagementObject.GetState() == SceneStateMainMenu.Unloaded)
			GameManager.ReloadToMainMenu();
		Run("frames 2");
		if (ManagementObject.GetState() == SceneStateMainMenu.Multiplayer)
			ManagementObject.TryClearMainMenuSub();
		// Clearing the user and initializing again signs out, so the next test starts signed out.
		Environment.SetEnvironmentVariable(SteamStandIn.UserSetting, null);
		SteamManager.Initialize();
		Run("frames 2");
	}

	static void OpenMultiplayer(int rows)
	{
		PlayerStartTests.Start();
		Run("call MainMenu.Base.ManagementObject LoadMenuSub " + (int)SceneStateMainMenu.Multiplayer);
		// Frames run until the list shows exactly the expected number of rows; a wrong count times
		// out after 20 seconds.
		Frames(() => Rows().Count == rows);
	}

	static void JoinFirstRow()
	{
		// Row #1 counts in layout order, and the click selects it for JoinServer.
		Run("click ServerMenuItem#1");
		Run("call ServerMenuJoinInternet JoinServer");
	}

	[Fact]
	public void ServerListsShowTheServersSortAndRefresh()
	{
		// Beta is listed before Alpha, so the sorts below must reorder rows rather than keep the
		// published order.
		using (new Hosts(("Beta", 27142, 12), ("Alpha", 27141, 8)))
		{
			try
			{
				OpenMultiplayer(2);
				Assert.Contains("ServerList/ItemContainer/ItemPrototype(Clone)/Name: Beta", Run("text"));
				Assert.All(Column(2), ping => Assert.InRange(int.Parse(ping), 0, 1000));

				// Each sort toggles direction. The first alphabetical sort is ascending and the
				// second descending. SortPlayer then puts the maximum of 12 before 8.
				Run("call ServerMenuJoinInternet SortAlphabet");
				Assert.Equal(new[] { "Alpha", "Beta" }, Column(0));
				Assert.Equal(new[] { "0/8", "0/12" }, Column(1));
				Run("call ServerMenuJoinInternet SortAlphabet");
				Assert.Equal(new[] { "Beta", "Alpha" }, Column(0));
				Run("call ServerMenuJoinInternet SortPlayer");
				Assert.Equal(new[] { "0/12", "0/8" }, Column(1));
				Run("call ServerMenuJoinInternet SortPing");
				Assert.True(string.Compare(Column(2)[0], Column(2)[1]) <= 0);
				Run("call ServerMenuJoinInternet SortPing");
				Assert.True(string.Compare(Column(2)[0], Column(2)[1]) >= 0);

				// The LAN list asks again; so does a refresh. Each replaces the rows.
				List<ServerMenuItem> before = Rows();
				Run("call MultiplayerMenu SetSubMenuIndex 1");
				// Unity's overloaded equality makes destroyed rows compare equal to null, so this
				// waits until every old row is gone and two new ones are shown.
				Frames(() => Rows().Count == 2 && before.All(r => r == null));
				Assert.Contains("ServerList/Header: Join a local server", Run("text"));
				before = Rows();
				Run("call ServerMenuJoinInternet StartRefresh");
				Frames(() => Rows().Count == 2 && before.All(r => r == null));
				// After a refresh only the set of names is checked, not their order.
				Assert.Equal(new[] { "Alpha", "Beta" }, Column(0).OrderBy(n => n));
			}
			finally
			{
				SignOutToMainMenu();
			}
		}
	}

	[Fact]
	public void JoiningAListedServerReceivesTheWorld()
	{
		using (new Hosts(("Alpha", 27141, 8)))
		{
			try
			{
				SignIn();
				OpenMultiplayer(1);
				JoinFirstRow();
				// Data.World is set once the server's world has arrived, which marks the join as
				// complete.
				Frames(() => Data.World != null);
				Assert.IsType<NetworkSteam>(ClientWrapper.GetManager());
				Assert.Contains(SceneNames.FirstPersonMenu, EngineHost.LoadedScenes);
				Assert.Contains("HealthBar/percentageText: 100%", Run("text"));
			}
			finally
			{
				SignOutToMainMenu();
			}
		}
	}

	[Fact]
	public void StatsAndRichPresenceAreSetWhilePlayingAndClearedOnLeaving()
	{
		using (new Hosts(("Alpha", 27141, 8)))
		{
			try
			{
				SignIn();
				CSteamID me = SteamUser.GetSteamID();
				OpenMultiplayer(1);
				JoinFirstRow();
				int colonists = -1;
				// Frames run until the stat exists. Its value must then match the colonist count
				// on the HUD.
				Frames(() => SteamUserStats.GetStat("ColonistsAlive", out colonists));
				Assert.True(SteamUserStats.GetStat("JoinedMultiplayer", out int joined));
				Assert.Equal(1, joined);
				Assert.Contains("colonistCountDynamic: " + colonists, Run("text"));
				Assert.Equal("Playing on Alpha", SteamFriends.GetFriendRichPresence(me, "status"));
				// The connect value is the same -serverID= argument that
				// StartingWithAServerIDJoinsThatServer starts a Player with.
				Assert.Equal("-serverID=" + AlphaID, SteamFriends.GetFriendRichPresence(me, "connect"));

				// The quick start guide, open on a first game, closes only with F1.
				if (ColonySurvival.Client.UI.Ingame.InGameMenu.Instance.IsActivePopup("QuickStart"))
					Run("key press F1");
				Run("frames 2");
				Run("key press Escape");
				Run("frames 2");
				// Leaving for the main menu must clear both presence keys to empty strings.
				Run("call EscapeMenu.ManagementObject OnButtonReturnToMainMenu");
				Run("frames 2");
				Assert.Equal(SceneStateMainMenu.Base, ManagementObject.GetState());
				Assert.Equal("", SteamFriends.GetFriendRichPresence(me, "status"));
				Assert.Equal("", SteamFriends.GetFriendRichPresence(me, "connect"));
			}
			finally
			{
				SignOutToMainMenu();
			}
		}
	}

	[Fact]
	public void AFullServerRefusesAndTheGameReturnsToTheMainMenu()
	{
		// A maximum of zero players makes every join a refusal.
		using (new Hosts(("Full", 27143, 0)))
		{
			try
			{
				SignIn();
				OpenMultiplayer(1);
				JoinFirstRow();
				Frames(() => Host.Command("text").Contains("Connection refused, server is full."));
				Frames(() => ManagementObject.GetState() == SceneStateMainMenu.Base, 10);
				Assert.False(ClientWrapper.IsAlive);
			}
			finally
			{
				SignOutToMainMenu();
			}
		}
	}

	[Fact]
	public void AServerThatNeverAnswersTimesOut()
	{
		const string settings = "gamedata/settings/client.json";
		string saved = File.ReadAllText(settings);
		using (Hosts hosts = new Hosts(("Alpha", 27141, 8)))
		{
			try
			{
				// The timeout is shortened by a text replace. If client.json does not hold exactly
				// "30.0", nothing changes and the 5-second wait below fails. The finally block
				// restores and reloads the file.
				File.WriteAllText(settings, saved.Replace("\"SteamConnectingTimeoutSeconds\": 30.0", "\"SteamConnectingTimeoutSeconds\": 1.0"));
				VariablesHelper.ReloadVariables();
				SignIn();
				OpenMultiplayer(1);
				// Killed after the list has shown it, so the row stays joinable while nothing
				// answers.
				hosts.Kill(0);
				JoinFirstRow();
				Frames(() => Host.Command("text").Contains("Connecting timed out after 1 seconds."), 5);
				Frames(() => ManagementObject.GetState() == SceneStateMainMenu.Base, 10);
				Assert.False(ClientWrapper.IsAlive);
			}
			finally
			{
				File.WriteAllText(settings, saved);
				VariablesHelper.ReloadVariables();
				SignOutToMainMenu();
			}
		}
	}

	// A Player process of its own, started with these arguments and the given Steam user (none: Steam
	// is not running).
	static string RunPlayer(string user, string[] args, params (string Command, string Then)[] steps)
	{
		// The singleplayer path in the new Player runs the executable from the working folder, so
		// it is copied there.
		File.Copy(Path.Combine(TestSetup.RepoRoot, "colonyserver.x86_64"), "colonyserver.x86_64", true);
		ProcessStartInfo info = new ProcessStartInfo("dotnet", new[] { Path.Combine(AppContext.BaseDirectory, "Player.dll") }.Concat(args));
		info.RedirectStandardInput = true;
		info.RedirectStandardOutput = true;
		info.Environment[SteamStandIn.UserSetting] = user;
		info.Environment["COLONYSERVER_DLL"] = ServerTests.ServerDll();
		StringBuilder output = new StringBuilder();
		using (Process player = Process.Start(info))
		{
			// Output arrives on another thread, so every read and write of the builder takes its
			// lock.
			player.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
			player.BeginOutputReadLine();
			try
			{
				foreach (var step in steps)
				{
					// "text" is typed again until what is awaited shows.
					if (step.Command != null)
						player.StandardInput.WriteLine(step.Command);
					// The check runs against all output so far, so text printed before this step
					// also satisfies it.
					if (step.Then != null)
						Wait(() =>
						{
							lock (output)
								if (output.ToString().Contains(step.Then))
									return true;
							if (step.Command == "text")
							{
								// Typing "text" again every 200 ms prints a fresh dump until the
								// awaited line shows.
								Thread.Sleep(200);
								player.StandardInput.WriteLine("text");
							}
							return false;
						}, 20, () => { lock (output) return output.ToString(); });
				}
			}
			finally
			{
				// The process is asked to quit and given 20 seconds before it is killed together
				// with its child processes.
				player.StandardInput.WriteLine("quit");
				if (!player.WaitForExit(20000))
					player.Kill(true);
				player.WaitForExit();
			}
		}
		return output.ToString();
	}

	[Fact]
	public void StartingWithAServerIDJoinsThatServer()
	{
		using (new Hosts(("Alpha", 27141, 8)))
		{
			// A user id different from the in-process one makes the server log line identify this
			// process's client.
			string output = RunPlayer("76561190000000142:Starter", new[] { "-serverID=" + AlphaID },
				(null, "SceneManager: Loading connectingscreen"),
				(null, "Connection to server was authorized"),
				(null, "SceneManager: Loading first person menu"),
				("text", "HealthBar/percentageText: 100%"));
			Assert.Contains("Set Server to ID = " + AlphaID, output);
			Assert.Contains("Client 76561190000000142 connected", File.ReadAllText("gamedata/savegames/Alpha/server.log"));
		}
	}

	[Fact]
	public void WithoutSteamTheGameReachesTheMainMenuAndSingleplayer()
	{
		// With no user, Steam fails to initialize and the game still reaches the main menu and
		// creates a singleplayer world.
		string output = RunPlayer(null, new string[0],
			(null, "SceneManager: Loading main menu"),
			("call MainMenu.Base.ManagementObject LoadMenuSub " + (int)SceneStateMainMenu.Singleplayer, null),
			("call SingleplayerMenu SetColonyName NoSteam", null),
			("call SingleplayerMenu MakeWorld", "SceneManager: Loading first person menu"),
			("text", "HealthBar/percentageText: 100%"));
		Assert.Contains("Steam failed to initialize", output);
	}
}
