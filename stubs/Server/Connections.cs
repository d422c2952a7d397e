// Stand-in for the game's server: its connections to clients, over loopback TCP (the client's packet framing) and over the Steamworks stand-in's game server P2P.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using General.Networking;
using Steamworks;
using Welremex;

namespace ColonyServer
{
	public struct Incoming
	{
		public Connection From;
		/// <summary>
		/// Null when the connection was lost.
		/// </summary>
		public byte[] Packet;
	}

	public abstract class Connection
	{
		public string Id;
		public string Name = "Player";
		public bool InWorld;
		/// <summary>
		/// The chunk column and day or night that ReceiveBiomeData was last sent for.
		/// </summary>
		public string BiomeArea;

		/// <summary>
		/// How the other clients know this player (PlayerUpdate, SetNetworkedName).
		/// </summary>
		public abstract NetworkID NetworkID { get; }

		public abstract void Send(byte[] data);

		public abstract void Close();
	}

	public class TcpConnection : Connection
	{
		readonly Welremex.Networking.TcpClient client;
		readonly ConcurrentQueue<Incoming> queue;
		int lost;

		public TcpConnection(Welremex.Networking.TcpClient client, string id, ConcurrentQueue<Incoming> queue)
		{
			this.client = client;
			this.queue = queue;
			Id = id;
			new Thread(Receive) { IsBackground = true, Name = "Connection " + id }.Start();
		}

		public override NetworkID NetworkID
		{
			get { return NetworkID.LocalHost; }
		}

		/// <summary>
		/// Connects to a client listening on loopback at port, trying again until timeout; null when
		/// none answers.
		/// </summary>
		public static Welremex.Networking.TcpClient Connect(int port, TimeSpan timeout)
		{
			DateTime end = DateTime.UtcNow + timeout;
			while (true)
			{
				Welremex.Networking.TcpClient client = new Welremex.Networking.TcpClient(IPAddress.Loopback, port, null);
				if (client.IsConnected)
				{
					return client;
				}
				if (DateTime.UtcNow > end)
				{
					return null;
				}
				Thread.Sleep(200);
			}
		}

		public override void Send(byte[] data)
		{
			if (!client.TrySendPacket(data))
			{
				Lost();
			}
		}

		public override void Close()
		{
			client.Dispose();
		}

		void Lost()
		{
			if (Interlocked.Exchange(ref lost, 1) == 0)
			{
				queue.Enqueue(new Incoming { From = this, Packet = null });
			}
		}

		void Receive()
		{
			while (client.IsConnected)
			{
				byte[] packet;
				if (!client.PacketWaiting)
				{
					Thread.Sleep(1);
				}
				else if (client.TryReadPacket(out packet))
				{
					queue.Enqueue(new Incoming { From = this, Packet = packet });
				}
			}
			Lost();
		}
	}

	public class SteamConnection : Connection
	{
		public readonly CSteamID SteamID;
		public bool Accepted;
		public bool Closed;
		int sent;

		public SteamConnection(CSteamID steamID)
		{
			SteamID = steamID;
			Id = steamID.m_SteamID.ToString();
		}

		public override NetworkID NetworkID
		{
			get { return new NetworkID(SteamID); }
		}

		/// <summary>
		/// Every P2P packet is a loopback datagram; a short pause every 32 packets keeps a burst of
		/// chunks from overrunning the receiver's socket buffer.
		/// </summary>
		public override void Send(byte[] data)
		{
			SteamGameServerNetworking.SendP2PPacket(SteamID, data, (uint)data.Length, EP2PSend.k_EP2PSendReliable, 0);
			if (++sent % 32 == 0)
			{
				Thread.Sleep(1);
			}
		}

		public override void Close()
		{
			Closed = true;
			SteamGameServer.EndAuthSession(SteamID);
			SteamGameServerNetworking.CloseP2PSessionWithUser(SteamID);
		}
	}

	/// <summary>
	/// The Steam side of a hosted server: ConnectionRequest is answered with ConnectionMade (the
	/// server's id, address and port) or ConnectionRefused (a reason) when full; the client's next
	/// packet is its ticket, and an accepted ticket is answered with ConnectionAccepted.
	/// </summary>
	public class SteamHost
	{
		const uint LoopbackAddress = 2130706433;

		readonly ushort queryPort;
		readonly int maxPlayers;
		readonly Dictionary<ulong, SteamConnection> users = new Dictionary<ulong, SteamConnection>();
		readonly byte[] buffer = new byte[1 << 20];

		SteamHost(ushort queryPort, int maxPlayers)
		{
			this.queryPort = queryPort;
			this.maxPlayers = maxPlayers;
		}

		public static SteamHost Start(ushort queryPort, string name, int maxPlayers)
		{
			if (!GameServer.Init(queryPort))
			{
				Log.WriteWarning<ushort>("Could not start the Steam game server on query port {0}", queryPort);
				return null;
			}
			SteamGameServer.SetServerName(name);
			SteamGameServer.SetMaxPlayerCount(maxPlayers);
			Log.Write<string, ulong>("Steam game server [{0}] has id {1}", name, SteamGameServer.GetSteamID().m_SteamID);
			return new SteamHost(queryPort, maxPlayers);
		}

		/// <summary>
		/// Reads the waiting P2P packets; those of accepted users are handed to the server.
		/// </summary>
		public void Poll(Server server)
		{
			uint size;
			while (SteamGameServerNetworking.IsP2PPacketAvailable(out size, 0))
			{
				CSteamID sender;
				if (!SteamGameServerNetworking.ReadP2PPacket(buffer, (uint)buffer.Length, out size, out sender, 0))
				{
					return;
				}
				byte[] packet = new byte[size];
				Buffer.BlockCopy(buffer, 0, packet, 0, (int)size);
				SteamConnection user;
				if (users.TryGetValue(sender.m_SteamID, out user) && user.Closed)
				{
					users.Remove(sender.m_SteamID);
					user = null;
				}
				if (size >= 2 && BitConverter.ToUInt16(packet, 0) == (ushort)ServerMessageType.ConnectionRequest)
				{
					if (user != null && user.Accepted)
					{
						server.Remove(user);
						users.Remove(sender.m_SteamID);
					}
					Request(server, sender);
				}
				else if (user != null && user.Accepted)
				{
					server.Handle(user, packet);
				}
				else if (user != null)
				{
					Authenticate(server, user, packet);
				}
			}
		}

		void Request(Server server, CSteamID sender)
		{
			if (server.PlayerCount >= maxPlayers)
			{
				using (ByteBuilder b = ByteBuilder.Get())
				{
					b.Write((ushort)ClientMessageType.ConnectionRefused);
					b.Write((ushort)ConnectionRefusalReason.MaxPlayerCount);
					new SteamConnection(sender).Send(b.ToArray());
				}
				Log.Write<ulong>("Refused {0}: the server is full", sender.m_SteamID);
				return;
			}
			SteamConnection user;
			if (!users.TryGetValue(sender.m_SteamID, out user))
			{
				user = new SteamConnection(sender);
				users.Add(sender.m_SteamID, user);
			}
			using (ByteBuilder b = ByteBuilder.Get())
			{
				b.Write((ushort)ClientMessageType.ConnectionMade);
				b.Write(SteamGameServer.GetSteamID().m_SteamID);
				b.Write((int)LoopbackAddress);
				b.Write(queryPort);
				user.Send(b.ToArray());
			}
		}

		void Authenticate(Server server, SteamConnection user, byte[] ticket)
		{
			EBeginAuthSessionResult result = SteamGameServer.BeginAuthSession(ticket, ticket.Length, user.SteamID);
			if (result != EBeginAuthSessionResult.k_EBeginAuthSessionResultOK)
			{
				Log.Write<ulong, EBeginAuthSessionResult>("Refused {0}: ticket {1}", user.SteamID.m_SteamID, result);
				using (ByteBuilder b = ByteBuilder.Get())
				{
					b.Write((ushort)ClientMessageType.ConnectionRefused);
					b.Write((ushort)ConnectionRefusalReason.Invalid);
					user.Send(b.ToArray());
				}
				users.Remove(user.SteamID.m_SteamID);
				return;
			}
			user.Accepted = true;
			server.Add(user);
			using (ByteBuilder b = ByteBuilder.Get())
			{
				b.Write((ushort)ClientMessageType.ConnectionAccepted);
				user.Send(b.ToArray());
			}
		}
	}
}
