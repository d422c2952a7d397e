/*
 * Mirrors SettingsVideo.SunShadowDistance in a Dropdown whose index is the distance level, from 0
 * farthest to 6 nearest. Set stores the pick until Apply.
 */
using Welremex.UI.DevMenu;
using UnityEngine;
using UnityEngine.UI;

namespace Welremex.UI.SettingsMenu
{
    public class VideoSunShadowDistance : MonoBehaviour
    {
        private Dropdown setting;

        private void Start()
        {
            setting = GetComponent<Dropdown>();
        }

        private void Update()
        {
            if (setting.value != SettingsVideo.SunShadowDistance)
            {
                setting.value = SettingsVideo.SunShadowDistance;
            }
        }

        public void Set(int value)
        {
            SettingsVideo.SunShadowDistance = value;
        }
    }
}
