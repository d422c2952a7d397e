/*
 * Keeps a Toggle and SettingsVideo.AmbientOcclusion in step. Update copies the static value into
 * the toggle whenever they differ, so reloaded values show, and Set stores the user's choice until
 * Apply.
 */
using Welremex.UI.DevMenu;
using UnityEngine;
using UnityEngine.UI;

namespace Welremex.UI.SettingsMenu
{
    public class VideoAmbientOcclusion : MonoBehaviour
    {
        private Toggle setting;

        private void Start()
        {
            setting = GetComponent<Toggle>();
        }

        private void Update()
        {
            if (setting.isOn != SettingsVideo.AmbientOcclusion)
            {
                setting.isOn = SettingsVideo.AmbientOcclusion;
            }
        }

        public void Set(bool value)
        {
            SettingsVideo.AmbientOcclusion = value;
        }
    }
}
