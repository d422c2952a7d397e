/*
 * Edits mouse sensitivity and smoothing on local copies and syncs them with SavedVariables through
 * Reload and Apply. A sensitivity is stored as its sign times the square of its slider value, with
 * the sign carrying the invert toggle; Reload undoes this by taking the square root of the
 * magnitude. The lock toggles make the X setters push their value to Y and disable the Y controls.
 * Apply writes every field back and serializes.
 */
using System;
using Welremex;
using UnityEngine;
using UnityEngine.UI;

namespace Welremex.UI.SettingsMenu
{

    public class SettingsGameplayMouse : MonoBehaviour
    {
        [SerializeField]
        private Slider uiMouseSensitivityX;
        [SerializeField]
        private Slider uiMouseSensitivityY;
        [SerializeField]
        private Toggle uiMouseSensitivityLockAxes;
        [SerializeField]
        private Toggle uiMouseSensitivityInvertX;
        [SerializeField]
        private Toggle uiMouseSensitivityInvertY;
        [SerializeField]
        private Slider uiMouseSmoothingX;
        [SerializeField]
        private Slider uiMouseSmoothingY;
        [SerializeField]
        private Toggle uiMouseSmoothingOn;
        [SerializeField]
        private Toggle uiMouseSmoothingLockAxes;

        /// <summary>
        /// Signed: a negative value means that axis is inverted.
        /// </summary>
        private float MouseSensitivityX;
        private float MouseSensitivityY;
        private float MouseSmoothingX;
        private float MouseSmoothingY;
        private bool MouseSensitivityLockAxes;
        private bool MouseSmoothingLockAxes;
        private bool MouseSmoothingEnabled;

        /// <summary>
        /// Reload runs on show only; hiding keeps the current edits until the next show.
        /// </summary>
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
        }

        public void SetMouseSensitivityX(float s)
        {
            // The sign comes from the stored value, not the slider, so moving the slider keeps the
            // current invert state.
            if (MouseSensitivityX < 0)
            {
                s = -1 * Math.Abs(s);
            }
            else
            {
                s = Math.Abs(s);
            }

            // Example: with a stored -1 and a slider at 0.5, s becomes -0.5, then -1 * 0.25 =
            // -0.25.
            MouseSensitivityX = UnityEngine.Mathf.Sign(s) * UnityEngine.Mathf.Pow(s, 2);

            if (MouseSensitivityLockAxes)
            {
                // Y receives the unsquared slider value and applies its own sign, so a locked pair
                // shares one magnitude while each axis keeps its invert setting. The Y slider
                // shows the magnitude.
                SetMouseSensitivityY(s);
                this.uiMouseSensitivityY.value = Math.Abs(s);
            }
        }

        public void SetMouseSensitivityY(float s)
        {
            if (MouseSensitivityY < 0)
            {
                s = -1 * Math.Abs(s);
            }
            else
            {
                s = Math.Abs(s);
            }

            s = UnityEngine.Mathf.Sign(s) * UnityEngine.Mathf.Pow(s, 2);
            // Y pushes to no other axis, so locking only flows from X to Y.
            MouseSensitivityY = s;
        }

        public void SetMouseSmoothingX(float v)
        {
            MouseSmoothingX = v;
            // With smoothing locked, Y follows X in both the field and its slider.
            if (MouseSmoothingLockAxes)
            {
                MouseSmoothingY = v;
                this.uiMouseSmoothingY.value = v;
            }
        }

        public void SetMouseSmoothingY(float v)
        {
            MouseSmoothingY = v;
        }

        public void SetMouseSmoothingOn(bool val)
        {
            this.MouseSmoothingEnabled = val;
            this.uiMouseSmoothingX.interactable = this.MouseSmoothingEnabled;
            // Y is editable only when smoothing is on and the axes are unlocked, since a locked Y
            // follows X.
            this.uiMouseSmoothingY.interactable = this.MouseSmoothingEnabled && !this.MouseSmoothingLockAxes;
            this.uiMouseSmoothingLockAxes.interactable = this.MouseSmoothingEnabled;
        }

        public void SetMouseSmoothingLockAxes(bool val)
        {
            this.MouseSmoothingLockAxes = val;
            this.uiMouseSmoothingY.interactable = this.MouseSmoothingEnabled && !this.MouseSmoothingLockAxes;
        }

        public void SetMouseSensitivityLockAxes(bool val)
        {
            this.MouseSensitivityLockAxes = val;
            // Locking sensitivity disables the Y slider, leaving X as the only control.
            this.uiMouseSensitivityY.interactable = !val;
        }

        public void SetMouseInvertX(bool val)
        {
            // Flips only the sign and keeps the magnitude. At zero there is no sign to keep, so
            // Reload shows the invert toggle off.
            this.MouseSensitivityX = val ? Math.Abs(this.MouseSensitivityX) * -1 : Math.Abs(this.MouseSensitivityX);
        }

        public void SetMouseInvertY(bool val)
        {
            this.MouseSensitivityY = val ? Math.Abs(this.MouseSensitivityY) * -1 : Math.Abs(this.MouseSensitivityY);
        }

        public void Apply()
        {
            SavedVariables.Variables variables = SavedVariables.Get;

            variables.MouseSensitivityX = this.MouseSensitivityX;
            variables.MouseSensitivityY = this.MouseSensitivityY;
            variables.MouseSmoothingOn = this.MouseSmoothingEnabled;
            variables.MouseSmoothingX = this.MouseSmoothingX;
            variables.MouseSmoothingY = this.MouseSmoothingY;
            variables.MouseSensitivityLockAxes = this.MouseSensitivityLockAxes;
            variables.MouseSmoothingLockAxes = this.MouseSmoothingLockAxes;

            // Only this call persists the edits; Reload discards unapplied ones.
            variables.Serialize();
        }

        private void Reload()
        {
            SavedVariables.Variables variables = SavedVariables.Get;
            variables.ReloadSettings();
            
            this.MouseSensitivityX = variables.MouseSensitivityX;
            this.MouseSensitivityY = variables.MouseSensitivityY;
            this.MouseSmoothingX = variables.MouseSmoothingX;
            this.MouseSmoothingY = variables.MouseSmoothingY;
            this.MouseSmoothingEnabled = variables.MouseSmoothingOn;
            this.MouseSensitivityLockAxes = variables.MouseSensitivityLockAxes;
            this.MouseSmoothingLockAxes = variables.MouseSmoothingLockAxes;

            // The square root of the magnitude undoes the squaring: -0.25 gives a slider value of
            // 0.5 with the invert toggle on.
            this.uiMouseSensitivityX.value = UnityEngine.Mathf.Pow(Math.Abs(MouseSensitivityX), 0.5f);
            this.uiMouseSensitivityY.value = UnityEngine.Mathf.Pow(Math.Abs(MouseSensitivityY), 0.5f);
            this.uiMouseSensitivityLockAxes.isOn = this.MouseSensitivityLockAxes;
            this.uiMouseSensitivityInvertX.isOn = this.MouseSensitivityX < 0;
            this.uiMouseSensitivityInvertY.isOn = this.MouseSensitivityY < 0;
            // These interactable states mirror the ones set by the lock and smoothing setters.
            this.uiMouseSensitivityY.interactable = !this.MouseSensitivityLockAxes;

            this.uiMouseSmoothingX.value = this.MouseSmoothingX;
            this.uiMouseSmoothingY.value = this.MouseSmoothingY;
            this.uiMouseSmoothingOn.isOn = this.MouseSmoothingEnabled;
            this.uiMouseSmoothingLockAxes.isOn = this.MouseSmoothingLockAxes;
            this.uiMouseSmoothingX.interactable = this.MouseSmoothingEnabled;
            this.uiMouseSmoothingY.interactable = this.MouseSmoothingEnabled && !this.MouseSmoothingLockAxes;
            this.uiMouseSmoothingLockAxes.interactable = this.MouseSmoothingEnabled;
        }
    }
}
