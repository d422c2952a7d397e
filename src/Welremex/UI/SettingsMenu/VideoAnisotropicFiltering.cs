/*
 * Binds a Toggle to SettingsVideo.AnisotropicFiltering: each frame the toggle is corrected to the
 * static value if they differ. Set records a new value, which Apply later maps to the engine
 * setting.
 */
using Welremex.UI.DevMenu;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Welremex.UI.SettingsMenu
{
    public class VideoAnisotropicFiltering : MonoBehaviour
    {
        private Toggle setting;

        private void Start()
        {
            setting = GetComponent<Toggle>();
        }

        private void Update()
        {
            if (setting.isOn != SettingsVideo.AnisotropicFiltering)
            {
                setting.isOn = SettingsVideo.AnisotropicFiltering;
            }
        }

        public void Set(bool value)
        {
            SettingsVideo.AnisotropicFiltering = value;
        }
    }
}
