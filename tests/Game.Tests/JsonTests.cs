/*
 * Exercises the client's JSON-backed state. Settings must round-trip through client.json, and the
 * version tracker must run its updater chain once and log its steps to clientversion.json. Item
 * types take indices from types.json and a world's saved table, and JSON.Deserialize and the node
 * accessors convert values as asked. The tests share the gamedata folder with the other test
 * classes, so each one deletes or restores the files it wrote and resets the static state it
 * touched in finally.
 */
using System.Reflection;
using System.Text.RegularExpressions;
using ColonySurvival.Client.Scenes.MainMenu.Base;
using UnityEngine;
using Welremex;
using Welremex.JSON;
using Welremex.UI.SettingsMenu;
using Xunit;

namespace Game.Tests;

public class JsonTests
{
	const string Settings = "gamedata/savegames/client.json";
	const string VersionFile = "gamedata/savegames/clientversion.json";

	[Fact]
	public void SettingsAreSavedAndReadBackWithDefaultsForMissingEntries()
	{
		// With client.json gone, ReloadSettings loads the defaults, which is why FieldOfView reads
		// 60.
		File.Delete(Settings);
		SavedVariables.Variables v = SavedVariables.Get;
		try
		{
			v.ReloadSettings();
			Assert.Equal(60, v.FieldOfView);
			v.FieldOfView = 75;
			v.MouseSensitivityX = 0.25f;
			v.AmbientReflections = SettingsVideo.AmbientReflectionType.None;
			v.Bloom = false;
			v.KeyBindings[InputManager.KeyEntries.Jump] = KeyCode.J;
			v.Serialize();
			JSONNode root = JSON.Deserialize(Settings);
			// Bloom was saved as false; removing it from the file makes it read back as its
			// default, true.
			root.RemoveChild("Bloom");
			JSON.Serialize(Settings, root);

			v.ReloadSettings();
			Assert.Equal(75, v.FieldOfView);
			Assert.Equal(0.25f, v.MouseSensitivityX);
			Assert.Equal(SettingsVideo.AmbientReflectionType.None, v.AmbientReflections);
			Assert.True(v.Bloom);
			Assert.Equal(KeyCode.J, v.KeyBindings[InputManager.KeyEntries.Jump]);
			// MoveForward was never rebound, so its default W holds beside the saved Jump binding.
			Assert.Equal(KeyCode.W, v.KeyBindings[InputManager.KeyEntries.MoveForward]);
		}
		finally
		{
			File.Delete(Settings);
			// Reloading after the delete leaves the shared settings object on its defaults for
			// later tests.
			v.ReloadSettings();
		}
	}

	[Fact]
	public void VersionTrackerRunsTheUpdatersOnce()
	{
		try
		{
			// First start: the 0.0.0 updater goes straight to the current version.
			File.Delete(VersionFile);
			CheckVersion();
			JSONNode root = JSON.Deserialize(VersionFile);
			Assert.True(new VersionTracker.Version(root["version"]) == VersionTrackerClient.CurrentVersion);
			// The first-start updater logs a header line, then one line for each thing it deletes:
			// the cache folder, client.json and the quick start marker.
			Assert.Equal(new[] { "Running updater from 0.0.0 to 0.2.0. Want to go to 0.2.0", "Deleted gamedata/cache", "Deleted gamedata/savegames/client.json", "Deleted gamedata/savegames/donotshowquickstart" },
				root["logs"].LoopArray().Select(n => n.GetAs<string>()));
			Assert.False(Directory.Exists("gamedata/cache"));
			// A second check must leave the file byte for byte unchanged, which shows that no
			// updater runs once the version is current.
			string written = File.ReadAllText(VersionFile);
			CheckVersion();
			Assert.Equal(written, File.ReadAllText(VersionFile));

			// Old version: the chain from 0.1.9 resets the dev keys and queues the info menu.
			File.WriteAllText(VersionFile, "{\"version\": {\"Major\": 0, \"Minor\": 1, \"Build\": 9}, \"logs\": []}");
			// ToggleStats is one of the dev keys the chain resets, and Jump is not, so only the
			// first should be dropped.
			File.WriteAllText(Settings, "{\"controls\": {\"ToggleStats\": \"F3\", \"Jump\": \"Space\"}}");
			CheckVersion();
			root = JSON.Deserialize(VersionFile);
			Assert.True(new VersionTracker.Version(root["version"]) == VersionTrackerClient.CurrentVersion);
			Assert.Equal(10, root["logs"].ChildCount);
			Assert.Equal("Resetted dev buttons of F2-F7 so they default to F4-F9", root["logs"][1].GetAs<string>());
			JSONNode controls = JSON.Deserialize(Settings)["controls"];
			Assert.False(controls.HasChild("ToggleStats"));
			Assert.True(controls.HasChild("Jump"));
			Assert.Equal(2, InfoMenuManager.QueuedOpen);
		}
		finally
		{
			Directory.CreateDirectory("gamedata/cache");
			// Clears the queued info menu and the queued sub menu, so the main menu opens normally
			// for other tests.
			InfoMenuManager.QueuedOpen = -1;
			ManagementObject.QueuedSubMenu = SceneStateMainMenu.Base;
			File.Delete(VersionFile);
			File.Delete(Settings);
		}
	}

	// CheckVersion drops its updater table when done, as the program runs it once.
	static void CheckVersion()
	{
		// Puts a new empty instance of the private versionUpdaters field's own type in place of
		// the dropped table, so the client can register and run its updaters again in this
		// process.
		FieldInfo updaters = typeof(VersionTracker).GetField("versionUpdaters", BindingFlags.NonPublic | BindingFlags.Static);
		updaters.SetValue(null, Activator.CreateInstance(updaters.FieldType));
		VersionTrackerClient.CheckVersion();
	}

	[Fact]
	public void ItemTypesAreNumberedInFileOrderAndKeepTheirSavedIndices()
	{
		// BuiltinBlocks.ResolveIndices looks up every builtin name, so the file holds them all.
		string builtin = File.ReadAllText(Path.Combine(TestSetup.RepoRoot, "src/BlockTypes/Builtin/BuiltinBlocks.cs"));
		List<string> names = new List<string> { "air", "crate" };
		// The regex captures the quoted argument of each ToIndex call; air and crate go first so
		// that they take 0 and 1.
		names.AddRange(Regex.Matches(builtin, "ToIndex\\(\"([^\"]+)\"\\)").Select(m => m.Groups[1].Value));
		// When there was no types.json, original is null and finally deletes the written file
		// instead of restoring it.
		string original = File.Exists("gamedata/types.json") ? File.ReadAllText("gamedata/types.json") : null;
		try
		{
			WriteTypes(names);
			// With the true flag, indices follow the file order exactly: the name at position n
			// gets index n.
			ItemTypes.ReadTypes("testworld", true);
			Assert.Equal(Enumerable.Range(0, names.Count), names.Select(n => (int)ItemTypes.IndexLookup.GetIndex(n)));

			// Loading the world again reads the saved table first: old names keep their index
			// whatever the file order, a new one takes the next free index.
			WriteTypes(new[] { "newtype" }.Concat(Enumerable.Reverse(names)));
			ItemTypes.ReadTypes("testworld", false);
			// air and crate keep 0 and 1 although the file now lists them last, and newtype,
			// listed first, gets names.Count, the first unused index.
			Assert.Equal((0, 1, names.Count), (ItemTypes.IndexLookup.GetIndex("air"), ItemTypes.IndexLookup.GetIndex("crate"), ItemTypes.IndexLookup.GetIndex("newtype")));

			// The table as the server sends it.
			ByteBuilder builder = ByteBuilder.Get();
			// Writing the lookup to bytes and reading it back must keep the same indices.
			ItemTypes.WriteIndexLookup(builder);
			ItemTypes.ReadTypes(ByteReader.Get(builder.ToArray()));
			Assert.Equal((0, names.Count), (ItemTypes.IndexLookup.GetIndex("air"), ItemTypes.IndexLookup.GetIndex("newtype")));
		}
		finally
		{
			// The world reads above leave a testworld save folder, removed here with its contents.
			Directory.Delete("gamedata/savegames/testworld", true);
			if (original == null)
				File.Delete("gamedata/types.json");
			else
				File.WriteAllText("gamedata/types.json", original);
		}
	}

	static void WriteTypes(IEnumerable<string> names)
	{
		// Each type gets an empty definition, so only the names and their order matter.
		File.WriteAllText("gamedata/types.json", "{" + string.Join(",", names.Select(n => "\"" + n + "\": {}")) + "}");
	}

	[Fact]
	public void DeserializeFailsSoftlyAndValuesConvertAsAsked()
	{
		// A missing file makes Deserialize return false and set node to null instead of throwing.
		Assert.False(JSON.Deserialize("gamedata/missing.json", out JSONNode node, false));
		Assert.Null(node);
		// The JSON is cut off after a key, so parsing fails and Deserialize returns false.
		File.WriteAllText("broken.json", "{\"a\": ");
		Assert.False(JSON.Deserialize("broken.json", out node, true));
		File.WriteAllText("values.json", "{\"n\": 3, \"k\": 2, \"e\": \"Sprint\", \"s\": true}");
		try
		{
			node = JSON.Deserialize("values.json");
			Assert.Equal((ushort)3, node.GetAs<ushort>("n"));
			// The number 3 reads as a ushort and as the string "3"; the integer 2 casts to the
			// enum, and "Sprint" maps to the enum member of that name.
			Assert.Equal("3", node.GetAs<string>("n"));
			Assert.Equal((InputManager.KeyEntries)2, node.GetAs<InputManager.KeyEntries>("k"));
			Assert.Equal(InputManager.KeyEntries.Sprint, node["e"].GetAs<InputManager.KeyEntries>());
			Assert.IsType<bool>(node["s"].GetObject());
			// TryGetAs reports a missing key by returning false, while the indexer throws.
			Assert.False(node.TryGetAs("missing", out int _));
			Assert.Throws<KeyNotFoundException>(() => node["missing"]);
		}
		finally
		{
			File.Delete("broken.json");
			File.Delete("values.json");
		}
	}
}
