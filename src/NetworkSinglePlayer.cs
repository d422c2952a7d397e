/*
 * Listens on loopback port 42060 for a single incoming connection and then reads packets from it
 * on the same background thread. The loop first waits for a pending connection, accepts it, stops
 * and drops the listener, and hands OnConnectionComplete to the main thread. After that it polls
 * the accepted client and queues packets until the client disconnects, Close clears keepAlive, or
 * the application quits.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using General.Networking;
using General.Networking.Statistics;
using Welremex;
using Welremex.Networking;
using Welremex.Threading;

public class NetworkSinglePlayer : NetworkAbstracter
{
	private TcpListener listener;

	private Welremex.Networking.TcpClient client;

	private Thread thread;

	private Action OnConnectionComplete;

	private Boolean keepAlive = true;

	private const Int32 GamePort = 42060;

	public NetworkSinglePlayer(Action OnConnectionComplete)
	{
		this.OnConnectionComplete = OnConnectionComplete;
		try
		{
			listener = new TcpListener(IPAddress.Loopback, GamePort);
			listener.Start();
			thread = new Thread(UpdateLoop);
			thread.Start();
			Log.Write("[Initializing] Started singleplayer networking");
		}
		catch (Exception ex)
		{
			// A failure to bind or start is only logged, so no thread runs and the constructor
			// still returns normally.
			Log.WriteException("Error starting singleplayer networking. Are you sure the server is running and responsive?", ex);
		}
	}

	public override void Close()
	{
		// Cleared first so an OnDisconnect raised during shutdown does not reload the main menu,
		// and so the thread loop exits.
		keepAlive = false;
		if (client != null && client.IsConnected)
		{
			using (ByteBuilder byteBuilder = ByteBuilder.Get())
			{
				byteBuilder.Write((UInt16)ServerMessageType.QuitServer);
				Send(byteBuilder.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
			}
			client.Dispose();
		}
		if (listener != null)
		{
			listener.Stop();
		}
		base.Close();
	}

	private void OnDisconnect()
	{
		if (keepAlive)
		{
			Log.WriteWarning("NetworkSingleplayer lost connection in an unintended way (OnDisconnect)");
			GameManager.ReloadToMainMenu();
		}
	}

	public override void Send(byte[] data, NetworkMessageReliability reliability = NetworkMessageReliability.ReliableWithBuffering)
	{
		if (client.TrySendPacket(data))
		{
			NetworkStatistics.SendBytes(data.Length + 4);
		}
	}

	private void UpdateLoop()
	{
		try
		{
			while (keepAlive && !General.Application.IsQuiting)
			{
				if (listener != null)
				{
					if (listener.Pending())
					{
						// client is assigned before listener is set to null because the next pass
						// takes the client branch once listener is null. Stopping the listener
						// means only this first connection is accepted.
						client = new Welremex.Networking.TcpClient(listener.AcceptTcpClient(), OnDisconnect);
						listener.Stop();
						listener = null;
						ThreadManager.InvokeOnMainThread(OnConnectionCompleteInvoker);
					}
					Thread.Sleep(1);
				}
				else if (client.IsConnected)
				{
					if (client.PacketWaiting)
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
						Thread.Sleep(1);
					}
				}
				else
				{
					if (!client.IsClosedCleanly)
					{
						Log.WriteWarning("NetworkSinglePlayer stopping. Lost connection in an unintended way (!IsConnected)");
					}
					return;
				}
			}
		}
		catch (Exception ex)
		{
			Log.WriteException("Exception in networkLocal thread:", ex);
		}
	}

	private void OnConnectionCompleteInvoker()
	{
		// The callback is cleared after its one call.
		OnConnectionComplete();
		OnConnectionComplete = null;
	}
}
