/*
 * Talks to a dedicated server over Steam P2P packets on channel 0, identified either by a server
 * list entry or by a raw Steam ID. Each constructor marks the connection as Authorizing, starts a
 * thread that reads packets into the inbound queue while the state is not None, and sends a
 * reliable ConnectionRequest. ClientWrapper calls SetAuthorized when the server accepts. Close
 * sends QuitServer, clears rich presence, closes the session and resets the state to None, which
 * ends the receive thread.
 */
using System;
using System.Threading;
using General.Networking;
using General.Networking.Statistics;
using Welremex;
using Steamworks;

public class NetworkSteam : NetworkAbstracter
{
	private enum ConnectionState
	{
		None,
		Authorizing,
		Authorized
	}

	private NetworkSteam.ConnectionState gameServerConnection;

	private const ushort GamePort = 42040;
	private const ushort QueryPort = 42050;
	private const ushort SteamPort = 42030;

	private gameserveritem_t serverDescription;
	private UInt64 serverID;

	private bool sentTicket;

	private bool toFlushBuffer;
	private readonly byte[] flushMessage = BitConverter.GetBytes((ushort)ServerMessageType.BufferFlush);

	public NetworkSteam(gameserveritem_t server)
	{
		serverDescription = server;
		// Set before the thread starts, since ReceivePackets exits at once while the state is
		// None.
		gameServerConnection = ConnectionState.Authorizing;
		new Thread(ReceivePackets).Start();

		using (ByteBuilder builder = ByteBuilder.Get())
		{
			builder.Write((UInt16)ServerMessageType.ConnectionRequest);
			Send(builder.ToArray(), NetworkMessageReliability.Reliable);
		}
		Log.Write("Set Server to name: [{0}] with ID = {1}", serverDescription.GetServerName(), ServerID);
	}

	public NetworkSteam(UInt64 steamID)
	{
		serverID = steamID;
		gameServerConnection = ConnectionState.Authorizing;
		new Thread(ReceivePackets).Start();

		using (ByteBuilder builder = ByteBuilder.Get())
		{
			builder.Write((UInt16)ServerMessageType.ConnectionRequest);
			Send(builder.ToArray(), NetworkMessageReliability.Reliable);
		}
		Log.Write("Set Server to ID = {0}", serverID);
	}

	private CSteamID ServerID
	{
		get
		{
			// A server list entry takes priority; otherwise the raw ID passed to the other
			// constructor is used.
			return serverDescription != null ? serverDescription.m_steamID : new CSteamID(serverID);
		}
	}

	public void SetAuthorized()
	{
		gameServerConnection = ConnectionState.Authorized;
		SteamFriends.SetRichPresence("connect", $"-serverID={ServerID.m_SteamID}");
		if (serverDescription != null)
		{
			SteamFriends.SetRichPresence("status", $"Playing on {serverDescription.GetServerName()}");
		}
		else
		{
			SteamFriends.SetRichPresence("status", $"Playing on {serverID}");
		}
	}

	public void SendTicket(ByteReader r)
	{
		// Sends at most one ticket per session; Close resets the flag.
		if (sentTicket)
		{
			return;
		}
		sentTicket = true;
		byte[] ticket = new byte[2048];
		// Arguments evaluate left to right, so the reader supplies a UInt64 server Steam ID, then
		// a UInt32 IP and a UInt16 port, as InitiateGameConnection expects. Only the returned
		// ticket length is sent.
		int ticketLength = SteamUser.InitiateGameConnection(ticket, 2048, new CSteamID(r.ReadU64()), r.ReadU32(), r.ReadU16(), true);
		SteamNetworking.SendP2PPacket(ServerID, ticket, (uint)ticketLength, EP2PSend.k_EP2PSendReliable, 0);
	}

	public override void Send(byte[] data, NetworkMessageReliability reliability = NetworkMessageReliability.ReliableWithBuffering)
	{
		if (reliability == NetworkMessageReliability.ReliableWithBuffering)
		{
			// Buffered sends mark that a BufferFlush message is owed. FlushBuffers sends it as
			// Reliable, which does not set the flag again.
			toFlushBuffer = true;
		}
		SendSteam(data, reliability);
	}

	public override void Close()
	{
		if (gameServerConnection != ConnectionState.None)
		{
			using (ByteBuilder builder = ByteBuilder.Get())
			{
				builder.Write((UInt16)ServerMessageType.QuitServer);
				Send(builder.ToArray(), NetworkMessageReliability.UnreliableNoDelay);
			}
			SteamFriends.SetRichPresence("connect", null);
			SteamFriends.SetRichPresence("status", null);
			Thread.Sleep(20);
			SteamNetworking.CloseP2PSessionWithUser(ServerID);
			gameServerConnection = ConnectionState.None;
			sentTicket = false;
		}
	}

	private void SendSteam(byte[] data, NetworkMessageReliability reliability)
	{
		// NetworkMessageReliability is cast straight to EP2PSend, so its numeric values must match
		// Steam's send types.
		SteamNetworking.SendP2PPacket(ServerID, data, (uint)data.Length, (EP2PSend)reliability, 0);
	}

	public void FlushBuffers()
	{
		if (toFlushBuffer)
		{
			Send(flushMessage, NetworkMessageReliability.Reliable);
			toFlushBuffer = false;
		}
	}

	private void ReceivePackets()
	{
		try
		{
			uint packetSize = 0U;
			while (!General.Application.IsQuiting && gameServerConnection != ConnectionState.None)
			{
				while (gameServerConnection != ConnectionState.None && SteamNetworking.IsP2PPacketAvailable(out packetSize, 0))
				{
					byte[] packet = new byte[packetSize];
					CSteamID sender;
					if (SteamNetworking.ReadP2PPacket(packet, packetSize, out packetSize, out sender, 0))
					{
						// Unlike the TCP transports, no four bytes are added to the received size.
						NetworkStatistics.ReceiveBytes((int)packetSize);
						messageQueueIn.Enqueue(new Message(packet, new NetworkID(sender)));
					}
				}
				Thread.Sleep(1);
			}
		}
		catch (Exception ex)
		{
			Log.WriteException("Exception receiving steam packets:", ex);
		}
		finally
		{
			Log.WriteWarning("SteamManager.ReceivePackets stopped");
		}
	}
}
