/*
 * Keeps a Toggle showing SettingsVideo.Bloom by polling it each frame, and Set saves the user's
 * choice there. The bloom effect itself changes only at Apply.
 */
using Welremex.UI.DevMenu;
using UnityEngine;
using UnityEngine.UI;

namespace Welremex.UI.SettingsMenu
{
    public class VideoBloom : MonoBehaviour
    {
        private Toggle setting;

        private void Start()
        {
            setting = GetComponent<Toggle>();
        }

        private void Update()
        {
            if (setting.isOn != SettingsVideo.Bloom)
            {
                setting.isOn = SettingsVideo.Bloom;
            }
        }

        public void Set(bool value)
        {
            SettingsVideo.Bloom = value;
        }
    }
}
