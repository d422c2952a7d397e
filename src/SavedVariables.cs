/*
 * Holds the client settings as one object, created on the first read of Get. Creating it builds
 * the default key bindings, loads the client JSON file into the fields and bindings, and registers
 * the object with VariablesTracker. ReloadSettings can be run again to reread the file. Serialize
 * writes the fields and bindings back to the same path, storing the bindings under a "controls"
 * object as action names mapped to key code names.
 */
using General.Settings;
using Welremex;
using Welremex.JSON;
using Welremex.UI.SettingsMenu;
using System;
using System.Collections.Generic;
using UnityEngine;

public static class SavedVariables
{
    private static Variables _Instance;

    public static Variables Get
    {
        get
        {
            if (_Instance == null)
                _Instance = new Variables();

            return _Instance;
        }
    }

    public class Variables : VariablesHelper
    {
        public Variables()
        {
            // Defaults are keyed by action, and one key may serve several actions, as LeftShift
            // does for Sprint, StackCrafting and FlyFast; Add throws if an action is listed twice.
            Dictionary<InputManager.KeyEntries, KeyCode> keyBindings = new Dictionary<InputManager.KeyEntries, KeyCode>(new InputManager.KeyEntriesComparer());
            keyBindings.Add(InputManager.KeyEntries.PrimaryAction, KeyCode.Mouse0);
            keyBindings.Add(InputManager.KeyEntries.SecondaryAction, KeyCode.Mouse1);
            keyBindings.Add(InputManager.KeyEntries.RotateObject, KeyCode.R);
            keyBindings.Add(InputManager.KeyEntries.Escape, KeyCode.Escape);
            keyBindings.Add(InputManager.KeyEntries.ToggleInventory, KeyCode.I);
            keyBindings.Add(InputManager.KeyEntries.ToggleChat, KeyCode.T);
            keyBindings.Add(InputManager.KeyEntries.ToggleLight, KeyCode.G);
            keyBindings.Add(InputManager.KeyEntries.MoveForward, KeyCode.W);
            keyBindings.Add(InputManager.KeyEntries.MoveLeft, KeyCode.A);
            keyBindings.Add(InputManager.KeyEntries.MoveBack, KeyCode.S);
            keyBindings.Add(InputManager.KeyEntries.MoveRight, KeyCode.D);
            keyBindings.Add(InputManager.KeyEntries.Jump, KeyCode.Space);
            keyBindings.Add(InputManager.KeyEntries.Sprint, KeyCode.LeftShift);
            keyBindings.Add(InputManager.KeyEntries.Inventory1, KeyCode.Alpha1);
            keyBindings.Add(InputManager.KeyEntries.Inventory2, KeyCode.Alpha2);
            keyBindings.Add(InputManager.KeyEntries.Inventory3, KeyCode.Alpha3);
            keyBindings.Add(InputManager.KeyEntries.Inventory4, KeyCode.Alpha4);
            keyBindings.Add(InputManager.KeyEntries.Inventory5, KeyCode.Alpha5);
            keyBindings.Add(InputManager.KeyEntries.Inventory6, KeyCode.Alpha6);
            keyBindings.Add(InputManager.KeyEntries.Inventory7, KeyCode.Alpha7);
            keyBindings.Add(InputManager.KeyEntries.Inventory8, KeyCode.Alpha8);
            keyBindings.Add(InputManager.KeyEntries.Inventory9, KeyCode.Alpha9);
            keyBindings.Add(InputManager.KeyEntries.Inventory0, KeyCode.Alpha0);
            keyBindings.Add(InputManager.KeyEntries.StackCrafting, KeyCode.LeftShift);
            keyBindings.Add(InputManager.KeyEntries.ToggleQuickStartPopup, KeyCode.F1);
            keyBindings.Add(InputManager.KeyEntries.TakeScreenshot, KeyCode.F11);
            keyBindings.Add(InputManager.KeyEntries.ToggleFlight, KeyCode.F);
            keyBindings.Add(InputManager.KeyEntries.FlyFast, KeyCode.LeftShift);
            keyBindings.Add(InputManager.KeyEntries.FlySlow, KeyCode.LeftControl);
            keyBindings.Add(InputManager.KeyEntries.FlyUp, KeyCode.Q);
            keyBindings.Add(InputManager.KeyEntries.FlyDown, KeyCode.Z);
            keyBindings.Add(InputManager.KeyEntries.ToggleInterface, KeyCode.F4);
            keyBindings.Add(InputManager.KeyEntries.ToggleStats, KeyCode.F5);
            keyBindings.Add(InputManager.KeyEntries.ToggleDevMenu, KeyCode.F6);
            keyBindings.Add(InputManager.KeyEntries.IncreaseFieldOfView, KeyCode.KeypadMinus);
            keyBindings.Add(InputManager.KeyEntries.DecreaseFieldOfView, KeyCode.KeypadPlus);
            keyBindings.Add(InputManager.KeyEntries.ResetFieldOfView, KeyCode.KeypadMultiply);
            keyBindings.Add(InputManager.KeyEntries.DumpHeapMemory, KeyCode.F10);
            keyBindings.Add(InputManager.KeyEntries.ToggleAutoFocus, KeyCode.F7);
            keyBindings.Add(InputManager.KeyEntries.ToggleExtraSmoothMouse, KeyCode.F8);
            keyBindings.Add(InputManager.KeyEntries.ToggleFocusPoint, KeyCode.F9);
            // Must be set before ReloadSettings, which copies these defaults as the starting
            // KeyBindings.
            DefaultKeyBindings = keyBindings;

            // Must be set before ReloadSettings reads it, and it stays the path that Serialize
            // writes to.
            file = "gamedata/savegames/client.json";
            ReloadSettings();

            VariablesTracker.Add(this);
        }

        /// <summary>
        /// LoadAutoVariables fills the AutoVariable fields; KeyBindings is marked NonAutoVariable
        /// and is filled by hand in ReloadSettings.
        /// </summary>
        [AutoVariable("True")] public bool AnisotropicFiltering;
        [AutoVariable("True")] public bool FullScreen;
        /// <summary>
        /// A value of -1 in either resolution field is replaced in ReloadSettings by the main
        /// display's system size, and FullScreen is then turned on.
        /// </summary>
        [AutoVariable("-1")] public int ResolutionX;
        [AutoVariable("-1")] public int ResolutionY;
        [AutoVariable("240")] public int RefreshRate;
        [AutoVariable("0")] public int ShaderQuality;
        [AutoVariable("0")] public int SunShadowDistance;
        [AutoVariable("0")] public int SunShadowQuality;
        [AutoVariable("1")] public int VSync;
        [AutoVariable("60")] public int FieldOfView;
        [AutoVariable("True")] public bool LightScattering;
        [AutoVariable("True")] public bool AmbientOcclusion;
        [AutoVariable("True")] public bool EyeAdaptation;
        [AutoVariable("True")] public bool Bloom;
        [AutoVariable("True")] public bool DepthOfField;
        [AutoVariable("TerrainFrequent")] public SettingsVideo.AmbientReflectionType AmbientReflections;
        [AutoVariable("None")] public SettingsVideo.AntiAliasingType AntiAliasing;
        [AutoVariable("0.5")] public float MouseSensitivityX;
        [AutoVariable("0.5")] public float MouseSensitivityY;
        [AutoVariable("0.03")] public float MouseSmoothingX;
        [AutoVariable("0.03")] public float MouseSmoothingY;
        [AutoVariable("True")] public bool MouseSmoothingOn;
        [AutoVariable("True")] public bool MouseSmoothingLockAxes;
        [AutoVariable("True")] public bool MouseSensitivityLockAxes;
        [AutoVariable("0")] public float MasterVolume;
        [AutoVariable("0")] public float EffectsVolume;
        [AutoVariable("0")] public float AmbientVolume;
        [AutoVariable("0")] public float TorchVolume;
        [AutoVariable("0")] public float MenuVolume;
        [NonAutoVariable] public int VolumeVersion;
        [AutoVariable("en-US")] public string Localization;
        [NonAutoVariable] public int LocaleVersion;
        [AutoVariable("5")] public float NPCUpdateTimeout;
        [AutoVariable("1.0")] public double BowShotCooldown;
        [AutoVariable("2.0")] public double VoxelSelectionShowTime;
        [NonAutoVariable] public Dictionary<InputManager.KeyEntries, KeyCode> KeyBindings;
        [NonAutoVariable] public Dictionary<InputManager.KeyEntries, KeyCode> DefaultKeyBindings;

        public override void ReloadSettings()
        {
            // rootSettingsNode may come back null; the controls step below checks for that and
            // then keeps the default bindings.
            JSON.Deserialize(file, out rootSettingsNode, false);
            LoadAutoVariables(this, true);

            // A fresh copy on each reload, so rebinding never changes DefaultKeyBindings, and any
            // action absent from the file goes back to its default key.
            KeyBindings = new Dictionary<InputManager.KeyEntries, KeyCode>(DefaultKeyBindings);
            if (rootSettingsNode != null &&
                rootSettingsNode.GetChild("controls", out JSONNode controlsNode))
            {
                // Entries are applied in file order, so a later entry for the same action wins.
                foreach (KeyValuePair<string, JSONNode> keyValuePair in controlsNode.LoopObject())
                {
                    // A bad action name or key code only logs an error and skips that entry,
                    // leaving the action's default; the other entries still load.
                    try
                    {
                        KeyBindings[keyValuePair.Key.ChangeType<InputManager.KeyEntries>()] =
                            keyValuePair.Value.GetAs<KeyCode>();
                    }
                    catch (Exception)
                    {
                        Log.WriteError("Failed to parse key binding: {0} -> {1}", keyValuePair.Key, keyValuePair.Value.GetAs<string>());
                    }
                }
            }

            // Checked after every load, and if only one of the two is -1 both are replaced. A 1920
            // x 1080 desktop, for example, gives ResolutionX 1920 and ResolutionY 1080.
            if (ResolutionX == -1 || ResolutionY == -1)
            {
                ResolutionX = UnityEngine.Display.main.systemWidth;
                ResolutionY = UnityEngine.Display.main.systemHeight;
                Log.Write("Set resolution to {0} x {1} (was -1, this is \"SystemWidth/Height\"", ResolutionX, ResolutionY);
                FullScreen = true;
            }
        }

        /// <summary>
        /// Every binding is written, including ones equal to the default. Keys use the action's
        /// enum name, which ReloadSettings converts back with ChangeType, and values use the
        /// KeyCode name.
        /// </summary>
        public void Serialize()
        {
            JSONNode rootNode = ToJSON();
            JSONNode controlsNode = new JSONNode(NodeType.Object);
            rootNode.SetChild("controls", controlsNode);
            foreach (KeyValuePair<InputManager.KeyEntries, KeyCode> keyValue in KeyBindings)
            {
                controlsNode.SetAs<string>(keyValue.Key.ToString(), keyValue.Value.ToString());
            }
            JSON.Serialize(file, rootNode);
        }
    }
}
