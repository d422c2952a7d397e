/*
 * Mirrors SettingsVideo.AmbientReflections in a Dropdown by casting between option index and enum,
 * so the options must follow the enum's member order. Set stores a choice for Apply.
 */
using Welremex.UI.DevMenu;
using UnityEngine;
using UnityEngine.UI;

namespace Welremex.UI.SettingsMenu
{
    public class VideoAmbientReflections : MonoBehaviour
    {
        private Dropdown setting;

        private void Start()
        {
            setting = GetComponent<Dropdown>();
        }

        private void Update()
        {
            if (setting.value != (int)SettingsVideo.AmbientReflections)
            {
                setting.value = (int)SettingsVideo.AmbientReflections;
            }
        }

        public void Set(int value)
        {
            SettingsVideo.AmbientReflections = (SettingsVideo.AmbientReflectionType)value;
        }
    }
}
