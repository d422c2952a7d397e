/*
 * Mirrors SettingsVideo.AntiAliasing in a Dropdown through an integer cast, so option positions
 * must match the AntiAliasingType order. Set stores the choice, which Apply turns into a method
 * and FXAA preset.
 */
using Welremex.UI.DevMenu;
using UnityEngine;
using UnityEngine.UI;

namespace Welremex.UI.SettingsMenu
{
    public class VideoAntiAliasing : MonoBehaviour
    {
        private Dropdown setting;

        private void Start()
        {
            setting = GetComponent<Dropdown>();
        }

        private void Update()
        {
            if (setting.value != (int)SettingsVideo.AntiAliasing)
            {
                setting.value = (int)SettingsVideo.AntiAliasing;
            }
        }

        public void Set(int value)
        {
            SettingsVideo.AntiAliasing = (SettingsVideo.AntiAliasingType)value;
        }
    }
}
