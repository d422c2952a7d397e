/*
 * Binds logical game actions to callbacks and runs them from the keys the player has mapped. Init
 * registers handlers through GetKey, which creates one Key per action on first use and stores it
 * in keysDict and the general keys list. The AllowKeyWhile methods add that same Key to a
 * per-state list as well. Update handles the scroll wheel, then runs exactly one list chosen by
 * scene and chat state, and each Key in it polls its bound KeyCode through GetKeyDown or
 * GetKeyState. A key not placed in a state's list does nothing while that state is active.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class InputManager
{
    /// <summary>
    /// Equality is plain enum equality and the hash is the hash of the underlying int, so two
    /// entries match only when they are the same action.
    /// </summary>
    public struct KeyEntriesComparer : IEqualityComparer<KeyEntries>
    {
        public bool Equals(KeyEntries x, KeyEntries y)
        {
            return x == y;
        }

        public int GetHashCode(KeyEntries obj)
        {
            return ((int)obj).GetHashCode();
        }
    }

    /// <summary>
    /// Logical actions the game reacts to; each one maps to a physical KeyCode through the saved
    /// key bindings read in GetKeyState, GetKeyDown and GetKeyMapped.
    /// </summary>
    public enum KeyEntries
    {
        PrimaryAction,
        SecondaryAction,
        RotateObject,
        Escape,
        ToggleInventory,
        ToggleChat,
        ToggleLight,
        MoveForward,
        MoveLeft,
        MoveBack,
        MoveRight,
        Jump,
        Sprint,
        Inventory1,
        Inventory2,
        Inventory3,
        Inventory4,
        Inventory5,
        Inventory6,
        Inventory7,
        Inventory8,
        Inventory9,
        Inventory0,
        StackCrafting,
        ToggleQuickStartPopup,
        TakeScreenshot,
        ToggleFlight,
        FlyFast,
        FlySlow,
        FlyUp,
        FlyDown,
        ToggleInterface,
        ToggleStats,
        ToggleDevMenu,
        IncreaseFieldOfView,
        DecreaseFieldOfView,
        ResetFieldOfView,
        DumpHeapMemory,
        ToggleAutoFocus,
        ToggleExtraSmoothMouse,
        ToggleFocusPoint
    }

    /// <summary>
    /// Decides how a held key repeats its press action: Key.OnPressing throttles only Cooldown, so
    /// None and Always both fire on every update the key is held.
    /// </summary>
    public enum KeyPressType
    {
        None,
        Cooldown,
        Always
    }


    /// <summary>
    /// One Key per action, filled lazily by GetKey; keys holds every registered Key and is the list
    /// run in normal play.
    /// </summary>
    static Dictionary<KeyEntries, Key> keysDict = new Dictionary<KeyEntries, Key>();
    static List<Key> keys = new List<Key>();
    /// <summary>
    /// These lists hold only the Keys allowed in chat typing, the main menu or the in-game menu.
    /// Adding the same action twice to one list makes its handlers run twice per update.
    /// </summary>
    static List<Key> keysWhileTyping = new List<Key>();
    static List<Key> keysWhileMainMenu = new List<Key>();
    static List<Key> keysWhileGameMenu = new List<Key>();

    /// <summary>
    /// Holds at most one down action and one press action; setting either again replaces the
    /// previous one.
    /// </summary>
    class Key
    {
        KeyEntries keyCode;
        Action onDown;
        Action onPress;
        KeyPressType onPressType;
        float cooldown;
        /// <summary>
        /// Real time of the last Cooldown press that fired. It starts at 0, so the first press
        /// fires once real time since startup reaches the cooldown.
        /// </summary>
        float lastPress;

        public Key(KeyEntries keyCode)
        {
            this.keyCode = keyCode;
        }

        public void SetKeyDown(Action action)
        {
            this.onDown = action;
        }

        public void SetKeyPress(KeyPressType type, Action action, float cooldown)
        {
            this.onPress = action;
            this.onPressType = type;
            this.cooldown = cooldown;
        }

        /// <summary>
        /// Both handlers can fire in the same update, because on the first frame of a press
        /// GetKeyDown and GetKeyState are both true.
        /// </summary>
        public void Update()
        {
            if (onDown != null && InputManager.GetKeyDown(keyCode))
                onDown();
            if (onPress != null && InputManager.GetKeyState(keyCode))
                OnPressing();
        }

        public void OnPressing()
        {
            // Example with cooldown 0.5: a press firing at 10.0 sets lastPress, a held frame at
            // 10.3 returns early, and one at 10.6 fires and moves lastPress to 10.6.
            if (onPressType == KeyPressType.Cooldown)
            {
                if (Time.realtimeSinceStartup - lastPress < cooldown)
                    return;
                lastPress = Time.realtimeSinceStartup;
            }
            onPress();
        }
    }

    public static float FlyingSpeedQuickLast = 0f;
    public static float FlyingSpeedSlowLast = 0f;

    public static void Update()
    {
        // Scroll input is read before and outside the key lists, so it is checked in every scene
        // state; InputProcessor applies its own scene checks.
        if (Input.GetAxis("Mouse ScrollWheel") > 0f)
            InputProcessor.ScrollUp();
        else if (Input.GetAxis("Mouse ScrollWheel") < 0f)
            InputProcessor.ScrollDown();

        List<Key> k;
        // States are checked in priority order: main menu, then in-game menu, then chat typing, so
        // typing inside a menu uses the menu list. Only the chosen list runs.
        if (ColonySurvival.Client.Scenes.SceneManagerWrapper.IsMainMenu)
        {
            k = keysWhileMainMenu;
        }
        else if (ColonySurvival.Client.Scenes.SceneManagerWrapper.IsIngameMenu)
        {
            k = keysWhileGameMenu;
        }
        else if (ColonySurvival.Client.UI.Ingame.ChatBox.IsTyping)
        {
            k = keysWhileTyping;
        }
        else
        {
            k = keys;
        }
        for (int i = 0; i < k.Count; i++)
        {
            k[i].Update();
        }
    }

    public static bool GetKeyState(KeyEntries entry)
    {
        // The player's current binding is looked up on every call, so a rebinding takes effect on
        // the next poll without registering again.
        return Input.GetKey(SavedVariables.Get.KeyBindings[entry]);
    }

    public static bool GetKeyDown(KeyEntries entry)
    {
        return Input.GetKeyDown(SavedVariables.Get.KeyBindings[entry]);
    }

    public static KeyCode GetKeyMapped(KeyEntries entry)
    {
        return SavedVariables.Get.KeyBindings[entry];
    }

    /// <summary>
    /// Registration goes through GetKey, which puts the action in the normal-play list; the
    /// AllowKeyWhile methods must also be called for it to work in other states.
    /// </summary>
    public static void RegisterKeyDown(KeyEntries keyCode, Action action)
    {
        GetKey(keyCode).SetKeyDown(action);
    }

    public static void RegisterKeyPress(KeyEntries keyCode, KeyPressType keyType, Action action, float cooldown = 0f)
    {
        GetKey(keyCode).SetKeyPress(keyType, action, cooldown);
    }

    public static void AllowKeyWhileTyping(KeyEntries keyCode)
    {
        keysWhileTyping.Add(GetKey(keyCode));
    }
    public static void AllowKeyWhileMainMenu(KeyEntries keyCode)
    {
        keysWhileMainMenu.Add(GetKey(keyCode));
    }
    public static void AllowKeyWhileGameMenu(KeyEntries keyCode)
    {
        keysWhileGameMenu.Add(InputManager.GetKey(keyCode));
    }

    /// <summary>
    /// Creates the Key on first request and adds it to keysDict and keys exactly once. Later calls
    /// return the same instance, so handlers and state lists registered in any order refer to one
    /// object.
    /// </summary>
    static Key GetKey(KeyEntries keyCode)
    {
        Key key;
        if (!keysDict.TryGetValue(keyCode, out key))
        {
            key = new Key(keyCode);
            keysDict.Add(keyCode, key);
            keys.Add(key);
        }
        return key;
    }


    /// <summary>
    /// Wires each action to its handler and sets which actions stay live in menus and chat. Calling
    /// it again appends the same Keys to the state lists a second time. If any step throws, the
    /// exception is logged and the registrations after it are not made.
    /// </summary>
    public static void Init()
    {
        try
        {
            RegisterKeyDown(KeyEntries.RotateObject, Welremex.Tools.Rotating.Rotate);
            RegisterKeyDown(KeyEntries.ToggleStats, DebugStats.Toggle);
            AllowKeyWhileTyping(KeyEntries.ToggleStats);
            AllowKeyWhileGameMenu(KeyEntries.ToggleStats);
            RegisterKeyDown(KeyEntries.ToggleExtraSmoothMouse, SmoothMouseLook.ToggleSpecialSmoothing);


            RegisterKeyDown(KeyEntries.Escape, InputProcessor.OnEscape);
            AllowKeyWhileTyping(KeyEntries.Escape);
            AllowKeyWhileMainMenu(KeyEntries.Escape);
            AllowKeyWhileGameMenu(KeyEntries.Escape);


            RegisterKeyDown(KeyEntries.ToggleLight, PlayerController.ToggleTorch);

            RegisterKeyDown(KeyEntries.ToggleFlight, PlayerController.ToggleFly);
            RegisterKeyPress(KeyEntries.FlyUp, KeyPressType.Always, PlayerController.FlyUp);
            RegisterKeyPress(KeyEntries.FlyDown, KeyPressType.Always, PlayerController.FlyDown);
            // Held fly speed keys only store the real time of the latest frame they were down in
            // the public fields FlyingSpeedSlowLast and FlyingSpeedQuickLast.
            RegisterKeyPress(KeyEntries.FlySlow, KeyPressType.Always, delegate { FlyingSpeedSlowLast = Time.realtimeSinceStartup; });
            RegisterKeyPress(KeyEntries.FlyFast, KeyPressType.Always, delegate { FlyingSpeedQuickLast = Time.realtimeSinceStartup; });


            // The ten number keys map to indices -2 through 7: Inventory1 and Inventory2 give -2
            // and -1, which Inventory.GetSelectedType returns as the command and banner tools, and
            // Inventory3 to Inventory0 select storage slots 0 to 7.
            RegisterKeyDown(KeyEntries.Inventory1, delegate { InputProcessor.OnAlpha(-2); });
            RegisterKeyDown(KeyEntries.Inventory2, delegate { InputProcessor.OnAlpha(-1); });
            RegisterKeyDown(KeyEntries.Inventory3, delegate { InputProcessor.OnAlpha(0); });
            RegisterKeyDown(KeyEntries.Inventory4, delegate { InputProcessor.OnAlpha(1); });
            RegisterKeyDown(KeyEntries.Inventory5, delegate { InputProcessor.OnAlpha(2); });
            RegisterKeyDown(KeyEntries.Inventory6, delegate { InputProcessor.OnAlpha(3); });
            RegisterKeyDown(KeyEntries.Inventory7, delegate { InputProcessor.OnAlpha(4); });
            RegisterKeyDown(KeyEntries.Inventory8, delegate { InputProcessor.OnAlpha(5); });
            RegisterKeyDown(KeyEntries.Inventory9, delegate { InputProcessor.OnAlpha(6); });
            RegisterKeyDown(KeyEntries.Inventory0, delegate { InputProcessor.OnAlpha(7); });


            RegisterKeyPress(KeyEntries.Jump, KeyPressType.Always, PlayerController.Jump);
            RegisterKeyPress(KeyEntries.MoveLeft, KeyPressType.Always, PlayerController.MoveLeft);
            RegisterKeyPress(KeyEntries.MoveRight, KeyPressType.Always, PlayerController.MoveRight);
            RegisterKeyPress(KeyEntries.MoveForward, KeyPressType.Always, PlayerController.MoveForward);
            RegisterKeyPress(KeyEntries.MoveBack, KeyPressType.Always, PlayerController.MoveBack);

            // Clicks use Always, so these handlers run on every update the button is held;
            // OnSecondaryClick applies its own repeat throttling.
            RegisterKeyPress(KeyEntries.PrimaryAction, KeyPressType.Always, InputProcessor.OnPrimaryClick);
            RegisterKeyPress(KeyEntries.SecondaryAction, KeyPressType.Always, InputProcessor.OnSecondaryClick);


            // Only sets GameManager.TakeScreenShot; no capture is done in this handler.
            RegisterKeyDown(KeyEntries.TakeScreenshot, delegate { GameManager.TakeScreenShot = true; });
            AllowKeyWhileTyping(KeyEntries.TakeScreenshot);
            AllowKeyWhileMainMenu(KeyEntries.TakeScreenshot);
            AllowKeyWhileGameMenu(KeyEntries.TakeScreenshot);
            // Each press changes the main camera's field of view by one degree, and reset sets it
            // to 60. The null check skips the change when there is no main camera.
            RegisterKeyDown(KeyEntries.IncreaseFieldOfView, delegate
            {
                if (Camera.main != null)
                    Camera.main.fieldOfView = Camera.main.fieldOfView + 1f;
            });
            RegisterKeyDown(KeyEntries.DecreaseFieldOfView, delegate
            {
                if (Camera.main != null)
                    Camera.main.fieldOfView = Camera.main.fieldOfView - 1f;
            });
            RegisterKeyDown(KeyEntries.ResetFieldOfView, delegate
            {
                if (Camera.main != null)
                    Camera.main.fieldOfView = 60f;
            });
            RegisterKeyDown(KeyEntries.ToggleAutoFocus, PlayerController.ToggleAutofocus);
            RegisterKeyDown(KeyEntries.ToggleFocusPoint, SmoothMouseLook.ToggleFocusPoint);


            RegisterKeyDown(KeyEntries.ToggleInventory, ColonySurvival.Client.Scenes.Ingame.FirstPerson.ManagementObject.ToggleInventory);
            AllowKeyWhileGameMenu(KeyEntries.ToggleInventory);
            RegisterKeyDown(KeyEntries.ToggleInterface, ToggleInterface);
            AllowKeyWhileTyping(KeyEntries.ToggleInterface);
            AllowKeyWhileGameMenu(KeyEntries.ToggleInterface);
            RegisterKeyDown(KeyEntries.ToggleChat, ColonySurvival.Client.Scenes.Ingame.FirstPerson.ManagementObject.OpenChat);


            RegisterKeyDown(KeyEntries.ToggleDevMenu, ColonySurvival.Client.Scenes.Ingame.FirstPerson.ManagementObject.ToggleDevMenu);
            AllowKeyWhileTyping(KeyEntries.ToggleDevMenu);
            AllowKeyWhileGameMenu(KeyEntries.ToggleDevMenu);
            RegisterKeyDown(KeyEntries.DumpHeapMemory, UnityHeapDump.Create);
            AllowKeyWhileTyping(KeyEntries.DumpHeapMemory);
            AllowKeyWhileMainMenu(KeyEntries.DumpHeapMemory);
            AllowKeyWhileGameMenu(KeyEntries.DumpHeapMemory);
            RegisterKeyDown(KeyEntries.ToggleQuickStartPopup, InputProcessor.OnToggleQuickStart);
            AllowKeyWhileGameMenu(KeyEntries.ToggleQuickStartPopup);
        }
        catch (Exception e)
        {
            Welremex.Log.WriteException("Failed to initialize input manager;", e);
        }
    }

    /// <summary>
    /// Flips the in-game menu object's active state. It reads activeInHierarchy, so if a parent is
    /// inactive the value reads false and the call activates the object itself.
    /// </summary>
    static void ToggleInterface()
    {
        ColonySurvival.Client.UI.Ingame.InGameMenu instance = ColonySurvival.Client.UI.Ingame.InGameMenu.Instance;
        if (instance != null)
        {
            instance.gameObject.SetActive(!instance.gameObject.activeInHierarchy);
        }
    }


}
