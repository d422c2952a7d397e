/*
 * Holds one lazily created singleton that owns the active network manager, picks its transport
 * (singleplayer listener, loopback TCP client or Steam P2P), and turns incoming packets into game
 * calls. Transport threads fill the manager's inbound queue. Update drains that queue through
 * ProcessMessage, which reads a leading UInt16 message type and dispatches to the matching
 * handler. A false result from a handler stops draining for that call and leaves later messages
 * queued. Send and GetManager go through the same singleton, so an Initialize method must run
 * before either is used.
 */
using System;
using System.Net.Sockets;
using ColonySurvival.Client;
using ColonySurvival.Client.Scenes;
using ColonySurvival.Client.UI.Ingame;
using General.Networking;
using General.Networking.Statistics;
using Welremex;
using Welremex.AI.Areas;
using Welremex.Networking;
using Welremex.Threading;
using Scenes.ConnectionScreen;
using Steamworks;
using UnityEngine;

public class ClientWrapper
{
	/// <summary>
	/// Created on first use by the Instance getter and cleared only by Release.
	/// </summary>
	private static ClientWrapper instance;
	private NetworkAbstracter manager;

	public ClientWrapper()
	{
		// Registers Close with the application quit hook, so quitting closes whatever manager is
		// active; the singleton itself is not released there.
		General.Application.OnQuit(0, Close, "Closing networkwrapper");
	}

	public static void Release()
	{
		// Unlike Close, this also drops the manager and the singleton. IsAlive then turns false,
		// and the next Instance access builds a new wrapper that registers another quit hook.
		if (instance != null)
		{
			if (instance.manager != null)
			{
				instance.manager.Close();
				instance.manager = null;
			}
			instance = null;
		}
	}

	public static Boolean IsAlive
	{
		get
		{
			// Close keeps the manager referenced, so this stays true after Close and turns false
			// only after Release.
			return instance != null && instance.manager != null;
		}
	}

	public static NetworkAbstracter GetManager()
	{
		// Goes through Instance, so when no wrapper exists it builds an empty one and returns a
		// null manager instead of throwing.
		return Instance.manager;
	}

	private static ClientWrapper Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new ClientWrapper();
			}
			return instance;
		}
	}

	public static void Close()
	{
		if (instance != null)
		{
			if (instance.manager != null)
			{
				instance.manager.Close();
			}
		}
	}

	public static void InitializeAsSinglePlayer(Action OnConnectionComplete)
	{
		Instance.manager = new NetworkSinglePlayer(OnConnectionComplete);
	}

	public static Boolean InitializeAsLocal()
	{
		// The connection attempt happens in the NetworkLocal constructor; a failed attempt is
		// dropped and any manager already set is kept.
		NetworkLocal local = new NetworkLocal();
		if (local.IsConnected)
		{
			Instance.manager = local;
			return true;
		}
		return false;
	}

	public static void InitializeAsSteam(gameserveritem_t serverID)
	{
		Instance.manager = new NetworkSteam(serverID);
	}

	public static void InitializeAsSteam(UInt64 serverID)
	{
		Instance.manager = new NetworkSteam(serverID);
	}

	public static void NewMessageIn(Message message)
	{
		Instance.manager.messageQueueIn.Enqueue(message);
	}

	public static Boolean ProcessMessage(Message message)
	{
		// The packet's first two bytes are the message type, read from offset 0; the handler then
		// reads the rest of the payload from the same reader.
		ByteReader byteReader = ByteReader.Get(message.Packet, 0);
		try
		{
			ClientMessageType type = (ClientMessageType)byteReader.ReadU16();
			return ProcessMessage(type, byteReader);
		}
		catch (Exception ex)
		{
			// An exception from a handler is logged and the method returns true, so Update goes on
			// with the next queued message.
			Log.WriteException("Error processing network packet:", ex);
		}
		finally
		{
			byteReader.Dispose();
		}
		return true;
	}

	/// <summary>
	/// Returns false when later messages must wait for a following Update, such as after a scene
	/// reload or a disconnect; every other handled or unknown type returns true.
	/// </summary>
	public static Boolean ProcessMessage(ClientMessageType type, ByteReader data)
	{
		switch (type)
		{
			case ClientMessageType.BufferFlush:
				return true;

			case ClientMessageType.ReceiveChunk:
				ChunkManager.AddNetworkChunk(data);
				return true;

			case ClientMessageType.ReceiveTypeData:
				ItemTypes.ReadTypes(data);
				// Types are read before the scenes are cleared and the first-person menu loaded;
				// returning false holds back the rest of the queue until after that switch.
				SceneManagerWrapper.ClearScenes();
				SceneManagerWrapper.LoadFirstPersonMenu();
				return false;

			case ClientMessageType.ReceiveWorldData:
				{
					if (GetManager() is NetworkSteam)
					{
						SteamManager.StatsManager.SetStat("JoinedMultiplayer", 1);
					}
					ToolActionManager.InitializeTools();
					// The payload is a single-precision position followed by a float health, read
					// in that order. The origin is moved there before the player and the World are
					// placed, and the World constructor already sends a chunk request through
					// Send.
					Vector3 pos = data.ReadVector3Single();
					FloatingOrigin.SetOriginTo(pos);
					PlayerBody.SetPosition(new Vector3Double(pos));
					PlayerBody.SetHealth(data.ReadF32());
					Data.World = new World(pos);
					return true;
				}

			case ClientMessageType.ReceivePosition:
				PlayerBody.SetPosition(data.ReadVector3Double());
				return true;

			case ClientMessageType.ReceiveTimeData:
				TimeCycle.UpdateTime(data.ReadS64());
				return true;

			case ClientMessageType.BlockChange:
				GameAction.SetBlock(data.ReadVector3Int(), data.ReadU16());
				return true;

			case ClientMessageType.ProjectileUpdate:
				Projectile.Update(data);
				return true;

			case ClientMessageType.StockpileUpdate:
				Stockpile.LoadFromBytes(data);
				return true;

			case ClientMessageType.InventoryUpdate:
				Inventory.LoadFromBytes(data);
				return true;

			case ClientMessageType.PlayAudio:
				AudioManager.Play(data);
				return true;

			case ClientMessageType.NPCPosition:
				NPC.NPCManager.UpdatePosition(data);
				return true;

			case ClientMessageType.NPCRemoval:
				NPC.NPCManager.Remove((NPC.NPCIdentifier)data.ReadS32());
				return true;

			case ClientMessageType.NPCIndicator:
				NPCIndicator.Process(data);
				return true;

			case ClientMessageType.NPCRagdoll:
				NPC.NPCManager.Ragdoll((NPC.NPCIdentifier)data.ReadS32());
				return true;

			case ClientMessageType.PlayerUpdate:
				NetworkBody.UpdateBytes(data);
				return true;

			case ClientMessageType.ReceiveAreaData:
				AreaTracker.ProcessUpdate(data);
				return true;

			case ClientMessageType.Chat:
				ChatBox.AddText(data);
				return true;

			case ClientMessageType.ConnectionAccepted:
				Log.Write("Connection to server was authorized");
				(GetManager() as NetworkSteam).SetAuthorized();
				ConnectionScreenSteam.OnAuthorized();
				return true;

			case ClientMessageType.ConnectionMade:
				ConnectionScreenSteam.OnConnectionMade(data);
				Log.Write("Connection to server was made");
				return true;

			case ClientMessageType.DataBedCount:
				FirstPersonData.SetBedCount(data.ReadS32());
				return true;

			case ClientMessageType.DataColonistCount:
				FirstPersonData.SetColonistCount(data.ReadS32());
				return true;

			case ClientMessageType.DataLaborerCount:
				FirstPersonData.SetLaborerCount(data.ReadS32());
				return true;

			case ClientMessageType.DataFoodUsage:
				FirstPersonData.SetFoodUsage(data.ReadF32(), data.ReadF32());
				return true;

			case ClientMessageType.Dummy:
				Log.Write("Dummy");
				return true;

			case ClientMessageType.SetGrabbingItems:
				Stockpile.SetGrabbingItems(data);
				return true;

			case ClientMessageType.ReceiveLimits:
				PopupCraftingLimit.ReceiveLimits(data);
				return true;

			case ClientMessageType.ReceiveBiomeData:
				AudioManager.SetBiomes(data);
				return true;

			case ClientMessageType.SetPlayerHealth:
				PlayerBody.SetHealth(data.ReadF32());
				return true;

			case ClientMessageType.ReceiveForce:
				PlayerBody.AddForce(data.ReadVector3Single());
				return true;

			case ClientMessageType.ReceiveBannerPosition:
				Banner.Location = data.ReadVector3Int();
				return true;

			case ClientMessageType.SetFlight:
				PlayerController.AllowsFlight = data.ReadBool();
				return true;

			case ClientMessageType.SetNetworkedName:
				NetworkBody.ProcessNames(data);
				return true;

			case ClientMessageType.OnDisconnect:
				GameManager.ReloadToMainMenu();
				return false;

			case ClientMessageType.ConnectionRefused:
				ConnectionScreenSteam.OnRefused(data);
				return false;

			case ClientMessageType.ReceiveCraftingRecipes:
				Crafting.ReadRecipes(data);
				return false;
		}
		Log.WriteError<ClientMessageType>("Unknown message type received. type = {0}", type);
		return true;
	}

	public static void Send(Byte[] data, NetworkMessageReliability reliability = NetworkMessageReliability.ReliableWithBuffering)
	{
		Instance.manager.Send(data, reliability);
	}

	public static void Update()
	{
		if (instance == null || instance.manager == null)
		{
			return;
		}
		// Each message is processed in its own try, so one failing message is logged and skipped;
		// a false result ends the loop with the rest still queued.
		while (Instance.manager.MessagesInCount > 0)
		{
			try
			{
				if (!ProcessMessage(Instance.manager.GetMessage()))
				{
					break;
				}
			}
			catch (Exception ex)
			{
				Log.WriteException("Caught exception in processing messages:", ex);
			}
		}
		// Runs after the drain even when it stopped early, so chunks queued with
		// ChunkManager.AddToMakingBuffered are flushed before Update returns.
		ChunkManager.FlushMakingBuffer();
	}
}
