/*
 * A death popup that can be shown but not hidden through TrySetPopupState, which returns false for
 * a hide request. Only DoRespawn closes it, after sending the server a reset message for the
 * player.
 */
using ColonySurvival.Client.Scenes.Ingame.FirstPerson;
using Welremex;
using UnityEngine;

namespace ColonySurvival.Client.UI.Ingame
{
	public class PopupDeath : Popup
	{
		public override string GetPopupIdentifier()
		{
			return "Death";
		}

		public override bool TrySetPopupState(bool state)
		{
			if (state == base.gameObject.activeSelf)
			{
				return true;
			}
			if (state)
			{
				base.gameObject.SetActive(true);
				return true;
			}
			return false;
		}

		public void DoRespawn()
		{
			using (ByteBuilder byteBuilder = ByteBuilder.Get())
			{
				byteBuilder.Write((ushort)General.Networking.ServerMessageType.OnPlayerDeathReset);
				ClientWrapper.Send(byteBuilder.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
			}
			// Hiding first means any later TrySetPopupState(false) sees no change and returns
			// true.
			base.gameObject.SetActive(false);
			ManagementObject.ClosePopup();
		}
	}
}
