/*
 * Turns registered input callbacks into game actions. Scroll and number keys change the inventory
 * selection only in the first-person in-game state. Clicks raycast from the player body and pass a
 * filled ToolActionData to ToolActionManager, while Escape and the quick start key go to the menu
 * objects of the current scene. Secondary clicks keep state between frames in static fields to
 * throttle building while the button is held.
 */
using UnityEngine;
using UnityEngine.EventSystems;

using ColonySurvival.Client.Scenes.Ingame.FirstPerson;

using Welremex.Tools;
using Welremex.UI.Localization;
using General.Settings;

public static class InputProcessor
{
    /// <summary>
    /// LastClickSecondary is the time of the last secondary click that was not on cooldown, and
    /// LastClickSecondaryFrame the frame of the last call; together they tell a held button from a
    /// fresh press.
    /// </summary>
    static double LastClickSecondary = 0.0;
    static double LastClickPrimary = 0.0;
    static int LastClickPrimaryFrame = 0;
    static int LastClickSecondaryFrame = 0;

    /// <summary>
    /// Settings for automatic building while the secondary button is held; AutoBuildCooldown is
    /// compared in seconds against Welremex.Time.SecondsSinceStartDouble.
    /// </summary>
    [AutoVariable]
    public class Variables : VariablesHelper
    {
        public double AutoBuildCooldown;
        public bool AutoBuildEnabled;

        public Variables() : base("gamedata/settings/client.json", "Input")
        {
        }
    }

    static Variables variables = new Variables();

    public static bool CurrentEventIsF1 = false;

    /// <summary>
    /// Scrolling changes the selection only in first person with no management menu open;
    /// ScrollDown applies the same checks.
    /// </summary>
    public static void ScrollUp()
    {
        if (ColonySurvival.Client.Scenes.SceneManagerWrapper.GetStateGeneral() == ColonySurvival.Client.Scenes.SceneManagerWrapper.SceneStateGeneral.Ingame)
            if (ColonySurvival.Client.Scenes.SceneManagerWrapper.GetStateFirstPerson() == ColonySurvival.Client.Scenes.Ingame.FirstPerson.SceneStateIngame.FirstPerson)
                if (!ManagementObject.IsMenu)
                    Inventory.ScrollUp();
    }

    public static void ScrollDown()
    {
        if (ColonySurvival.Client.Scenes.SceneManagerWrapper.GetStateGeneral() == ColonySurvival.Client.Scenes.SceneManagerWrapper.SceneStateGeneral.Ingame)
            if (ColonySurvival.Client.Scenes.SceneManagerWrapper.GetStateFirstPerson() == ColonySurvival.Client.Scenes.Ingame.FirstPerson.SceneStateIngame.FirstPerson)
                if (!ManagementObject.IsMenu)
                    Inventory.ScrollDown();
    }

    /// <summary>
    /// Unlike scrolling, this does not check ManagementObject.IsMenu, so number keys select slots
    /// while a menu is open.
    /// </summary>
    public static void OnAlpha(int index)
    {
        if (ColonySurvival.Client.Scenes.SceneManagerWrapper.GetStateGeneral() == ColonySurvival.Client.Scenes.SceneManagerWrapper.SceneStateGeneral.Ingame)
            if (ColonySurvival.Client.Scenes.SceneManagerWrapper.GetStateFirstPerson() == ColonySurvival.Client.Scenes.Ingame.FirstPerson.SceneStateIngame.FirstPerson)
            {
                Inventory.Select(index);
                ManagementObject.GetInventoryBar().SetIndex(index);
            }
    }



    public static void OnSecondaryClick()
    {
        if (ColonySurvival.Client.Scenes.SceneManagerWrapper.GetStateGeneral() != ColonySurvival.Client.Scenes.SceneManagerWrapper.SceneStateGeneral.Ingame || ColonySurvival.Client.Scenes.SceneManagerWrapper.GetStateFirstPerson() != ColonySurvival.Client.Scenes.Ingame.FirstPerson.SceneStateIngame.FirstPerson)
            return;
        bool onCooldown = false;
        // Runs every frame the button is held. A call in the frame right after the previous one
        // counts as a hold: without auto build it is always on cooldown, with it one action passes
        // per AutoBuildCooldown. Example with cooldown 0.25: a press at 1.00 fires, held frames at
        // 1.10 and 1.20 are on cooldown, and 1.30 fires because LastClickSecondary stays 1.00
        // until then.
        if (LastClickSecondaryFrame == Time.frameCount - 1)
        {
            if (!variables.AutoBuildEnabled)
                onCooldown = true;
            else if (Welremex.Time.SecondsSinceStartDouble - LastClickSecondary < variables.AutoBuildCooldown)
                onCooldown = true;
        }
        // The frame is recorded on every call but the time only when the action fires, so the
        // cooldown is measured from the last build that went through.
        LastClickSecondaryFrame = Time.frameCount;
        if (!onCooldown)
            LastClickSecondary = Welremex.Time.SecondsSinceStartDouble;

        // ToolActionManager is still called while on cooldown, with the flag set in the data it
        // receives.
        ToolActionData ad = new ToolActionData();
        ad.onCooldown = onCooldown;
        ad.typeSelected = Inventory.GetSelectedType();
        ad.didHitUnity = false;
        ad.didHitVoxel = false;

        VoxelPhysics.VoxelRayCastHit hit;
        // A hit is either a voxel or a Unity collider, never both. The voxel fields and the block
        // type at the hit are filled only for voxel hits, and the TryGetTypeAt result is not
        // checked.
        if (PlayerBody.TryRaycast(VoxelPhysics.RayCastType.Voxels | VoxelPhysics.RayCastType.Unity | VoxelPhysics.RayCastType.HitNonSolidVoxel, out hit))
        {
            ad.didHitUnity = !hit.isVoxelHit;
            ad.didHitVoxel = hit.isVoxelHit;

            if (ad.didHitVoxel)
            {
                ad.voxelBuild = hit.voxelBuild;
                ad.voxelHit = hit.voxelHit;
                Data.World.TryGetTypeAt(hit.voxelHit, out ad.typeHit);
            }
        }

        ToolActionManager.ProcessBlockBuild(ref ad);
    }
    public static void OnPrimaryClick()
    {
        // Requires only a locked cursor, with no scene state check and no cooldown, so it fires
        // every frame the button is held.
        if (!CursorWrapper.IsLocked)
            return;

        ToolActionData ad = new ToolActionData();
        ad.typeSelected = Inventory.GetSelectedType();
        VoxelPhysics.VoxelRayCastHit hit;
        if (PlayerBody.TryRaycast(VoxelPhysics.RayCastType.Voxels | VoxelPhysics.RayCastType.Unity | VoxelPhysics.RayCastType.HitNonSolidVoxel, out hit))
        {
            ad.didHitUnity = !hit.isVoxelHit;
            ad.didHitVoxel = hit.isVoxelHit;

            if (ad.didHitVoxel)
            {
                ad.voxelBuild = hit.voxelBuild;
                ad.voxelHit = hit.voxelHit;
                Data.World.TryGetTypeAt(hit.voxelHit, out ad.typeHit);
            }
        }

        ToolActionManager.ProcessBlockHit(ref ad);
    }

    public static void OnEscape()
    {
        // Escape does nothing in any other general scene state.
        switch (ColonySurvival.Client.Scenes.SceneManagerWrapper.GetStateGeneral())
        {
            case ColonySurvival.Client.Scenes.SceneManagerWrapper.SceneStateGeneral.MainMenu:
                ColonySurvival.Client.Scenes.MainMenu.Base.ManagementObject.OnEscape();
                break;
            case ColonySurvival.Client.Scenes.SceneManagerWrapper.SceneStateGeneral.Ingame:
                ManagementObject.OnEscape();
                break;
        }
    }

    public static void OnToggleQuickStart()
    {
        if (ColonySurvival.Client.UI.Ingame.InGameMenu.Instance != null)
        {
            if (ColonySurvival.Client.UI.Ingame.InGameMenu.Instance.IsActivePopup("QuickStart"))
            {
                // The flag is true only while TryClosePopups runs, so code called from it can tell
                // the close came from this key. If the popup is not shown, it opens only when no
                // menu is active.
                CurrentEventIsF1 = true;
                ColonySurvival.Client.UI.Ingame.InGameMenu.Instance.TryClosePopups();
                CurrentEventIsF1 = false;
            }
            else if (!ColonySurvival.Client.UI.Ingame.InGameMenu.Instance.IsMenu)
                ColonySurvival.Client.UI.Ingame.InGameMenu.Instance.ActivatePopup("QuickStart");
        }
    }
}
