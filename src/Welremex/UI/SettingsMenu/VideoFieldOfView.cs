/*
 * Links a Slider to SettingsVideo.FieldOfView as whole numbers. Set turns a slider value of 74.6
 * into 75 and shows "75" in the label. Update compares the rounded value, so that slider position
 * is left alone.
 */
using Welremex.UI.DevMenu;
using UnityEngine;
using UnityEngine.UI;

namespace Welremex.UI.SettingsMenu
{
    public class VideoFieldOfView : MonoBehaviour
    {
        private Slider setting;

        [SerializeField]
        private Text numberText;

        private void Start()
        {
            setting = GetComponent<Slider>();
        }

        private void Update()
        {
            if (SettingsVideo.FieldOfView != Mathf.RoundToInt(setting.value))
            {
                setting.value = SettingsVideo.FieldOfView;
            }
        }

        public void Set(float value)
        {
            SettingsVideo.FieldOfView = Mathf.RoundToInt(value);
            numberText.text = SettingsVideo.FieldOfView.ToString();
        }
    }
}
