/*
 * Popup for a selected area whose position is kept in a static field that SetPosition fills before
 * the popup is used. Closing clears the area's highlight, and removing deletes the area; both then
 * reset the position and close through ManagementObject.
 */
using UnityEngine;

using ColonySurvival.Client.Scenes.Ingame.FirstPerson;

namespace ColonySurvival.Client.UI.Ingame
{
	public class PopupAreaSelection : Popup
	{
        static Welremex.Vector3Int location = Welremex.Vector3Int.invalidPos;

        public PopupAreaSelection()
        {

        }

		public static void SetPosition(Welremex.Vector3Int loc)
		{
			location = loc;
		}

		public override string GetPopupIdentifier()
		{
			return "AreaSelection";
		}

		[SerializeField]
		void ClosePopup()
		{
			// Remove highlight
			Welremex.AI.Areas.AreaTracker.ResetHighlightArea(location);
			location = Welremex.Vector3Int.invalidPos;
			
			// Close this popup
			ManagementObject.ClosePopup();
		}

		[SerializeField]
		void RemoveArea()
		{
			// Remove from server
            Welremex.AI.Areas.AreaTracker.RemoveArea(location);
            location = Welremex.Vector3Int.invalidPos;
			
			// Close popup
			ManagementObject.ClosePopup();
		}

		/// <summary>
		/// Disabling the popup by any route also clears the highlight.
		/// </summary>
		void OnDisable()
		{
			ClosePopup();
		}
	}
}
