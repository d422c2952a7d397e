/*
 * Keeps a Toggle in step with SettingsVideo.FullScreen each frame and stores new choices through
 * Set. VideoResolution watches the same value to lock or unlock its dropdown.
 */
using Welremex.UI.DevMenu;
using UnityEngine;
using UnityEngine.UI;

namespace Welremex.UI.SettingsMenu
{
    public class VideoFullscreen : MonoBehaviour
    {
        private Toggle setting;

        private void Start()
        {
            setting = GetComponent<Toggle>();
        }

        private void Update()
        {
            if (setting.isOn != SettingsVideo.FullScreen)
            {
                setting.isOn = SettingsVideo.FullScreen;
            }
        }

        public void Set(bool value)
        {
            SettingsVideo.FullScreen = value;
        }
    }
}
