// Stand-in for the engine's scene files: for each scene name SceneManager.LoadScene is given, the objects and scripts that scene holds.
using System;
using System.Collections.Generic;
using ColonySurvival.Client.Scenes;
using ColonySurvival.Client.UI.Ingame;
using Scenes.ConnectionScreen;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using Welremex.UI.DevMenu;
using Welremex.UI.Localization;
using Welremex.UI.SettingsMenu;
using Welremex.UI.UnityAdditions;
using EscapeMenuObject = ColonySurvival.Client.Scenes.Ingame.EscapeMenu.ManagementObject;
using FirstPersonObject = ColonySurvival.Client.Scenes.Ingame.FirstPerson.ManagementObject;
using LoadingInterface = ColonySurvival.Client.Scenes.LoadingScreen.InterfaceObject;
using LoadingObject = ColonySurvival.Client.Scenes.LoadingScreen.ManagementObject;
using MainMenuObject = ColonySurvival.Client.Scenes.MainMenu.Base.ManagementObject;

namespace Player
{
	/// <summary>
	/// Read from the code: which scripts each scene's scripts expect beside them (FindObjectOfType,
	/// Instance fields, GetComponent on their own object) and which fields point at which object.
	/// Fields not named here get what SceneBuilder gives empty fields. No layout, no art.
	/// </summary>
	public static class SceneTable
	{
		static readonly Dictionary<string, Func<Node[]>> scenes = new Dictionary<string, Func<Node[]>>
		{
			{ Host.FirstScene, SceneManagement },
			{ "TempObjects", () => new Node[] { N("TempObjects", typeof(TempObjectsEnabler)) } },
			{ SceneNames.LoadingScreen, LoadingScreen },
			{ SceneNames.MainMenuBase, MainMenu },
			{ SceneNames.MainMenuSinglePlayer, Singleplayer },
			{ SceneNames.MainMenuMultiplayer, Multiplayer },
			{ SceneNames.SettingsMenu, Settings },
			{ SceneNames.InfoMenu, Info },
			{ SceneNames.ConnectingScreen, Connecting },
			{ SceneNames.EscapeMenu, EscapeMenu },
			{ SceneNames.FirstPersonMenu, FirstPerson },
		};

		/// <summary>
		/// The mode argument is never read, so Single and Additive loads behave alike here. In
		/// Unity, Single first unloads every loaded scene.
		/// </summary>
		public static void Load(string sceneName, LoadSceneMode mode)
		{
			Func<Node[]> scene;
			if (!scenes.TryGetValue(sceneName, out scene))
			{
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it is not in the Player's scene table");
				return;
			}
			// The scene's objects are built during this call. Unity's SceneManager.LoadScene only
			// completes the load in the next frame.
			new SceneBuilder().Build(scene());
		}

		/// <summary>
		/// Resources.Load: the prefabs the scripts load by name, as assets; other types blank.
		/// </summary>
		public static UnityEngine.Object LoadResource(string path, Type type)
		{
			Node prefab;
			switch (path)
			{
				case "GenericBody":
					// Child 0 is the ragdoll NPCBody.OnRagdoll switches on: a body and three parts.
					prefab = N("GenericBody", typeof(BoxCollider)).With(
						N("Ragdoll", typeof(Rigidbody), typeof(BoxCollider)).Off().Set("isKinematic", true).Set("enabled", false).With(N("Head").Off(), N("ArmLeft").Off(), N("ArmRight").Off()),
						N("Body", typeof(SkinnedMeshRenderer), typeof(Animator)));
					break;
				case "NetworkBodyNamePrefab":
					prefab = N("NetworkBodyName", typeof(NetworkBodyName)).With(N("Name", typeof(Text)));
					break;
				case "NPCIndicator":
					prefab = N("NPCIndicator", typeof(NPCIndicator));
					break;
				default:
					// For any other path, a GameObject request gives null, but any other type
					// gives a blank asset from SceneBuilder.BlankAsset. Unity's Resources.Load
					// returns null when no asset of that type is at the path.
					return type == typeof(GameObject) ? null : SceneBuilder.BlankAsset(type, path);
			}
			// The three known paths always give the built prefab, whatever type was asked for,
			// because type is not checked for them. Unity's Resources.Load returns only an asset
			// of the requested type, or else null.
			return new SceneBuilder().Build(new Node[] { prefab.Asset() })[0];
		}

		static Node N(string name, params Type[] components)
		{
			return new Node(name, components);
		}

		/// <summary>A text label whose phrase is looked up in the locale.</summary>
		static Node Label(string name, string phrase)
		{
			return N(name, typeof(Text), typeof(LocalizedText)).Set("KeyPhrase", phrase);
		}

		static Node[] SceneManagement()
		{
			return new Node[]
			{
				N("GameManager", typeof(GameManager), typeof(SceneManagerWrapper)).With(
					N("VersionText", typeof(Text)).As("VersionText"),
					N("Arrow", typeof(Projectile)).Asset().As("Arrow")),
				N("AudioManager", typeof(AudioManager), typeof(AudioManagerWrapper)),
				N("Locale", typeof(Locale)),
				N("EventSystem", typeof(EventSystem)),
			};
		}

		static Node[] LoadingScreen()
		{
			return new Node[]
			{
				N("LoadingScreen", typeof(LoadingObject)),
				N("LoadingInterface", typeof(Canvas), typeof(LoadingInterface)).With(
					N("Background", typeof(RawImage)).As("BackgroundImage"),
					N("Progress", typeof(Slider)).As("ProgressSlider")),
			};
		}

		static Node[] MainMenu()
		{
			return new Node[]
			{
				N("Main Camera", typeof(Camera)),
				N("MainMenu", typeof(Canvas), typeof(MainMenuObject)).With(
					N("Background", typeof(RawImage)).As("BackgroundImage"),
					N("MainMenuButtons").As("MainMenuButtons").With(
						N("ReturnToGame", typeof(Button)).Off().As("returnToGameButton"),
						N("Singleplayer", typeof(Button)).As("singlePlayerButton").With(Label("Label", "mainmenu.singleplayer")),
						N("Multiplayer", typeof(Button)).As("multiPlayerButton").With(Label("Label", "mainmenu.multiplayer")),
						N("Settings", typeof(Button)).With(Label("Label", "mainmenu.settings")),
						N("Info", typeof(Button)).With(Label("Label", "mainmenu.info")),
						N("Quit", typeof(Button)).With(Label("Label", "mainmenu.quit")))),
			};
		}

		static Node[] Singleplayer()
		{
			return new Node[]
			{
				N("SingleplayerMenu", typeof(Canvas), typeof(SingleplayerMenu), typeof(SubMenuUnloader)).With(
					Label("Back", "mainmenu.back"),
					N("NewWorld").As("newWorldMenu").With(
						N("ColonyName", typeof(InputField)).Wire("SetColonyName"),
						N("Monsters", typeof(Toggle)).Set("isOn", true).Wire("SetZombiesEnabled"),
						N("MonstersDoubled", typeof(Toggle)).Wire("SetMonstersDoubled"),
						N("MonstersDaytime", typeof(Toggle)).Wire("SetMonstersDaytime")),
					N("LoadWorld", typeof(LoadingMenu)).Off().With(
						N("ItemPrototype", typeof(Image), typeof(Button), typeof(LoadingMenuItem)).Off().With(
							N("Name", typeof(Text)).As("worldName"),
							N("Date", typeof(Text)).As("worldDate")))),
			};
		}

		static Node[] Multiplayer()
		{
			return new Node[]
			{
				N("MultiplayerMenu", typeof(Canvas), typeof(MultiplayerMenu), typeof(SubMenuUnloader)).With(
					Label("Back", "mainmenu.back"),
					N("Host").Off().As("hostObject"),
					N("ServerList", typeof(ServerMenuJoinInternet)).With(
						N("Header", typeof(Text), typeof(LocalizedText)).Set("KeyPhrase", "multiplayermenu.joininternet").As("Header"),
						N("Refreshing").As("RefreshingObj"),
						N("ItemPrototype", typeof(Image), typeof(Button), typeof(ServerMenuItem)).Off().With(
							N("Name", typeof(Text)).As("serverName"),
							N("Players", typeof(Text)).As("serverPlayers"),
							N("Ping", typeof(Text)).As("serverPing")))),
			};
		}

		static Node Setting(string name, Type script, Type widget)
		{
			return N(name, widget, script).Wire(script == typeof(VideoResolution) ? "SetIndex" : "Set");
		}

		static Node[] Settings()
		{
			return new Node[]
			{
				N("SettingsMenu", typeof(Canvas), typeof(SettingsMenu), typeof(SubMenuUnloader)).With(
					Label("Back", "mainmenu.back"),
					Label("Video", "settingsmenu.video"),
					Label("Audio", "settingsmenu.audio"),
					Label("Mouse", "settingsmenu.mouse"),
					Label("Controls", "settingsmenu.controls"),
					Label("Language", "settingsmenu.language"),
					N("VideoPage", typeof(SettingsVideo)).As("videoMenu").With(
						Setting("Resolution", typeof(VideoResolution), typeof(Dropdown)),
						Setting("Fullscreen", typeof(VideoFullscreen), typeof(Toggle)),
						Setting("VSync", typeof(VideoVSync), typeof(Dropdown)).Options("Off", "Every frame", "Every second frame"),
						Setting("FieldOfView", typeof(VideoFieldOfView), typeof(Slider)).Set("maxValue", 120f).Set("minValue", 30f).With(
							N("Number", typeof(Text)).As("numberText")),
						Setting("ShaderQuality", typeof(VideoShaderQuality), typeof(Dropdown)),
						Setting("SunShadowDistance", typeof(VideoSunShadowDistance), typeof(Dropdown)).Options("445", "356", "220", "136", "84", "52", "32"),
						Setting("SunShadowQuality", typeof(VideoSunShadowQuality), typeof(Dropdown)).Options("Very high", "High", "Medium", "Low hard", "Lowest hard", "No cascades", "Off"),
						Setting("AmbientReflections", typeof(VideoAmbientReflections), typeof(Dropdown)).Options(Enum.GetNames(typeof(SettingsVideo.AmbientReflectionType))),
						Setting("AntiAliasing", typeof(VideoAntiAliasing), typeof(Dropdown)).Options(Enum.GetNames(typeof(SettingsVideo.AntiAliasingType))),
						Setting("AnisotropicFiltering", typeof(VideoAnisotropicFiltering), typeof(Toggle)),
						Setting("LightScattering", typeof(VideoLightScattering), typeof(Toggle)),
						Setting("DepthOfField", typeof(VideoDepthOfField), typeof(Toggle)),
						Setting("AmbientOcclusion", typeof(VideoAmbientOcclusion), typeof(Toggle)),
						Setting("EyeAdaptation", typeof(VideoEyeAdaptation), typeof(Toggle)),
						Setting("Bloom", typeof(VideoBloom), typeof(Toggle)),
						Label("Apply", "settingsmenu.apply")),
					N("AudioPage", typeof(SettingsAudio)).Off().As("audioMenu").With(
						N("Master", typeof(Slider)).As("masterVolume").Wire("SetMasterVolume"),
						N("Effects", typeof(Slider)).As("effectsVolume").Wire("SetEffectsVolume"),
						N("Ambient", typeof(Slider)).As("ambientVolume").Wire("SetAmbientVolume"),
						N("Torch", typeof(Slider)).As("torchVolume").Wire("SetTorchVolume"),
						N("Menu", typeof(Slider)).As("menuVolume").Wire("SetMenuVolume"),
						Label("Apply", "settingsmenu.apply"),
						Label("Reset", "settingsmenu.reset")),
					N("GameplayPage", typeof(SettingsGameplay)).Off().As("gameplayMenu").With(
						N("Mouse", typeof(SettingsGameplayMouse)).Off().As("GameplayMouse").With(
							N("SensitivityX", typeof(Slider)).As("uiMouseSensitivityX").Wire("SetMouseSensitivityX"),
							N("SensitivityY", typeof(Slider)).As("uiMouseSensitivityY").Wire("SetMouseSensitivityY"),
							N("SensitivityLockAxes", typeof(Toggle)).As("uiMouseSensitivityLockAxes").Wire("SetMouseSensitivityLockAxes"),
							N("InvertX", typeof(Toggle)).As("uiMouseSensitivityInvertX").Wire("SetMouseInvertX"),
							N("InvertY", typeof(Toggle)).As("uiMouseSensitivityInvertY").Wire("SetMouseInvertY"),
							N("SmoothingX", typeof(Slider)).As("uiMouseSmoothingX").Wire("SetMouseSmoothingX"),
							N("SmoothingY", typeof(Slider)).As("uiMouseSmoothingY").Wire("SetMouseSmoothingY"),
							N("SmoothingOn", typeof(Toggle)).As("uiMouseSmoothingOn").Wire("SetMouseSmoothingOn"),
							N("SmoothingLockAxes", typeof(Toggle)).As("uiMouseSmoothingLockAxes").Wire("SetMouseSmoothingLockAxes")),
						N("KeyMapping", typeof(SettingsGameplayKeyMapping)).Off().As("GameplayKeyMapping").With(
							N("List").As("uiListParent"),
							N("KeyPrototype", typeof(SettingsGameplayKey)).Off().As("uiPrototypeKey").With(
								N("Description", typeof(Text)).As("uiKeyDescription"),
								N("Key", typeof(Text)).As("uiKeySetText")))),
					N("LanguagePage", typeof(SettingsLanguage)).Off().As("languageMenu").With(
						N("Languages", typeof(Dropdown)).As("languages").Wire("SetIndex"),
						Label("Apply", "settingsmenu.apply"),
						Label("Reset", "settingsmenu.reset"))),
			};
		}

		static Node QuickStart(string name)
		{
			return N(name, typeof(PopupQuickStart)).With(
				N("Page1").As("pages"),
				N("Page2").Off().As("pages"),
				N("Page3").Off().As("pages"),
				N("Page4").Off().As("pages", "lastPage").With(N("DoNotShowAgain", typeof(Toggle)).Wire("DoNotShow")),
				N("Previous", typeof(Button)).As("previousButton"),
				N("Next", typeof(Button)).As("nextButton"),
				N("MainMenuItems").As("mainMenuItems"));
		}

		static Node[] Info()
		{
			return new Node[]
			{
				N("InfoMenu", typeof(Canvas), typeof(InfoMenuManager), typeof(SubMenuUnloader)).With(
					Label("Back", "mainmenu.back"),
					N("MainButtons").As("MainButtons").With(
						Label("Credits", "infomenu.credits"),
						Label("Changelog", "infomenu.changelog"),
						Label("Manual", "infomenu.manual")),
					QuickStart("QuickStart").Off().As("QuickStartMenu"),
					N("Credits", typeof(CreditsMenuManager)).Off().As("CreditsMenu").With(
						N("Image", typeof(RawImage)).As("image")),
					N("Changelog", typeof(ChangelogMenuManager)).Off().As("ChangelogMenu").With(
						Label("Previous", "infomenu.previous"),
						Label("Next", "infomenu.next"),
						N("Text", typeof(Text)).As("changelogText"))),
			};
		}

		static Node[] Connecting()
		{
			return new Node[]
			{
				N("ConnectingScreen", typeof(Canvas), typeof(ConnectionScreenSingleplayer), typeof(ConnectionScreenLocalHost), typeof(ConnectionScreenSteam)).With(
					N("Progress", typeof(Text)).As("progressText"),
					N("Timer", Type.GetType("Scenes.ConnectionScreen.Timer, Game", true)).With(
						N("Seconds", typeof(Text)).As("timerText"))),
			};
		}

		static Node[] EscapeMenu()
		{
			return new Node[]
			{
				N("EscapeMenu", typeof(Canvas), typeof(EscapeMenuObject)).With(
					N("Buttons").As("buttonsParent").With(
						N("ReturnToGame", typeof(Button)).With(N("Label", typeof(Text)).Set("text", "Return to game")),
						N("Settings", typeof(Button)).With(Label("Label", "mainmenu.settings")),
						N("Info", typeof(Button)).With(Label("Label", "mainmenu.info")),
						N("ReturnToMainMenu", typeof(Button)).With(N("Label", typeof(Text)).Set("text", "Return to main menu")),
						N("QuitToDesktop", typeof(Button)).With(Label("Label", "mainmenu.quit")))),
			};
		}

		static Node Slot(string name, params string[] fields)
		{
			return N(name, typeof(RawImage), typeof(StockpileItem)).As(fields).With(N("Amount", typeof(Text)));
		}

		static Node[] FirstPerson()
		{
			return new Node[]
			{
				N("Sky", typeof(TOD_Sky), typeof(TimeCycle)),
				N("Player", typeof(PlayerBody), typeof(Light)).With(
					N("Main Camera", typeof(Camera), typeof(PostProcessingBehaviour), typeof(TOD_Scattering), typeof(UnderwaterFog),
						typeof(CustomLightRenderer), typeof(SmoothMouseLook), typeof(PlayerController))),
				N("FirstPerson", typeof(FirstPersonObject)).With(
					N("Crosshairs", typeof(Canvas)).As("crosshairs"),
					N("VoxelSelection", typeof(MeshFilter), typeof(MeshRenderer)).As("voxelSelectionTransform", "voxelSelectionRenderer")),
				N("InGameMenu", typeof(Canvas), typeof(InGameMenu)).With(
					N("Crosshair").As("crosshair"),
					N("DestructionProgress", typeof(Slider)).Off().As("destructionProgress"),
					N("SizeOverlay", typeof(SelectionSizeOverlay)).Off(),
					N("InventoryBarDescription", typeof(InventoryBarDescription)),
					N("FirstPersonData", typeof(FirstPersonData)),
					N("HealthBar", typeof(HealthBar)),
					N("InventoryHover", typeof(InventoryHover)).Off(),
					N("InventoryBar", typeof(InventoryBar)).With(
						Slot("Slot1", "InventorySpots").Set("Index", 0), Slot("Slot2", "InventorySpots").Set("Index", 1),
						Slot("Slot3", "InventorySpots").Set("Index", 2), Slot("Slot4", "InventorySpots").Set("Index", 3),
						Slot("Slot5", "InventorySpots").Set("Index", 4), Slot("Slot6", "InventorySpots").Set("Index", 5),
						Slot("Slot7", "InventorySpots").Set("Index", 6), Slot("Slot8", "InventorySpots").Set("Index", 7),
						Slot("Special0", "SpecialSpot0"), Slot("Special1", "SpecialSpot1"),
						N("Selection", typeof(RawImage)).As("SelectionSpot")),
					N("Inventory", typeof(InventoryMenu)).Off().With(
						N("Stockpile", typeof(InventoryStockpileMenu)).With(
							Slot("Prototype", "prototype").Set("Type", StockpileItem.StockPileItemType.Stockpile).Off()),
						N("Crafting", typeof(InventoryCraftingMenu)).With(
							N("Prototype", typeof(RawImage), typeof(Button), typeof(OnHoverExtension)).Off().As("prototype").With(N("Amount", typeof(Text)))),
						N("Dragging", typeof(RawImage)).Off().As("draggingTransform", "draggingImage").With(N("Amount", typeof(Text)).As("draggingText"))),
					N("ChatBox", typeof(ChatBox)).Off().With(
						N("Lines", typeof(VerticalLayoutGroup)).As("layoutGroup", "textParent"),
						N("TextPrototype", typeof(Text)).Off().As("textPrototype"),
						N("Input", typeof(InputField)).As("inputField").Wire("OnSubmit")),
					QuickStart("QuickStart").Off(),
					N("AreaSelection", typeof(PopupAreaSelection)).Off(),
					N("Banner", typeof(PopupBanner)).Off(),
					N("BannerRemoval", typeof(PopupBannerRemoval)).Off(),
					N("CraftingLimits", typeof(PopupCraftingLimit)).Off().With(
						N("Header", typeof(Text), typeof(LocalizedText)).As("HeaderText"),
						// The slider works in the row's SliderRange, 0 to 50.
						N("ItemPrototype", typeof(PopupCraftingLimitItem)).Off().As("ItemPrototype").With(
							N("UsedImage", typeof(RawImage)).As("UsedImage"),
							N("UsedSlider", typeof(Slider)).Set("maxValue", 50f).As("UsedSlider").Wire("SetLimit"),
							N("UsedInput", typeof(InputField)).As("UsedInput").Wire("SetLimit"))),
					N("Death", typeof(PopupDeath)).Off(),
					N("ToolConstruction", typeof(PopupToolConstruction)).Off(),
					N("ToolJob", typeof(PopupToolJob)).Off(),
					N("DevMenu", typeof(ShaderFeatures)).Off().As("devMenu").With(
						N("Height", typeof(Toggle)).As("HeightToggle").Wire("SetHeight"),
						N("Alpha", typeof(Toggle)).As("AlphaToggle").Wire("SetAlpha"),
						N("Normal", typeof(Toggle)).As("NormalToggle").Wire("SetNormal"),
						N("Albedo", typeof(Toggle)).As("AlbedoToggle").Wire("SetAlbedo"),
						N("Specularity", typeof(Toggle)).As("SpecularityToggle").Wire("SetSpecularity"),
						N("Smoothness", typeof(Toggle)).As("SmoothnessToggle").Wire("SetSmoothness"),
						N("Ambient", typeof(Toggle)).As("AmbientToggle").Wire("SetAmbient"),
						N("Mask", typeof(Toggle)).As("MaskToggle").Wire("SetMask")),
					N("DebugStats", typeof(DebugStats)).Off().With(
						N("GraphPrototype", typeof(RawImage), typeof(Graph)).Off().As("graphPrototype"))),
			};
		}
	}
}
