/*
 * Runs startup work as a queue of actions, one per frame, so the loading screen can redraw between
 * steps. Start fills the queue in run order and registers item-type hooks. Update runs the head
 * task, logs any exception and removes the task either way. When the queue empties, it destroys
 * the loading UI, clears the loading scene and loads the main menu. Start also reads a -serverID=
 * argument into GameManager.QueuedServerID, which the main menu checks on start.
 */
using System;
using System.Collections.Generic;
using Welremex;
using Welremex.UI.Localization;
using Welremex.UI.SettingsMenu;
using UnityEngine;

namespace ColonySurvival.Client.Scenes.LoadingScreen
{
    public class ManagementObject : MonoBehaviour
    {
        static ManagementObject Instance;

        InterfaceObject interfaceObject;

        /// <summary>
        /// First in, first out: index 0 is always the next task.
        /// </summary>
        List<Action> thingsToLoad = new List<Action>();

        void Start()
        {
            Instance = this;

            interfaceObject = FindObjectOfType<InterfaceObject>();

            // Queued first, so the splash and slider are set up before the other tasks run.
            AddToLoading(interfaceObject.Initialize);
            AddToLoading(SettingsVideo.Reload);
            AddToLoading(SettingsVideo.ApplyResolution);
            AddToLoading(LinuxFullScreenWorkaround);
            AddToLoading(SteamManager.Initialize);
            AddToLoading(ChunkManager.Initialize);
            AddToLoading(Locale.RefreshLocale);
            AddToLoading(InputManager.Init);
            // Hook registrations, Materials.LoadMaterials and AudioManager.Initialize run
            // immediately in Start, before any queued task.
            ItemTypes.OnProcessType.Add(ItemTypesClient.ProcessType);
            AddToLoading(TerrainMaterial.Initialize);
            AddToLoading(WaterMaterial.Initialize);
            AddToLoading(ItemTypesClient.LoadIcons);
            AddToLoading(MaterialCache.Initialize);
            Materials.LoadMaterials();
            AddToLoading(MaterialCache.Clear);

            AudioManager.Initialize();

            AddToLoading(Rendering.Initialize);

            AddToLoading(Chat.Chat.Initialize);

            ItemTypes.OnBeforeLoadingTypes.Add(ItemTypesClient.Clear);

            ItemTypes.OnAfterLoadingTypes.Add(ItemTypesClient.InitializeActionTable);
            ItemTypes.OnAfterLoadingTypes.Add(Rendering.ResolveImports);

            QualitySettings.vSyncCount = 0;

            // Uses the queue length at this moment. Tasks appended later, such as by
            // LinuxFullScreenWorkaround, are not added to the maximum.
            interfaceObject.SetMaximumProgress(thingsToLoad.Count);

            String[] commandLineArgs = Environment.GetCommandLineArgs();
            // Index 0 is the executable path, so parsing starts at 1.
            int i = 1;
            while (i < commandLineArgs.Length)
            {
                if (commandLineArgs[i].StartsWith("-serverID="))
                {
                    // Remove(0, 10) strips the ten-character "-serverID=" prefix;
                    // "-serverID=12345" yields 12345.
                    GameManager.QueuedServerID = UInt64.Parse(commandLineArgs[i].Remove(0, 10));
                    i++;
                }
                else
                {
                    Log.Write("Unhandled command line argument: [{0}]", commandLineArgs[i]);
                    i++;
                    continue;
                }
            }
        }

        void LinuxFullScreenWorkaround()
        {
            if (Application.platform == RuntimePlatform.LinuxPlayer && Screen.fullScreen)
            {
                Log.Write("Triggered fullscreen workaround, setting to 1280x720 windowed");
                Screen.SetResolution(1280, 720, false, 240);
                // Appended at the end of the queue, so the saved resolution is reapplied after
                // every task already queued.
                thingsToLoad.Add(() => {
                    SettingsVideo.ApplyResolution();
                });
            }
        }

        void Update()
        {
            if (thingsToLoad.Count > 0)
            {
                try
                {
                    // One task per frame. A throwing task is logged and still removed, so it
                    // cannot stall the queue.
                    thingsToLoad[0](); // execute next task
                }
                catch (Exception e)
                {
                    Log.WriteException("Error in loading tasks:", e);
                }
                // remove it from the list
                thingsToLoad.RemoveAt(0);
                // update the interface
                interfaceObject.AddProgress();
                if (thingsToLoad.Count == 0) // if there's nothing left to do
                    Unload();
            }
        }

        void Unload()
        {
            // After this, AddToLoading has no instance to add to.
            interfaceObject.Clear();
            Instance = null;

            // The general state is still LoadingScreen here, so this unloads the loading screen
            // scene and resets the state to None.
            SceneManagerWrapper.ClearScenes();

            SceneManagerWrapper.LoadMainMenu();
        }

        public static void AddToLoading(Action action)
        {
            // Works only after Start has assigned Instance.
            Instance.thingsToLoad.Add(action);
        }
    }
}
