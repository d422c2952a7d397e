/*
 * Carries the chosen connection type and optional Steam server to the connection screen
 * components. Once a client is connected it runs the shared setup: tool state is reset, and the
 * world, stockpile, inventory, area, count and food usage data are requested from the server.
 */
namespace Scenes.ConnectionScreen
{
	using UnityEngine;
	using UnityEngine.UI;
	using Welremex;
	using Welremex.JSON;
	using Welremex.Tools;
	using Steamworks;
	
	public static class ConnectionScreenStatic
	{
		public static void SetConnection(ConnectionType type, gameserveritem_t server = null)
		{
			PendingConnectionType = type;
			SteamServer           = server;
		}

		public static void OnConnectionComplete()
		{
			ToolJobs.Reset();
			ToolConstruction.Reset();

			using (var bb = ByteBuilder.Get())
			{
				// Each request is only a ushort message type with no payload.
				bb.Write((ushort) General.Networking.ServerMessageType.RequestWorld);
				ClientWrapper.Send(bb.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
			}
			Stockpile.RequestServer();
			Inventory.RequestServer();
			Welremex.AI.Areas.AreaTracker.RequestUpdate();

			using (var bb = ByteBuilder.Get())
			{
				bb.Write((ushort) General.Networking.ServerMessageType.RequestBedCount);
				ClientWrapper.Send(bb.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
				// Reset empties the builder between messages, so each send carries only one
				// message type.
				bb.Reset();
				bb.Write((ushort) General.Networking.ServerMessageType.RequestColonistCount);
				ClientWrapper.Send(bb.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
				bb.Reset();
				bb.Write((ushort) General.Networking.ServerMessageType.RequestLaborerCount);
				ClientWrapper.Send(bb.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
				bb.Reset();
				bb.Write((ushort) General.Networking.ServerMessageType.RequestFoodUsage);
				ClientWrapper.Send(bb.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
			}

			if (SteamManager.IsSteam)
			{
				SteamManager.SendName();
			}
		}

		public static ConnectionType   PendingConnectionType;
		public static gameserveritem_t SteamServer;
	}
}
