using System.Globalization;
using ColonySurvival.Client.UI.Ingame;
using General.Networking;
using UnityEngine;
using Welremex;
using Welremex.AI.Areas;
using Xunit;
using Vector3Int = Welremex.Vector3Int;

namespace Game.Tests;

// Issue 11's moving, health, building, inventory, crafting-limit and tool jobs, in a world entered
// from the Player's main menu against the server stand-in. Each test stands on its own spot of the
// flat world, facing +z.
public class InGameTestsA : IClassFixture<InGameFixture>
{
	readonly InGameFixture game;

	public InGameTestsA(InGameFixture game)
	{
		this.game = game;
		game.Enter();
	}

	static ushort Type(string name) => ItemTypes.IndexLookup.GetIndex(name);

	static ushort At(int x, int y, int z)
	{
		Data.World.TryGetTypeAt(new Vector3Int(x, y, z), out ushort type);
		return type;
	}

	// The first air layer of the flat world.
	static int Ground
	{
		get
		{
			int y = 0;
			while (At(100, y, 100) != 0)
				y++;
			return y;
		}
	}

	static double Eye => PlayerBody.PositionReal.y;

	// The server is asked to change a block; its BlockChange comes back to the client.
	void Place(int x, int y, int z, string name)
	{
		using (ByteBuilder b = ByteBuilder.Get())
		{
			b.Write((ushort)ServerMessageType.ChangeBlock);
			b.Write(new Vector3Int(x, y, z));
			b.Write(Type(name));
			ClientWrapper.Send(b.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
		}
		Assert.True(game.WaitUntil(() => At(x, y, z) == Type(name), 10), "no BlockChange for " + name);
	}

	// The server puts the player on (x, feet, z); the body settles on what is below.
	void Stand(int x, int z, int feet = -1)
	{
		feet = feet < 0 ? Ground : feet;
		game.Receive(ClientMessageType.ReceivePosition, b => b.Write(new Vector3Double(x, feet, z)));
		Assert.True(game.WaitUntil(() => System.Math.Abs(Eye - feet - 1.008) < 0.02, 5), "did not land: " + PlayerBody.PositionReal);
		game.Frames(3);
	}

	// Moves the mouse until the view is pitched by that many degrees (negative looks down).
	void Pitch(float degrees)
	{
		for (int i = 0; i < 300; i++)
		{
			float now = (float)(System.Math.Asin(Camera.main.transform.forward.y) * 180 / System.Math.PI);
			if (System.Math.Abs(now - degrees) < 2f)
			{
				game.Frames(10);
				return;
			}
			game.Command("axis Mouse Y " + Mathf.Clamp((degrees - now) * 0.3f, -10f, 10f).ToString(CultureInfo.InvariantCulture));
			game.Frames(1);
		}
		Assert.Fail("could not pitch to " + degrees);
	}

	// Stands on (x, z) looking 60 degrees down: at the top of the ground block (x, Ground - 1, z + 1).
	void Aim(int x, int z, int feet = -1)
	{
		Stand(x, z, feet);
		Pitch(-60);
		Assert.True(PlayerBody.TryRaycast(VoxelPhysics.RayCastType.Voxels | VoxelPhysics.RayCastType.HitNonSolidVoxel, out VoxelPhysics.VoxelRayCastHit hit));
		Assert.Equal(new Vector3Int(x, (feet < 0 ? Ground : feet) - 1, z + 1), hit.voxelHit);
	}

	void Press(string key)
	{
		game.Command("key press " + key);
		game.Frames(2);
	}

	void Hold(string key, int frames)
	{
		game.Command("key hold " + key);
		game.Frames(frames);
		game.Command("key release " + key);
		game.Frames(1);
	}

	void GiveInventory(params (string name, int amount)[] items)
	{
		game.Receive(ClientMessageType.InventoryUpdate, b =>
		{
			for (int i = 0; i < Inventory.SIZE; i++)
				(i < items.Length && items[i].name != null ? new InventoryItem(Type(items[i].name), items[i].amount) : InventoryItem.Empty).ToBytes(b);
		});
		game.Frames(1);
	}

	bool PopupOpen(string name) => InGameMenu.Instance.IsActivePopup(name);

	[Fact]
	public void WalkingJumpingAndFlyingMoveTheBodyWhichStopsAtBlocksAndIsSentAndTheWorldFollows()
	{
		int g = Ground;
		Place(20, g, 3, "stoneblock");
		Place(20, g + 1, 3, "stoneblock");
		Stand(20, 0);
		Pitch(0);
		double rest = Eye;
		game.ClearSent();

		// Walking forward stops at the wall's face (z 2.5) less the body's half depth.
		Hold("W", 90);
		Assert.InRange(PlayerBody.PositionReal.z, 2.1, 2.21);
		Assert.Equal(20, PlayerBody.PositionReal.x, 2);
		Assert.Equal(rest, Eye, 2);
		Vector3 sent = game.Sent(ServerMessageType.UpdatePlayerPosition).Last().ReadVector3Single();
		Assert.Equal(rest - 1, sent.y, 2);
		Assert.InRange(sent.z, 1.5, 2.21);

		// A jump rises about a block and lands again.
		game.Command("key press Space");
		double top = rest;
		Assert.True(game.WaitUntil(() => (top = System.Math.Max(top, Eye)) > rest + 0.7 && Eye < rest + 0.01, 3));

		// Flight needs the server's SetFlight; then the body climbs and hangs without gravity.
		Press("F");
		Assert.Contains("/setflight true", game.Command("text"));
		Hold("Q", 30);
		Assert.Equal(rest, Eye, 2);
		game.Receive(ClientMessageType.SetFlight, b => b.Write(true));
		Press("F");
		Hold("Q", 45);
		double flying = Eye;
		Assert.True(flying > rest + 5, "flew to " + flying);
		game.Frames(20);
		Assert.Equal(flying, Eye, 3);

		// Crossing into the next chunk row asks the server for the slab that comes into range.
		game.ClearSent();
		game.Command("key hold W");
		game.Command("key hold LeftShift");
		Assert.True(game.WaitUntil(() => PlayerBody.PositionReal.z > 17, 5));
		game.Command("key release W");
		game.Command("key release LeftShift");
		int slab = 256;
		Assert.Contains(game.Sent(ServerMessageType.RequestChunkBox), r => r.ReadVector3Int().z == slab && r.ReadVector3Int().z == slab + 16);
		Assert.True(game.WaitUntil(() => Data.World.GetChunk(new Vector3Int(16, 0, slab)).chunkType >= ChunkType.Data, 10));
		Assert.Equal(Type("stoneblock"), At(16, 0, slab));
		Press("F");
	}
}
