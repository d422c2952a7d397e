using UnityEngine;
using Welremex;
using Xunit;
using Vector3Int = Welremex.Vector3Int;

namespace Game.Tests;

public class WelremexTypesTests
{
	[Fact]
	public void PositionGoesToItsChunkAndBack()
	{
		// Blocks are centred on integers: -0.6 lies in block -1, 15.6 in block 16.
		Vector3Int block = new Vector3Int(new Vector3(-0.6f, 17.4f, 15.6f));
		Assert.Equal(new Vector3Int(-1, 17, 16), block);
		Vector3Int chunk = block.ToChunk();
		Assert.Equal(new Vector3Int(-16, 16, 16), chunk);
		Vector3Byte local = block.ToChunkLocal();
		Assert.Equal((15, 1, 0), (local.x, local.y, local.z));
		Assert.Equal(block, local.ToWorld(chunk));
		// A step out of the chunk stays a true offset into the neighbour.
		Vector3Byte outside = local.Add(1, 0, -1);
		Assert.False(outside.IsInBounds);
		Assert.Equal(block.Add(1, 0, -1), outside.ToWorld(chunk));

		FloatingOrigin.SetOriginTo(new Vector3(40f, 0f, -5f));
		try
		{
			Assert.Equal(new Vector3Int(32, -16, -16), FloatingOrigin.Origin);
			Assert.Equal(block, FloatingOrigin.FakeToReal(FloatingOrigin.RealToFake(block)));
			Assert.Equal(block + FloatingOrigin.Origin, FloatingOrigin.FakeToReal(block.Vector).ToVector3Int);
		}
		finally
		{
			FloatingOrigin.SetOriginTo(new Vector3(1f, 1f, 1f));
		}
		Assert.Equal(Vector3Int.zero, FloatingOrigin.Origin);
	}

	[Fact]
	public void WorldBoxRulesUseEveryComponent()
	{
		// World.InRange: min inclusive, max exclusive, on all three axes.
		Vector3Int min = new Vector3Int(-256, 0, -256), max = new Vector3Int(256, 272, 256);
		Assert.True(new Vector3Int(-256, 0, 240) >= min && new Vector3Int(-256, 0, 240) < max);
		Assert.False(new Vector3Int(0, 272, 0) < max);
		// World.ChunkToIndex wraps negative chunks round: chunk x -16 lands in slot 31.
		Assert.Equal(new Vector3Int(31, 1, 0), Vector3Int.AndBitwise(new Vector3Int(-16, 16, 0) / 16, new Vector3Int(31, 31, 31)));
		// World.UpdatePosition shifts by the position truncated toward zero to 256s.
		Vector3Int pos = new Vector3Int(300, -300, -600);
		Assert.Equal(new Vector3Int(256, -256, -512), pos - pos % 256);
		Assert.Equal(16, new Vector3Int(3, -16, 8).MaxPartAbs);
		Assert.False(Vector3Int.invalidPos.IsValid);
	}

	[Fact]
	public void ChangeTypeReadsSettingStrings()
	{
		Assert.Equal(0.03f, "0.03".ChangeType<float>());
		Assert.Equal(-1, "-1".ChangeType<int>());
		Assert.True("True".ChangeType<bool>());
		Assert.Equal(InputManager.KeyEntries.Sprint, "Sprint".ChangeType<InputManager.KeyEntries>());
		Assert.Equal("Sprint", Extensions.ChangeType<string>(InputManager.KeyEntries.Sprint));
		Assert.Throws<ArgumentException>(() => "NoSuchKey".ChangeType<InputManager.KeyEntries>());
	}
}
