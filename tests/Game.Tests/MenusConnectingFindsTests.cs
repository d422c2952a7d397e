using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using ColonySurvival.Client.Scenes.MainMenu.Base;
using General.Networking;
using Player;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;
using Welremex;
using Xunit;

namespace Game.Tests;

// Issue 24's finds on the server list and the local connection.
public class MenusConnectingFindsTests
{
	// A listed server's answer to the list's query, sent after a delay that becomes its ping.
	static Socket ListedServer(int port, int players, int delay)
	{
		Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
		socket.Bind(new IPEndPoint(IPAddress.Loopback, port));
		new Thread(() =>
		{
			byte[] reply = new byte[23];
			Encoding.ASCII.GetBytes("SQRA").CopyTo(reply, 0);
			BitConverter.GetBytes((ulong)port).CopyTo(reply, 4);
			BitConverter.GetBytes(players).CopyTo(reply, 12);
			BitConverter.GetBytes(16).CopyTo(reply, 16);
			BitConverter.GetBytes((ushort)1).CopyTo(reply, 20);
			reply[22] = (byte)'S';
			try
			{
				while (true)
				{
					EndPoint from = new IPEndPoint(IPAddress.Any, 0);
					socket.ReceiveFrom(new byte[64], ref from);
					Thread.Sleep(delay);
					socket.SendTo(reply, from);
				}
			}
			catch (Exception) { }
		}) { IsBackground = true }.Start();
		return socket;
	}

	// The players column, top row first.
	static string[] Players()
	{
		List<ServerMenuItem> rows = EngineHost.LiveBehaviours().OfType<ServerMenuItem>().Where(r => EngineHost.IsRunning(r)).ToList();
		if (rows.Count == 0)
			return new string[0];
		Transform container = rows[0].transform.parent;
		return Enumerable.Range(0, container.childCount).Select(i => container.GetChild(i).GetComponent<ServerMenuItem>()).Where(r => rows.Contains(r)).Select(r => r.GetComponentsInChildren<Text>()[1].text).ToArray();
	}

	[Fact]
	public void TheServerListSortsPlayersAndPingsAsNumbers()
	{
		using Socket many = ListedServer(27151, 10, 40), few = ListedServer(27152, 9, 150);
		Environment.SetEnvironmentVariable(SteamStandIn.ServersSetting, "127.0.0.1:27151,127.0.0.1:27152");
		try
		{
			PlayerStartTests.Start();
			Host.Command("call MainMenu.Base.ManagementObject LoadMenuSub " + (int)SceneStateMainMenu.Multiplayer);
			Stopwatch watch = Stopwatch.StartNew();
			while (Players().Length < 2 && watch.Elapsed.TotalSeconds < 10)
				Host.Frame();
			Host.Command("call ServerMenuJoinInternet SortPlayer");
			Assert.Equal(new[] { "9/16", "10/16" }, Players());
			// Pings of two and three digits (about 40 and 150 ms): the ten-player server answered first.
			Host.Command("call ServerMenuJoinInternet SortPing");
			Assert.Equal(new[] { "10/16", "9/16" }, Players());
		}
		finally
		{
			Environment.SetEnvironmentVariable(SteamStandIn.ServersSetting, null);
			ManagementObject.TryClearMainMenuSub();
			Host.Command("frames 2");
		}
	}

	[Fact]
	public void ClosingALocalConnectionTheHostEndedIsNoLostConnection()
	{
		PlayerStartTests.Start();
		TcpListener server = new TcpListener(IPAddress.Loopback, 42060);
		server.Start();
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		try
		{
			Assert.True(ClientWrapper.InitializeAsLocal());
			// The host closes after telling the client so; the client has not written to it since.
			Socket peer = server.AcceptSocket();
			peer.LingerState = new LingerOption(true, 0);
			peer.Close();
			Thread.Sleep(100);
			// Back to the main menu, whose quit message finds the connection closed.
			Console.SetOut(TextWriter.Synchronized(log));
			using (ByteBuilder b = ByteBuilder.Get())
			{
				b.Write((ushort)ClientMessageType.OnDisconnect);
				ClientWrapper.ProcessMessage(new Message(b.ToArray(), default));
			}
			Host.Command("frames 2");
			Assert.Equal(SceneStateMainMenu.Base, ManagementObject.GetState());
		}
		finally
		{
			Console.SetOut(console);
			server.Stop();
		}
		Assert.DoesNotContain("lost connection", log.ToString());
	}
}
