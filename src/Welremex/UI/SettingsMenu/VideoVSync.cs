/*
 * Mirrors SettingsVideo.VSync in a Dropdown, and Set stores a new pick. At Apply the index becomes
 * the vSync count, raised to at least 1 in the main menu.
 */
using Welremex.UI.DevMenu;
using UnityEngine;
using UnityEngine.UI;

namespace Welremex.UI.SettingsMenu
{
    public class VideoVSync : MonoBehaviour
    {
        private Dropdown setting;

        private void Start()
        {
            setting = GetComponent<Dropdown>();
        }

        private void Update()
        {
            if (setting.value != SettingsVideo.VSync)
            {
                setting.value = SettingsVideo.VSync;
            }
        }

        public void Set(int value)
        {
            SettingsVideo.VSync = value;
        }
    }
}
