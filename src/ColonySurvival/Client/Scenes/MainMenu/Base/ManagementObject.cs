/*
 * Controls the main menu: a base scene plus at most one additive sub-menu scene, tracked in a
 * static SceneStateMainMenu. The static load and clear methods keep that state in step with the
 * loaded scenes, and they log and refuse calls made in the wrong state. SceneManagerWrapper drives
 * LoadMainMenu and ClearMainMenu. The scene instance hides its buttons while a sub-menu is open
 * and shows them again once the sub-menu is cleared. On the next Update it opens any sub-menu
 * queued in QueuedSubMenu, and it hands off straight to networking when a server ID was queued at
 * launch.
 */
using System.IO;
using General;
using Welremex;
using Welremex.Helpers;
using Welremex.UI.Localization;
using Scenes.ConnectionScreen;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace ColonySurvival.Client.Scenes.MainMenu.Base
{
    public class ManagementObject : MonoBehaviour
    {
        static SceneStateMainMenu currentState;
        static ManagementObject Instance;
        /// <summary>
        /// Other code sets this to request a sub-menu; Update opens it once the base menu is
        /// showing, then resets it to Base.
        /// </summary>
        public static SceneStateMainMenu QueuedSubMenu = SceneStateMainMenu.Base;

        [SerializeField]
        RawImage BackgroundImage = null;
        [SerializeField]
        GameObject MainMenuButtons = null;
        [SerializeField]
        GameObject singlePlayerButton = null;
        [SerializeField]
        GameObject multiPlayerButton = null;
        [SerializeField]
        GameObject returnToGameButton = null;

        Texture2D BackgroundTexture;

        void Start()
        {
            // At least 1, replacing the 0 the loading screen set.
            QualitySettings.vSyncCount = Welremex.Math.Max(SavedVariables.Get.VSync, 1);
            GameManager.Instance.SetVersionToAPI();
            Instance = this;
            CursorWrapper.Unlock();
            // any queued networking calls for things, such as connecting to ids.
            if (GameManager.QueuedServerID != 0)
            {
                // With a queued server ID, networking starts at once and the background texture
                // and forced collection are skipped.
                GameManager.StartNetworking(ConnectionType.Steam, null);
                return;
            }
            
            Log.Write("Loading main menu background texture");
            string fileBackground = "gamedata/textures/main_bg.jpg";
            if (File.Exists(fileBackground))
            {
                // Same 1x1 placeholder approach as the loading screen; LoadImage resizes it.
                BackgroundTexture = new Texture2D(1, 1, TextureFormat.RGB24, false, false);
                BackgroundTexture.LoadImage(File.ReadAllBytes(fileBackground));
                BackgroundTexture.name = fileBackground;
                BackgroundImage.texture = BackgroundTexture;
                BackgroundImage.color = Color.white;
            }
            Helper.ForceGarbageCollect();
        }

        void Update()
        {
            // Example: QueuedSubMenu = Settings with no sub-menu open loads Settings and hides the
            // buttons. Resetting to Base makes the request fire once.
            if (QueuedSubMenu != SceneStateMainMenu.Base && currentState == SceneStateMainMenu.Base)
            {
                Log.WriteWarning("Updating");
                LoadMainMenuSub(QueuedSubMenu);
                MainMenuButtons.SetActive(false);
                QueuedSubMenu = SceneStateMainMenu.Base;
            }
        }

        void OnDestroy()
        {
            // Frees the runtime-created background texture with the scene.
            Destroy(BackgroundTexture);
        }

        public static SceneStateMainMenu GetState()
        {
            return currentState;
        }

        public static void LoadMainMenu()
        {
            // Prevents loading a second base scene on top of the first.
            if (currentState != SceneStateMainMenu.Unloaded)
            {
                Log.WriteError("Can't load main menu base if there's already main menu loaded.");
                return;
            }
            // the main menu is always additive
            SceneManager.LoadScene("Scenes/MainMenu/Base", LoadSceneMode.Additive);
            currentState = SceneStateMainMenu.Base;
        }

        public static bool ClearMainMenuSub()
        {
            // Returns false only when the Info menu consumed the escape and stays open. Every
            // other path returns true, including the logged error for a non-sub state.
            switch (currentState)
            {
                case SceneStateMainMenu.Multiplayer:
                    SceneManager.UnloadSceneAsync("Scenes/MainMenu/Multiplayer");
                    currentState = SceneStateMainMenu.Base;
                    return true;
                case SceneStateMainMenu.Settings:
                    SceneManager.UnloadSceneAsync("Scenes/MainMenu/Settings");
                    currentState = SceneStateMainMenu.Base;
                    return true;
                case SceneStateMainMenu.Singleplayer:
                    SceneManager.UnloadSceneAsync("Scenes/MainMenu/SinglePlayer");
                    currentState = SceneStateMainMenu.Base;
                    return true;
                case SceneStateMainMenu.Info:
                    // The Info menu may handle escape internally, for example to close something
                    // inside itself, in which case it is not unloaded.
                    if(InfoMenuManager.TryConsumeEscape())
                        return false;
                    SceneManager.UnloadSceneAsync("Scenes/MainMenu/Info");
                    currentState = SceneStateMainMenu.Base;
                    return true;
                default:
                    Log.WriteError("Can't clear main menu sub that isn't a sub: {0}", currentState);
                    return true;
            }
        }

        public static void LoadMainMenuSub(SceneStateMainMenu newState)
        {
            // Sub-menus open only from the base state, so at most one is loaded at a time.
            if (currentState != SceneStateMainMenu.Base)
            {
                Log.WriteError("Can't load sub menu {0} when in menu: {1}", newState, currentState);
            }
            else
            {
                switch (newState)
                {
                    case SceneStateMainMenu.Multiplayer:
                        SceneManager.LoadScene("Scenes/MainMenu/Multiplayer", LoadSceneMode.Additive);
                        break;
                    case SceneStateMainMenu.Settings:
                        SceneManager.LoadScene("Scenes/MainMenu/Settings", LoadSceneMode.Additive);
                        break;
                    case SceneStateMainMenu.Singleplayer:
                        SceneManager.LoadScene("Scenes/MainMenu/SinglePlayer", LoadSceneMode.Additive);
                        break;
                    case SceneStateMainMenu.Info:
                        SceneManager.LoadScene("Scenes/MainMenu/Info", LoadSceneMode.Additive);
                        break;
                    default:
                        Log.WriteError("Can't load sub menu that isn't a sub menu: {0}", newState);
                        break;
                }
                // Recorded after the switch so ClearMainMenuSub knows which scene to unload.
                currentState = newState;
            }       
        }

        public static void ClearMainMenu()
        {
            // Relies on every sub-menu value ordering above Base and Unloaded.
            if (currentState > SceneStateMainMenu.Base)
            {
                // The Info menu may consume the escape and stay open; it goes with the base here.
                if (!ClearMainMenuSub())
                    SceneManager.UnloadSceneAsync("Scenes/MainMenu/Info");
            }
            // The base scene is unloaded and the state set to Unloaded, which allows LoadMainMenu
            // to run again.
            SceneManager.UnloadSceneAsync("Scenes/MainMenu/Base");
            currentState = SceneStateMainMenu.Unloaded;
        }

        public static void TryClearMainMenuSub()
        {
            // The buttons come back only if the sub-menu actually closed, or if none was open; an
            // Info menu that kept the escape leaves them hidden.
            if (currentState > SceneStateMainMenu.Base)
            {
                if (!ClearMainMenuSub())
                    return;
            }
            if (Instance != null)
            {
                Instance.ReactivateButtons();
            }
        }

        public static void OnEscape()
        {
            TryClearMainMenuSub();
        }

        public void OpenManual()
        {
            // execute .pdf
            UnityEngine.Application.OpenURL("file://" + Path.GetFullPath(Locale.GetLocaleFolder("manual.pdf")));
            // Records in the Steam stats that the manual was opened.
            SteamManager.StatsManager.SetStat("ManualOpened", 1);
        }

        public void ReactivateButtons()
        {
            MainMenuButtons.SetActive(true);
        }

        public void LoadMenuSub(int sceneStateMainMenuEnum)
        {
            // Takes an int so it can be bound to a UI event; the value is cast back to the enum.
            LoadMainMenuSub((SceneStateMainMenu)sceneStateMainMenuEnum);
            MainMenuButtons.SetActive(false);
        }

        public void Quit()
        {
            // Requests shutdown through General.Application.
            General.Application.QueueKill();
        }
    }
}
