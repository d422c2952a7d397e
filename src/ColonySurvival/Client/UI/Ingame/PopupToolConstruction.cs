/*
 * A popup whose buttons pass an index that is cast straight to AreaType for the construction tool
 * and then close it, so the indices must follow the enum's order.
 */
using ColonySurvival.Client.Scenes.Ingame.FirstPerson;
using Welremex.Tools;

namespace ColonySurvival.Client.UI.Ingame
{
	public class PopupToolConstruction : Popup
	{
		public override string GetPopupIdentifier()
		{
			return "ToolConstruction";
		}

		public void ClosePopup()
		{
			ManagementObject.ClosePopup();
		}

		public void SetAreaType(int index)
		{
			ToolConstruction.SetAreaType((AreaType)index);
			this.ClosePopup();
		}
	}
}
