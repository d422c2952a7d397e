/*
 * Keeps a Toggle showing SettingsVideo.LightScattering, polled every frame, and Set stores a new
 * value. Apply uses it to switch the camera's scattering component when one exists.
 */
using Welremex.UI.DevMenu;
using UnityEngine;
using UnityEngine.UI;

namespace Welremex.UI.SettingsMenu
{
    public class VideoLightScattering : MonoBehaviour
    {
        private Toggle setting;

        private void Start()
        {
            setting = GetComponent<Toggle>();
        }

        private void Update()
        {
            if (setting.isOn != SettingsVideo.LightScattering)
            {
                setting.isOn = SettingsVideo.LightScattering;
            }
        }

        public void Set(bool value)
        {
            SettingsVideo.LightScattering = value;
        }
    }
}
