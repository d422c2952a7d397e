/*
 * Runs the client-side tool for marking job areas. A right click sets one corner, OnHover
 * stretches a box to the aimed block and checks it, and a second right click sends the box to the
 * server and tracks it locally. Static fields carry this state between calls, and SetAreaType must
 * set the type first, or right clicks only open the ToolJob popup. Mine areas take a single click.
 * Left clicks cancel a selection or open an area or tool popup.
 */
using Welremex.Networking;
using Welremex.Selecting;
using Welremex.UI.Localization;

using Welremex.AI.Areas;

using ColonySurvival.Client.Scenes.Ingame.FirstPerson;
using ColonySurvival.Client.UI.Ingame;

using UnityEngine;
using Color = UnityEngine.Color;

namespace Welremex.Tools
{
    public static class ToolJobs
    {
        /// <summary>
        /// Picks the tool name, the OnHover rules and what OnRightClick sends.
        /// </summary>
        private static AreaType currentAreaType = AreaType.None;

        /// <summary>
        /// First corner; while it is valid, a selection is in progress.
        /// </summary>
        private static Vector3Int selectionMinimum = Vector3Int.invalidPos;
        /// <summary>
        /// Overwritten by each OnHover and reused by the confirming right click.
        /// </summary>
        private static Vector3Int selectionMaximum = Vector3Int.invalidPos;
        /// <summary>
        /// Created by CheckSelection on first need, then only shown or hidden.
        /// </summary>
        private static Selection selection = null;

        /// <summary>
        /// Set only by a fully passing OnHover; the confirming right click requires it.
        /// </summary>
        private static bool isValid = false;
        /// <summary>
        /// Time of the last ClearSelection; OnLeftClick ignores clicks for 0.25 s after it.
        /// </summary>
        private static double lastClear = 0d;

        /// <summary>
        /// Rendered frame of the previous OnRightClick.
        /// </summary>
        private static int LastHeldToolJobFrame = -1;


        /// <summary>
        /// Restores the initial area type and selection state; lastClear and LastHeldToolJobFrame
        /// keep their values.
        /// </summary>
        public static void Reset()
        {
            currentAreaType = AreaType.None;
            selectionMinimum = Vector3Int.invalidPos;
            selectionMaximum = Vector3Int.invalidPos;
            selection = null;
            isValid = false;
        }


        public static void OnLeftClick(bool didHitVoxel, Vector3Int locationAim, Vector3Int locationBuild)
        {
            // During a selection a left click only cancels it.
            if (selectionMinimum.IsValid)
            {
                ToolJobs.ClearSelection();
            }
            else if (Time.SecondsSinceStartDouble - lastClear >= 0.25d)
            {
                // Runs only 0.25 s or more after the last clear, so a click just after a placement
                // or cancel opens nothing. The aimed block is tried first, then the block above
                // it, and the popup is placed at whichever hit an area.
                if (didHitVoxel && AreaTracker.TryHighlightArea(locationAim))
                {
                    PopupAreaSelection.SetPosition(locationAim);
                    ManagementObject.ActivatePopup("AreaSelection");
                }
                else if (didHitVoxel && AreaTracker.TryHighlightArea(locationAim.Add(0, 1, 0)))
                {
                    PopupAreaSelection.SetPosition(locationAim.Add(0, 1, 0));
                    ManagementObject.ActivatePopup("AreaSelection");
                }
                else
                {
                    ManagementObject.ActivatePopup("ToolJob");
                }
            }
        }

        /// <summary>
        /// Records the time for the left-click delay, drops the first corner and isValid, and hides
        /// the size text and box; selectionMaximum stays, since OnHover overwrites it before use.
        /// </summary>
        public static void ClearSelection()
        {
            lastClear = Time.SecondsSinceStartDouble;
            isValid = false;
            selectionMinimum = Vector3Int.invalidPos;
            ManagementObject.ShowSelectionSize(false);

            if (selection != null)
                selection.SetActive(false);
        }

        static void CheckSelection()
        {
            if (selection == null)
                selection = Selection.New(Welremex.Selecting.SelectionType.TwoD);
        }

        /// <summary>
        /// Colors the box if it exists and shows the localized tool name, adding size and text
        /// unless x or z is zero: x 5, z 4 gives the name, then 5 x 4 (20), then text.
        /// </summary>
        static void SetSelection(Color color, int x, int z, string text)
        {
            string toolName;

            switch (currentAreaType)
            {
                case AreaType.FlaxFarm: toolName = Locale.GetTranslation("popup.tooljob.flaxfarmertool"); break;
                case AreaType.Forestry: toolName = Locale.GetTranslation("popup.tooljob.forestertool"); break;
                case AreaType.Mine: toolName = Locale.GetTranslation("popup.tooljob.minertool"); break;
                case AreaType.WheatFarm: toolName = Locale.GetTranslation("popup.tooljob.wheatfarmertool"); break;
                case AreaType.BerryFarm: toolName = Locale.GetTranslation("popup.tooljob.berryfarmertool"); break;
                default: toolName = Locale.GetTranslation("popup.tooljob.notool"); break;
            }

            if (selection != null)
                selection.SetColor(color);

            if (x * z == 0)
                ManagementObject.SetSelectionText(toolName);
            else
                ManagementObject.SetSelectionText(string.Format("{0}\n{1} x {2} ({3})\n{4}", toolName, x, z, x * z, text));

            ManagementObject.ShowSelectionSize(true);
        }

        /// <summary>
        /// Without a first corner this only shows the tool name in white. Otherwise it checks in
        /// order: flat, size, overlap with tracked areas, forestry width, then each column,
        /// stopping at the first failure with red text.
        /// </summary>
        public static void OnHover(Vector3Int location)
        {
            if (!selectionMinimum.IsValid)
            {
                SetSelection(Color.white, 0, 0, string.Empty);
                return;
            }

            if (currentAreaType != AreaType.None && selectionMinimum.IsValid)
            {
                // An invalid aim hides the size text but keeps the box and isValid.
                if (!location.IsValid)
                {
                    ManagementObject.ShowSelectionSize(false);
                    return;
                }

                CheckSelection();
                Bounds b = new Bounds();
                
                selectionMaximum = location;
                // Min and Max order the corners, so the box is the same whichever way the cursor
                // moves.
                b.SetMinMax(Vector3Int.Min(selectionMinimum, selectionMaximum).Vector,
                            Vector3Int.Max(selectionMinimum, selectionMaximum).Vector);

                // Size measures between block positions, so one is added: corners at x 0 and 4
                // give size 4 and x 5.
                int x = Mathf.RoundToInt(b.size.x) + 1;
                int z = Mathf.RoundToInt(b.size.z) + 1;

                // When SetBounds returns false, isValid and the text stay as the last check left
                // them.
                if (selection.SetBounds(b))
                {
                    // Cleared first so every early return below leaves the box unconfirmable.
                    isValid = false;

                    if (!selection.Is2D)
                    {
                        SetSelection(Color.red, x, z, Locale.GetTranslation("popup.tooljob.notflat"));
                        return;
                    }

                    if (currentAreaType == AreaType.BerryFarm)
                    {
                        // Integer division rounds x down and z up: x 5, z 7 gives 2 * 4 = 8, which
                        // passes; x 4, z 4 gives 4, too small.
                        int bushCount = (x / 2) * ((z + 1) / 2);
                        Log.Write("x {0} z {1} bushes {2}", x, z, bushCount);

                        if (bushCount < 8)
                        {
                            SetSelection(Color.red, x, z, Locale.GetTranslation("popup.tooljob.toosmall"));
                            return;
                        }

                        if (bushCount > 10)
                        {
                            SetSelection(Color.red, x, z, Locale.GetTranslation("popup.tooljob.toolarge"));
                            return;
                        }
                    }
                    else
                    {
                        // Other types need 20 to 100 blocks: 4 x 5 passes, 3 x 6 = 18 is too
                        // small, 11 x 10 too large.
                        if (x * z < 20)
                        {
                            SetSelection(Color.red, x, z, Locale.GetTranslation("popup.tooljob.toosmall"));
                            return;
                        }

                        if (x * z > 100)
                        {
                            SetSelection(Color.red, x, z, Locale.GetTranslation("popup.tooljob.toolarge"));
                            return;
                        }
                    }

                    if (AreaTracker.Intersects(b))
                    {
                        SetSelection(Color.red, x, z, Locale.GetTranslation("popup.tooljob.coversarea"));
                        return;
                    }

                    // Only forestry is rejected as too narrow, when x or z is below 3.
                    if (currentAreaType == AreaType.Forestry && ((x < 3) || (z < 3)))
                    {
                        SetSelection(Color.red, x, z, Locale.GetTranslation("popup.tooljob.toonarrow"));
                        return;
                    }


                    // Every column from min to max on x and z, both inclusive, is checked on three
                    // layers: below min.y, at min.y and above it.
                    Vector3Int min = new Vector3Int(b.min);
                    Vector3Int max = new Vector3Int(b.max);

                    int fertileLevel = min.y - 1;

                    for (int xx = min.x; xx <= max.x; xx++)
                    {
                        for (int zz = min.z; zz <= max.z; zz++)
                        {
                            ushort type;

                            if (!Data.World.TryGetTypeAt(new Vector3Int(xx, fertileLevel, zz), out type) || !ItemTypes.IsFertile(type))
                            {
                                // Air below gives the notflat text, any other unusable block
                                // notarable.
                                if(type != BlockTypes.Builtin.BuiltinBlocks.Air)
                                    SetSelection(Color.red, x, z, Locale.GetTranslation("popup.tooljob.notarable"));
                                else
                                    SetSelection(Color.red, x, z, Locale.GetTranslation("popup.tooljob.notflat"));

                                return;
                            }

                            // An unreadable block stops the check with no new text and isValid
                            // false.
                            if (!Data.World.TryGetTypeAt(new Vector3Int(xx, min.y, zz), out type))
                                return;

                            // The layer may hold only air or wheat stages for wheat, air or flax
                            // stages for flax, and only air for forestry and berry farms; other
                            // types stop without a result.
                            switch (currentAreaType)
                            {
                                case AreaType.WheatFarm:
                                    if (type == BlockTypes.Builtin.BuiltinBlocks.Air ||
                                        type == BlockTypes.Builtin.BuiltinBlocks.WheatStage1 ||
                                        type == BlockTypes.Builtin.BuiltinBlocks.WheatStage2 ||
                                        type == BlockTypes.Builtin.BuiltinBlocks.WheatStage3)
                                        break;
                                    SetSelection(Color.red, x, z, Locale.GetTranslation("popup.tooljob.occupiedblocks"));
                                    return;

                                case AreaType.Forestry:
                                case AreaType.BerryFarm:
                                    if (type == BlockTypes.Builtin.BuiltinBlocks.Air)
                                        break;
                                    SetSelection(Color.red, x, z, Locale.GetTranslation("popup.tooljob.occupiedblocks"));
                                    return;

                                case AreaType.FlaxFarm:
                                    if (type == BlockTypes.Builtin.BuiltinBlocks.Air ||
                                        type == BlockTypes.Builtin.BuiltinBlocks.FlaxStage1 ||
                                        type == BlockTypes.Builtin.BuiltinBlocks.FlaxStage2)
                                        break;
                                    SetSelection(Color.red, x, z, Locale.GetTranslation("popup.tooljob.occupiedblocks"));
                                    return;

                                default: 
                                    return;
                            }

                            // The block above must be air for every type that reaches here.
                            if (!Data.World.TryGetTypeAt(new Vector3Int(xx, min.y + 1, zz), out type))
                                return;

                            if (type != BlockTypes.Builtin.BuiltinBlocks.Air)
                            {
                                SetSelection(Color.red, x, z, Locale.GetTranslation("popup.tooljob.occupiedblocks"));
                                return;
                            }
                        }
                    }


                    // Reached only when every column passed; the only place isValid becomes true.
                    SetSelection(Color.green, x, z, string.Empty);
                    isValid = true;
                }
            }
        }

        /// <summary>
        /// Farm and forestry types take two clicks, the first setting the corner and the second
        /// confirming a valid box.
        /// </summary>
        public static void OnRightClick(Vector3Int locationBuild)
        {
            // True when the previous call came exactly one rendered frame earlier; since the frame
            // is recorded on each call, calls on consecutive frames keep being skipped by the Mine
            // and area branches.
            bool doubleCall = (LastHeldToolJobFrame + 1) == UnityEngine.Time.renderedFrameCount;
            LastHeldToolJobFrame = UnityEngine.Time.renderedFrameCount;

            switch (currentAreaType)
            {
                default:
                    ManagementObject.ShowSelectionSize(false);
                    ManagementObject.ActivatePopup("ToolJob");
                    break;

                case AreaType.Mine:
                    if (doubleCall)
                        break;
                    // Placed only at build y 1 outside tracked areas; otherwise the default popup
                    // opens.
                    if (locationBuild.y == 1 && !AreaTracker.IsArea(locationBuild))
                    {
                        Bounds b = new Bounds(locationBuild.Vector, Vector3.zero);
                        SelectionType area = SelectionType.Miner;

                        using (ByteBuilder bb = ByteBuilder.Get())
                        {
                            // Layout: message type and selection type as ushorts, then bounds
                            // center and size; the farm branch sends the same.
                            bb.Write((ushort)General.Networking.ServerMessageType.SelectionMade);
                            bb.Write((ushort)area);
                            bb.Write(b.center);
                            bb.Write(b.size);

                            ClientWrapper.Send(bb.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
                        }

                        // Tracked at once, so IsArea and Intersects see it.
                        AreaTracker.Add(AreaType.Mine, new Area(AreaType.Mine, b));
                        ManagementObject.ShowSelectionSize(false);
                    }
                    else
                        goto default;

                    break;

                case AreaType.Forestry:
                case AreaType.WheatFarm:
                case AreaType.FlaxFarm:
                case AreaType.BerryFarm:
                    if (doubleCall)
                        break;
                    CheckSelection();
                    
                    if (!selectionMinimum.IsValid)
                    {
                        // Needs a valid, non-zero position outside tracked areas; otherwise the
                        // click does nothing.
                        if (locationBuild.IsValid && locationBuild != Vector3Int.zero && !AreaTracker.IsArea(locationBuild))
                            selectionMinimum = locationBuild;
                    }
                    else if (isValid)
                    {
                        // The box uses selectionMaximum from the last hover, not locationBuild, so
                        // it is the box that passed the checks.
                        Bounds b = new Bounds();
                        b.SetMinMax(Vector3Int.Min(selectionMinimum, selectionMaximum).Vector,
                                    Vector3Int.Max(selectionMinimum, selectionMaximum).Vector);

                        SelectionType area;

                        switch (currentAreaType)
                        {
                            case AreaType.FlaxFarm: area = SelectionType.FlaxFarmer; break;
                            case AreaType.Forestry: area = SelectionType.Forester; break;
                            case AreaType.WheatFarm: area = SelectionType.WheatFarmer; break;
                            case AreaType.BerryFarm: area = SelectionType.BerryFarmer; break;
                            default: return;
                        }

                        using (ByteBuilder bb = ByteBuilder.Get())
                        {
                            bb.Write((ushort)General.Networking.ServerMessageType.SelectionMade);
                            bb.Write((ushort)area);
                            bb.Write(b.center);
                            bb.Write(b.size);

                            ClientWrapper.Send(bb.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
                        }

                        // Clearing also starts the left-click delay.
                        AreaTracker.Add(currentAreaType, new Area(currentAreaType, b));
                        ToolJobs.ClearSelection();
                    }
                    break;
            }
        }

        /// <summary>
        /// An in-progress corner is kept; the next hover applies the new rules.
        /// </summary>
        public static void SetAreaType(AreaType type)
        {
            currentAreaType = type;
        }
    }
}
