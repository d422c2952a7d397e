/*
 * A UI hook that closes the current sub-menu. It sends the request to the main-menu or escape-menu
 * manager based on the general scene state, and does nothing in any other state.
 */
using ColonySurvival.Client.Scenes.MainMenu.Base;
using UnityEngine;

namespace ColonySurvival.Client.Scenes
{
    public class SubMenuUnloader : MonoBehaviour
    {
        public void UnloadSubMenu()
        {
            switch (SceneManagerWrapper.GetStateGeneral())
            {
                case SceneManagerWrapper.SceneStateGeneral.MainMenu:
                    ManagementObject.TryClearMainMenuSub();
                    break;
                case SceneManagerWrapper.SceneStateGeneral.Ingame:
                    Ingame.EscapeMenu.ManagementObject.UnloadSubMenu();
                    break;
            }
        }
    }
}
