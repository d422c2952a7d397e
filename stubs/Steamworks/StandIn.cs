// Stand-in for the Steam client. Everything travels over UDP on loopback (127.0.0.1); integers are
// little-endian.
//
// Settings (environment variables):
//   STEAM_STANDIN_USER     "<steam id>:<persona name>", e.g. "76561190000000001:Player". SteamAPI.Init
//                          signs this user in; when it is absent or unreadable, Init returns false.
//   STEAM_STANDIN_SERVERS  "127.0.0.1:<query port>,..." the servers both the internet and the LAN
//                          list ask. Entries that are not loopback are skipped.
//
// Server query, sent to a server's query port:
//   request  "SQRY"
//   reply    "SQRA", u64 server steam id, i32 players, i32 max players, u16 name length, name (UTF-8)
//   The ping is the milliseconds between request and reply; no reply within 1 s is a failure.
//
// P2P: every signed-in id (user or game server) binds 127.0.0.1:(10000 + id % 10000), see P2PPort.
// Each datagram is one fragment of a packet:
//   "SP2P", u64 sender id, u64 receiver id, i32 channel, u32 packet number, u16 fragment index,
//   u16 fragment count, up to 60000 payload bytes
//   A packet is delivered once all its fragments have arrived. The send type is not acted on.
//
// Auth ticket (SteamUser.InitiateGameConnection, checked by SteamGameServer.BeginAuthSession):
//   "STKT", u64 user id, u64 game server id, u32 server ip, u16 server port, u32 FNV-1a hash of the
//   26 bytes before it (30 bytes).
//
// A game server (GameServer.Init with its query port) has the id 90000000000000000 + query port,
// answers queries by itself and counts its open auth sessions as its players.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Steamworks
{
	public static class SteamStandIn
	{
		public const string UserSetting = "STEAM_STANDIN_USER";
		public const string ServersSetting = "STEAM_STANDIN_SERVERS";
		public const ulong GameServerIDBase = 90000000000000000UL;

		internal const int QueryTimeoutMilliseconds = 1000;
		internal const int TicketLength = 30;

		internal static readonly byte[] QueryRequestMagic = Encoding.ASCII.GetBytes("SQRY");
		internal static readonly byte[] QueryReplyMagic = Encoding.ASCII.GetBytes("SQRA");
		internal static readonly byte[] P2PMagic = Encoding.ASCII.GetBytes("SP2P");
		internal static readonly byte[] TicketMagic = Encoding.ASCII.GetBytes("STKT");

		public static ushort P2PPort(ulong steamID)
		{
			return (ushort)(10000 + steamID % 10000);
		}

		internal static bool HasMagic(byte[] data, int length, byte[] magic)
		{
			if (length < magic.Length)
				return false;
			for (int i = 0; i < magic.Length; i++)
			{
				if (data[i] != magic[i])
					return false;
			}
			return true;
		}

		internal static uint Fnv1a(byte[] data, int count)
		{
			uint hash = 2166136261u;
			for (int i = 0; i < count; i++)
			{
				hash ^= data[i];
				hash *= 16777619u;
			}
			return hash;
		}

		internal static List<IPEndPoint> ReadServers()
		{
			List<IPEndPoint> servers = new List<IPEndPoint>();
			string setting = Environment.GetEnvironmentVariable(ServersSetting);
			if (string.IsNullOrEmpty(setting))
				return servers;
			foreach (string entry in setting.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
			{
				IPEndPoint endPoint;
				if (IPEndPoint.TryParse(entry, out endPoint) && IPAddress.IsLoopback(endPoint.Address) && endPoint.Port != 0)
					servers.Add(endPoint);
			}
			return servers;
		}
	}

	/// <summary>
	/// Work that the stand-in finishes on its own threads, handed to the game in SteamAPI.RunCallbacks.
	/// </summary>
	internal static class CallbackDispatcher
	{
		private static readonly Queue<Action> pending = new Queue<Action>();

		public static void Post(Action callback)
		{
			lock (pending)
				pending.Enqueue(callback);
		}

		public static void Run()
		{
			while (true)
			{
				Action callback;
				lock (pending)
				{
					if (pending.Count == 0)
						return;
					callback = pending.Dequeue();
				}
				callback();
			}
		}
	}

	/// <summary>
	/// The loopback socket of one signed-in id, with received packets queued per channel.
	/// </summary>
	internal sealed class P2PEndpoint
	{
		internal static bool SendFrom(P2PEndpoint endpoint, CSteamID steamIDRemote, byte[] pubData, uint cubData, int nChannel)
		{
			return endpoint != null && endpoint.Send(steamIDRemote.m_SteamID, pubData, cubData, nChannel);
		}

		internal static bool IsPacketAvailableAt(P2PEndpoint endpoint, out uint pcubMsgSize, int nChannel)
		{
			if (endpoint == null)
			{
				pcubMsgSize = 0;
				return false;
			}
			return endpoint.IsPacketAvailable(out pcubMsgSize, nChannel);
		}

		internal static bool ReadPacketAt(P2PEndpoint endpoint, byte[] pubDest, uint cubDest, out uint pcubMsgSize, out CSteamID psteamIDRemote, int nChannel)
		{
			if (endpoint == null)
			{
				pcubMsgSize = 0;
				psteamIDRemote = default(CSteamID);
				return false;
			}
			return endpoint.ReadPacket(pubDest, cubDest, out pcubMsgSize, out psteamIDRemote, nChannel);
		}

		internal static bool CloseSessionAt(P2PEndpoint endpoint, CSteamID steamIDRemote)
		{
			if (endpoint == null)
				return false;
			endpoint.DropFrom(steamIDRemote.m_SteamID);
			return true;
		}

		private const int HeaderLength = 32;
		private const int FragmentPayload = 60000;

		private struct Packet
		{
			public ulong Sender;
			public byte[] Data;
		}

		private sealed class PartialPacket
		{
			public byte[][] Fragments;
			public int Received;
		}

		private readonly ulong ownID;
		private readonly Socket socket;
		private readonly Dictionary<int, Queue<Packet>> channels = new Dictionary<int, Queue<Packet>>();
		private readonly Dictionary<(ulong, uint), PartialPacket> partials = new Dictionary<(ulong, uint), PartialPacket>();
		private int nextPacketNumber;
		private volatile bool closed;

		private P2PEndpoint(ulong ownID, Socket socket)
		{
			this.ownID = ownID;
			this.socket = socket;
			new Thread(Receive) { IsBackground = true, Name = "Steam stand-in P2P " + ownID }.Start();
		}

		public static P2PEndpoint Open(ulong ownID)
		{
			Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			try
			{
				socket.Bind(new IPEndPoint(IPAddress.Loopback, SteamStandIn.P2PPort(ownID)));
			}
			catch (SocketException)
			{
				socket.Dispose();
				return null;
			}
			return new P2PEndpoint(ownID, socket);
		}

		public void Close()
		{
			closed = true;
			socket.Dispose();
		}

		public bool Send(ulong receiver, byte[] data, uint length, int channel)
		{
			if (closed || data == null || length > data.Length)
				return false;
			uint packetNumber = (uint)Interlocked.Increment(ref nextPacketNumber);
			int count = Math.Max(1, ((int)length + FragmentPayload - 1) / FragmentPayload);
			IPEndPoint target = new IPEndPoint(IPAddress.Loopback, SteamStandIn.P2PPort(receiver));
			for (int i = 0; i < count; i++)
			{
				int offset = i * FragmentPayload;
				int size = Math.Min(FragmentPayload, (int)length - offset);
				byte[] datagram = new byte[HeaderLength + size];
				Buffer.BlockCopy(SteamStandIn.P2PMagic, 0, datagram, 0, 4);
				BitConverter.TryWriteBytes(new Span<byte>(datagram, 4, 8), ownID);
				BitConverter.TryWriteBytes(new Span<byte>(datagram, 12, 8), receiver);
				BitConverter.TryWriteBytes(new Span<byte>(datagram, 20, 4), channel);
				BitConverter.TryWriteBytes(new Span<byte>(datagram, 24, 4), packetNumber);
				BitConverter.TryWriteBytes(new Span<byte>(datagram, 28, 2), (ushort)i);
				BitConverter.TryWriteBytes(new Span<byte>(datagram, 30, 2), (ushort)count);
				Buffer.BlockCopy(data, offset, datagram, HeaderLength, size);
				try
				{
					socket.SendTo(datagram, target);
				}
				catch (SocketException)
				{
					return false;
				}
				catch (ObjectDisposedException)
				{
					return false;
				}
			}
			return true;
		}

		public bool IsPacketAvailable(out uint size, int channel)
		{
			lock (channels)
			{
				Queue<Packet> queue;
				if (channels.TryGetValue(channel, out queue) && queue.Count > 0)
				{
					size = (uint)queue.Peek().Data.Length;
					return true;
				}
			}
			size = 0;
			return false;
		}

		public bool ReadPacket(byte[] dest, uint destLength, out uint size, out CSteamID remote, int channel)
		{
			Packet packet;
			lock (channels)
			{
				Queue<Packet> queue;
				if (!channels.TryGetValue(channel, out queue) || queue.Count == 0)
				{
					size = 0;
					remote = default(CSteamID);
					return false;
				}
				packet = queue.Dequeue();
			}
			Buffer.BlockCopy(packet.Data, 0, dest, 0, (int)Math.Min(destLength, (uint)packet.Data.Length));
			size = (uint)packet.Data.Length;
			remote = new CSteamID(packet.Sender);
			return true;
		}

		public void DropFrom(ulong sender)
		{
			lock (channels)
			{
				foreach (int channel in new List<int>(channels.Keys))
				{
					Queue<Packet> kept = new Queue<Packet>();
					foreach (Packet packet in channels[channel])
					{
						if (packet.Sender != sender)
							kept.Enqueue(packet);
					}
					channels[channel] = kept;
				}
				foreach ((ulong, uint) key in new List<(ulong, uint)>(partials.Keys))
				{
					if (key.Item1 == sender)
						partials.Remove(key);
				}
			}
		}

		private void Receive()
		{
			byte[] buffer = new byte[65536];
			EndPoint from = new IPEndPoint(IPAddress.Any, 0);
			while (!closed)
			{
				int length;
				try
				{
					length = socket.ReceiveFrom(buffer, ref from);
				}
				catch (SocketException)
				{
					continue;
				}
				catch (ObjectDisposedException)
				{
					return;
				}
				if (length < HeaderLength || !SteamStandIn.HasMagic(buffer, length, SteamStandIn.P2PMagic))
					continue;
				ulong sender = BitConverter.ToUInt64(buffer, 4);
				ulong receiver = BitConverter.ToUInt64(buffer, 12);
				int channel = BitConverter.ToInt32(buffer, 20);
				uint packetNumber = BitConverter.ToUInt32(buffer, 24);
				int index = BitConverter.ToUInt16(buffer, 28);
				int count = BitConverter.ToUInt16(buffer, 30);
				if (receiver != ownID || index >= count)
					continue;
				byte[] fragment = new byte[length - HeaderLength];
				Buffer.BlockCopy(buffer, HeaderLength, fragment, 0, fragment.Length);
				lock (channels)
				{
					byte[] data = fragment;
					if (count > 1)
					{
						PartialPacket partial;
						if (!partials.TryGetValue((sender, packetNumber), out partial))
						{
							partial = new PartialPacket { Fragments = new byte[count][] };
							partials.Add((sender, packetNumber), partial);
						}
						if (partial.Fragments.Length != count || partial.Fragments[index] != null)
							continue;
						partial.Fragments[index] = fragment;
						partial.Received++;
						if (partial.Received < count)
							continue;
						partials.Remove((sender, packetNumber));
						int total = 0;
						foreach (byte[] part in partial.Fragments)
							total += part.Length;
						data = new byte[total];
						int offset = 0;
						foreach (byte[] part in partial.Fragments)
						{
							Buffer.BlockCopy(part, 0, data, offset, part.Length);
							offset += part.Length;
						}
					}
					Queue<Packet> queue;
					if (!channels.TryGetValue(channel, out queue))
					{
						queue = new Queue<Packet>();
						channels.Add(channel, queue);
					}
					queue.Enqueue(new Packet { Sender = sender, Data = data });
				}
			}
		}
	}
}
