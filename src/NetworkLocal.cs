/*
 * Connects over loopback TCP to port 42060, the same port NetworkSinglePlayer listens on, and runs
 * a background thread that polls for packets and queues them for ClientWrapper.Update. keepAlive
 * gates everything: it stays false unless the connection succeeds, and it is cleared on Close so
 * the disconnect callback does not send the game back to the main menu.
 */
using System;
using System.Net;
using System.Threading;
using General.Networking;
using General.Networking.Statistics;
using Welremex;
using Welremex.Networking;

public class NetworkLocal : NetworkAbstracter
{
	private readonly TcpClient client;

	private Thread receivingThread;

	private Boolean keepAlive = true;

	private const Int32 GamePort = 42060;

	public NetworkLocal()
	{
		// Cleared before connecting so a failed or throwing connect leaves IsConnected false.
		// Because keepAlive is checked first there, IsConnected never touches a client left null
		// by the exception.
		keepAlive = false;
		try
		{
			client = new TcpClient(IPAddress.Loopback, GamePort, OnDisconnect);
		}
		catch (Exception)
		{
			return;
		}
		if (!client.IsConnected)
		{
			return;
		}
		keepAlive = true;
		receivingThread = new Thread(MultithreadedFunction);
		receivingThread.Start();
		Log.Write("[Initializing] Started local networking");
	}

	public Boolean IsConnected
	{
		get
		{
			return keepAlive && client.IsConnected;
		}
	}

	private void OnDisconnect()
	{
		if (keepAlive)
		{
			Log.WriteWarning("NetworkLocal lost connection in an unintended way (OnDisconnect).");
			GameManager.ReloadToMainMenu();
		}
	}

	public override void Close()
	{
		if (IsConnected)
		{
			// Cleared first, so a send that fails while closing is not taken for a lost connection.
			keepAlive = false;
			using (ByteBuilder byteBuilder = ByteBuilder.Get())
			{
				byteBuilder.Write((UInt16)ServerMessageType.QuitServer);
				Send(byteBuilder.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
			}
			client.Dispose();
		}
		keepAlive = false;
		base.Close();
	}

	public override void Send(byte[] data, NetworkMessageReliability reliability = NetworkMessageReliability.ReliableWithBuffering)
	{
		if (client.TrySendPacket(data))
		{
			// Statistics count four bytes on top of the payload for each sent packet, and only
			// when the send succeeds.
			NetworkStatistics.SendBytes(data.Length + 4);
		}
	}

	private void MultithreadedFunction()
	{
		try
		{
			while (keepAlive && !General.Application.IsQuiting)
			{
				if (!client.IsConnected)
				{
					if (!client.IsClosedCleanly)
					{
						Log.WriteWarning("NetworkLocal lost connection in an unintended way (not connected).");
					}
					return;
				}
				else if (client.PacketWaiting)
				{
					byte[] packet;
					if (client.TryReadPacket(out packet))
					{
						NetworkStatistics.ReceiveBytes(packet.Length + 4);
						messageQueueIn.Enqueue(new Message(packet, NetworkID.LocalHost));
					}
				}
				else
				{
					// A 1 ms sleep when no packet is waiting keeps the poll loop from spinning.
					Thread.Sleep(1);
				}
			}
		}
		catch (Exception ex)
		{
			Log.WriteException("Exception in networkLocal thread:", ex);
		}
	}
}
