/*
 * Loads the shipped gamedata through the game's static loaders inside Logged, which captures
 * Console output and fails on any [Error], [Warning] or [Exception] tag. A Player started earlier
 * in the same run may already have filled those statics. So each test swaps them out by reflection
 * (emptied dictionaries, fresh hook lists, new cache lists) and puts the earlier values back in
 * finally. SourceMatches scans the src tree for literal sound names and text keys, so the data is
 * checked against what the code asks for.
 */
using System.Collections;
using System.Reflection;
using System.Text.RegularExpressions;
using BlockTypes.Builtin;
using General.Settings;
using UnityEngine;
using UnityEngine.UI;
using Welremex.JSON;
using Welremex.UI.Localization;
using Welremex.UI.SettingsMenu;
using Xunit;
using LoadingScreen = ColonySurvival.Client.Scenes.LoadingScreen.ManagementObject;

namespace Game.Tests;

// The shipped gamedata/ read through the game's own loaders: each must load without an error,
// warning or exception in the log.
public class GamedataTests
{
	/// <summary>
	/// Public and non-public together let Field reach private static members.
	/// </summary>
	const BindingFlags Static = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;

	static string Logged(Action action)
	{
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		// Console.Out is restored in finally, so later output still reaches the console when the
		// action throws; in that case the exception propagates and the log is not checked.
		try { action(); }
		finally { Console.SetOut(console); }
		string text = log.ToString();
		Assert.DoesNotMatch(@"\[(Error|Warning|Exception)\]", text);
		return text;
	}

	static object Field(Type type, string name) => type.GetField(name, Static).GetValue(null);

	// Empties what the game loads once per program (a Player started earlier in this run has
	// filled it) and returns what puts the program's own entries back.
	static Action Emptied(IDictionary loaded)
	{
		(object Key, object Value)[] kept = loaded.Keys.Cast<object>().Select(key => (key, loaded[key])).ToArray();
		// The pairs are copied into an array first; clearing the live dictionary would otherwise
		// lose them.
		loaded.Clear();
		return () =>
		{
			// Whatever the test loaded is cleared before the kept pairs are re-added, because Add
			// throws on a key that is already present.
			loaded.Clear();
			foreach ((object key, object value) in kept)
				loaded.Add(key, value);
		};
	}

	/// <summary>
	/// Group 1 of each match across every .cs file under src; Distinct drops repeats and keeps the
	/// first occurrence of each.
	/// </summary>
	static IEnumerable<string> SourceMatches(string pattern) =>
		Directory.GetFiles(Path.Combine(TestSetup.RepoRoot, "src"), "*.cs", SearchOption.AllDirectories)
			.SelectMany(f => Regex.Matches(File.ReadAllText(f), pattern).Select(m => m.Groups[1].Value)).Distinct();

	[Fact]
	public void SettingsHoldEverySectionAndKeyTheCodeReads()
	{
		Logged(() =>
		{
			Assert.Equal(12, new PlayerBody.Variables().BodyPoints.Count);
			Assert.Equal(FogMode.Linear, new WaterFog.Variables().FogMode);
			Assert.True(new Scenes.ConnectionScreen.ConnectionScreenSteam.Variables().SteamConnectingTimeoutSeconds > 0);
			Assert.True(new InputProcessor.Variables().AutoBuildCooldown > 0);
			Assert.True(new SmoothMouseLook.Variables().SpecialSmoothingX > 0);
			Assert.True(new SettingsVideo.ClientAdvancedVariables().BloomIntensity > 0);
			VariablesHelper shots = new VariablesHelper("gamedata/settings/client.json", "Screenshots");
			Assert.Equal("png", shots.GetAs<string>("NoInterfaceFileType"));
			// The key is passed as the message, so a failure names the missing key.
			foreach (string key in new[] { "CaptureInterface", "CaptureInterfaceSizeMultiplier", "NoInterfaceResolutionX", "NoInterfaceResolutionY", "NoInterfaceJPGQuality" })
				Assert.True(shots.TryGetAs(key, out string _), key);
		});
	}

	[Fact]
	public void TypesResolveEveryBuiltinBlockWithItsTexturesMeshesAndLights()
	{
		// The hooks the loading screen adds, once each (a Player started in this run has added them already).
		List<Action> before = ItemTypes.OnBeforeLoadingTypes, after = ItemTypes.OnAfterLoadingTypes;
		List<Action<ItemTypes.ItemTypeRaw>> process = ItemTypes.OnProcessType;
		// The hook lists are replaced rather than appended to, so each hook runs exactly once even
		// when a Player has already added its own.
		ItemTypes.OnBeforeLoadingTypes = new List<Action> { ItemTypesClient.Clear };
		ItemTypes.OnAfterLoadingTypes = new List<Action> { ItemTypesClient.InitializeActionTable, Rendering.ResolveImports };
		ItemTypes.OnProcessType = new List<Action<ItemTypes.ItemTypeRaw>>(process);
		// OnProcessType keeps the earlier hooks in a copy; ProcessType is added only when it is
		// absent, so it is not registered twice.
		if (!process.Contains(ItemTypesClient.ProcessType))
			ItemTypes.OnProcessType.Add(ItemTypesClient.ProcessType);
		Action restoreLookup = Emptied((IDictionary)Field(typeof(TerrainMaterial), "Lookup"));
		try
		{
			Logged(() =>
			{
				TerrainMaterial.Initialize();
				WaterMaterial.Initialize();
				Rendering.Initialize();
				// The second argument is passed as true; the savegames folder of the same name is
				// deleted in finally.
				ItemTypes.ReadTypes("gamedata-test", true);
			});
			Assert.Equal(BuiltinBlocks.Air, ItemTypes.IndexLookup.GetIndex("air"));
			Assert.NotEqual(BuiltinBlocks.Dirt, BuiltinBlocks.TorchYP);
			Assert.True(ItemTypesClient.HasCustomMesh[BuiltinBlocks.TorchXP] && ItemTypesClient.Rotatable[ItemTypes.IndexLookup.GetIndex("furnace")]);
			Assert.True(ItemTypesClient.RequiresSpecialLoad(BuiltinBlocks.OvenLitZN));
			Assert.False(ItemTypes.Solids[BuiltinBlocks.Water]);
			Assert.True(ItemTypes.GetCustomData("torch")["range"].GetAs<float>() > 0);
			Assert.True(ItemTypes.GetCustomData("furnace")["side"]["range"].GetAs<float>() > 0);
			Assert.True(ItemTypes.GetCustomData("oven")["range"].GetAs<float>() > 0);
		}
		finally
		{
			(ItemTypes.OnBeforeLoadingTypes, ItemTypes.OnAfterLoadingTypes, ItemTypes.OnProcessType) = (before, after, process);
			restoreLookup();
			if (Directory.Exists("gamedata/savegames/gamedata-test"))
				Directory.Delete("gamedata/savegames/gamedata-test", true);
		}
	}

	[Fact]
	public void IconsBodyMaterialsAndSoundsLoadThroughTheLoadingQueue()
	{
		GameObject holder = new GameObject("loading");
		// The object is inactive, so the new component's Awake does not run before Instance points
		// at it.
		holder.SetActive(false);
		LoadingScreen loading = holder.AddComponent<LoadingScreen>();
		typeof(LoadingScreen).GetField("Instance", Static).SetValue(null, loading);
		// The loaders are expected to add tasks to this private list; the tasks run in order at
		// the end of Logged.
		List<Action> queue = (List<Action>)typeof(LoadingScreen).GetField("thingsToLoad", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(loading);
		IDictionary materials = (IDictionary)Field(typeof(Materials), "database");
		IDictionary sounds = (IDictionary)Field(typeof(AudioManager), "clipCollections");
		// As at the program's start: a Player started earlier in this run has loaded these, and its
		// loading screen's MaterialCache.Clear has left the cache's lists null.
		Action restoreMaterials = Emptied(materials), restoreIcons = Emptied(ItemTypesClient.IconData);
		Texture2D iconError = ItemTypesClient.IconError;
		FieldInfo[] cacheLists = { typeof(MaterialCache).GetField("CachedValues", Static), typeof(MaterialCache).GetField("CachedTextures", Static) };
		object[] cacheKept = cacheLists.Select(f => f.GetValue(null)).ToArray();
		foreach (FieldInfo list in cacheLists)
			list.SetValue(null, Activator.CreateInstance(list.FieldType));
		try
		{
			Logged(() =>
			{
				MaterialCache.Initialize();
				Materials.LoadMaterials();
				AudioManager.Initialize();
				ItemTypesClient.LoadIcons();
				queue.ForEach(task => task());
			});
			Type statics = typeof(ItemTypes).Assembly.GetType("NPC.NPCBody").GetNestedType("Statics", BindingFlags.NonPublic);
			IEnumerable<string> bodies = ((IDictionary)Field(statics, "MaterialNameLookup")).Values.Cast<string>().Append("Player");
			// Every material name in NPCBody's lookup, plus Player, must be a key of the material
			// database.
			Assert.All(bodies, name => Assert.True(materials.Contains(name), name));

			JSONNode types = JSON.Deserialize("gamedata/types.json");
			IEnumerable<string> typeSounds = types.LoopObject().SelectMany(t => t.Value.LoopObject())
				.Where(p => p.Key.EndsWith("Audio")).Select(p => p.Value.GetAs<string>());
			// The lazy match stops at the statement's first quoted word, so a call such as
			// AudioManager.Play(pos, "dig") yields dig. Sound properties of types.json, keys
			// ending in Audio, are added to the list.
			string[] played = SourceMatches(@"AudioManager\.(?:Play|Loop)\([^;]*?""(\w+)""").Concat(typeSounds).ToArray();
			// This check confirms that the source scan found at least one known name.
			Assert.Contains("torch", played);
			Assert.All(played, name => Assert.True(sounds.Contains(name), name));

			Assert.NotNull(ItemTypesClient.IconError);
			// Each icon key must be an error icon or a top-level name in types.json.
			Assert.All(ItemTypesClient.IconData.Keys, name => Assert.True(name.StartsWith("error") || types.HasChild(name), name));
		}
		finally
		{
			typeof(LoadingScreen).GetField("Instance", Static).SetValue(null, null);
			restoreMaterials();
			restoreIcons();
			ItemTypesClient.IconError = iconError;
			for (int i = 0; i < cacheLists.Length; i++)
				cacheLists[i].SetValue(null, cacheKept[i]);
		}
	}

	[Fact]
	public void EveryTextKeyOfTheCodeIsTranslatedAndSwitchingLocaleChangesIt()
	{
		GameObject holder = new GameObject("locale");
		holder.AddComponent<Locale>();
		SavedVariables.Variables saved = SavedVariables.Get;
		try
		{
			saved.Localization = "en-US";
			Logged(Locale.RefreshLocale);
			string[] keys = SourceMatches(@"(?:GetTranslation|SetPhrase)\(""([^""]+)""\)").ToArray();
			Assert.Contains("popup.limits.baking", keys);
			// A key whose translation equals the key itself counts as untranslated.
			Assert.All(keys, key => Assert.NotEqual(key, Locale.GetTranslation(key)));
			Assert.Equal("High", Locale.GetTranslation("settingsmenu.qualityhigh"));
			Assert.StartsWith("%PDF", File.ReadAllText(Locale.GetLocaleFolder("manual.pdf")));
			Assert.True(new Texture2D(1, 1).LoadImage(File.ReadAllBytes(Locale.GetLocaleFolder("credits.png"))));

			// Exactly two locale folders may exist; they are compared in sorted order.
			Assert.Equal(new[] { "de-DE", "en-US" }, Directory.GetDirectories("gamedata/localization").Select(Path.GetFileName).Order());
			saved.Localization = "de-DE";
			Locale.RefreshLocale();
			Assert.Equal("Hoch", Locale.GetTranslation("settingsmenu.qualityhigh"));
			Assert.Equal("Food value", Locale.GetTranslation("popup.inventory.foodvalue"));
		}
		finally
		{
			// The locale is set back to en-US and reloaded, so later tests read English text.
			saved.Localization = "en-US";
			Locale.RefreshLocale();
			holder.SetActive(false);
		}
	}

	[Fact]
	public void ChangelogOpensOnTheLastEntryAndTheBackgroundsDecode()
	{
		GameObject holder = new GameObject("changelog");
		// The menu's text field is set while the object is inactive; activating it then runs its
		// start-up with the field already in place, which should show the index's last entry.
		holder.SetActive(false);
		ChangelogMenuManager menu = holder.AddComponent<ChangelogMenuManager>();
		Text text = new GameObject("text").AddComponent<Text>();
		typeof(ChangelogMenuManager).GetField("changelogText", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(menu, text);
		string[] index = JSON.Deserialize("gamedata/changelogs/index.json").LoopArray().Select(n => n.GetAs<string>()).ToArray();
		holder.SetActive(true);
		Assert.Equal(File.ReadAllText($"gamedata/changelogs/{index[^1]}.txt"), text.text);
		menu.DecreaseIndex();
		// After DecreaseIndex, the entry before the last must be shown.
		Assert.Equal(File.ReadAllText($"gamedata/changelogs/{index[^2]}.txt"), text.text);
		holder.SetActive(false);

		foreach (string image in new[] { "splash.jpg", "main_bg.jpg" })
			Assert.True(new Texture2D(1, 1).LoadImage(File.ReadAllBytes("gamedata/textures/" + image)), image);
	}
}
