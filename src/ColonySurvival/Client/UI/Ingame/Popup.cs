/*
 * Base for in-game popups: by default it has no identifier, and opening or closing only toggles
 * the GameObject and reports success.
 */
using UnityEngine;

namespace ColonySurvival.Client.UI.Ingame
{
	public class Popup : MonoBehaviour
	{
		public Popup()
		{
			
		}

		public virtual string GetPopupIdentifier()
		{
			return null;
		}
		public virtual bool TrySetPopupState(bool state)
		{
			if(this.gameObject.activeSelf != state)
				this.gameObject.SetActive(state);
			return true;
		}

		public virtual bool IsActive
		{
			get
			{
				return this.gameObject.activeSelf;
			}
		}
	}
}
