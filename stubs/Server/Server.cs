// Stand-in for the game's server: reads each client message (ServerMessageType) and answers from the world's state (ClientMessageType).
using System;
using System.Collections.Generic;
using General.Compression;
using General.Networking;
using UnityEngine;
using Welremex;
using Vector3Int = Welremex.Vector3Int;

namespace ColonyServer
{
	public class Server
	{
		readonly WorldState world;
		readonly List<Connection> connections = new List<Connection>();
		readonly ushort[] chunkBlocks = new ushort[4096];
		/// <summary>
		/// The NPC id of each colonist the world counts; they stand around the banner.
		/// </summary>
		readonly List<int> colonists = new List<int>();
		int lastNpcID;
		int lastProjectileID;
		public bool Changed;

		public Server(WorldState world)
		{
			this.world = world;
			for (int i = 0; i < world.Colonists; i++)
			{
				colonists.Add(++lastNpcID);
			}
		}

		public int PlayerCount
		{
			get { return connections.Count; }
		}

		public void Add(Connection connection)
		{
			connections.Add(connection);
			Log.Write<string>("Client {0} connected", connection.Id);
		}

		public void Remove(Connection connection)
		{
			if (connections.Remove(connection))
			{
				connection.Close();
				Changed = true;
				Log.Write<string>("Client {0} left", connection.Id);
			}
		}

		public void SendTime()
		{
			foreach (Connection connection in connections.ToArray())
			{
				if (connection.InWorld)
				{
					using (ByteBuilder b = Begin(ClientMessageType.ReceiveTimeData))
					{
						b.Write(world.Ticks);
						connection.Send(b.ToArray());
					}
				}
			}
		}

		static ByteBuilder Begin(ClientMessageType type)
		{
			ByteBuilder b = ByteBuilder.Get();
			b.Write((ushort)type);
			return b;
		}

		static void Send(Connection to, ByteBuilder b)
		{
			to.Send(b.ToArray());
		}

		void SendAll(ByteBuilder b)
		{
			SendOthers(null, b);
		}

		void SendOthers(Connection except, ByteBuilder b)
		{
			byte[] data = b.ToArray();
			foreach (Connection connection in connections.ToArray())
			{
				if (connection.InWorld && connection != except)
				{
					connection.Send(data);
				}
			}
		}

		/// <summary>
		/// Sends OnDisconnect to every client: the server is stopping, and they leave.
		/// </summary>
		public void Disconnect()
		{
			foreach (Connection connection in connections.ToArray())
			{
				using (ByteBuilder b = Begin(ClientMessageType.OnDisconnect))
				{
					Send(connection, b);
				}
			}
		}

		/// <summary>
		/// The colonists' positions (and their idle indicator with the time) go out several times a
		/// second, since the client drops an NPC that has not moved for a while.
		/// </summary>
		public void SendColonists(bool withIndicator)
		{
			for (int i = 0; i < colonists.Count; i++)
			{
				using (ByteBuilder b = Begin(ClientMessageType.NPCPosition))
				{
					b.Write((ushort)NPC.NPCType.Laborer);
					b.Write(colonists[i]);
					b.Write(ColonistPosition(i));
					b.Write(Vector3.forward);
					SendAll(b);
				}
				if (withIndicator)
				{
					using (ByteBuilder b = Begin(ClientMessageType.NPCIndicator))
					{
						b.Write((byte)NPCIndicatorType.SuccessIdle);
						b.Write(colonists[i]);
						b.Write(2f);
						SendAll(b);
					}
				}
			}
		}

		/// <summary>
		/// Colonists stand in rings of six around the banner (or the spawn without one), on its floor.
		/// </summary>
		Vector3 ColonistPosition(int index)
		{
			Vector3 center = world.Banner.IsValid ? world.Banner.Vector : new Vector3(0f, world.Layers.Length, 0f);
			float angle = index * MathF.PI / 3f;
			float radius = 2f + index / 6;
			return center + new Vector3(MathF.Cos(angle) * radius, -0.5f, MathF.Sin(angle) * radius);
		}

		public void Handle(Connection from, byte[] packet)
		{
			if (packet == null)
			{
				Remove(from);
				return;
			}
			using (ByteReader r = ByteReader.Get(packet, 0))
			{
				ServerMessageType type = (ServerMessageType)r.ReadU16();
				try
				{
					Handle(from, type, r);
				}
				catch (Exception e)
				{
					Log.WriteException<ServerMessageType>("Failed handling message {0}", e, type);
				}
			}
		}

		void Handle(Connection from, ServerMessageType type, ByteReader r)
		{
			PlayerState player = world.GetPlayer(from.Id);
			switch (type)
			{
				case ServerMessageType.QuitServer:
				case ServerMessageType.ClientDisconnect:
					Remove(from);
					break;

				case ServerMessageType.RequestWorld:
					from.InWorld = true;
					using (ByteBuilder b = Begin(ClientMessageType.ReceiveTypeData))
					{
						ItemTypes.WriteIndexLookup(b);
						Send(from, b);
					}
					using (ByteBuilder b = Begin(ClientMessageType.ReceiveWorldData))
					{
						b.Write(player.Position);
						b.Write(player.Health);
						Send(from, b);
					}
					using (ByteBuilder b = Begin(ClientMessageType.ReceiveTimeData))
					{
						b.Write(world.Ticks);
						Send(from, b);
					}
					SendRecipes(from);
					SendNames(from);
					// Sent also when there is none (invalidPos): the client places a banner only then.
					using (ByteBuilder b = Begin(ClientMessageType.ReceiveBannerPosition))
					{
						b.Write(world.Banner);
						Send(from, b);
					}
					break;

				case ServerMessageType.RequestChunkBox:
					{
						Vector3Int min = r.ReadVector3Int();
						Vector3Int max = r.ReadVector3Int();
						SendChunks(from, min, max, null);
					}
					break;

				case ServerMessageType.RequestChunkBoxMasked:
					{
						Vector3Int min = r.ReadVector3Int();
						Vector3Int max = r.ReadVector3Int();
						SendChunks(from, min, max, r);
					}
					break;

				case ServerMessageType.ChangeBlock:
					ChangeBlock(r.ReadVector3Int(), r.ReadU16(), from);
					break;

				case ServerMessageType.UpdatePlayerPosition:
					player.Position = r.ReadVector3Single();
					using (ByteBuilder b = Begin(ClientMessageType.PlayerUpdate))
					{
						b.Write(player.Position);
						b.Write(r.ReadF32());
						from.NetworkID.GetBytes(b);
						SendOthers(from, b);
					}
					SendBiome(from, player);
					break;

				case ServerMessageType.NewProjectile:
					Shoot(from, r.ReadVector3Single(), r.ReadVector3Single());
					break;

				case ServerMessageType.AddLaborer:
					world.Colonists++;
					colonists.Add(++lastNpcID);
					Changed = true;
					SendColonyCounts();
					break;

				case ServerMessageType.ResetColony:
					foreach (int id in colonists)
					{
						using (ByteBuilder b = Begin(ClientMessageType.NPCRemoval))
						{
							b.Write(id);
							SendAll(b);
						}
					}
					colonists.Clear();
					world.Colonists = 0;
					world.Areas.Clear();
					if (world.Banner.IsValid)
					{
						ChangeBlock(world.Banner, 0, null);
					}
					Changed = true;
					SendColonyCounts();
					break;

				case ServerMessageType.RequestStockpile:
					SendStockpile(from);
					break;

				case ServerMessageType.StockpileAddItems:
					world.AddToStockpile(new InventoryItem(r));
					Changed = true;
					SendStockpileAll();
					break;

				case ServerMessageType.StockpileAddItemsWithCallback:
					{
						world.AddToStockpile(new InventoryItem(r));
						InventoryItem callback = new InventoryItem(r);
						Changed = true;
						SendGrabbing(from, callback);
						SendStockpileAll();
					}
					break;

				case ServerMessageType.StockpileGrabIndex:
					{
						int index = r.ReadS32();
						InventoryItem taken = world.TakeFromStockpile(index, r.ReadS32());
						Changed = true;
						SendGrabbing(from, taken);
						SendStockpileAll();
					}
					break;

				case ServerMessageType.RequestInventory:
					using (ByteBuilder b = Begin(ClientMessageType.InventoryUpdate))
					{
						foreach (InventoryItem item in player.Inventory)
						{
							item.ToBytes(b);
						}
						Send(from, b);
					}
					break;

				case ServerMessageType.SetInventory:
					for (int i = 0; i < player.Inventory.Length; i++)
					{
						player.Inventory[i] = new InventoryItem(r);
					}
					Changed = true;
					break;

				case ServerMessageType.SelectionMade:
					Select((SelectionType)r.ReadU16(), r);
					SendColonyCounts();
					break;

				case ServerMessageType.RequestAreaData:
					SendAreas(from);
					break;

				case ServerMessageType.Chat:
					{
						string line = r.ReadString();
						bool flight;
						if (line.StartsWith("/setflight ") && bool.TryParse(line.Substring("/setflight ".Length).Trim(), out flight))
						{
							using (ByteBuilder b = Begin(ClientMessageType.SetFlight))
							{
								b.Write(flight);
								Send(from, b);
							}
							break;
						}
						using (ByteBuilder b = Begin(ClientMessageType.Chat))
						{
							b.Write((byte)0);
							b.Write(from.Name + ": " + line);
							SendAll(b);
						}
					}
					break;

				case ServerMessageType.SetName:
					from.Name = r.ReadString();
					using (ByteBuilder b = Begin(ClientMessageType.SetNetworkedName))
					{
						from.NetworkID.GetBytes(b);
						b.Write(from.Name);
						SendOthers(from, b);
					}
					break;

				case ServerMessageType.RequestBedCount:
					SendCount(from, ClientMessageType.DataBedCount, world.BedCount);
					break;

				case ServerMessageType.RequestColonistCount:
					SendCount(from, ClientMessageType.DataColonistCount, world.Colonists);
					break;

				case ServerMessageType.RequestLaborerCount:
					SendCount(from, ClientMessageType.DataLaborerCount, world.LaborerCount);
					break;

				case ServerMessageType.RequestFoodUsage:
					SendFoodUsage(from);
					break;

				case ServerMessageType.RequestCraftingLimits:
				case ServerMessageType.RequestSmeltingLimits:
				case ServerMessageType.RequestBakingLimits:
				case ServerMessageType.RequestGrindingLimits:
				case ServerMessageType.RequestMintingLimits:
				case ServerMessageType.RequestShoppingLimits:
					SendLimits(from, Recipes.Get(Recipes.KindOf(type)));
					break;

				case ServerMessageType.SetCraftingLimit:
					{
						ushort result = r.ReadU16();
						world.Limits[result] = r.ReadS32();
						Changed = true;
					}
					break;

				case ServerMessageType.TakePlayerDamage:
					{
						float damage = r.ReadF32();
						if (player.Health > 0f)
						{
							player.Health = System.Math.Max(0f, player.Health - damage);
							SendHealth(from, player);
						}
					}
					break;

				case ServerMessageType.OnPlayerDeathReset:
					player.Health = WorldState.MaxHealth;
					player.Position = world.Spawn;
					using (ByteBuilder b = Begin(ClientMessageType.ReceivePosition))
					{
						b.Write(new Vector3Double(player.Position));
						Send(from, b);
					}
					SendHealth(from, player);
					break;

				case ServerMessageType.Dummy:
					using (ByteBuilder b = Begin(ClientMessageType.Dummy))
					{
						Send(from, b);
					}
					break;

				case ServerMessageType.OnPlayerDeath:
				case ServerMessageType.BufferFlush:
				case ServerMessageType.HitNPC:
					break;

				default:
					Log.WriteWarning<ServerMessageType>("Unhandled message {0}", type);
					break;
			}
		}

		/// <summary>
		/// Sends the chunks of the box from min (inclusive) to max (exclusive), in block coordinates
		/// stepping by 16 and not below y = 0; with a mask, one bool per chunk in x, y, z order says
		/// whether it is wanted.
		/// </summary>
		void SendChunks(Connection to, Vector3Int min, Vector3Int max, ByteReader mask)
		{
			for (int x = min.x; x < max.x; x += 16)
			{
				for (int y = min.y; y < max.y; y += 16)
				{
					for (int z = min.z; z < max.z; z += 16)
					{
						if ((mask != null && !mask.ReadBool()) || y < 0)
						{
							continue;
						}
						Vector3Int chunk = new Vector3Int(x, y, z);
						world.FillChunk(chunk, chunkBlocks);
						using (ByteBuilder b = ByteBuilder.Get())
						{
							ChunkManager.WriteNetworkChunk(b, chunk, chunkBlocks);
							to.Send(b.ToArray());
						}
					}
				}
			}
		}

		/// <summary>
		/// Changes a block for every client; the others hear the placing or removing that the
		/// changing client plays itself. The banner position follows the banner block.
		/// </summary>
		void ChangeBlock(Vector3Int position, ushort type, Connection from)
		{
			if (position.y < 0)
			{
				return;
			}
			ushort old = world.GetBlock(position);
			world.SetBlock(position, type);
			Changed = true;
			using (ByteBuilder b = Begin(ClientMessageType.BlockChange))
			{
				b.Write(position);
				b.Write(type);
				SendAll(b);
			}
			string sound = type != 0 ? ItemTypes.OnAudioPlace(type) : ItemTypes.OnAudioRemove(old);
			if (from != null && sound != null)
			{
				PlayAudio(from, position.Vector, sound);
			}
			bool banner = type == BlockTypes.Builtin.BuiltinBlocks.Banner;
			if (banner || position == world.Banner)
			{
				world.Banner = banner ? position : Vector3Int.invalidPos;
				using (ByteBuilder b = Begin(ClientMessageType.ReceiveBannerPosition))
				{
					b.Write(world.Banner);
					SendAll(b);
				}
			}
			using (ByteBuilder b = Begin(ClientMessageType.DataBedCount))
			{
				b.Write(world.BedCount);
				SendAll(b);
			}
		}

		void PlayAudio(Connection except, Vector3 position, string sound)
		{
			using (ByteBuilder b = Begin(ClientMessageType.PlayAudio))
			{
				b.Write(position);
				b.Write(sound);
				SendOthers(except, b);
			}
		}

		/// <summary>
		/// The other clients see the arrow and hear the shot. It flies straight: the first colonist
		/// whose middle is within a block of its line, before any solid block and 50 blocks, is hit
		/// and dies.
		/// </summary>
		void Shoot(Connection from, Vector3 position, Vector3 direction)
		{
			int id = ++lastProjectileID;
			using (ByteBuilder b = Begin(ClientMessageType.ProjectileUpdate))
			{
				b.Write((byte)WeaponType.Arrow);
				b.Write((byte)WeaponUpdateType.Position);
				b.Write(id);
				b.Write(position);
				b.Write(direction);
				SendOthers(from, b);
			}
			PlayAudio(from, position, "bowShoot");

			direction.Normalize();
			float range = 50f;
			for (float t = 0f; t < range; t += 0.25f)
			{
				if (ItemTypes.Solids[world.GetBlock(new Vector3Int(position + direction * t))])
				{
					range = t;
				}
			}
			int hit = -1;
			for (int i = 0; i < colonists.Count; i++)
			{
				Vector3 body = ColonistPosition(i) + Vector3.up;
				float along = Vector3.Dot(body - position, direction);
				if (along > 0f && along < range && (body - position - direction * along).magnitude < 1f)
				{
					range = along;
					hit = i;
				}
			}
			if (hit >= 0)
			{
				HitNPC(from, id, hit, position + direction * range);
			}
		}

		void HitNPC(Connection from, int projectile, int index, Vector3 point)
		{
			int npc = colonists[index];
			using (ByteBuilder b = Begin(ClientMessageType.ProjectileUpdate))
			{
				b.Write((byte)WeaponType.Arrow);
				b.Write((byte)WeaponUpdateType.Hit);
				b.Write(projectile);
				b.Write(npc);
				b.Write(point - ColonistPosition(index));
				SendOthers(from, b);
			}
			using (ByteBuilder b = Begin(ClientMessageType.NPCRagdoll))
			{
				b.Write(npc);
				SendAll(b);
			}
			colonists.RemoveAt(index);
			world.Colonists--;
			Changed = true;
			SendColonyCounts();
		}

		/// <summary>
		/// The ambience of the flat world's biome, sent when the player enters another chunk column
		/// or day turns to night.
		/// </summary>
		void SendBiome(Connection to, PlayerState player)
		{
			Vector3Int chunk = new Vector3Int(player.Position).ToChunk();
			string area = chunk.x + " " + chunk.z + " " + world.IsDay;
			if (area == to.BiomeArea)
			{
				return;
			}
			to.BiomeArea = area;
			using (ByteBuilder b = Begin(ClientMessageType.ReceiveBiomeData))
			{
				b.Write(world.IsDay);
				b.Write((byte)1);
				b.Write(world.Biome);
				b.Write(1f);
				Send(to, b);
			}
		}

		/// <summary>
		/// Every player's name to a client entering, and its name to the others.
		/// </summary>
		void SendNames(Connection to)
		{
			using (ByteBuilder b = Begin(ClientMessageType.SetNetworkedName))
			{
				foreach (Connection connection in connections)
				{
					if (connection != to)
					{
						connection.NetworkID.GetBytes(b);
						b.Write(connection.Name);
					}
				}
				Send(to, b);
			}
			using (ByteBuilder b = Begin(ClientMessageType.SetNetworkedName))
			{
				to.NetworkID.GetBytes(b);
				b.Write(to.Name);
				SendOthers(to, b);
			}
		}

		void Select(SelectionType selection, ByteReader r)
		{
			AreaType type;
			switch (selection)
			{
				case SelectionType.WheatFarmer: type = AreaType.WheatFarm; break;
				case SelectionType.Forester: type = AreaType.Forestry; break;
				case SelectionType.Miner: type = AreaType.Mine; break;
				case SelectionType.FlaxFarmer: type = AreaType.FlaxFarm; break;
				case SelectionType.BerryFarmer: type = AreaType.BerryFarm; break;
				case SelectionType.BuildArea: type = AreaType.BuildArea; break;
				case SelectionType.DestroyArea: type = AreaType.DestroyArea; break;
				default:
					Vector3Int key = r.ReadVector3Int();
					world.Areas.RemoveAll(area => new Vector3Int(area.Bounds.min) == key);
					Changed = true;
					return;
			}
			JobArea added = new JobArea();
			added.Type = type;
			added.Bounds = r.ReadBounds();
			world.Areas.Add(added);
			Changed = true;
		}

		void SendAreas(Connection to)
		{
			using (ByteBuilder b = Begin(ClientMessageType.ReceiveAreaData))
			{
				foreach (AreaType type in Enum.GetValues(typeof(AreaType)))
				{
					List<JobArea> areas = world.Areas.FindAll(area => area.Type == type);
					if (areas.Count == 0)
					{
						continue;
					}
					b.Write((byte)type);
					b.Write(areas.Count);
					foreach (JobArea area in areas)
					{
						b.Write(area.Bounds.center);
						b.Write(area.Bounds.size);
					}
				}
				Send(to, b);
			}
		}

		void SendColonyCounts()
		{
			foreach (Connection connection in connections.ToArray())
			{
				if (connection.InWorld)
				{
					SendCount(connection, ClientMessageType.DataColonistCount, world.Colonists);
					SendCount(connection, ClientMessageType.DataLaborerCount, world.LaborerCount);
					SendFoodUsage(connection);
				}
			}
		}

		static void SendCount(Connection to, ClientMessageType type, int count)
		{
			using (ByteBuilder b = Begin(type))
			{
				b.Write(count);
				Send(to, b);
			}
		}

		void SendFoodUsage(Connection to)
		{
			using (ByteBuilder b = Begin(ClientMessageType.DataFoodUsage))
			{
				b.Write((float)world.Colonists);
				b.Write(world.MonstersDouble ? 2f : 1f);
				Send(to, b);
			}
		}

		static void SendHealth(Connection to, PlayerState player)
		{
			using (ByteBuilder b = Begin(ClientMessageType.SetPlayerHealth))
			{
				b.Write(player.Health);
				Send(to, b);
			}
		}

		void SendStockpile(Connection to)
		{
			using (ByteBuilder b = Begin(ClientMessageType.StockpileUpdate))
			{
				b.Write(world.Stockpile.Count);
				foreach (InventoryItem item in world.Stockpile)
				{
					item.ToBytes(b);
				}
				Send(to, b);
			}
		}

		void SendStockpileAll()
		{
			foreach (Connection connection in connections.ToArray())
			{
				if (connection.InWorld)
				{
					SendStockpile(connection);
				}
			}
		}

		static void SendGrabbing(Connection to, InventoryItem item)
		{
			using (ByteBuilder b = Begin(ClientMessageType.SetGrabbingItems))
			{
				item.ToBytes(b);
				Send(to, b);
			}
		}

		static void SendRecipes(Connection to)
		{
			List<Recipe> recipes = Recipes.Get("hand");
			using (ByteBuilder b = Begin(ClientMessageType.ReceiveCraftingRecipes))
			{
				b.Write(recipes.Count);
				foreach (Recipe recipe in recipes)
				{
					recipe.Results[0].ToBytes(b);
					b.Write(recipe.Requirements.Count);
					foreach (InventoryItem item in recipe.Requirements)
					{
						item.ToBytes(b);
					}
				}
				Send(to, b);
			}
		}

		void SendLimits(Connection to, List<Recipe> recipes)
		{
			using (ByteBuilder b = Begin(ClientMessageType.ReceiveLimits))
			{
				b.Write(recipes.Count);
				foreach (Recipe recipe in recipes)
				{
					b.Write(recipe.Requirements.Count);
					foreach (InventoryItem item in recipe.Requirements)
					{
						item.ToBytes(b);
					}
					b.Write(recipe.Results.Count);
					foreach (InventoryItem item in recipe.Results)
					{
						item.ToBytes(b);
					}
					b.Write(world.GetLimit(recipe.Results[0].Type));
				}
				Send(to, b);
			}
		}
	}
}
