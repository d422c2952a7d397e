/*
 * Drives the in-game Player through text commands sent to the shared InGameFixture, then checks
 * the "text" dump of the widget tree against what each menu, toggle and crafting-limit row should
 * show. Every test begins in the world entered by the constructor. It presses keys or calls
 * methods by name, then reads widget lines back. The crafting-limit test also reads the messages
 * sent to the server. The fixture is shared by all tests in the class, so each test closes what it
 * opened (F1, I, Escape) and leaves the next test in first-person play.
 */
using ColonySurvival.Client.Scenes.MainMenu.Base;
using ColonySurvival.Client.UI.Ingame;
using General.Networking;
using Player;
using Welremex;
using Xunit;
using FirstPerson = ColonySurvival.Client.Scenes.Ingame.FirstPerson;

namespace Game.Tests;

// Issue 17: what a person sees and clicks in the Player matches the code's wiring, in a world
// entered from the main menu.
public class PlayerWiringTests : IClassFixture<InGameFixture>
{
	/// <summary>
	/// One fixture instance serves every test in the class, so menu state left open by one test is
	/// seen by the next.
	/// </summary>
	readonly InGameFixture game;

	public PlayerWiringTests(InGameFixture game)
	{
		this.game = game;
		// xUnit builds a new instance of the class for each test, so this runs before every test
		// even though the fixture is shared.
		game.Enter();
	}

	/// <summary>
	/// The two frames after the key press let the press be handled and the UI change land before
	/// the next command reads the dump.
	/// </summary>
	void Press(string key)
	{
		game.Command("key press " + key);
		game.Frames(2);
	}

	// The values of the crafting-limit rows' widgets, in the order the screen shows them.
	string[] LimitWidgets() => game.Command("text").Split('\n').Where(l => l.Contains("ItemPrototype(Clone)/Used")).Select(l => l.Substring(l.LastIndexOf(": ") + 2)).ToArray();

	[Fact]
	public void TheQuickStartGuidesToggleWritesAndRemovesItsMarker()
	{
		// The path is relative to the working folder: switching the toggle on must create this
		// file, and switching it off must delete it.
		const string marker = "gamedata/savegames/donotshowquickstart";
		Press("F1");
		// Three Next calls move the guide from its first page to Page4, where the asserted
		// DoNotShowAgain toggle lives.
		for (int i = 0; i < 3; i++)
			game.Command("call PopupQuickStart Next");
		game.Command("set PopupQuickStart DoNotShowAgain on");
		Assert.True(File.Exists(marker));
		Assert.Contains("[Toggle] InGameMenu/QuickStart/Page4/DoNotShowAgain: on", game.Command("text"));
		game.Command("set PopupQuickStart DoNotShowAgain off");
		Assert.False(File.Exists(marker));
		// This closes the guide that the first F1 opened.
		Press("F1");
	}

	[Fact]
	public void TheRecipesShowWithTheInventoryMenuOnly()
	{
		Assert.DoesNotContain("Crafting/", game.Command("text"));
		Press("I");
		// The escaped parentheses match "(Clone)" literally; at least one recipe row must show
		// Amount 2.
		Assert.Matches("InGameMenu/Inventory/Crafting/.*Prototype\\(Clone\\)/Amount: 2", game.Command("text"));
		Press("I");
		Assert.DoesNotContain("Crafting/", game.Command("text"));
	}

	[Fact]
	public void TheEscapeMenuShowsItsButtonsAndHidesThemUnderASubmenu()
	{
		Press("Escape");
		string[] labels = { "ReturnToGame/Label: Return to game", "Settings/Label: Settings", "Info/Label: Info", "ReturnToMainMenu/Label: Return to main menu", "QuitToDesktop/Label: Quit" };
		Assert.All(labels, label => Assert.Contains("EscapeMenu/Buttons/" + label, game.Command("text")));
		// Info opens a submenu that hides the button list. The first Escape brings the buttons
		// back, and the second leaves the menu for first-person play.
		game.Command("call EscapeMenu.ManagementObject OnButtonInfo");
		game.Frames(2);
		Assert.DoesNotContain("EscapeMenu/Buttons", game.Command("text"));
		Press("Escape");
		Assert.Contains("EscapeMenu/Buttons/Info/Label: Info", game.Command("text"));
		Press("Escape");
		Assert.Equal(FirstPerson.SceneStateIngame.FirstPerson, FirstPerson.ManagementObject.GetState());
	}

	[Fact]
	public void ACraftingLimitTypedMovesTheSliderAndOneSlidMovesTheField()
	{
		// The desired type is set before the popup opens, so the popup builds its rows for
		// crafting limits.
		PopupCraftingLimit.SetDesiredType(PopupCraftingLimit.EDesiredType.Crafting);
		FirstPerson.ManagementObject.ActivatePopup("CraftingLimits");
		// The limit rows are filled in after activation, so this waits for four Used widgets and
		// prints the dump on failure. The first two are the first row's slider value and its
		// quoted input text.
		Assert.True(game.WaitUntil(() => LimitWidgets().Length == 4, 5), game.Command("text"));
		// Earlier messages are dropped so that only the SetCraftingLimit messages from the two
		// changes below are counted.
		game.ClearSent();

		game.Command("set PopupCraftingLimitItem UsedInput 25");
		// Field and slider use different scales. Typing 25 puts the slider at 19, and sliding to
		// 20 makes the field read 29.
		Assert.Equal(new[] { "19", "\"25\"" }, LimitWidgets().Take(2));
		game.Command("set PopupCraftingLimitItem UsedSlider 20");
		Assert.Equal(new[] { "20", "\"29\"" }, LimitWidgets().Take(2));
		List<ByteReader> sent = game.Sent(ServerMessageType.SetCraftingLimit);
		// Each change sends one message. The leading u16 is skipped and the next 32-bit value is
		// the limit: 25, then 29.
		Assert.Equal(new[] { 25, 29 }, sent.Select(b => { b.ReadU16(); return b.ReadS32(); }));
		Press("Escape");
	}
}

// Lists show and count in layout order: a sorted list as sorted, its first row as #1.
public class PlayerLayoutTests
{
	/// <summary>
	/// Fails the test with the command and its reply whenever the reply begins with "Error".
	/// </summary>
	static string Run(string line)
	{
		string output = Host.Command(line);
		Assert.False(output.StartsWith("Error"), line + " -> " + output);
		return output;
	}

	/// <summary>
	/// Row names are read from the dump in screen order, which is the order being checked.
	/// </summary>
	static string[] Names() => Run("text").Split('\n').Where(l => l.Contains("ItemPrototype(Clone)/Name: ")).Select(l => l.Substring(l.IndexOf("Name: ") + 6)).ToArray();

	[Fact]
	public void ASortedWorldListShowsSortedAndItsFirstRowIsTheFirstClicked()
	{
		// Both folders exist before the Player starts, so the load list includes them.
		string[] worlds = { "Zz Layout A", "Zz Layout B" };
		foreach (string world in worlds)
			Directory.CreateDirectory("gamedata/savegames/" + world);
		PlayerStartTests.Start();
		try
		{
			// The menu state is cast to int because the command line takes the sub-menu as a
			// number.
			Run("call MainMenu.Base.ManagementObject LoadMenuSub " + (int)SceneStateMainMenu.Singleplayer);
			Run("frames 2");
			// Sub-menu index 1 shows the load list that the LoadingMenu calls below act on.
			Run("call SingleplayerMenu SetSubMenuIndex 1");
			Run("frames 1");
			Run("call LoadingMenu SortAlphabet");
			// The first sort is ascending by current culture. The second reverses it, so "Zz
			// Layout B" and then "Zz Layout A" lead, provided no other world name sorts after
			// them.
			Assert.Equal(Names().Order(StringComparer.CurrentCulture), Names());
			Run("call LoadingMenu SortAlphabet");
			Assert.Equal(worlds.Reverse(), Names().Take(2));

			// Row #1 counts in layout order, so after the descending sort it is B. Deleting it
			// leaves only A for the finally block to remove.
			Run("click LoadingMenuItem#1");
			Run("call LoadingMenu DeleteWorld");
			Assert.False(Directory.Exists("gamedata/savegames/Zz Layout B"));
		}
		finally
		{
			Directory.Delete("gamedata/savegames/Zz Layout A", true);
			// Returns to the base main menu if a sub-menu is still open, so later tests start
			// there.
			if (ManagementObject.GetState() != SceneStateMainMenu.Base)
				ManagementObject.TryClearMainMenuSub();
			Run("frames 2");
		}
	}
}
