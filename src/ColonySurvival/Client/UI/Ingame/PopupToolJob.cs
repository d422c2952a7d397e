/*
 * The same pattern for the job tool: the button index is cast straight to AreaType and passed to
 * ToolJobs before the popup closes.
 */
using ColonySurvival.Client.Scenes.Ingame.FirstPerson;
using Welremex.Tools;
using UnityEngine;

namespace ColonySurvival.Client.UI.Ingame
{
	public class PopupToolJob : Popup
	{
		public override string GetPopupIdentifier()
		{
			return "ToolJob";
		}

		[SerializeField]
		private void ClosePopup()
		{
			ManagementObject.ClosePopup();
		}

		public void SetAreaType(int index)
		{
			ToolJobs.SetAreaType((AreaType)index);
			this.ClosePopup();
		}
	}
}
