/*
 * Drives the client's per-frame work from Unity's callbacks, in a fixed order. Update runs queued
 * main-thread jobs before and after the script subsystems, then applies extrapolation and
 * interpolation. FixedUpdate feeds the world the player position and advances collider generation.
 * LateUpdate takes a pending screenshot. Static helpers tear the session down to the main menu,
 * start a connection, or launch the server executable.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using ColonySurvival.Client;
using ColonySurvival.Client.Physics;
using ColonySurvival.Client.Scenes;
using Scenes.ConnectionScreen;
using ColonySurvival.Client.UI.Ingame;
using General;
using General.Settings;
using NPC;
using Welremex;
using Welremex.AI.Areas;
using Welremex.Threading;
using Welremex.Tools;
using Welremex.UI.SettingsMenu;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;
using Application = General.Application;

public class GameManager : MonoBehaviour {
		public static bool TakeScreenShot;
		public static float ScreenshotMultiplier = 2f;
		public static GameManager Instance;
		public static int StockCrateSize = 50;
		public static int StockInitSize = 100;

		[NonSerialized] public static ulong QueuedServerID;

		[NonSerialized] public List<Material> LastMadeMaterial = new List<Material>();

		public Texture2D Crosshair;

		public GameObject Arrow;

		public Mesh RotationMesh;

		public Material VoxelSelectionMaterial;

		public Mesh VoxelSelectionMesh;

		/// <summary>
		/// Settings read by the screenshot code in LateUpdate.
		/// </summary>
		[NonSerialized] private VariablesHelper variables = new VariablesHelper("gamedata/settings/client.json", "Screenshots");

		[NonSerialized] public static bool IsFocused = true;

		[SerializeField] private Text VersionText;

    		/// <summary>
    		/// Runs the file check before anything else, then shows the version and publishes this
    		/// instance.
    		/// </summary>
    		[SerializeField]
		private void Start() {
			GameManager.SillyCheck();

			this.SetVersionToAPI();
			VersionTrackerClient.CheckVersion();

			GameManager.Instance = this;
		}

		/// <summary>
		/// Looks in the working directory for files matching three name patterns. For each pattern
		/// with matches, it logs the file names and queues a shutdown, which Update carries out on
		/// its next frame.
		/// </summary>
		private static void SillyCheck() {
			string[] files = System.IO.Directory.GetFiles(Environment.CurrentDirectory, "*IGG-GAMES*");

			if (files.Length > 0) {
				for (int i = 0; i < files.Length; i++) {
					UnityEngine.Debug.Log(files[i]);
				}

				Application.QueueKill();
			}

			files = System.IO.Directory.GetFiles(Environment.CurrentDirectory, "*SmartSteamEmu*");

			if (files.Length > 0) {
				for (int i = 0; i < files.Length; i++) {
					UnityEngine.Debug.Log(files[i]);
				}

				Application.QueueKill();
			}

			files = System.IO.Directory.GetFiles(Environment.CurrentDirectory, "*GAMESTORRENT*");

			if (files.Length > 0) {
				for (int i = 0; i < files.Length; i++) {
					UnityEngine.Debug.Log(files[i]);
				}

				Application.QueueKill();
			}
		}

		private void OnApplicationFocus(bool focus) {
			IsFocused = focus;
		}

    		[SerializeField]
		private void OnApplicationQuit() {
			Application.Kill();
		}

    		[SerializeField]
		private void Update() {
			// The queued shutdown is checked first, so nothing else runs on the frame the quit
			// happens.
			if (Application.IsQuitQueued) {
				Application.Kill();
				UnityEngine.Application.Quit();
				return;
			}

			CursorWrapper.CheckState();

			DebugStats.StartGraph(DebugStats.GraphType.UnityThread);
			// Queued main-thread work runs once here, and again after the scripts, so work they
			// queue runs in the same frame.
			ThreadManager.ExecuteMainThread();
			DebugStats.StopGraph(DebugStats.GraphType.UnityThread);

			DebugStats.StartGraph(DebugStats.GraphType.Scripts);
			RagdollTracker.Update();

			SteamManager.Update();

			InputManager.Update();

			ClientWrapper.Update();

			AudioManager.Update();

			if (PlayerBody.IsLoaded && SceneManagerWrapper.GetStateGeneral() == SceneManagerWrapper.SceneStateGeneral.Ingame) {
				// Hovering runs only when the player is loaded and the scene is in game.
				Hovering.Update();
			}

			DebugStats.StopGraph(DebugStats.GraphType.Scripts);

			DebugStats.StartGraph(DebugStats.GraphType.UnityThread);
			ThreadManager.ExecuteMainThread();
			DebugStats.StopGraph(DebugStats.GraphType.UnityThread);

			DebugStats.StartGraph(DebugStats.GraphType.Scripts);
			NetworkBody.AllExtraPolate();

			NPCManager.UpdateVisualPositions();

			Projectile.Interpolate();

            General.Networking.NetworkAbstracter nm = ClientWrapper.GetManager();
			// Only the Steam network manager has buffers to flush at the end of the frame.
			if (nm is NetworkSteam) ((NetworkSteam)nm).FlushBuffers();

			DebugStats.StopGraph(DebugStats.GraphType.Scripts);
		}

    		[SerializeField]
		private void FixedUpdate() {
			if (PlayerBody.Exists && Data.World != null) {
				Data.World.UpdatePosition(PlayerBody.PositionFake);
			}

			// Called each fixed step; its own timer decides whether colliders are rebuilt.
			ColliderGeneration.Update();

			// Close meshes are refreshed only for a reflections mode above None.
			if (Data.World != null && Welremex.UI.SettingsMenu.SettingsVideo.AmbientReflections > Welremex.UI.SettingsMenu.SettingsVideo.AmbientReflectionType.None) {
				Data.World.UpdateCloseMeshes();
			}
		}

    		[SerializeField]
		private void LateUpdate() {
			// The flag is cleared first, so one request yields one capture.
			if (TakeScreenShot) {
				TakeScreenShot = false;
				Directory.CreateDirectory("gamedata/screenshots");

				if(this.variables.GetAs<bool>("CaptureInterface")) {
					string name = string.Format("gamedata/screenshots/screen_{0}.png", DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
					// With the interface on, Unity captures the screen itself, scaled by the
					// configured multiplier.
					UnityEngine.Application.CaptureScreenshot(name, this.variables.GetAs<int>("CaptureInterfaceSizeMultiplier"));
					Log.Write("Captured screenshot with interface: {0}", name);
				} else {
					string name = string.Format("gamedata/screenshots/screen_{0}.{1}", DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"), this.variables.GetAs<string>("NoInterfaceFileType"));
					int resX = this.variables.GetAs<int>("NoInterfaceResolutionX");
					int resY = this.variables.GetAs<int>("NoInterfaceResolutionY");
					
					// Without the interface, the main camera renders into a temporary texture at
					// the configured size, and ReadPixels copies from that active target.
					RenderTexture tempRenderTexture = RenderTexture.GetTemporary(resX, resY);
					Camera.main.targetTexture = tempRenderTexture;
					Camera.main.Render();
					RenderTexture.active = tempRenderTexture;
					
					Texture2D image = new Texture2D(resX, resY, TextureFormat.RGB24, false);

					image.ReadPixels(new Rect(0, 0, resX, resY), 0, 0);

					// The camera and the active target are pointed back at the screen before the
					// temporary texture is released.
					Camera.main.targetTexture = null;
					RenderTexture.active = null;
					RenderTexture.ReleaseTemporary(tempRenderTexture);

					byte[] bytes = null;

					// The file type setting chose the name's extension; any value other than png
					// or jpg logs a warning and writes no file.
					if(this.variables.GetAs<string>("NoInterfaceFileType") == "png") {
						bytes = image.EncodeToPNG();
					} else if(this.variables.GetAs<string>("NoInterfaceFileType") == "jpg") {
						bytes = image.EncodeToJPG(this.variables.GetAs<int>("NoInterfaceJPGQuality"));
					} else {
						Log.WriteWarning("Unknown screenshot type: {0}, available are [png, jpg]", this.variables.GetAs<string>("NoInterfaceFileType"));
					}

					// The texture is destroyed whether or not encoding happened.
					UnityEngine.Object.Destroy(image);

					if (bytes != null) {
						File.WriteAllBytes(name, bytes);
						Log.Write("Captured screenshot without interface: {0}", name);
					}
				}
			}
		}

		public void SetVersionToAPI() {
			VersionText.text = string.Format("{0} on {1}", VersionTrackerClient.CurrentVersion, SystemInfo.graphicsDeviceType);
		}

		public void ClearVersion() {
			VersionText.text = string.Empty;
		}

		/// <summary>
		/// Releases the networking, world, UI and inventory subsystems and loads the main menu; the
		/// world is released and nulled only if one exists.
		/// </summary>
		public static void ReloadToMainMenu() {
			NetworkBody.Clear();
			ChunkManager.Release();
			ClientWrapper.Release();
			SceneManagerWrapper.ClearAll();
			SceneManagerWrapper.LoadMainMenu();
			LightWrappers.Release();
			SaveTool.Reset();
			NPCManager.Release();
			AreaTracker.Release();
			WorldRenderer.Release();
			InventoryMenu.Release();
			Inventory.Release();

			if (Data.World != null) {
				Data.World.Release();
				Data.World = null;
			}

			ToolActionManager.Clear();
		}

		/// <summary>
		/// The connection details are stored before the connecting screen loads, so that screen can
		/// read them.
		/// </summary>
		public static void StartNetworking(ConnectionType type, gameserveritem_t server = null) {
			ConnectionScreenStatic.SetConnection(type, server);
			SceneManagerWrapper.ClearScenes();
			SceneManagerWrapper.LoadConnectingScreen();
		}

		public static void SetCursorLock(bool state) {
			CursorWrapper.SetLock(state);
		}

		/// <summary>
		/// Picks the server executable by platform, Windows or Linux, and throws on any other. It
		/// then launches it with the given argument string and an empty working directory.
		/// </summary>
		public static void StartServer(string args) {
		    ProcessStartInfo info = new ProcessStartInfo();
            if (UnityEngine.Application.platform == RuntimePlatform.WindowsPlayer || UnityEngine.Application.platform == RuntimePlatform.WindowsEditor) {
                info.FileName = "colonyserver.exe";
		    }  else if(UnityEngine.Application.platform == RuntimePlatform.LinuxPlayer || UnityEngine.Application.platform == RuntimePlatform.LinuxEditor) {
                info.FileName = "colonyserver.x86_64";
            } else {
                throw new InvalidOperationException("Unsupported platform");
            }
            
			info.WorkingDirectory = string.Empty;
			info.Arguments = args;
			Process.Start(info);
		}
	}
