// Stand-in for the game's server: the program. With -world= it is a singleplayer server that connects to the client on loopback 42060; without it, a host that listens on loopback 42060 and answers on the Steam side.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using Welremex;

namespace ColonyServer
{
	public static class Program
	{
		const int GamePort = 42060;

		/// <summary>
		/// Arguments come as -key=value or -flag. The client passes them unquoted, so a word that does
		/// not start with '-' belongs to the value before it (a world name with spaces).
		/// </summary>
		static Dictionary<string, string> ParseArguments(string[] args)
		{
			Dictionary<string, string> options = new Dictionary<string, string>();
			string key = null;
			foreach (string arg in args)
			{
				if (arg.StartsWith("-"))
				{
					int equals = arg.IndexOf('=');
					key = equals < 0 ? arg.Substring(1) : arg.Substring(1, equals - 1);
					options[key] = equals < 0 ? string.Empty : arg.Substring(equals + 1);
				}
				else if (key != null)
				{
					options[key] += " " + arg;
				}
			}
			return options;
		}

		static string Option(Dictionary<string, string> options, string key, string fallback)
		{
			string value;
			return options.TryGetValue(key, out value) && value != string.Empty ? value : fallback;
		}

		/// <summary>
		/// Host options: -name= (server name and world folder), -seed=, -queryport= (Steam query
		/// port, 27018 by default, the one the local-host join pings) and -maxplayers=.
		/// </summary>
		public static int Main(string[] args)
		{
			Dictionary<string, string> options = ParseArguments(args);
			bool singleplayer = options.ContainsKey("world");
			string name = singleplayer ? Option(options, "world", "world") : Option(options, "name", "Colony server");
			int seed;
			if (!int.TryParse(Option(options, "seed", string.Empty), out seed))
			{
				seed = Environment.TickCount & int.MaxValue;
			}

			Directory.CreateDirectory("gamedata/savegames/" + name);
			StreamWriter log = new StreamWriter("gamedata/savegames/" + name + "/server.log", true);
			log.AutoFlush = true;
			Console.SetOut(log);
			Log.Write<string, string>("Starting server for world [{0}] with [{1}]", name, string.Join(" ", args));

			WorldState world = WorldState.Open(name, seed, options);
			world.Save();
			Server server = new Server(world);
			ConcurrentQueue<Incoming> queue = new ConcurrentQueue<Incoming>();
			object stateLock = new object();
			AppDomain.CurrentDomain.ProcessExit += delegate
			{
				lock (stateLock)
				{
					world.Save();
				}
			};

			TcpListener listener = null;
			SteamHost steam = null;
			if (singleplayer)
			{
				Welremex.Networking.TcpClient client = TcpConnection.Connect(GamePort, TimeSpan.FromSeconds(10));
				if (client == null)
				{
					Log.WriteError("No client is listening for the singleplayer server");
					return 1;
				}
				server.Add(new TcpConnection(client, "local", queue));
			}
			else
			{
				try
				{
					listener = new TcpListener(IPAddress.Loopback, GamePort);
					listener.Start();
				}
				catch (SocketException e)
				{
					Log.WriteException("Could not listen on loopback for local clients", e);
					listener = null;
				}
				int queryPort;
				int maxPlayers;
				if (!int.TryParse(Option(options, "queryport", "27018"), out queryPort))
				{
					queryPort = 27018;
				}
				if (!int.TryParse(Option(options, "maxplayers", "8"), out maxPlayers))
				{
					maxPlayers = 8;
				}
				steam = SteamHost.Start((ushort)queryPort, name, maxPlayers);
			}

			// Ended on its console (Ctrl+C, the terminal closing) or by a signal, the server tells its
			// clients before it stops.
			bool stopping = false;
			List<PosixSignalRegistration> signals = new List<PosixSignalRegistration>();
			foreach (PosixSignal signal in new[] { PosixSignal.SIGINT, PosixSignal.SIGTERM, PosixSignal.SIGHUP, PosixSignal.SIGQUIT })
			{
				signals.Add(PosixSignalRegistration.Create(signal, context =>
				{
					context.Cancel = true;
					stopping = true;
				}));
			}

			Stopwatch sinceTime = Stopwatch.StartNew();
			Stopwatch sinceColonists = Stopwatch.StartNew();
			Stopwatch sinceSave = Stopwatch.StartNew();
			int localClients = 0;
			Stopwatch leaving = null;
			while (!singleplayer || server.PlayerCount > 0)
			{
				lock (stateLock)
				{
					// Told to leave, the clients close their connections; the server waits a few
					// seconds for them.
					if (stopping && leaving == null)
					{
						leaving = Stopwatch.StartNew();
						server.Disconnect();
					}
					if (leaving != null && (server.PlayerCount == 0 || leaving.Elapsed.TotalSeconds >= 3))
					{
						break;
					}
					if (listener != null && listener.Pending())
					{
						localClients++;
						server.Add(new TcpConnection(new Welremex.Networking.TcpClient(listener.AcceptTcpClient(), null), localClients == 1 ? "local" : "local" + localClients, queue));
					}
					Incoming incoming;
					while (queue.TryDequeue(out incoming))
					{
						server.Handle(incoming.From, incoming.Packet);
					}
					if (steam != null)
					{
						steam.Poll(server);
					}
					if (sinceColonists.Elapsed.TotalSeconds >= 0.2)
					{
						sinceColonists.Restart();
						bool second = sinceTime.Elapsed.TotalSeconds >= 1;
						server.SendColonists(second);
						if (second)
						{
							sinceTime.Restart();
							server.SendTime();
						}
					}
					if (server.Changed && (sinceSave.Elapsed.TotalSeconds >= 30 || server.PlayerCount == 0))
					{
						sinceSave.Restart();
						server.Changed = false;
						world.Save();
					}
				}
				Thread.Sleep(2);
			}
			lock (stateLock)
			{
				world.Save();
			}
			GC.KeepAlive(signals);
			Log.Write(stopping ? "Stopped by a signal; server stopped" : "Singleplayer client left; server stopped");
			return 0;
		}
	}
}
