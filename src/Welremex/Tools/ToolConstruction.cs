/*
 * Lets the player mark a build or destroy area as a box of blocks. SetAreaType chooses the kind,
 * and the first right click stores one corner. OnHover then tracks the aimed block as the other
 * corner, sizes and colours the box, and marks it valid only when it overlaps no tracked area. A
 * second right click on a valid box sends it to the server, records it locally and clears the
 * selection. Left clicks cancel a box in progress or open the area or tool popups.
 */
using System;
using ColonySurvival.Client.Scenes.Ingame.FirstPerson;
using ColonySurvival.Client.UI.Ingame;
using Welremex;
using Welremex.AI.Areas;
using Welremex.Selecting;
using UnityEngine;
using Welremex.JSON;
using System.Runtime.CompilerServices;

namespace Welremex.Tools
{
	public static class ToolConstruction
	{
        private static Selection selection;

        /// <summary>
        /// True only while the current box is green; OnHover sets it and a right click checks it
        /// before committing.
        /// </summary>
        private static bool isValid = false;

        /// <summary>
        /// Unlike ClearSelection, this also forgets the area kind and the selection object, and
        /// leaves the selection box and size display as they are.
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
			// A left click during a selection cancels it instead of opening a popup.
			if(selectionMinimum.IsValid)
			{
				ClearSelection();
				return;
			}

			// Ignores left clicks within 0.25 seconds of the last clear, so a click right after a
			// cancel or commit does not open a popup.
			if(Time.SecondsSinceStartDouble - lastClear < 0.25) return;

			if(didHitVoxel)
            {
				if(AreaTracker.TryHighlightArea(locationAim))
				{
					PopupAreaSelection.SetPosition(locationAim);
					ManagementObject.ActivatePopup("AreaSelection");
					return;
				} 
				// Also tries the block above the aimed one before falling back to the tool popup.
				if(AreaTracker.TryHighlightArea(locationAim.Add(0, 1, 0))) {
					PopupAreaSelection.SetPosition(locationAim.Add(0, 1, 0));
					ManagementObject.ActivatePopup("AreaSelection");
					return;
				}
			}

            ManagementObject.ActivatePopup("ToolConstruction");
		}

		public static void ClearSelection()
		{
			// Records the time read by the 0.25 second guard in OnLeftClick.
			lastClear = Time.SecondsSinceStartDouble;

			isValid = false;
			selectionMinimum = Vector3Int.invalidPos;
			selectionMaximum = Vector3Int.invalidPos;
			ManagementObject.ShowSelectionSize(false);
			if(selection != null) 
				{
				selection.SetActive(false);
				selection.SetColor(Color.cyan);
				}
		}

		private static void CheckSelection()
		{
			if(selection == null) {
                selection = Selection.New(Welremex.Selecting.SelectionType.ThreeD);

			}
		}

		private static void SetSelection(Color color, int x, int y, int z, string text)
		{
            string areaName;
            switch (currentAreaType)
            {
                case AreaType.BuildArea:
                    areaName = "Build Area";
                    break;
                case AreaType.DestroyArea:
                    areaName = "Destroy Area";
                    break;
                case AreaType.None:
                default:
                    areaName = "None";
                    break;
            }

            if (selection != null)
            {
                selection.SetColor(color);
            }
            // Zero sizes mean there is no box yet, so only the area name is shown; OnHover passes
            // zeros when no corner is set.
            if (x * y * z == 0)
            {
                ManagementObject.SetSelectionText(areaName);
            }
            else
            {
                ManagementObject.SetSelectionText(String.Format("{0}\n{1} x {2} x {3} ({4})\n{5}", areaName, x, y, z, x*y*z, text));
            }

            ManagementObject.ShowSelectionSize(true);
		}

		public static void OnHover(Vector3Int locationHit, Vector3Int locationBuild)
		{
            if (!selectionMinimum.IsValid)
            {
                SetSelection(Color.white, 0, 0, 0, String.Empty);
                return;
            }

			if(!(currentAreaType == AreaType.None) & selectionMinimum.IsValid)
			{
				if(!locationHit.IsValid)
				{
					ManagementObject.ShowSelectionSize(false);
					return;
				}

                selection.SetActive(true);

                CheckSelection();
   
                Bounds bounds = new Bounds();
                // The aimed block becomes the second corner on every hover, so the box follows the
                // cursor until it is confirmed.
                selectionMaximum = locationHit;
                bounds.SetMinMax(Vector3Int.Min(selectionMinimum, selectionMaximum).Vector, Vector3Int.Max(selectionMinimum, selectionMaximum).Vector);

                // Bounds between block coordinates measure differences, so one is added to count
                // blocks inclusively. Corners (0, 0, 0) and (2, 0, 4) give size (2, 0, 4) and a 3
                // x 1 x 5 box of 15 blocks.
                int x = UnityEngine.Mathf.RoundToInt(bounds.size.x);
                x = x + 1;

                int y = UnityEngine.Mathf.RoundToInt(bounds.size.y);
                y = y + 1;

                int z = UnityEngine.Mathf.RoundToInt(bounds.size.z);
                z = z + 1;

                // Colour and validity change only when SetBounds returns true; otherwise isValid
                // keeps its previous value.
                if (selection.SetBounds(bounds))
                {
                    isValid = false;
                    if (AreaTracker.Intersects(bounds))
                        SetSelection(Color.red, x, y, z, "Covers existing area");
                    else
                    {
                        SetSelection(Color.green, x, y, z, String.Empty);
                        isValid = true;
                    }
                }
			}
		}
			
		public static void OnRightClick(Vector3Int locationHit, Vector3Int locationBuild)
		{
			switch(currentAreaType)
			{
				default: // or AreaType.None
				{
					ManagementObject.ShowSelectionSize(false);
					ManagementObject.ActivatePopup("ToolConstruction");
					break;
				}
                case AreaType.BuildArea: // or Area Jobs
                    {
                        CheckSelection();
                        if (!selectionMinimum.IsValid)
                        {
                            // The first corner is taken only from a valid, non-zero position that
                            // is not already inside a tracked area.
                            if (locationHit.IsValid && locationHit != Vector3Int.zero && !AreaTracker.IsArea(locationHit))
                            {
                                selectionMinimum = locationHit;
                            }
                        } 
                        else if (isValid)
                        {
                            MakeArea(SelectionType.BuildArea);

                            ClearSelection();
                        }
                    }
                    break;
                case AreaType.DestroyArea:
                    {
                        CheckSelection();
                        if (!selectionMinimum.IsValid)
                        {
                            if (locationHit.IsValid && locationHit != Vector3Int.zero && !AreaTracker.IsArea(locationHit))
                            {
                                selectionMinimum = locationHit;
                            }
                        }
                        else if (isValid)
                        {
                            MakeArea(SelectionType.DestroyArea);

                            ClearSelection();
                        }
                    }
                    break;
			} 
		}

        /// <summary>
        /// Sends the confirmed box as ToolJobs sends a job area, and keeps it so that later
        /// selections see it.
        /// </summary>
        private static void MakeArea(SelectionType area)
        {
            Bounds bounds = new Bounds();
            bounds.SetMinMax(Vector3Int.Min(selectionMinimum, selectionMaximum).Vector, Vector3Int.Max(selectionMinimum, selectionMaximum).Vector);
            using (ByteBuilder bb = ByteBuilder.Get())
            {
                bb.Write((ushort)General.Networking.ServerMessageType.SelectionMade);
                bb.Write((ushort)area);
                // The box spans corner to corner without the inclusive extra block: corners (0, 0,
                // 0) and (2, 0, 4) send center (1, 0, 2) and size (2, 0, 4).
                bb.Write(bounds.center);
                bb.Write(bounds.size);
                ClientWrapper.Send(bb.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
            }
            // Recording the box locally lets AreaTracker.Intersects reject later boxes that
            // overlap it.
            AreaTracker.Add(currentAreaType, new Area(currentAreaType, bounds));
        }

        public static void SetAreaType(AreaType type)
        {
            currentAreaType = type;
        }

		private static AreaType currentAreaType = AreaType.None;
		
		private static Vector3Int selectionMinimum = Vector3Int.invalidPos;
		private static Vector3Int selectionMaximum = Vector3Int.invalidPos;
		private static double lastClear = 0;
	}
}
