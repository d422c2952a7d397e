/*
 * Registers the steps that migrate the client's files on disk from older versions, then calls
 * VersionTracker.CheckVersion with the stored version file and CurrentVersion. Each
 * RegisterUpdater call links a from-version to a to-version, with an optional delegate that
 * changes files and adds one text node per change to the JSONNode it receives. Together the steps
 * chain from 0.0.1 to 0.2.0, and 0.1.12 jumps straight to 0.1.14. The 0.0.0 step goes directly to
 * CurrentVersion. Every updater is registered before the final CheckVersion call.
 */
using System.IO;
using Welremex.JSON;

public static class VersionTrackerClient
{
    /// <summary>
    /// The 0.0.0 updater targets this value directly, while the last step of the chain ends at a
    /// hard-coded 0.2.0. Keep both in mind when raising it.
    /// </summary>
    public static VersionTracker.Version CurrentVersion = new VersionTracker.Version(0, 2, 0);

    public static void CheckVersion()
    {
        // From 0.0.0 the client data is wiped instead of migrated step by step. Directory.Exists
        // guards the cache delete because Directory.Delete throws for a missing folder, whereas
        // File.Delete does nothing for a missing file.
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 0, 0), CurrentVersion, delegate(JSONNode node)
        {
            if (Directory.Exists("gamedata/cache"))
                Directory.Delete("gamedata/cache", true);
            File.Delete("gamedata/savegames/client.json");
            File.Delete("gamedata/savegames/donotshowquickstart");
            // Each message is a separate child node that holds one string.
            node.Add(new JSONNode(NodeType.Object).SetAs<string>("Deleted gamedata/cache"));
            node.Add(new JSONNode(NodeType.Object).SetAs<string>("Deleted gamedata/savegames/client.json"));
            node.Add(new JSONNode(NodeType.Object).SetAs<string>("Deleted gamedata/savegames/donotshowquickstart"));
        });
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 0, 1), new VersionTracker.Version(0, 0, 2), delegate(JSONNode node)
        {
            // The value is changed through SavedVariables and written back with Serialize, rather
            // than by editing client.json directly.
            SavedVariables.Get.NPCUpdateTimeout = 5f;
            SavedVariables.Get.Serialize();
            node.Add(new JSONNode(NodeType.Object).SetAs<string>("Changed NPCUpdateTimeout in gamedata/savegames/client.json to 5"));
        });
        // A null delegate records a version step that has nothing to migrate.
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 0, 2), new VersionTracker.Version(0, 1, 0), null);
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 0), new VersionTracker.Version(0, 1, 1), delegate(JSONNode node)
        {
            File.Delete("gamedata/savegames/donotshowquickstart");
            node.Add(new JSONNode(NodeType.Object).SetAs<string>("Deleted gamedata/savegames/donotshowquickstart"));
        });
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 1), new VersionTracker.Version(0, 1, 2), null);
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 2), new VersionTracker.Version(0, 1, 3), delegate(JSONNode node)
        {
            File.Delete("gamedata/savegames/client.json");
            node.Add(new JSONNode(NodeType.Object).SetAs<string>("Deleted gamedata/savegames/client.json"));
        });
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 3), new VersionTracker.Version(0, 1, 4), null);
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 4), new VersionTracker.Version(0, 1, 5), null);
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 5), new VersionTracker.Version(0, 1, 6), null);
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 6), new VersionTracker.Version(0, 1, 7), null);
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 7), new VersionTracker.Version(0, 1, 8), null);
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 8), new VersionTracker.Version(0, 1, 9), null);
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 9), new VersionTracker.Version(0, 1, 10), delegate(JSONNode node)
        {
            JSONNode clientSettings;
            // If client.json cannot be read or has no "controls" node, this step changes nothing
            // and adds no message.
            if (JSON.Deserialize("gamedata/savegames/client.json", out clientSettings, false))
            {
                JSONNode controls;
                if (clientSettings.GetChild("controls", out controls))
                {
                    controls.RemoveChild("ToggleInterface");
                    controls.RemoveChild("ToggleStats");
                    controls.RemoveChild("ToggleDevMenu");
                    controls.RemoveChild("ToggleAutoFocus");
                    controls.RemoveChild("ToggleExtraSmoothMouse");
                    controls.RemoveChild("ToggleFocusPoint");
                    // The file is saved only after all six keys are removed, and only then is the
                    // message added.
                    JSON.Serialize("gamedata/savegames/client.json", clientSettings);
                    node.Add(new JSONNode(NodeType.Object).SetAs<string>("Resetted dev buttons of F2-F7 so they default to F4-F9"));
                    return;
                }
            }
        });
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 10), new VersionTracker.Version(0, 1, 11), null);
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 11), new VersionTracker.Version(0, 1, 12), null);
        // No 0.1.13 step exists, so this step skips that version.
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 12), new VersionTracker.Version(0, 1, 14), null);
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 14), new VersionTracker.Version(0, 1, 15), null);
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 15), new VersionTracker.Version(0, 1, 16), null);
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 16), new VersionTracker.Version(0, 1, 17), null);
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 17), new VersionTracker.Version(0, 1, 18), null);
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 18), new VersionTracker.Version(0, 2, 0), delegate(JSONNode node)
        {
            // This step changes no files. It queues the main menu to open its Info submenu, with
            // QueuedOpen set to 2.
            InfoMenuManager.QueuedOpen = 2;
            ColonySurvival.Client.Scenes.MainMenu.Base.ManagementObject.QueuedSubMenu = ColonySurvival.Client.Scenes.MainMenu.Base.SceneStateMainMenu.Info;
        });
        VersionTracker.CheckVersion("gamedata/savegames/clientversion.json", CurrentVersion);
    }
}
