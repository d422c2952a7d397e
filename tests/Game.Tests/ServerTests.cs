/*
 * Starts the server executable the way the client does for singleplayer and talks to it through
 * NetworkSinglePlayer. The test waits for the connection, requests the world, reads the type table
 * and world data, then requests a box of chunks and checks the decoded blocks. Finally it closes
 * the connection and waits for the server log to report stopping. Next pumps main-thread work and
 * discards messages until the wanted type arrives.
 */
using System.Diagnostics;
using General.Compression;
using General.Networking;
using Welremex;
using Welremex.JSON;
using Welremex.Threading;
using Xunit;

namespace Game.Tests;

// The server stand-in started as the client does for singleplayer: NetworkSinglePlayer listens,
// GameManager.StartServer runs colonyserver.x86_64 from the working folder, the server connects in.
public class ServerTests
{
	internal static string ServerDll()
	{
		// The trailing slash is trimmed so that GetFileName returns the last folder name rather
		// than an empty string.
		string baseDir = AppContext.BaseDirectory.TrimEnd('/');
		// The first choice is the Server build beside this one under the same last folder name.
		// For example, a base folder ending in "/Debug" gives
		// "../../Server/Debug/colonyserver.dll".
		string artifacts = Path.Combine(baseDir, "..", "..", "Server", Path.GetFileName(baseDir), "colonyserver.dll");
		if (File.Exists(artifacts))
			return artifacts;
		// The fallback takes the parent folder's name as the configuration. For example,
		// ".../bin/Debug/net10.0" yields "Debug".
		string configuration = Path.GetFileName(Path.GetDirectoryName(baseDir));
		return Path.Combine(TestSetup.RepoRoot, "stubs", "Server", "bin", configuration, "net10.0", "colonyserver.dll");
	}

	static ByteReader Next(NetworkAbstracter network, ClientMessageType wanted)
	{
		Stopwatch watch = Stopwatch.StartNew();
		while (watch.Elapsed.TotalSeconds < 20)
		{
			// Queued main-thread work runs on each pass. Without it, the incoming messages polled
			// below may not advance.
			ThreadManager.ExecuteMainThread();
			if (network.MessagesInCount > 0)
			{
				ByteReader reader = ByteReader.Get(network.GetMessage().Packet, 0);
				// A matching reader is returned positioned just after its type, so callers read
				// only the payload. Other types are disposed and skipped.
				if ((ClientMessageType)reader.ReadU16() == wanted)
					return reader;
				reader.Dispose();
			}
			else
				Thread.Sleep(5);
		}
		// After 20 seconds without the wanted type, the test fails with the missing type's name.
		throw new TimeoutException("no " + wanted);
	}

	[Fact]
	public void SingleplayerServerSendsTypesWorldAndChunks()
	{
		// StartServer runs the executable from the working folder, so it is copied there and given
		// the owner's execute bit.
		File.Copy(Path.Combine(TestSetup.RepoRoot, "colonyserver.x86_64"), "colonyserver.x86_64", true);
		File.SetUnixFileMode("colonyserver.x86_64", UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
		// The located dll path reaches the started process through its environment.
		Environment.SetEnvironmentVariable("COLONYSERVER_DLL", ServerDll());

		bool connected = false;
		// The callback flips connected, which the loop below polls for up to 20 seconds.
		NetworkSinglePlayer network = new NetworkSinglePlayer(() => connected = true);
		GameManager.StartServer("-batchmode -nographics -world=Test World -seed=7 -monsterson=True -initialSettings=normal -monstersday=False -monstersdouble=False");
		Stopwatch watch = Stopwatch.StartNew();
		while (!connected && watch.Elapsed.TotalSeconds < 20)
		{
			ThreadManager.ExecuteMainThread();
			Thread.Sleep(5);
		}
		Assert.True(connected);

		using (ByteBuilder b = ByteBuilder.Get())
		{
			b.Write((ushort)ServerMessageType.RequestWorld);
			network.Send(b.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
		}
		JSONNode table;
		// The type table maps block names to ids; "stoneblock" is looked up in it below.
		using (ByteReader types = Next(network, ClientMessageType.ReceiveTypeData))
			table = JSON.DeserializeFromReader(types.ReadStringAsReader());
		using (ByteReader worldData = Next(network, ClientMessageType.ReceiveWorldData))
		{
			// The world data starts with a position whose y must be above zero, followed by a
			// float that must equal 100.
			Assert.True(worldData.ReadVector3Single().y > 0);
			Assert.Equal(100f, worldData.ReadF32());
		}

		using (ByteBuilder b = ByteBuilder.Get())
		{
			b.Write((ushort)ServerMessageType.RequestChunkBox);
			b.Write(new Vector3Int(0, 0, 0));
			// With 4096 blocks per chunk (16³), a box from the origin to (32,32,16) spans 2 by 2
			// by 1 chunks. That makes four messages, two of them at y 0.
			b.Write(new Vector3Int(32, 32, 16));
			network.Send(b.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
		}
		ushort[] blocks = new ushort[4096];
		int ground = 0;
		for (int i = 0; i < 4; i++)
		{
			using (ByteReader chunk = Next(network, ClientMessageType.ReceiveChunk))
			{
				Vector3Int position = chunk.ReadVector3Int();
				// The same 4096-entry array is refilled by reference for each chunk.
				SimpleCompression.DecompressChunkData(chunk, ref blocks);
				// Ground chunks must start with stone, and the chunks above must end with air (id
				// 0).
				if (position.y == 0)
				{
					Assert.Equal(table.GetAs<ushort>("stoneblock"), blocks[0]);
					ground++;
				}
				else
					Assert.Equal(0, blocks[4095]);
			}
		}
		Assert.Equal(2, ground);

		// Closing the connection should stop the server. Its log is polled for up to 10 seconds,
		// and the save folder must hold settings.json afterwards.
		network.Close();
		string log = "gamedata/savegames/Test World/server.log";
		watch.Restart();
		while (!File.ReadAllText(log).Contains("server stopped") && watch.Elapsed.TotalSeconds < 10)
			Thread.Sleep(50);
		Assert.Contains("server stopped", File.ReadAllText(log));
		Assert.True(File.Exists("gamedata/savegames/Test World/settings.json"));
	}
}
