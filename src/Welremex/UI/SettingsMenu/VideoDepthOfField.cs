/*
 * Keeps a Toggle in step with SettingsVideo.DepthOfField by polling it every frame. Set records a
 * new value, which Apply writes into the post-processing profile.
 */
using Welremex.UI.DevMenu;
using UnityEngine;
using UnityEngine.UI;

namespace Welremex.UI.SettingsMenu
{
    public class VideoDepthOfField : MonoBehaviour
    {
        private Toggle setting;

        private void Start()
        {
            setting = GetComponent<Toggle>();
        }

        private void Update()
        {
            if (setting.isOn != SettingsVideo.DepthOfField)
            {
                setting.isOn = SettingsVideo.DepthOfField;
            }
        }

        public void Set(bool value)
        {
            SettingsVideo.DepthOfField = value;
        }
    }
}
