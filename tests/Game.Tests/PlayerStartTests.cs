/*
 * Starts the Player in-process once and drives the main menu through typed commands. The tests
 * cover loading, opening and closing each sub menu, a separate Player process that quits, the info
 * menu's pages, and the video, audio, mouse, key and language settings. Start works once: the
 * first call captures startup's console output into startLog and records whether the version file
 * exists, and later calls return at once. OpenSub brings the shared Player back to the base menu
 * from whatever state a previous test left, then opens the requested sub menu and asserts that it
 * opened. The settings tests read client.json straight from disk through Saved, and each one puts
 * back what it changed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;
using ColonySurvival.Client.Scenes;
using ColonySurvival.Client.Scenes.MainMenu.Base;
using Player;
using UnityEngine;
using UnityEngine.UI;
using Welremex.UI.Localization;
using Xunit;

namespace Game.Tests;

// Issue 9's jobs, driven through the Player's typed commands as a person would type them. The
// Player runs in-process once per test run; each test starts and ends on the main menu.
public class PlayerStartTests
{
	const string MainMenuObject = "MainMenu.Base.ManagementObject";
	const string SavedSettings = "gamedata/savegames/client.json";

	/// <summary>
	/// startLog and versionFileAfterStart hold only what the first start saw, since later Start
	/// calls return before setting them.
	/// </summary>
	static string startLog;
	static bool versionFileAfterStart;

	internal static void Start()
	{
		if (Host.Started)
		{
			return;
		}
		// The program checks the version once; a test before this one may have used up the table.
		FieldInfo updaters = typeof(VersionTracker).GetField("versionUpdaters", BindingFlags.NonPublic | BindingFlags.Static);
		// Only a null table is replaced, with a new empty instance of the field's type, so the
		// check made during startup has a table to register its updaters in.
		if (updaters.GetValue(null) == null)
		{
			updaters.SetValue(null, Activator.CreateInstance(updaters.FieldType));
		}
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		// The synchronized wrapper lets several threads write to the captured log during startup.
		Console.SetOut(TextWriter.Synchronized(log));
		try
		{
			Host.Start();
			// Pumps up to 3000 frames until the menu state leaves Unloaded; there is no assert
			// here, so a slow start fails in the tests that check the state.
			for (int i = 0; i < 3000 && ManagementObject.GetState() == SceneStateMainMenu.Unloaded; i++)
			{
				Host.Frame();
			}
			Host.Command("frames 2");
		}
		finally
		{
			// The console is restored even when startup throws.
			Console.SetOut(console);
		}
		startLog = log.ToString();
		versionFileAfterStart = File.Exists("gamedata/savegames/clientversion.json");
	}

	static string Run(string line)
	{
		string output = Host.Command(line);
		Assert.False(output.StartsWith("Error"), line + " -> " + output);
		return output;
	}

	static void Press(string key)
	{
		Run("key press " + key);
		Run("frames 2");
	}

	static void OpenSub(SceneStateMainMenu menu)
	{
		Start();
		// Up to three Escapes back out of nested menus before the direct clear below is tried.
		for (int i = 0; i < 3 && ManagementObject.GetState() != SceneStateMainMenu.Base; i++)
		{
			Press("Escape");
		}
		if (ManagementObject.GetState() != SceneStateMainMenu.Base)
		{
			// Recovers from a test that failed with its menu open.
			ManagementObject.ClearMainMenuSub();
			ManagementObject.TryClearMainMenuSub();
			Run("frames 1");
		}
		Assert.Equal(SceneStateMainMenu.Base, ManagementObject.GetState());
		Run("call " + MainMenuObject + " LoadMenuSub " + (int)menu);
		Run("frames 2");
		Assert.Equal(menu, ManagementObject.GetState());
	}

	static JsonElement Saved(string name)
	{
		// The file is parsed on every call, so the value returned is what is on disk now.
		return JsonDocument.Parse(File.ReadAllText(SavedSettings)).RootElement.GetProperty(name);
	}

	[Fact]
	public void StartRunsTheLoadingTasksAndOpensTheMainMenuWithTheVersion()
	{
		Start();
		Assert.Equal(SceneManagerWrapper.SceneStateGeneral.MainMenu, SceneManagerWrapper.GetStateGeneral());
		Assert.Contains(SceneNames.MainMenuBase, EngineHost.LoadedScenes);
		Assert.DoesNotContain(SceneNames.LoadingScreen, EngineHost.LoadedScenes);
		// The loading screen clears itself only after its last task; none of them failed.
		Assert.Contains("Destroying loading screen", startLog);
		Assert.DoesNotContain("Error in loading tasks", startLog);
		// A translation that differs from its key shows that the locale files were loaded.
		Assert.NotEqual("mainmenu.settings", Locale.GetTranslation("mainmenu.settings"));
		InputManager.GetKeyMapped(InputManager.KeyEntries.Escape);
		Assert.Contains("GameManager/VersionText: " + VersionTrackerClient.CurrentVersion + " on ", Run("text"));
		// The version file had to exist right after startup.
		Assert.True(versionFileAfterStart);
	}

	[Theory]
	[InlineData(SceneStateMainMenu.Singleplayer, SceneNames.MainMenuSinglePlayer, "SingleplayerMenu")]
	[InlineData(SceneStateMainMenu.Multiplayer, SceneNames.MainMenuMultiplayer, "MultiplayerMenu")]
	[InlineData(SceneStateMainMenu.Settings, SceneNames.SettingsMenu, "SettingsMenu")]
	[InlineData(SceneStateMainMenu.Info, SceneNames.InfoMenu, "InfoMenuManager")]
	public void MainMenuSubMenuOpensAndEscapeClosesIt(SceneStateMainMenu menu, string scene, string script)
	{
		OpenSub(menu);
		Assert.Contains(scene, EngineHost.LoadedScenes);
		Assert.Contains(script, Run("list"));
		// The main buttons' text is gone while a sub menu is open and returns after Escape,
		// together with the unloaded scene and script.
		Assert.DoesNotContain("MainMenuButtons", Run("text"));

		Press("Escape");
		Assert.Equal(SceneStateMainMenu.Base, ManagementObject.GetState());
		Assert.DoesNotContain(scene, EngineHost.LoadedScenes);
		Assert.DoesNotContain(script, Run("list"));
		Assert.Contains("MainMenu/MainMenuButtons/Settings/Label", Run("text"));
	}

	[Fact]
	public void TheStartCommandStartsInAFreshFolderAndQuitEndsIt()
	{
		// A fresh temporary folder with the repository's gamedata copied in gives the separate
		// Player no settings or version file left by these tests.
		string folder = Path.Combine(Path.GetTempPath(), "player-start-" + Guid.NewGuid().ToString("N"));
		CopyDirectory(Path.Combine(TestSetup.RepoRoot, "gamedata"), Path.Combine(folder, "gamedata"));
		ProcessStartInfo info = new ProcessStartInfo("dotnet");
		info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Player.dll"));
		info.WorkingDirectory = folder;
		info.RedirectStandardInput = true;
		info.RedirectStandardOutput = true;
		info.UseShellExecute = false;
		StringBuilder output = new StringBuilder();
		try
		{
			using (Process player = Process.Start(info))
			{
				// Output lines arrive on another thread, so both the appends and the final read
				// take the lock on output.
				player.OutputDataReceived += (sender, e) => { lock (output) { output.AppendLine(e.Data); } };
				player.BeginOutputReadLine();
				// 1000 frames let the menu load before text prints it and Quit is called.
				player.StandardInput.WriteLine("frames 1000");
				player.StandardInput.WriteLine("text");
				player.StandardInput.WriteLine("call " + MainMenuObject + " Quit");
				player.StandardInput.Flush();
				// Standard input stays open: the program ends because Quit was called.
				bool ended = player.WaitForExit(120000);
				// After 120 seconds the whole process tree is killed, and the false ended fails
				// the assert with the output collected so far.
				if (!ended)
				{
					player.Kill(true);
				}
				// The parameterless WaitForExit also waits for the redirected output to be fully
				// read.
				player.WaitForExit();
				string text;
				lock (output)
				{
					text = output.ToString();
				}
				Assert.True(ended, text);
				Assert.Equal(0, player.ExitCode);
				Assert.Contains("GameManager/VersionText: " + VersionTrackerClient.CurrentVersion + " on ", text);
				Assert.Contains("MainMenu/MainMenuButtons/Quit/Label: Quit", text);
				Assert.Contains("OnQuit complete.", text);
				// Startup in the fresh folder writes its own version file there.
				Assert.True(File.Exists(Path.Combine(folder, "gamedata/savegames/clientversion.json")));
			}
		}
		finally
		{
			Directory.Delete(folder, true);
		}
	}

	static void CopyDirectory(string from, string to)
	{
		Directory.CreateDirectory(to);
		foreach (string file in Directory.GetFiles(from))
		{
			File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
		}
		foreach (string sub in Directory.GetDirectories(from))
		{
			CopyDirectory(sub, Path.Combine(to, Path.GetFileName(sub)));
		}
	}

	[Fact]
	public void InfoMenuShowsChangelogsCreditsAndTheManual()
	{
		OpenSub(SceneStateMainMenu.Info);
		List<string> versions = new List<string>();
		// index.json is an array of version strings; Changelog(i) is the first trimmed line of
		// that version's text file.
		foreach (JsonElement version in JsonDocument.Parse(File.ReadAllText("gamedata/changelogs/index.json")).RootElement.EnumerateArray())
		{
			versions.Add(version.GetString());
		}
		string Changelog(int i) => File.ReadAllText("gamedata/changelogs/" + versions[i] + ".txt").Split('\n')[0].Trim();

		// Page 2 opens on the last listed version's changelog, and DecreaseIndex moves to the one
		// before it.
		Run("call InfoMenuManager SetIndex 2");
		Run("frames 1");
		Assert.Contains("Changelog/Text: " + Changelog(versions.Count - 1), Run("text"));
		Run("call ChangelogMenuManager DecreaseIndex");
		Assert.Contains("Changelog/Text: " + Changelog(versions.Count - 2), Run("text"));

		// Escape first closes the page, then the menu.
		Press("Escape");
		Assert.Equal(SceneStateMainMenu.Info, ManagementObject.GetState());
		Run("call InfoMenuManager SetIndex 1");
		Run("frames 1");
		RawImage credits = UnityEngine.Object.FindObjectOfType<CreditsMenuManager>().GetComponentInChildren<RawImage>();
		// A width above 1 shows the credits image was loaded.
		Assert.True(credits.texture.width > 1);

		TextWriter console = Console.Out;
		StringWriter opened = new StringWriter();
		// OpenManual prints the URL it opens, so the console is captured to read it.
		Console.SetOut(opened);
		try
		{
			Run("call " + MainMenuObject + " OpenManual");
		}
		finally
		{
			Console.SetOut(console);
		}
		Assert.Contains("OpenURL: file://" + Path.GetFullPath("gamedata/localization/en-US/manual.pdf"), opened.ToString());

		// Two Escapes close the page and then the menu.
		Press("Escape");
		Press("Escape");
		Assert.Equal(SceneStateMainMenu.Base, ManagementObject.GetState());
	}

	[Fact]
	public void VideoSettingsShowTheSavedValuesApplySavesAndLeavingRestores()
	{
		// The controls show the settings as loaded from the saved file.
		Welremex.UI.SettingsMenu.SettingsVideo.Reload();
		OpenSub(SceneStateMainMenu.Settings);
		SavedVariables.Variables saved = SavedVariables.Get;
		int vsync = saved.VSync;
		int fieldOfView = saved.FieldOfView;
		string text = Run("text");
		Assert.Contains("VideoPage/VSync: " + vsync + " (", text);
		Assert.Contains("VideoPage/FieldOfView: " + fieldOfView, text);

		// Picks a VSync value other than the saved one: 2, or 1 when the saved value is already 2.
		int newVSync = vsync == 2 ? 1 : 2;
		Run("set VideoVSync setting " + newVSync);
		Run("set VideoFieldOfView setting 75");
		Run("call SettingsVideo InstanceApply");
		// Apply writes both values to client.json and applies them to QualitySettings and the main
		// camera.
		Assert.Equal(newVSync, Saved("VSync").GetInt32());
		Assert.Equal(75, Saved("FieldOfView").GetInt32());
		Assert.Equal(newVSync, QualitySettings.vSyncCount);
		Assert.Equal(75f, Camera.main.fieldOfView);

		// Changed but not applied, then the page is left: the saved value comes back.
		Run("set VideoVSync setting 0");
		// Switching to page 1 and back shows the video page with the applied values again, so the
		// unapplied 0 is gone.
		Run("call SettingsMenu SetSubMenuIndex 1");
		Run("call SettingsMenu SetSubMenuIndex 0");
		Run("frames 1");
		Assert.Contains("VideoPage/VSync: " + newVSync + " (", Run("text"));

		// Applying the original values puts back the settings this test changed.
		Run("set VideoVSync setting " + vsync);
		Run("set VideoFieldOfView setting " + fieldOfView);
		Run("call SettingsVideo InstanceApply");
		Press("Escape");
	}

	[Fact]
	public void AudioAndMouseSettingsAreSaved()
	{
		OpenSub(SceneStateMainMenu.Settings);
		Run("call SettingsMenu SetSubMenuIndex 1");
		Run("frames 1");
		Assert.Contains("AudioPage/Master: ", Run("text"));
		// A master volume slider of 0.25 is saved as -40 and reads the same from SavedVariables,
		// and Reset saves 0.
		Run("set SettingsAudio masterVolume 0.25");
		Run("call SettingsAudio InstanceApply");
		Assert.Equal(-40f, Saved("MasterVolume").GetSingle(), 2);
		Assert.Equal(-40f, SavedVariables.Get.MasterVolume, 2);
		Run("call SettingsAudio Reset");
		Assert.Equal(0f, Saved("MasterVolume").GetSingle(), 2);

		Run("call SettingsMenu SetSubMenuIndex 2");
		Run("frames 1");
		float sensitivity = SavedVariables.Get.MouseSensitivityX;
		Assert.Contains("Mouse/SensitivityX: ", Run("text"));
		// The slider value is saved squared: 0.5 becomes 0.25. That is why the restore below
		// passes the square root of the original value's magnitude.
		Run("set SettingsGameplayMouse uiMouseSensitivityX 0.5");
		Run("call SettingsGameplayMouse Apply");
		Assert.Equal(0.25f, Saved("MouseSensitivityX").GetSingle(), 3);
		Run("set SettingsGameplayMouse uiMouseSensitivityX " + Math.Sqrt(Math.Abs(sensitivity)).ToString(System.Globalization.CultureInfo.InvariantCulture));
		Run("call SettingsGameplayMouse Apply");
		Press("Escape");
	}

	[Fact]
	public void RebindingAKeyIsSavedAndUsed()
	{
		OpenSub(SceneStateMainMenu.Settings);
		Run("call SettingsMenu SetSubMenuIndex 2");
		Run("call SettingsGameplay SetKeyMappingSettings");
		Run("frames 1");
		// The row is Escape's position in the key order of KeyBindings plus one, because the #n
		// numbering starts at 1.
		int row = new List<InputManager.KeyEntries>(SavedVariables.Get.KeyBindings.Keys).IndexOf(InputManager.KeyEntries.Escape) + 1;
		try
		{
			// OnSetButton waits for the next key pressed, so F2 becomes Escape's binding.
			Run("call SettingsGameplayKey#" + row + " OnSetButton");
			Press("F2");
			Assert.Equal(KeyCode.F2, InputManager.GetKeyMapped(InputManager.KeyEntries.Escape));
			// Leaving the page for the mouse page saves the bindings.
			Run("call SettingsGameplay SetMouseSettings");
			Assert.Equal("F2", Saved("controls").GetProperty("Escape").GetString());

			// Once rebound, Escape no longer leaves the settings menu, while F2 does.
			Press("Escape");
			Assert.Equal(SceneStateMainMenu.Settings, ManagementObject.GetState());
			Press("F2");
			Assert.Equal(SceneStateMainMenu.Base, ManagementObject.GetState());
		}
		finally
		{
			// The defaults are copied into a new dictionary, so later rebinding cannot change
			// DefaultKeyBindings, and then written back to client.json.
			SavedVariables.Get.KeyBindings = new Dictionary<InputManager.KeyEntries, KeyCode>(SavedVariables.Get.DefaultKeyBindings);
			SavedVariables.Get.Serialize();
		}
	}

	[Fact]
	public void SwitchingTheLanguageChangesTheLocalizedTexts()
	{
		OpenSub(SceneStateMainMenu.Settings);
		Run("call SettingsMenu SetSubMenuIndex 3");
		Run("frames 1");
		Assert.Contains("SettingsMenu/Language: Language", Run("text"));
		try
		{
			// In de-DE the language label reads Sprache, and Localization is saved as de-DE.
			Run("set SettingsLanguage languages de-DE");
			Run("call SettingsLanguage InstanceApply");
			Run("frames 1");
			Assert.Contains("SettingsMenu/Language: Sprache", Run("text"));
			Assert.Equal("de-DE", Saved("Localization").GetString());
		}
		finally
		{
			// ResetButton returns to the default language, which the check after finally confirms.
			Run("call SettingsLanguage ResetButton");
			Run("frames 1");
		}
		Assert.Contains("SettingsMenu/Language: Language", Run("text"));
		Press("Escape");
	}
}
