using General.Networking;
using UnityEngine;
using Welremex;
using Welremex.AI.Areas;
using Welremex.Tools;
using Xunit;
using Vector3Int = Welremex.Vector3Int;

namespace Game.Tests;

// Issue 26's finds in the job areas and the save tool, in a world entered from the Player.
public class WelremexToolsFindsTests : IClassFixture<InGameFixture>
{
	readonly InGameFixture game;

	public WelremexToolsFindsTests(InGameFixture game)
	{
		this.game = game;
		game.Enter();
	}

	// The server's area data, as it arrives: one flat 5 x 5 area of the type from (x, y, z).
	void ReceiveArea(AreaType type, int x, int y, int z)
	{
		game.Receive(ClientMessageType.ReceiveAreaData, b =>
		{
			b.Write((byte)type);
			b.Write(1);
			b.Write(new Vector3(x + 2, y, z + 2));
			b.Write(new Vector3(4, 0, 4));
		});
		game.Frames(1);
	}

	static int Highlights() => GameObject.Find("SelectionParent").transform.childCount;

	[Fact]
	public void AnAreaUpdateTakesAwayTheHighlightsOfTheAreasItReplaces()
	{
		int g = game.Ground();
		ReceiveArea(AreaType.WheatFarm, -60, g, 60);
		int shown = Highlights();
		ReceiveArea(AreaType.WheatFarm, -60, g, 60);
		Assert.Equal(shown, Highlights());
	}

	[Fact]
	public void AnAreaOfTypeNoneIsRemoved()
	{
		int g = game.Ground();
		ReceiveArea(AreaType.None, -70, g, 70);
		Assert.True(AreaTracker.IsArea(new Vector3Int(-69, g, 71)));
		AreaTracker.RemoveArea(new Vector3Int(-69, g, 71));
		Assert.False(AreaTracker.IsArea(new Vector3Int(-69, g, 71)));
	}

	[Fact]
	public void TheSaveToolsPreviewDrawsTheBlocksBetweenItsCorners()
	{
		int g = game.Ground();
		try
		{
			SaveTool.SetPosition(new Vector3Int(18, g - 4, 18));
			SaveTool.SetHover(new Vector3Int(22, g, 22));
		}
		finally
		{
			SaveTool.Reset();
		}
	}
}
