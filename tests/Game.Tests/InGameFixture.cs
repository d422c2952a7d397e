using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;
using ColonySurvival.Client.Scenes;
using ColonySurvival.Client.Scenes.MainMenu.Base;
using ColonySurvival.Client.UI.Ingame;
using General.Networking;
using Welremex;
using Player;
using Xunit;

namespace Game.Tests;

// A world entered as a person does: the Player (in-process, started once per run) goes from the
// main menu to singleplayer and a new world, against the server stand-in process that
// GameManager.StartServer runs. Dispose goes back to the main menu, which stops the server.
public sealed class InGameFixture : IDisposable
{
	public InGameFixture()
	{
		Enter();
	}

	public bool InWorld => SceneManagerWrapper.GetStateGeneral() == SceneManagerWrapper.SceneStateGeneral.Ingame && ClientWrapper.IsAlive
		&& PlayerBody.IsLoaded && InGameMenu.Instance != null;

	// Enters a new world (or the one named) unless one is entered, and leaves it in plain first
	// person (no popup).
	public void Enter(string world = null)
	{
		if (!InWorld)
		{
			PlayerStartTests.Start();
			File.Copy(Path.Combine(TestSetup.RepoRoot, "colonyserver.x86_64"), "colonyserver.x86_64", true);
			File.SetUnixFileMode("colonyserver.x86_64", UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
			Environment.SetEnvironmentVariable("COLONYSERVER_DLL", ServerTests.ServerDll());
			for (int i = 0; i < 3 && ManagementObject.GetState() != SceneStateMainMenu.Base; i++)
			{
				Command("key press Escape");
				Frames(2);
			}
			Command("call MainMenu.Base.ManagementObject LoadMenuSub " + (int)SceneStateMainMenu.Singleplayer);
			Frames(2);
			Command("call SingleplayerMenu SetColonyName " + (world ?? "World" + Guid.NewGuid().ToString("N").Substring(0, 8)));
			Command("call SingleplayerMenu MakeWorld");
			Assert.True(WaitUntil(() => InWorld, 60), "the world was not entered");
			Frames(2);
		}
		// The quick-start guide shown on entering closes only with its own key; other popups (left
		// open by a failed test) with Escape.
		for (int i = 0; i < 3 && InGameMenu.Instance.IsMenu; i++)
		{
			Command(InGameMenu.Instance.IsActivePopup("QuickStart") ? "key press F1" : "key press Escape");
			Frames(2);
		}
		Assert.False(InGameMenu.Instance.IsMenu);
		if (!(ClientWrapper.GetManager() is Tap))
		{
			FieldInfo manager = typeof(ClientWrapper).GetField("manager", BindingFlags.NonPublic | BindingFlags.Instance);
			object wrapper = typeof(ClientWrapper).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			manager.SetValue(wrapper, new Tap(ClientWrapper.GetManager()));
		}
	}

	// A message as the server sends it, handled as ClientWrapper handles what arrives.
	public void Receive(ClientMessageType type, Action<ByteBuilder> write)
	{
		using (ByteBuilder b = ByteBuilder.Get())
		{
			b.Write((ushort)type);
			write(b);
			ClientWrapper.ProcessMessage(new Message(b.ToArray(), NetworkID.LocalHost));
		}
	}

	// What the client sent the server since it entered the world (or since ClearSent): the
	// packets of that message type, each read past its type.
	public List<ByteReader> Sent(ServerMessageType type)
	{
		List<ByteReader> found = new List<ByteReader>();
		if (ClientWrapper.GetManager() is Tap tap)
		{
			lock (tap.Sent)
			{
				foreach (byte[] packet in tap.Sent)
				{
					ByteReader reader = ByteReader.Get(packet, 0);
					if (reader.ReadU16() == (ushort)type)
						found.Add(reader);
				}
			}
		}
		return found;
	}

	public void ClearSent()
	{
		if (ClientWrapper.GetManager() is Tap tap)
			lock (tap.Sent)
				tap.Sent.Clear();
	}

	// The connection to the server, passing everything on and keeping a copy of what is sent.
	sealed class Tap : NetworkAbstracter
	{
		readonly NetworkAbstracter inner;
		public readonly List<byte[]> Sent = new List<byte[]>();

		public Tap(NetworkAbstracter inner)
		{
			this.inner = inner;
		}

		public override int MessagesInCount => inner.MessagesInCount;
		public override Message GetMessage() => inner.GetMessage();
		public override void Close() => inner.Close();

		public override void Send(byte[] data, NetworkMessageReliability reliability)
		{
			lock (Sent)
				Sent.Add(data);
			inner.Send(data, reliability);
		}
	}

	// Runs n frames at about 60 a second, as the Player's program does.
	public void Frames(int n)
	{
		for (int i = 0; i < n; i++)
		{
			Host.Frame();
			Thread.Sleep(16);
		}
	}

	// A typed command; one that the Player refuses fails the test.
	public string Command(string line)
	{
		string output = Host.Command(line);
		Assert.False(output.StartsWith("Error"), line + " -> " + output);
		return output;
	}

	// Leaves the world and loads it again, as the load list does (the same call with its name),
	// once its server has saved and stopped.
	public void Reload()
	{
		string world = WorldGenerationSettings.GetWorldName();
		Func<int> stops = () => Regex.Matches(File.ReadAllText("gamedata/savegames/" + world + "/server.log"), "server stopped").Count;
		int stopped = stops();
		Dispose();
		Assert.True(WaitUntil(() => stops() > stopped, 10));
		Enter(world);
	}

	public bool WaitUntil(Func<bool> condition, double seconds)
	{
		Stopwatch watch = Stopwatch.StartNew();
		while (!condition())
		{
			if (watch.Elapsed.TotalSeconds > seconds)
				return false;
			Frames(1);
		}
		return true;
	}

	// The first air layer of the flat world at (20, 20), once its chunk has arrived.
	public int Ground()
	{
		Assert.True(WaitUntil(() => Data.World.TryGetTypeAt(new Vector3Int(20, 0, 20), out ushort _), 20), "no ground");
		int g = 0;
		while (Data.World.TryGetTypeAt(new Vector3Int(20, g, 20), out ushort type) && type != 0)
			g++;
		return g;
	}

	public void Dispose()
	{
		if (SceneManagerWrapper.GetStateGeneral() == SceneManagerWrapper.SceneStateGeneral.Ingame)
			GameManager.ReloadToMainMenu();
		WaitUntil(() => ManagementObject.GetState() == SceneStateMainMenu.Base, 10);
		// As a person's next frames would: the left world's objects are destroyed at the end of a
		// frame, and the main menu's scripts start (showing the version) in the next.
		Frames(2);
	}
}
