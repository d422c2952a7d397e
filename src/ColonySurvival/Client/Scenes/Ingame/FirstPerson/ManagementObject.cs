/*
 * Tracks the in-game first-person scene's state as static bit flags and routes UI requests to the
 * in-game menu. The scene's single instance registers itself in Start. Static methods that touch
 * it check it for null first, so before that they do nothing or return null. An escape press goes
 * to the in-game menu first, then opens or closes the escape menu through SceneManagerWrapper,
 * which calls back into OnUnloadEscape to clear the flag and restore the HUD. A voxel highlight is
 * shown only on frames where SetVoxelSelection was called, and only within a time window after
 * TriggerVoxelSelection.
 */
using ColonySurvival.Client.Scenes.Ingame.EscapeMenu;
using ColonySurvival.Client.UI.Ingame;
using Welremex;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ColonySurvival.Client.Scenes.Ingame.FirstPerson
{
    public class ManagementObject : MonoBehaviour
    {
        /// <summary>
        /// Flags value. The EscapeMenu bit is added with |= and removed with &amp;= ~, while the
        /// FirstPerson bit stays set.
        /// </summary>
        static SceneStateIngame currentState = SceneStateIngame.FirstPerson;
        /// <summary>
        /// Assigned in Start; while null, IsMenu reports true and the instance-dependent static
        /// calls are skipped.
        /// </summary>
        static ManagementObject Instance;

        [SerializeField]
        InventoryBar inventoryBar = null;
        [SerializeField]
        Canvas crosshairs = null;
        [SerializeField]
        Transform voxelSelectionTransform = null;
        [SerializeField]
        MeshRenderer voxelSelectionRenderer = null;

        /// <summary>
        /// Frame number of the last SetVoxelSelection call. Starting at -1 means no frame matches
        /// before the first call.
        /// </summary>
        int voxelSelectionFrame = -1;
        Welremex.Vector3Int voxelSelectionLocation;
        /// <summary>
        /// Time in seconds of the last TriggerVoxelSelection call, from the same clock used in
        /// LateUpdate.
        /// </summary>
        double voxelSelectionLastTrigger;

        void Start()
        {
            Instance = this;
            GameManager.Instance.ClearVersion();
        }

        void LateUpdate()
        {
            // Example: with a show time of 2 and a trigger at 10.0, at 11.5 the elapsed 1.5 is
            // inside the window; at 12.5 the highlight hides. Inside the window the renderer is on
            // only if SetVoxelSelection ran during this same frame, so callers must set the
            // selection every frame to keep it visible.
            if (Welremex.Time.SecondsSinceStartDouble - voxelSelectionLastTrigger < SavedVariables.Get.VoxelSelectionShowTime)
            {
                voxelSelectionRenderer.enabled = voxelSelectionFrame == UnityEngine.Time.frameCount;
                // The voxel's world coordinates go through FloatingOrigin.RealToFake before use as
                // the local position, and this is recomputed every frame.
                voxelSelectionTransform.localPosition = FloatingOrigin.RealToFake(voxelSelectionLocation).Vector;
            }
            else
            {
                voxelSelectionRenderer.enabled = false;
            }
        }

        public static bool IsMenu
        {
            get
            {
                // Reports a menu when the scene has not started, when the escape menu flag is set,
                // or when the in-game menu says one is open.
                return Instance == null || (currentState & SceneStateIngame.EscapeMenu) != 0 || InGameMenu.Instance.IsMenu;
            }
        }

        /// <summary>
        /// Just %^&*ing rips everything out, you're going to have to <see cref="SceneManagerWrapper.ClearAll"/> after this.
        /// </summary>
        public static void Clear()
        {
            // The escape menu is cleared and its bit dropped before the first-person scene is
            // unloaded.
            if ((currentState & SceneStateIngame.EscapeMenu) != 0)
            {
                EscapeMenu.ManagementObject.Clear();
                currentState &= ~SceneStateIngame.EscapeMenu;
            }
            if ((currentState & SceneStateIngame.FirstPerson) != 0)
            {
                SceneManager.UnloadSceneAsync("Scenes/Ingame/FirstPerson");
                // Resets to the initial FirstPerson value, so the next in-game session starts
                // without the escape bit.
                currentState = SceneStateIngame.FirstPerson;
            }
        }

        public static void OnEscape()
        {
            // The in-game menu gets the first chance; if it consumes the escape, nothing else
            // happens.
            if (InGameMenu.Instance.OnEscape())
            {
                return;
            }
            if ((currentState & SceneStateIngame.EscapeMenu) != 0)
            {
                // A true result means the escape menu wants to close. UnloadEscapeMenu then calls
                // OnUnloadEscape, which clears the flag.
                if (EscapeMenu.ManagementObject.OnEscape())
                {
                    SceneManagerWrapper.UnloadEscapeMenu();
                }
            }
            else if (currentState == SceneStateIngame.FirstPerson)
            {
                SceneManagerWrapper.LoadEscapeMenu();
                // Set after loading, so the next escape goes down the close branch. Any state
                // other than exactly FirstPerson is ignored by this branch.
                currentState |= SceneStateIngame.EscapeMenu;
            }
        }

        public static void OnUnloadEscape()
        {
            currentState &= ~SceneStateIngame.EscapeMenu;
            // Restores the inventory bar and crosshairs hidden by
            // SceneManagerWrapper.LoadEscapeMenu.
            TogglePrimaryInterface(true);
        }

        public static InventoryBar GetInventoryBar()
        {
            return (Instance == null ? null : Instance.inventoryBar);
        }

        public static SceneStateIngame GetState()
        {
            return currentState;
        }

        public static void ActivatePopup(string name)
        {
            InGameMenu.Instance.ActivatePopup(name);
        }

        public static void ClosePopup()
        {
            InGameMenu.Instance.TryClosePopups();
        }

        public static void ShowSelectionSize(bool state)
        {
            InGameMenu.Instance.ShowSelectionSize(state);
        }

        public static void SetSelectionText(string text)
        {
            InGameMenu.Instance.SetSelectionText(text);
        }

        public static void SetInventoryBarDescription(string text)
        {
            InGameMenu.Instance.SetInventoryBarDescription(text);
        }

        public static void ToggleInventory()
        {
            // Only when no escape menu is open, i.e. the state is exactly FirstPerson.
            if (currentState == SceneStateIngame.FirstPerson)
                InGameMenu.Instance.ToggleInventory();
        }

        public static void ToggleDevMenu()
        {
            if(Instance != null)
                InGameMenu.Instance.ToggleDevMenu();
        }

        public static void OpenChat()
        {
            if (Instance != null)
            {
                InGameMenu.Instance.ActivatePopup("ChatBox");
            }
        }

        public static void TogglePrimaryInterface()
        {
            // Flips based on whether the inventory bar is active now; the crosshairs follow the
            // same value.
            if (Instance != null)
                TogglePrimaryInterface(!Instance.inventoryBar.gameObject.activeSelf);
        }

        public static void TogglePrimaryInterface(bool state)
        {
            if (Instance != null)
            {
                Instance.inventoryBar.gameObject.SetActive(state);
                Instance.crosshairs.enabled = state;
            }
        }

        public static void SetVoxelSelection(Welremex.Vector3Int location)
        {
            if (Instance != null)
            {
                Instance.voxelSelectionLocation = location;
                // Stamping the frame lets LateUpdate show the highlight for this frame only.
                Instance.voxelSelectionFrame = UnityEngine.Time.frameCount;
            }
        }

        public static void TriggerVoxelSelection()
        {
            if(Instance != null)
            {
                // Opens the display window that LateUpdate measures against
                // VoxelSelectionShowTime.
                Instance.voxelSelectionLastTrigger = Welremex.Time.SecondsSinceStartDouble;
            }
        }
            
    }
}
