/*
 * Holds the five volume settings in static fields as decibels and maps them to and from sliders on
 * a square-root curve. The setters only change these fields; nothing persists until Apply copies
 * them into SavedVariables, bumps VolumeVersion and serializes. Reload reads the saved values back
 * and, through the instance stored in Awake, redraws the sliders.
 */
using System;
using System.Linq;
using Welremex.UI.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace Welremex.UI.SettingsMenu
{
    public class SettingsAudio : MonoBehaviour
    {
        [SerializeField]
        private Slider masterVolume;
        [SerializeField]
        private Slider effectsVolume;
        [SerializeField]
        private Slider ambientVolume;
        [SerializeField]
        private Slider torchVolume;
        [SerializeField]
        private Slider menuVolume;

        /// <summary>
        /// Decibels in -80..0, shared by every instance and by the static Reload and Apply.
        /// </summary>
        private static float MasterVolume;
        private static float EffectsVolume;
        private static float AmbientVolume;
        private static float TorchVolume;
        private static float MenuVolume;

        private static SettingsAudio Instance = null;

        private void Awake()
        {
            Instance = this;
        }

        public void SetActive(bool state)
        {
            if (gameObject.activeSelf != state)
            {
                gameObject.SetActive(state);
            }

            // Reloading on both show and hide drops slider edits that were not applied.
            Reload();
            if(state)
            {
                UpdateUI();
            }
        }

        /// <summary>
        /// Resets and applies.
        /// </summary>
        public void Reset()
        {
            // 0 dB maps to a full slider value of 1.
            MasterVolume = 0f;
            EffectsVolume = 0f;
            AmbientVolume = 0f;
            TorchVolume = 0f;
            MenuVolume = 0f;

            Apply();
            UpdateUI();
        }

        public void Clear()
        {
            Destroy(this.gameObject);
        }

        public void InstanceApply()
        {
            Apply();
        }

        private void UpdateUI()
        {
            masterVolume.value = TranslateDecibelToSlider(MasterVolume);
            effectsVolume.value = TranslateDecibelToSlider(EffectsVolume);
            ambientVolume.value = TranslateDecibelToSlider(AmbientVolume);
            torchVolume.value = TranslateDecibelToSlider(TorchVolume);
            menuVolume.value = TranslateDecibelToSlider(MenuVolume);
        }

        private static float TranslateSliderToDecibel(float s)
        {
            // Clamps to 0..1, takes the square root, then scales to -80..0 dB. A slider at 0.25
            // gives sqrt 0.5, and 0.5*80-80 = -40 dB; 0 gives -80 and 1 gives 0.
            s = Mathf.Sqrt(Welremex.Math.Clamp(s, 0f, 1f));

            return (s * 80f) - 80f;
        }

        private static float TranslateDecibelToSlider(float d)
        {
            // Inverse of TranslateSliderToDecibel: -40 dB passes the clamp, (-40+80)/80 = 0.5, and
            // squared that is 0.25. Values below -80 or above 0 clamp to the slider ends.
            d = (Welremex.Math.Clamp(d, -80f, 0f) + 80f)/80f;
            return d*d;
        }


        public void SetMenuVolume(float f)
        {
            // Stores only the static value; Apply must be called to save it.
            MenuVolume = TranslateSliderToDecibel(f);
        }

        public void SetMasterVolume(float f)
        {
            MasterVolume = TranslateSliderToDecibel(f);
        }

        public void SetEffectsVolume(float f)
        {
            EffectsVolume = TranslateSliderToDecibel(f);
        }

        public void SetAmbientVolume(float f)
        {
            AmbientVolume = TranslateSliderToDecibel(f);
        }

        public void SetTorchVolume(float f)
        {
            TorchVolume = TranslateSliderToDecibel(f);
        }

        /// <summary>
        /// Reloads the values from SavedVariables.Get (deserialized)
        /// </summary>
        public static void Reload()
        {
            SavedVariables.Variables variables = SavedVariables.Get;

            variables.ReloadSettings();

            MasterVolume = variables.MasterVolume;
            EffectsVolume = variables.EffectsVolume;
            AmbientVolume = variables.AmbientVolume;
            TorchVolume = variables.TorchVolume;
            MenuVolume = variables.MenuVolume;

            // Without an instance no Awake has run, and only the static values change.
            if (Instance != null)
            {
                Instance.UpdateUI();
            }
        }

        /// <summary>
        /// Applies the values edited here to SavedVariables (Serialized and increasing version);
        /// </summary>
        public static void Apply()
        {
            SavedVariables.Variables variables = SavedVariables.Get;

            variables.MasterVolume = MasterVolume;
            variables.EffectsVolume = EffectsVolume;
            variables.AmbientVolume = AmbientVolume;
            variables.TorchVolume = TorchVolume;
            variables.MenuVolume = MenuVolume;

            // VolumeVersion increases on every Apply, whether or not any value changed.
            variables.VolumeVersion ++;

            variables.Serialize();
        }
    }
}
