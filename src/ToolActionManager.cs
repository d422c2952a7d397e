/*
 * Routes a player's hit and build clicks to registered tool actions, and holds the built-in
 * actions for both. Each action is stored either under a block type, to match the voxel that was
 * hit or the item that is selected, or in a catch-all list. ProcessBlockHit and ProcessBlockBuild
 * try the hit-type list, then the selected-type list, then the catch-all list, and stop at the
 * first action whose Process returns true. The data struct is passed by reference along this
 * chain, so a handler that rewrites typeSelected changes what later handlers see. The registries
 * are static and shared, and InitializeTools fills them; Clear empties them.
 */
using System.Collections.Generic;
using BlockTypes.Builtin;
using Welremex.Tools;
using UnityEngine;

/// <summary>
/// Registration, dispatch and built-in handlers share static state, so everything here is
/// process-wide.
/// </summary>
public static class ToolActionManager
{
  /// <summary>
  /// Hit-phase actions keyed by the item index of the voxel that was hit; they are consulted only
  /// when data.didHitVoxel is true.
  /// </summary>
  private static Dictionary<ushort, List<ToolAction>> onHitToolsHit = new Dictionary<ushort, List<ToolAction>>();
  /// <summary>
  /// Hit-phase actions keyed by the item index of the selected item; they are consulted whether or
  /// not a voxel was hit.
  /// </summary>
  private static Dictionary<ushort, List<ToolAction>> onHitToolsSelected = new Dictionary<ushort, List<ToolAction>>();
  /// <summary>
  /// Hit-phase actions that run for any input after both keyed lists fail to handle it, in
  /// registration order.
  /// </summary>
  private static List<ToolAction> onHitToolsAny = new List<ToolAction>();
  /// <summary>
  /// The three build-phase registries mirror the hit-phase ones and are used only by
  /// ProcessBlockBuild.
  /// </summary>
  private static Dictionary<ushort, List<ToolAction>> onBuildToolsHit = new Dictionary<ushort, List<ToolAction>>();
  private static Dictionary<ushort, List<ToolAction>> onBuildToolsSelected = new Dictionary<ushort, List<ToolAction>>();
  private static List<ToolAction> onBuildToolsAny = new List<ToolAction>();

  /// <summary>
  /// Empties every registry. Calling InitializeTools again without this first adds each action a
  /// second time, because List.Add does no duplicate check.
  /// </summary>
  public static void Clear()
  {
    ToolActionManager.onHitToolsHit.Clear();
    ToolActionManager.onHitToolsSelected.Clear();
    ToolActionManager.onHitToolsAny.Clear();
    ToolActionManager.onBuildToolsHit.Clear();
    ToolActionManager.onBuildToolsSelected.Clear();
    ToolActionManager.onBuildToolsAny.Clear();
  }

  /// <summary>
  /// Registers a hit-phase action. Any trigger type other than Anything and HitType goes to the
  /// selected-type registry. triggerBlockType is ignored for Anything, which is why the built-ins
  /// pass null there, but it is resolved through ItemTypes.IndexLookup for the keyed kinds. Actions
  /// sharing a key run in the order they were added.
  /// </summary>
  public static void AddToolOnHit(
    string triggerBlockType,
    ToolAction.TriggerType triggerType,
    ToolAction.OnTriggerDelegate onTrigger)
  {
    ToolAction toolAction = new ToolAction()
    {
      triggerBlockType = triggerBlockType,
      triggerType = triggerType,
      onTrigger = onTrigger
    };
    List<ToolAction> list;
    switch (toolAction.triggerType)
    {
      case ToolAction.TriggerType.Anything:
        list = ToolActionManager.onHitToolsAny;
        break;
      case ToolAction.TriggerType.HitType:
        ushort index1 = ItemTypes.IndexLookup.GetIndex(toolAction.triggerBlockType);
        if (!ToolActionManager.onHitToolsHit.TryGetValue(index1, out list))
        {
          // A new key gets a list sized for one entry, since most block types carry a single
          // action.
          list = new List<ToolAction>(1);
          ToolActionManager.onHitToolsHit.Add(index1, list);
          break;
        }
        break;
      default:
        ushort index2 = ItemTypes.IndexLookup.GetIndex(toolAction.triggerBlockType);
        if (!ToolActionManager.onHitToolsSelected.TryGetValue(index2, out list))
        {
          list = new List<ToolAction>(1);
          ToolActionManager.onHitToolsSelected.Add(index2, list);
          break;
        }
        break;
    }

    // The add is shared by all three branches, because each one leaves list pointing at the target
    // collection.
    list.Add(toolAction);
  }

  /// <summary>
  /// Same routing as AddToolOnHit, but into the build-phase registries.
  /// </summary>
  public static void AddToolOnBuild(
    string triggerBlockType,
    ToolAction.TriggerType triggerType,
    ToolAction.OnTriggerDelegate onTrigger)
  {
    ToolAction toolAction = new ToolAction()
    {
      triggerBlockType = triggerBlockType,
      triggerType = triggerType,
      onTrigger = onTrigger
    };
    List<ToolAction> list;
    switch (toolAction.triggerType)
    {
      case ToolAction.TriggerType.Anything:
        list = ToolActionManager.onBuildToolsAny;
        break;
      case ToolAction.TriggerType.HitType:
        ushort index1 = ItemTypes.IndexLookup.GetIndex(toolAction.triggerBlockType);
        if (!ToolActionManager.onBuildToolsHit.TryGetValue(index1, out list))
        {
          list = new List<ToolAction>(1);
          ToolActionManager.onBuildToolsHit.Add(index1, list);
          break;
        }
        break;
      default:
        ushort index2 = ItemTypes.IndexLookup.GetIndex(toolAction.triggerBlockType);
        if (!ToolActionManager.onBuildToolsSelected.TryGetValue(index2, out list))
        {
          list = new List<ToolAction>(1);
          ToolActionManager.onBuildToolsSelected.Add(index2, list);
          break;
        }
        break;
    }

    list.Add(toolAction);
  }

  /// <summary>
  /// Returns true as soon as any action handles the hit, and false when none does. Hit-type actions
  /// take priority over selected-item actions, and both take priority over catch-alls.
  /// </summary>
  public static bool ProcessBlockHit(ref ToolActionData data)
  {
    List<ToolAction> toolActionList;
    // With no voxel hit, data.typeHit is not used, so hit-type actions are skipped entirely.
    if (data.didHitVoxel && ToolActionManager.onHitToolsHit.TryGetValue(data.typeHit, out toolActionList))
    {
      for (int index = 0; index < toolActionList.Count; ++index)
      {
        if (toolActionList[index].Process(ref data))
          return true;
      }
    }

    if (ToolActionManager.onHitToolsSelected.TryGetValue(data.typeSelected, out toolActionList))
    {
      for (int index = 0; index < toolActionList.Count; ++index)
      {
        if (toolActionList[index].Process(ref data))
          return true;
      }
    }

    for (int index = 0; index < ToolActionManager.onHitToolsAny.Count; ++index)
    {
      if (ToolActionManager.onHitToolsAny[index].Process(ref data))
        return true;
    }

    return false;
  }

  /// <summary>
  /// Same priority order as ProcessBlockHit. Among the built-in catch-alls, the last one,
  /// OnMakeBlock, always returns false. So with the built-in set, a result of true means an earlier
  /// action stopped the chain, and false means the chain reached the end.
  /// </summary>
  public static bool ProcessBlockBuild(ref ToolActionData data)
  {
    List<ToolAction> toolActionList;
    if (data.didHitVoxel && ToolActionManager.onBuildToolsHit.TryGetValue(data.typeHit, out toolActionList))
    {
      for (int index = 0; index < toolActionList.Count; ++index)
      {
        if (toolActionList[index].Process(ref data))
          return true;
      }
    }

    if (ToolActionManager.onBuildToolsSelected.TryGetValue(data.typeSelected, out toolActionList))
    {
      for (int index = 0; index < toolActionList.Count; ++index)
      {
        if (toolActionList[index].Process(ref data))
          return true;
      }
    }

    for (int index = 0; index < ToolActionManager.onBuildToolsAny.Count; ++index)
    {
      if (ToolActionManager.onBuildToolsAny[index].Process(ref data))
        return true;
    }

    return false;
  }

  /// <summary>
  /// Registration order matters inside each list. The build catch-alls run as: eat, filter out
  /// misses, validate placement, rotate, check the base, then place. Each name is resolved through
  /// ItemTypes.IndexLookup at this point. All oven variants share OnLimitsBaking, and all furnace
  /// variants share OnLimitsSmelting.
  /// </summary>
  public static void InitializeTools()
  {
    ToolActionManager.AddToolOnHit("banner", ToolAction.TriggerType.HitType, ToolActionManager.Implementations.OnHit.OnBannerHit);
    ToolActionManager.AddToolOnHit("bow", ToolAction.TriggerType.SelectedType, ToolActionManager.Implementations.OnHit.OnUseBow);
    ToolActionManager.AddToolOnHit("savetool", ToolAction.TriggerType.SelectedType, ToolActionManager.Implementations.OnHit.OnSaveToolHit);
    ToolActionManager.AddToolOnHit("commandtool", ToolAction.TriggerType.SelectedType, ToolActionManager.Implementations.OnHit.OnToolJobs);
    ToolActionManager.AddToolOnHit("constructiontool", ToolAction.TriggerType.SelectedType, ToolActionManager.Implementations.OnHit.OnToolConstruction);
    // The only hit catch-all, so breaking blocks is the fallback whenever a keyed hit action
    // returns false, for example a bow still on cooldown.
    ToolActionManager.AddToolOnHit(null, ToolAction.TriggerType.Anything, ToolActionManager.Implementations.OnHit.OnDestroyItem);
    ToolActionManager.AddToolOnBuild("workbench", ToolAction.TriggerType.HitType, ToolActionManager.Implementations.OnBuild.OnLimitsCrafting);
    ToolActionManager.AddToolOnBuild("grindstone", ToolAction.TriggerType.HitType, ToolActionManager.Implementations.OnBuild.OnLimitsGrinding);
    ToolActionManager.AddToolOnBuild("banner", ToolAction.TriggerType.HitType, ToolActionManager.Implementations.OnBuild.OnBanner);
    ToolActionManager.AddToolOnBuild("mint", ToolAction.TriggerType.HitType, ToolActionManager.Implementations.OnBuild.OnLimitsMinting);
    ToolActionManager.AddToolOnBuild("shop", ToolAction.TriggerType.HitType, ToolActionManager.Implementations.OnBuild.OnLimitsShopping);
    ToolActionManager.AddToolOnBuild("ovenx+", ToolAction.TriggerType.HitType, ToolActionManager.Implementations.OnBuild.OnLimitsBaking);
    ToolActionManager.AddToolOnBuild("ovenx-", ToolAction.TriggerType.HitType, ToolActionManager.Implementations.OnBuild.OnLimitsBaking);
    ToolActionManager.AddToolOnBuild("ovenz+", ToolAction.TriggerType.HitType, ToolActionManager.Implementations.OnBuild.OnLimitsBaking);
    ToolActionManager.AddToolOnBuild("ovenz-", ToolAction.TriggerType.HitType, ToolActionManager.Implementations.OnBuild.OnLimitsBaking);
    ToolActionManager.AddToolOnBuild("ovenlitx+", ToolAction.TriggerType.HitType, ToolActionManager.Implementations.OnBuild.OnLimitsBaking);
    ToolActionManager.AddToolOnBuild("ovenlitx-", ToolAction.TriggerType.HitType, ToolActionManager.Implementations.OnBuild.OnLimitsBaking);
    ToolActionManager.AddToolOnBuild("ovenlitz+", ToolAction.TriggerType.HitType, ToolActionManager.Implementations.OnBuild.OnLimitsBaking);
    ToolActionManager.AddToolOnBuild("ovenlitz-", ToolAction.TriggerType.HitType, ToolActionManager.Implementations.OnBuild.OnLimitsBaking);
    ToolActionManager.AddToolOnBuild("furnacex+", ToolAction.TriggerType.HitType, ToolActionManager.Implementations.OnBuild.OnLimitsSmelting);
    ToolActionManager.AddToolOnBuild("furnacex-", ToolAction.TriggerType.HitType, ToolActionManager.Implementations.OnBuild.OnLimitsSmelting);
    ToolActionManager.AddToolOnBuild("furnacez+", ToolAction.TriggerType.HitType, ToolActionManager.Implementations.OnBuild.OnLimitsSmelting);
    ToolActionManager.AddToolOnBuild("furnacez-", ToolAction.TriggerType.HitType, ToolActionManager.Implementations.OnBuild.OnLimitsSmelting);
    ToolActionManager.AddToolOnBuild("furnacelitx+", ToolAction.TriggerType.HitType, ToolActionManager.Implementations.OnBuild.OnLimitsSmelting);
    ToolActionManager.AddToolOnBuild("furnacelitx-", ToolAction.TriggerType.HitType, ToolActionManager.Implementations.OnBuild.OnLimitsSmelting);
    ToolActionManager.AddToolOnBuild("furnacelitz+", ToolAction.TriggerType.HitType, ToolActionManager.Implementations.OnBuild.OnLimitsSmelting);
    ToolActionManager.AddToolOnBuild("furnacelitz-", ToolAction.TriggerType.HitType, ToolActionManager.Implementations.OnBuild.OnLimitsSmelting);
    // OnBanner is registered twice: as a selected-item action for bannertool, and as a hit action
    // on the banner block itself.
    ToolActionManager.AddToolOnBuild("bannertool", ToolAction.TriggerType.SelectedType, ToolActionManager.Implementations.OnBuild.OnBanner);
    ToolActionManager.AddToolOnBuild("savetool", ToolAction.TriggerType.SelectedType, ToolActionManager.Implementations.OnBuild.OnSaveToolBuild);
    ToolActionManager.AddToolOnBuild("torch", ToolAction.TriggerType.SelectedType, ToolActionManager.Implementations.OnBuild.OnRotateTorch);
    ToolActionManager.AddToolOnBuild("commandtool", ToolAction.TriggerType.SelectedType, ToolActionManager.Implementations.OnBuild.OnToolJobs);
    ToolActionManager.AddToolOnBuild("constructiontool", ToolAction.TriggerType.SelectedType, ToolActionManager.Implementations.OnBuild.OnToolConstruction);
    ToolActionManager.AddToolOnBuild("bedx+", ToolAction.TriggerType.SelectedType, ToolActionManager.Implementations.OnBuild.OnMakeBedXP);
    ToolActionManager.AddToolOnBuild("bedx-", ToolAction.TriggerType.SelectedType, ToolActionManager.Implementations.OnBuild.OnMakeBedXM);
    ToolActionManager.AddToolOnBuild("bedz+", ToolAction.TriggerType.SelectedType, ToolActionManager.Implementations.OnBuild.OnMakeBedZP);
    ToolActionManager.AddToolOnBuild("bedz-", ToolAction.TriggerType.SelectedType, ToolActionManager.Implementations.OnBuild.OnMakeBedZM);
    ToolActionManager.AddToolOnBuild("wheatstage1", ToolAction.TriggerType.SelectedType, ToolActionManager.Implementations.OnBuild.FertileCheck);
    ToolActionManager.AddToolOnBuild("sappling", ToolAction.TriggerType.SelectedType, ToolActionManager.Implementations.OnBuild.FertileCheck);
    ToolActionManager.AddToolOnBuild("flaxstage1", ToolAction.TriggerType.SelectedType, ToolActionManager.Implementations.OnBuild.FertileCheck);
    ToolActionManager.AddToolOnBuild(null, ToolAction.TriggerType.Anything, ToolActionManager.Implementations.OnBuild.OnTryEat);
    ToolActionManager.AddToolOnBuild(null, ToolAction.TriggerType.Anything, ToolActionManager.Implementations.OnBuild.OnFilterDidHit);
    ToolActionManager.AddToolOnBuild(null, ToolAction.TriggerType.Anything, ToolActionManager.Implementations.OnBuild.OnCanBuild);
    ToolActionManager.AddToolOnBuild(null, ToolAction.TriggerType.Anything, ToolActionManager.Implementations.OnBuild.OnRotateSelected);
    ToolActionManager.AddToolOnBuild(null, ToolAction.TriggerType.Anything, ToolActionManager.Implementations.OnBuild.OnCheckSolidBase);
    ToolActionManager.AddToolOnBuild(null, ToolAction.TriggerType.Anything, ToolActionManager.Implementations.OnBuild.OnMakeBlock);
  }

  public static class Implementations
  {
    public static class OnHit
    {
      /// <summary>
      /// Seconds-since-start time of the last bow shot attempt that got past the cooldown check.
      /// </summary>
      private static double LastBowShot;
      /// <summary>
      /// Voxel, start time, end time (milliseconds) and frame of the block currently being broken.
      /// OnDestroyItem updates them and DestructionProgress reads them.
      /// </summary>
      private static Welremex.Vector3Int lastVoxelHitPosition;
      private static long lastVoxelHitStartTime;
      private static long lastVoxelHitEndTime;
      private static int lastVoxelHitFrame;

      public static bool OnSaveToolHit(ref ToolActionData data)
      {
        SaveTool.Reset();
        ColonySurvival.Client.UI.Ingame.ChatBox.AddText("Resetted save tool.");
        return true;
      }

      /// <summary>
      /// The cooldown stamp is updated before the arrow check, so a click with no arrows still
      /// starts a new cooldown. The projectile starts 0.2 below and 0.3 ahead of the player's
      /// position along the facing direction.
      /// </summary>
      public static bool OnUseBow(ref ToolActionData data)
      {
        if (Welremex.Time.SecondsSinceStartDouble - LastBowShot < SavedVariables.Get.BowShotCooldown)
          return false;
        LastBowShot = Welremex.Time.SecondsSinceStartDouble;
        if (!Inventory.Subtract(BuiltinBlocks.Arrow, 1))
        {
          ColonySurvival.Client.UI.Ingame.ChatBox.AddText("<color=red>Can't use bow, no arrows in inventory!</color>");
          return false;
        }

        Vector3 position = PlayerBody.PositionReal.ToVector3;
        Vector3 forward = PlayerBody.Forward;
        position.y -= 0.2f;
        position += forward * 0.3f;
        using (Welremex.ByteBuilder byteBuilder = Welremex.ByteBuilder.Get())
        {
          // Message layout is message type, then start position, then direction. It is sent
          // reliably with buffering.
          byteBuilder.Write((ushort) General.Networking.ServerMessageType.NewProjectile);
          byteBuilder.Write(position);
          byteBuilder.Write(forward);
          ClientWrapper.Send(byteBuilder.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
        }

        return true;
      }

      public static bool OnBannerHit(ref ToolActionData data)
      {
        ColonySurvival.Client.Scenes.Ingame.FirstPerson.ManagementObject.ActivatePopup("BannerRemoval");
        return true;
      }

      /// <summary>
      /// Fraction of the current block-break time that has elapsed. It drops to 0 once a frame
      /// passes without a hit. Example: start 1000 ms, end 1500 ms, now 1250 ms gives 250/500 =
      /// 0.5. It is not clamped, so it can exceed 1 after the end time.
      /// </summary>
      public static float DestructionProgress
      {
        get
        {
          if (UnityEngine.Time.frameCount > lastVoxelHitFrame + 1)
            return 0.0f;
          return (float) (Welremex.Time.MillisecondsSinceStart - lastVoxelHitStartTime) / (float) (lastVoxelHitEndTime - lastVoxelHitStartTime);
        }
      }

      /// <summary>
      /// Called every frame while the hit input is held on a voxel, and tracks breaking progress
      /// across frames. A call on exactly the frame after the previous one continues the hold; any
      /// other call restarts. Returns false only when nothing was hit, so ProcessBlockHit also
      /// returns false.
      /// </summary>
      public static bool OnDestroyItem(ref ToolActionData data)
      {
        if (!data.didHitVoxel)
          return false;
        ColonySurvival.Client.Scenes.Ingame.FirstPerson.ManagementObject.TriggerVoxelSelection();
        // Continuing a hold: the stored frame advances by one, so the next frame also counts as
        // consecutive.
        if (UnityEngine.Time.frameCount == lastVoxelHitFrame + 1)
        {
          ++lastVoxelHitFrame;
          if (lastVoxelHitPosition == data.voxelHit)
          {
            if (Welremex.Time.MillisecondsSinceStart > lastVoxelHitEndTime)
            {
              // The position is invalidated so the next held frame takes the retargeting branch
              // instead of destroying the same voxel again.
              lastVoxelHitPosition = Welremex.Vector3Int.invalidPos;
              // If an area can be highlighted one voxel above the broken block, the area-selection
              // popup opens and the block is not destroyed.
              if (Welremex.AI.Areas.AreaTracker.TryHighlightArea(data.voxelHit.Add(0, 1, 0)))
              {
                ColonySurvival.Client.UI.Ingame.PopupAreaSelection.SetPosition(data.voxelHit.Add(0, 1, 0));
                ColonySurvival.Client.Scenes.Ingame.FirstPerson.ManagementObject.ActivatePopup("AreaSelection");
                return true;
              }

              ItemTypesClient.OnDestroy(data.voxelHit, data.typeHit);
            }
          }
          else
          {
            lastVoxelHitPosition = data.voxelHit;
            // Moving to another voxel within 200 ms of the start keeps the old start time, so
            // progress carries over. Example: start 1000, switch at 1150; the start stays 1000,
            // and the end becomes 1000 plus the new type's DestructionTime.
            if (Welremex.Time.MillisecondsSinceStart - lastVoxelHitStartTime > 200L)
              lastVoxelHitStartTime = Welremex.Time.MillisecondsSinceStart;
            lastVoxelHitEndTime = lastVoxelHitStartTime + ItemTypesClient.DestructionTime(data.typeHit);
          }
        }
        else
        {
          // Fresh hold: the timer starts now and ends after the hit type's destruction time.
          lastVoxelHitPosition = data.voxelHit;
          lastVoxelHitFrame = UnityEngine.Time.frameCount;
          lastVoxelHitStartTime = Welremex.Time.MillisecondsSinceStart;
          lastVoxelHitEndTime = lastVoxelHitStartTime + ItemTypesClient.DestructionTime(data.typeHit);
        }

        return true;
      }

      public static bool OnToolJobs(ref ToolActionData data)
      {
        ToolJobs.OnLeftClick(data.didHitVoxel, data.voxelHit, data.voxelBuild);
        return true;
      }

      public static bool OnToolConstruction(ref ToolActionData data)
      {
        ToolConstruction.OnLeftClick(data.didHitVoxel, data.voxelHit, data.voxelBuild);
        return true;
      }
    }

    public static class OnBuild
    {
      /// <summary>
      /// Eating consumes the build action, so no block is placed. It runs before OnFilterDidHit, so
      /// it works without a target voxel. Healing is min(100 - health, foodValue * 10). Example:
      /// health 85 and foodValue 2 give min(15, 20) = 15. TakeDamage with a negative amount applies
      /// the heal.
      /// </summary>
      public static bool OnTryEat(ref ToolActionData data)
      {
        if (data.onCooldown)
          return false;
        ushort selectedType = Inventory.GetSelectedType();
        int selectedAmount = Inventory.GetSelectedAmount();
        if (selectedAmount > 0)
        {
          float foodValue = ItemTypes.FoodValue(selectedType);
          if (foodValue > 0f && PlayerBody.Health < 100f)
          {
            float healing = Welremex.Math.Min(100f - PlayerBody.Health, foodValue * 10f);
            Inventory.SubtractSelected();
            PlayerBody.TakeDamage(-healing);
            return true;
          }
        }

        return false;
      }

      /// <summary>
      /// Stops the build chain when no voxel was hit, so later catch-alls can rely on voxelBuild
      /// being a real target.
      /// </summary>
      public static bool OnFilterDidHit(ref ToolActionData data)
      {
        return !data.didHitVoxel;
      }

      public static bool OnSaveToolBuild(ref ToolActionData data)
      {
        if (!data.didHitVoxel || data.onCooldown)
          return false;
        SaveTool.SetPosition(data.voxelHit);
        return true;
      }

      /// <summary>
      /// Picks the torch variant for the face that was clicked, by comparing the build voxel with
      /// the hit voxel, and writes it into data.typeSelected. It returns false so the catch-alls go
      /// on to place that type. Returning true, when the build voxel is below a solid block, stops
      /// the chain, so no torch is placed. If the hit voxel is not solid, or its solidity can't be
      /// read, the upright variant is used.
      /// </summary>
      public static bool OnRotateTorch(ref ToolActionData data)
      {
        if (!data.didHitVoxel)
          return false;
        Welremex.Vector3Int voxelHit = data.voxelHit;
        Welremex.Vector3Int voxelBuild = data.voxelBuild;
        bool isSolid;
        if (Data.World.TryIsSolid(voxelHit, out isSolid) && isSolid)
        {
          if (voxelBuild.x > voxelHit.x)
            data.typeSelected = BuiltinBlocks.TorchXN;
          else if (voxelBuild.x < voxelHit.x)
            data.typeSelected = BuiltinBlocks.TorchXP;
          else if (voxelBuild.z > voxelHit.z)
            data.typeSelected = BuiltinBlocks.TorchZN;
          else if (voxelBuild.z < voxelHit.z)
            data.typeSelected = BuiltinBlocks.TorchZP;
          else if (voxelBuild.y > voxelHit.y)
          {
            data.typeSelected = BuiltinBlocks.TorchYP;
          }
          else
          {
            return true;
          }
        }
        else
          data.typeSelected = BuiltinBlocks.TorchYP;
        return false;
      }

      /// <summary>
      /// Returns true, which blocks placement, when any check fails: the target type can't be read;
      /// a solid item would go where the player stands; the selected stack is empty; y is below 0;
      /// the target is not air or water; or the item is not placeable. The &amp;&amp; pair binds
      /// tighter than the || chain, so the target only has to be one of air or water.
      /// </summary>
      public static bool OnCanBuild(ref ToolActionData data)
      {
        ushort typeAt;
        if (!Data.World.TryGetTypeAt(data.voxelBuild, out typeAt))
        {
          Welremex.Log.WriteError(string.Format("Could not get type OnCanBuild @ {0}", data.voxelBuild));
          return true;
        }
        if (ItemTypes.Solids[Inventory.GetSelectedType()] && PlayerBody.StandsIn(data.voxelBuild))
          return true;
        return Inventory.GetSelectedAmount() <= 0 || data.voxelBuild.y < 0 || typeAt != BuiltinBlocks.Air && typeAt != BuiltinBlocks.Water || !ItemTypes.IsPlaceable(Inventory.GetSelectedType());
      }

      /// <summary>
      /// Always returns false. It only swaps typeSelected for its rotated variant, and the later
      /// OnMakeBlock places that variant.
      /// </summary>
      public static bool OnRotateSelected(ref ToolActionData data)
      {
        if (ItemTypesClient.Rotatable[data.typeSelected])
          data.typeSelected = Rotating.GetRotatedType(data.typeSelected);
        return false;
      }

      /// <summary>
      /// Last build catch-all. The selected stack is reduced only if MakeBlock reports success, and
      /// nothing is placed while on cooldown.
      /// </summary>
      public static bool OnMakeBlock(ref ToolActionData data)
      {
        if (!data.onCooldown && GameAction.MakeBlock(data.voxelBuild, data.typeSelected))
          Inventory.SubtractSelected();
        return false;
      }

      /// <summary>
      /// Bed checks run as selected-item actions before the catch-alls. They return true, blocking
      /// placement, when the neighbour in the bed's direction is not air or can't be read. With no
      /// voxel hit they return false, and OnFilterDidHit then stops the chain.
      /// </summary>
      public static bool OnMakeBedXP(ref ToolActionData data)
      {
        if (!data.didHitVoxel)
          return false;
        ushort typeAt;
        return !Data.World.TryGetTypeAt(data.voxelBuild.Add(1, 0, 0), out typeAt) || typeAt != BuiltinBlocks.Air;
      }

      public static bool OnMakeBedXM(ref ToolActionData data)
      {
        if (!data.didHitVoxel)
          return false;
        ushort typeAt;
        return !Data.World.TryGetTypeAt(data.voxelBuild.Add(-1, 0, 0), out typeAt) || typeAt != BuiltinBlocks.Air;
      }

      public static bool OnMakeBedZP(ref ToolActionData data)
      {
        if (!data.didHitVoxel)
          return false;
        ushort typeAt;
        return !Data.World.TryGetTypeAt(data.voxelBuild.Add(0, 0, 1), out typeAt) || typeAt != BuiltinBlocks.Air;
      }

      public static bool OnMakeBedZM(ref ToolActionData data)
      {
        if (!data.didHitVoxel)
          return false;
        ushort typeAt;
        return !Data.World.TryGetTypeAt(data.voxelBuild.Add(0, 0, -1), out typeAt) || typeAt != BuiltinBlocks.Air;
      }

      /// <summary>
      /// Blocks planting unless the voxel below the build position can be read and is fertile.
      /// </summary>
      public static bool FertileCheck(ref ToolActionData data)
      {
        if (!data.didHitVoxel)
          return false;
        ushort typeAt;
        return !Data.World.TryGetTypeAt(data.voxelBuild.Add(0, -1, 0), out typeAt) || !ItemTypes.IsFertile(typeAt);
      }

      /// <summary>
      /// For types that need a base, this blocks placement only when the voxel below is known to be
      /// non-solid. If solidity can't be read, placement is allowed.
      /// </summary>
      public static bool OnCheckSolidBase(ref ToolActionData data)
      {
        if (!ItemTypes.NeedsBase(data.typeSelected))
          return false;
        bool isSolid;
        return Data.World.TryIsSolid(data.voxelBuild.Add(0, -1, 0), out isSolid) && !isSolid;
      }

      /// <summary>
      /// With no banner yet, it places one at the build voxel and records its location; once a
      /// banner exists, the click opens the banner popup instead. The placement checks match
      /// OnCanBuild, plus a solid block below. A failed check returns true, so the chain stops and
      /// nothing is built. Only cooldown or a missing target returns false.
      /// </summary>
      public static bool OnBanner(ref ToolActionData data)
      {
        if (data.onCooldown)
          return false;
        if (Banner.Location == Welremex.Vector3Int.invalidPos)
        {
          if (!data.didHitVoxel)
            return false;
          ushort typeAt;
          if (!Data.World.TryGetTypeAt(data.voxelBuild, out typeAt))
          {
            Welremex.Log.WriteError(string.Format("Could not get type OnCanBuild @ {0}", data.voxelBuild));
            return true;
          }
          if (PlayerBody.StandsIn(data.voxelBuild) || data.voxelBuild.y < 0 || (typeAt != BuiltinBlocks.Air && typeAt != BuiltinBlocks.Water))
            return true;
          bool isSolid;
          if (!Data.World.TryIsSolid(data.voxelBuild.Add(0, -1, 0), out isSolid) || !isSolid)
            return true;
          GameAction.MakeBlock(data.voxelBuild, BuiltinBlocks.Banner);
          Banner.Location = data.voxelBuild;
        }
        else
          ColonySurvival.Client.Scenes.Ingame.FirstPerson.ManagementObject.ActivatePopup("Banner");
        return true;
      }

      public static bool OnToolJobs(ref ToolActionData data)
      {
        ToolJobs.OnRightClick(data.voxelBuild);
        return true;
      }

      public static bool OnToolConstruction(ref ToolActionData data)
      {
        ToolConstruction.OnRightClick(data.voxelHit, data.voxelBuild);
        return true;
      }

      /// <summary>
      /// The workstation handlers return true even on cooldown, so a build click on these blocks
      /// never falls through to placing the selected item. Each sets its own limit category and
      /// opens the same crafting-limits popup.
      /// </summary>
      public static bool OnLimitsCrafting(ref ToolActionData data)
      {
        if (data.onCooldown)
          return true;
        ColonySurvival.Client.UI.Ingame.PopupCraftingLimit.SetDesiredType(ColonySurvival.Client.UI.Ingame.PopupCraftingLimit.EDesiredType.Crafting);
        ColonySurvival.Client.Scenes.Ingame.FirstPerson.ManagementObject.ActivatePopup("CraftingLimits");
        return true;
      }

      public static bool OnLimitsGrinding(ref ToolActionData data)
      {
        if (data.onCooldown)
          return true;
        ColonySurvival.Client.UI.Ingame.PopupCraftingLimit.SetDesiredType(ColonySurvival.Client.UI.Ingame.PopupCraftingLimit.EDesiredType.Grinding);
        ColonySurvival.Client.Scenes.Ingame.FirstPerson.ManagementObject.ActivatePopup("CraftingLimits");
        return true;
      }

      public static bool OnLimitsSmelting(ref ToolActionData data)
      {
        if (data.onCooldown)
          return true;
        ColonySurvival.Client.UI.Ingame.PopupCraftingLimit.SetDesiredType(ColonySurvival.Client.UI.Ingame.PopupCraftingLimit.EDesiredType.Smelting);
        ColonySurvival.Client.Scenes.Ingame.FirstPerson.ManagementObject.ActivatePopup("CraftingLimits");
        return true;
      }

      public static bool OnLimitsBaking(ref ToolActionData data)
      {
        if (data.onCooldown)
          return true;
        ColonySurvival.Client.UI.Ingame.PopupCraftingLimit.SetDesiredType(ColonySurvival.Client.UI.Ingame.PopupCraftingLimit.EDesiredType.Baking);
        ColonySurvival.Client.Scenes.Ingame.FirstPerson.ManagementObject.ActivatePopup("CraftingLimits");
        return true;
      }

      public static bool OnLimitsMinting(ref ToolActionData data)
      {
        if (data.onCooldown)
          return true;
        ColonySurvival.Client.UI.Ingame.PopupCraftingLimit.SetDesiredType(ColonySurvival.Client.UI.Ingame.PopupCraftingLimit.EDesiredType.Minting);
        ColonySurvival.Client.Scenes.Ingame.FirstPerson.ManagementObject.ActivatePopup("CraftingLimits");
        return true;
      }

      public static bool OnLimitsShopping(ref ToolActionData data)
      {
        if (data.onCooldown)
          return true;
        ColonySurvival.Client.UI.Ingame.PopupCraftingLimit.SetDesiredType(ColonySurvival.Client.UI.Ingame.PopupCraftingLimit.EDesiredType.Shopping);
        ColonySurvival.Client.Scenes.Ingame.FirstPerson.ManagementObject.ActivatePopup("CraftingLimits");
        return true;
      }
    }
  }
}
