/*
 * Builds one SettingsGameplayKey row for each entry in the saved key bindings by cloning a hidden
 * prototype, and rebuilds the list on every show and on reset. Rows write bindings straight into
 * SavedVariables, so this panel only serializes them when hidden or disabled.
 */
using System.Collections.Generic;
using Welremex;
using UnityEngine;
using UnityEngine.UI;

namespace Welremex.UI.SettingsMenu
{
    public class SettingsGameplayKeyMapping : MonoBehaviour
    {
        [SerializeField]
        private RectTransform uiListParent;
        [SerializeField]
        private SettingsGameplayKey uiPrototypeKey;

        private List<SettingsGameplayKey> MadeKeys;

        void OnDisable()
        {
            SavedVariables.Get.Serialize();
        }

        public void SetActive(bool state)
        {
            if (gameObject.activeSelf != state)
            {
                gameObject.SetActive(state);
            }

            
            if (state)
            {
                Reload();
            }
            else
            {
                SavedVariables.Get.Serialize();
            }
        }

        public void OnResetButton()
        {
            // A new dictionary copies the defaults, so later rebinds change KeyBindings without
            // altering DefaultKeyBindings.
            SavedVariables.Get.KeyBindings = new Dictionary<InputManager.KeyEntries, KeyCode>(SavedVariables.Get.DefaultKeyBindings);

            //reload.
            Reload();
        }

        void Clear()
        {
            if (MadeKeys != null)
            {
                foreach (SettingsGameplayKey row in MadeKeys)
                {
                    Destroy(row.gameObject);
                }

                MadeKeys.Clear();
            }
        }

        void Reload()
        {
            // Old rows are destroyed first so repeated shows do not stack duplicate rows.
            Clear ();
            
            if (MadeKeys == null)
            {
                MadeKeys = new List<SettingsGameplayKey>();
            }

            // The prototype is active only while cloning, so each clone starts active and the
            // template itself stays hidden afterwards.
            uiPrototypeKey.gameObject.SetActive (true);                        
            foreach (var pair in SavedVariables.Get.KeyBindings)
            {
                var row = Instantiate (uiPrototypeKey.gameObject, uiListParent).GetComponent<SettingsGameplayKey>();
                row.SetKey (pair.Key);

                MadeKeys.Add (row);
            }
            uiPrototypeKey.gameObject.SetActive (false);            
        }
    }
}
