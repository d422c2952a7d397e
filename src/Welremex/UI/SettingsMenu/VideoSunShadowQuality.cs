/*
 * Mirrors SettingsVideo.SunShadowQuality in a Dropdown whose index is the shadow level, 0 best and
 * 6 shadows off. Set stores it until Apply.
 */
using Welremex.UI.DevMenu;
using UnityEngine;
using UnityEngine.UI;

namespace Welremex.UI.SettingsMenu
{
    public class VideoSunShadowQuality : MonoBehaviour
    {
        private Dropdown setting;

        private void Start()
        {
            setting = GetComponent<Dropdown>();
        }

        private void Update()
        {
            if (setting.value != SettingsVideo.SunShadowQuality)
            {
                setting.value = SettingsVideo.SunShadowQuality;
            }
        }

        public void Set(int value)
        {
            SettingsVideo.SunShadowQuality = value;
        }
    }
}
