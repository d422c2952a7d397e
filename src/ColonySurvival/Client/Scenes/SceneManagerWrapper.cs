/*
 * Top-level scene state machine over Unity's additive scene loading. sceneStateGeneral records
 * whether the loading screen, main menu, connecting screen or in-game scenes are up; each load
 * method sets it, and ClearScenes unloads the current one. Sub-states belong to the main-menu and
 * first-person ManagementObject classes, which this class queries and calls. Typical flow: Start
 * loads the loading screen and TempObjects, the loading screen calls ClearScenes and LoadMainMenu,
 * and the connecting screen loads only from None. Escape menu loading and unloading work only
 * in-game and keep the first-person flags and HUD in step.
 */
using ColonySurvival.Client.Scenes.Ingame.EscapeMenu;
using ColonySurvival.Client.Scenes.Ingame.FirstPerson;
using ColonySurvival.Client.Scenes.MainMenu.Base;
using Welremex;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ColonySurvival.Client.Scenes
{
    public class SceneManagerWrapper : MonoBehaviour
    {
        public enum SceneStateGeneral
        {
            None,
            LoadingScreen,
            MainMenu,
            ConnectingScreen,
            Ingame
        }

        /// <summary>
        /// Starts at LoadingScreen because Start loads that scene.
        /// </summary>
        static SceneStateGeneral sceneStateGeneral = SceneStateGeneral.LoadingScreen;

        void Start()
        {
            SceneManager.LoadScene("Scenes/LoadingScreen", LoadSceneMode.Additive); // load loading screen automatically
            // TempObjects is loaded alongside; its TempObjectsEnabler then makes it the active
            // scene.
            SceneManager.LoadScene("TempObjects", LoadSceneMode.Additive);
        }

        //getter methods for variables
        public static SceneStateGeneral GetStateGeneral()
        {
            return sceneStateGeneral;
        }

        public static SceneStateMainMenu GetSceneStateMainMenu()
        {
            return MainMenu.Base.ManagementObject.GetState();
        }

        public static SceneStateIngame GetStateFirstPerson()
        {
            return Ingame.FirstPerson.ManagementObject.GetState();
        }

        public static bool IsMainMenu
        {
            get
            {
                // The loading and connecting screens count as main menu; None and Ingame report
                // false.
                switch (sceneStateGeneral)
                {
                    case SceneStateGeneral.LoadingScreen:
                    case SceneStateGeneral.MainMenu:
                    case SceneStateGeneral.ConnectingScreen:
                        return true;
                }
                return false;
            }
        }

        public static bool IsIngameMenu
        {
            get
            {
                // True only in-game, when the first-person manager reports a menu.
                return sceneStateGeneral == SceneStateGeneral.Ingame && Ingame.FirstPerson.ManagementObject.IsMenu;
            }
        }

        public static void ClearScenes()
        {
            // here we just make sure the 'state machine' works as it is intented
            switch (sceneStateGeneral)
            {
                case SceneStateGeneral.MainMenu:
                    MainMenu.Base.ManagementObject.ClearMainMenu();
                    sceneStateGeneral = SceneStateGeneral.None;
                    break;
                case SceneStateGeneral.LoadingScreen:
                    SceneManager.UnloadSceneAsync("Scenes/LoadingScreen");
                    sceneStateGeneral = SceneStateGeneral.None;
                    break;
                case SceneStateGeneral.ConnectingScreen:
                    SceneManager.UnloadSceneAsync("Scenes/ConnectingScreen");
                    sceneStateGeneral = SceneStateGeneral.None;
                    break;
                case SceneStateGeneral.Ingame:
                    // Unlike the other cases, the general state stays Ingame after this call.
                    Ingame.FirstPerson.ManagementObject.Clear();
                    break;
                default:
                    Log.WriteError("Attempting to clear unsupported state; {0}", sceneStateGeneral);
                    break;
            }
        }

        /// <summary>
        /// Clears the current scenes and reloads the temporary objects scene. (Use this on world close)
        /// </summary>
        public static void ClearAll()
        {
            ClearScenes();
            // Makes the SceneManagement scene active before TempObjects is unloaded, so the scene
            // being unloaded is not the active one.
            SceneManager.SetActiveScene(SceneManager.GetSceneByName("SceneManagement"));
            SceneManager.UnloadSceneAsync("TempObjects");
            // A fresh TempObjects scene replaces the old one, and unused assets are released
            // afterwards.
            SceneManager.LoadScene("TempObjects", LoadSceneMode.Additive);
            Resources.UnloadUnusedAssets();
        }

        public static void LoadConnectingScreen()
        {
            Log.Write("SceneManager: Loading connectingscreen");
            // The connecting screen loads only after ClearScenes has reset the state to None.
            if (sceneStateGeneral != SceneStateGeneral.None)
            {
                Log.WriteError("Can only load connecting screen when no other scenes loaded. (current = {0})", sceneStateGeneral);
                return;
            }
            sceneStateGeneral = SceneStateGeneral.ConnectingScreen;
            SceneManager.LoadScene("Scenes/ConnectingScreen", LoadSceneMode.Additive);
            Resources.UnloadUnusedAssets();
        }

        public static void LoadEscapeMenu()
        {
            Log.Write("SceneManager: Loading escape menu");
            if (sceneStateGeneral != SceneStateGeneral.Ingame)
            {
                Log.WriteError("Must be ingame to load escape menu");
                return;
            }

            // Hides the HUD before the escape menu appears;
            // FirstPerson.ManagementObject.OnUnloadEscape restores it.
            Ingame.FirstPerson.ManagementObject.TogglePrimaryInterface(false);

            // only ingame can have the escape menu, so we can just add to the ingame scene
            SceneManager.LoadScene("Scenes/EscapeMenu", LoadSceneMode.Additive);
            GameManager.Instance.SetVersionToAPI();
            // The escape menu manager is told after the scene load has been requested.
            Ingame.EscapeMenu.ManagementObject.OnLoad();
        }

        public static void LoadFirstPersonMenu()
        {
            Log.Write("SceneManager: Loading first person menu");
            // No state check here: the first-person scene is added and the state set to Ingame
            // unconditionally.
            SceneManager.LoadScene("Scenes/Ingame/FirstPerson", LoadSceneMode.Additive);
            sceneStateGeneral = SceneStateGeneral.Ingame;
            Resources.UnloadUnusedAssets();
        }

        public static void LoadMainMenu()
        {
            Log.Write("SceneManager: Loading main menu");
            // The main-menu manager does its own guard against double loading.
            MainMenu.Base.ManagementObject.LoadMainMenu();
            sceneStateGeneral = SceneStateGeneral.MainMenu;
            Resources.UnloadUnusedAssets();
        }

        public static void UnloadEscapeMenu()
        {
            if (sceneStateGeneral != SceneStateGeneral.Ingame)
            {
                Log.WriteError("Must be ingame to unload escape menu");
                return;
            }

            // Order: version cleared, scene unload started, first-person flag and HUD restored,
            // then the escape menu manager told it is unloaded.
            GameManager.Instance.ClearVersion();
            SceneManager.UnloadSceneAsync("Scenes/EscapeMenu");
            Ingame.FirstPerson.ManagementObject.OnUnloadEscape();
            Ingame.EscapeMenu.ManagementObject.OnUnload();
            Resources.UnloadUnusedAssets();
        }
    }
}
