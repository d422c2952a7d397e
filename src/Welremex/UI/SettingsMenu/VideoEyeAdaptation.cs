/*
 * Polls SettingsVideo.EyeAdaptation each frame to keep a Toggle in step. Set stores a new value
 * for Apply to put into the post-processing profile.
 */
using Welremex.UI.DevMenu;
using UnityEngine;
using UnityEngine.UI;

namespace Welremex.UI.SettingsMenu
{
    public class VideoEyeAdaptation : MonoBehaviour
    {
        private Toggle setting;

        private void Start()
        {
            setting = GetComponent<Toggle>();
        }

        private void Update()
        {
            if (setting.isOn != SettingsVideo.EyeAdaptation)
            {
                setting.isOn = SettingsVideo.EyeAdaptation;
            }
        }

        public void Set(bool value)
        {
            SettingsVideo.EyeAdaptation = value;
        }
    }
}
