/*
 * Collects scene paths as compile-time string constants next to their folder prefixes. Each full
 * path spells its folder out again instead of joining it from the folder constant, so editing a
 * folder constant leaves the paths unchanged.
 */
namespace ColonySurvival.Client.Scenes
{
    public static class SceneNames
    {
        public const string FolderScenes = "Scenes/";
        public const string FolderMainMenu = "Scenes/MainMenu/";
        public const string FolderIngame = "Scenes/Ingame/";
        public const string MainMenuSinglePlayer = "Scenes/MainMenu/SinglePlayer";
        public const string MainMenuMultiplayer = "Scenes/MainMenu/Multiplayer";
        public const string MainMenuBase = "Scenes/MainMenu/Base";
        public const string SettingsMenu = "Scenes/MainMenu/Settings";
        public const string InfoMenu = "Scenes/MainMenu/Info";
        /// <summary>
        /// The connecting screen, loading screen and escape menu paths sit directly under
        /// FolderScenes rather than under a subfolder.
        /// </summary>
        public const string ConnectingScreen = "Scenes/ConnectingScreen";
        public const string LoadingScreen = "Scenes/LoadingScreen";
        public const string FirstPersonMenu = "Scenes/Ingame/FirstPerson";
        public const string EscapeMenu = "Scenes/EscapeMenu";
    }
}
