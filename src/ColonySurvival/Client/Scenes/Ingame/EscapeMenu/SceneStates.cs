/*
 * Holds three state enums for the escape menu, the in-game scene and the main menu. Only the
 * in-game enum is a flag set.
 */
namespace ColonySurvival.Client.Scenes.Ingame.EscapeMenu
{
    public enum EscapeMenuState
    {
        Unloaded = 0,
        Base = 1,
        Settings = 2,
        Info = 3
    }
}

namespace ColonySurvival.Client.Scenes.Ingame.FirstPerson
{
    /// <summary>
    /// Values combine as bits, so FirstPerson | EscapeMenu is 3, with both states set.
    /// </summary>
    [System.Flags]
    public enum SceneStateIngame
    {
        None = 0,
        FirstPerson = 1,
        EscapeMenu = 2
    }
}

namespace ColonySurvival.Client.Scenes.MainMenu.Base
{
    /// <summary>
    /// After Base the values skip even numbers, so casting 2 or 4 gives an unnamed value.
    /// </summary>
    public enum SceneStateMainMenu
    {
        Unloaded = 0,
        Base = 1,
        Singleplayer = 3,
        Multiplayer = 5,
        Settings = 7,
        Info = 9
    }
}
