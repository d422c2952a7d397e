/*
 * Popup that confirms removal of the banner at Banner.Location. DoRemove destroys the banner on
 * the client and invalidates the stored location, and both buttons end by closing the popup.
 */
using UnityEngine;

using ColonySurvival.Client.Scenes.Ingame.FirstPerson;

namespace ColonySurvival.Client.UI.Ingame
{
	public class PopupBannerRemoval : Popup
	{
		public PopupBannerRemoval()
		{

		}

		public override string GetPopupIdentifier()
		{
			return "BannerRemoval";
		}
		
		[SerializeField]
		void ClosePopup()
		{
			// Close this popup
			ManagementObject.ClosePopup();
		}

		[SerializeField]
		void DoRemove()
		{
			// Check for existence
			if(Banner.Location != Welremex.Vector3Int.invalidPos)
			{
                ushort type;
                // If no block is loaded at the location, Banner.Location is kept and only a log
                // line is written.
                if(Data.World.TryGetTypeAt(Banner.Location, out type))
                {
                    // Remove from client
                    ItemTypesClient.OnDestroy(Banner.Location, type);

                    // Reset
                    Banner.Location = Welremex.Vector3Int.invalidPos;
                }
                else
                    Welremex.Log.Write("Removing banner that isn't loaded @ {0}", Banner.Location);
			}
			
			// Close this popup
			ManagementObject.ClosePopup();
		}
	}
}
