/*
 * Lets the player pick a locale from the folder names under gamedata/localization and holds the
 * choice in a static chosenLocale. Reload reads the saved locale and, once SetActive has stored an
 * instance, fills the dropdown and selects that locale. Apply saves a changed locale, bumps
 * LocaleVersion, refreshes the localisation and serializes.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welremex.UI.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace Welremex.UI.SettingsMenu
{
    public class SettingsLanguage : MonoBehaviour
    {
        [SerializeField]
        private Dropdown languages;

        private List<string> locales;
        private static string chosenLocale;

        private void LoadLocales()
        {
            // The folder list is read and pushed to the dropdown once per instance, so dropdown
            // indices match locales.
            if(this.locales == null)
            {
                this.locales = Directory.GetDirectories("gamedata/localization").Select(x => Path.GetFileName(x)).ToList();

                //now update the dropdown
                languages.ClearOptions();
                languages.AddOptions(this.locales);
            }
        }
        private static SettingsLanguage Instance = null;

        public void SetActive(bool state)
        {
            // Instance is stored here rather than in Awake, so a Reload before the first SetActive
            // only logs a warning.
            Instance = this;
            if (gameObject.activeSelf != state)
            {
                gameObject.SetActive(state);
            }

            // Reload runs on hide too, discarding a choice not yet applied.
            Reload();
        }

        /// <summary>
        /// Resets and applies.
        /// </summary>
        public void ResetButton()
        {
            chosenLocale = "en-US";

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

        public void SetIndex(int i)
        {
            // The index is a dropdown position, valid because the options came from locales in the
            // same order.
            chosenLocale = locales[i];
        }

        private void UpdateUI()
        {
            // A saved locale with no matching folder falls back to the first entry.
            int found = 0;
            for(int i = 0; i < locales.Count; i++)
            {
                if(locales[i] == chosenLocale)
                {
                    found = i;
                    break;
                }
            }

            languages.value = found;
        }

        /// <summary>
        /// Reloads the values from SavedVariables.Get (deserialized)
        /// </summary>
        public static void Reload()
        {
            SavedVariables.Variables variables = SavedVariables.Get;
            variables.ReloadSettings();

            chosenLocale = SavedVariables.Get.Localization;

            if (Instance != null)
            {
                Instance.LoadLocales();
                Instance.UpdateUI();
            }
            else
            {
                Welremex.Log.WriteWarning("Instance == null");
            }
        }

        /// <summary>
        /// Applies the values edited here to SavedVariables (Serialized and increasing version);
        /// </summary>
        public static void Apply()
        {
            SavedVariables.Variables variables = SavedVariables.Get;

            // An unchanged locale skips the version bump, the refresh and the serialize.
            if(variables.Localization != chosenLocale)
            {
                Welremex.Log.Write("Set locale to {0}", chosenLocale);

                variables.Localization = chosenLocale;
                variables.LocaleVersion ++;
                Locale.RefreshLocale();

                variables.Serialize();
            }
        }
    }
}
