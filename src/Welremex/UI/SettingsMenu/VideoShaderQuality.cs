/*
 * Lists localized high, medium and low options and mirrors SettingsVideo.ShaderQuality in the
 * dropdown each frame. Set stores a picked index, which SettingsVideo.Apply applies later.
 */
using Welremex.UI.Localization;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Welremex.UI.SettingsMenu
{
    public class VideoShaderQuality : MonoBehaviour
    {
        private Dropdown setting;
        private List<Dropdown.OptionData> data = new List<Dropdown.OptionData>();

        private void Start()
        {
            setting = GetComponent<Dropdown>();
            data.Clear();
            // The order matters: the option index is the shader level, and SetShaderQuality gives
            // level 0 the preset with the most flags on.
            data.Add(new Dropdown.OptionData(Locale.GetTranslation("settingsmenu.qualityhigh")));
            data.Add(new Dropdown.OptionData(Locale.GetTranslation("settingsmenu.qualitymedium")));
            data.Add(new Dropdown.OptionData(Locale.GetTranslation("settingsmenu.qualitylow")));
            setting.options = data;
        }

        private void Update()
        {
            if (setting.value != SettingsVideo.ShaderQuality)
            {
                setting.value = SettingsVideo.ShaderQuality;
            }
        }

        public void Set(int value)
        {
            SettingsVideo.ShaderQuality = value;
        }
    }
}
