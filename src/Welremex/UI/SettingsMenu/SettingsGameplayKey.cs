using System;
using Welremex;
using Welremex.UI.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace Welremex.UI.SettingsMenu
{
    public class SettingsGameplayKey : MonoBehaviour
    {
        [SerializeField]
        private Text uiKeyDescription;
        [SerializeField]
        private Text uiKeySetText;

        private InputManager.KeyEntries usedAction;

        private static KeyCode[] PossibleKeycodes = null;

        private bool awaitingAction = false;

        public void SetKey(InputManager.KeyEntries entry)
        {
            // A pending capture is cancelled, so a key pressed later does not overwrite the newly
            // shown binding.
            awaitingAction = false; //did we set it while we were waiting?
            usedAction = entry;
            uiKeyDescription.text = GetActionDescription(usedAction);
            uiKeySetText.text = InputManager.GetKeyMapped(usedAction).ToString();
        }

        public void OnResetButton()
        {
            //reset the key to its default
            SavedVariables.Get.KeyBindings[usedAction] = SavedVariables.Get.DefaultKeyBindings[usedAction];

            //update the ui
            this.SetKey(usedAction);
        }

        public void OnSetButton()
        {
            //we are awaiting more specific information
            this.awaitingAction = true;

            //update text 
            this.uiKeySetText.text = "Push a button";

            //done here, wait for an actual press.
        }

        /// <summary>
        /// While waiting, every KeyCode is tested each frame; the first one held wins and capturing
        /// stops.
        /// </summary>
        private void Update()
        {
            if (awaitingAction)
            {
                if (PossibleKeycodes == null)
                {
                    // The enum value list is built once and shared by all rows.
                    PossibleKeycodes = (KeyCode[])Enum.GetValues(typeof(KeyCode));
                }

                if (Input.anyKey)
                {
                    for (int i = 0; i < PossibleKeycodes.Length; i++)
                    {
                        if (Input.GetKey(PossibleKeycodes[i]))
                        {
                            //found the key pressed in this loop, break out
                            Log.Write("Rebound action {0} from {1} to {2}", usedAction, SavedVariables.Get.KeyBindings[usedAction], PossibleKeycodes[i]);
                            SavedVariables.Get.KeyBindings[usedAction] = PossibleKeycodes[i];

                            SetKey(usedAction);

                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Splits the enum name before each capital letter: "MoveForward" becomes " Move Forward",
        /// with a leading space.
        /// </summary>
        private static string GetActionDescription(InputManager.KeyEntries key)
        {
            string description = key.ToString();

            //UI neat
            for (int i = 0; i < description.Length; i++)
            {
                if (char.IsUpper(description, i))
                {
                    //insert a space and actually move along the counter as well.
                    description = description.Insert(i, " ");
                    // Skips the capital letter just moved right, which would otherwise be found
                    // again forever.
                    i++;
                }
            }

            return description;
        }
    }
}
