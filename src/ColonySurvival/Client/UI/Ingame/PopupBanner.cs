/*
 * Banner popup whose buttons close it, ask the server for a new colonist, or ask the server to
 * reset the colony.
 */
using UnityEngine;

using ColonySurvival.Client.Scenes.Ingame.FirstPerson;

namespace ColonySurvival.Client.UI.Ingame
{
	public class PopupBanner : Popup
	{
		public PopupBanner()
		{

		}

		public override string GetPopupIdentifier()
		{
			return "Banner";
		}

		public void ClosePopup()
		{
			// Close this popup
			ManagementObject.ClosePopup();
		}

		/// <summary>
		/// Only the message type is written, with no payload, and the message is sent reliably with
		/// buffering.
		/// </summary>
		public void RecruitColonist()
		{
			// Sent to server
			using(Welremex.ByteBuilder write = Welremex.ByteBuilder.Get())
			{
				write.Write((ushort)General.Networking.ServerMessageType.AddLaborer);
				ClientWrapper.Send(write.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
			}
		}

        public void ResetColony()
        {
            // Sent to server
            using (Welremex.ByteBuilder write = Welremex.ByteBuilder.Get())
            {
                write.Write((ushort)General.Networking.ServerMessageType.ResetColony);
                ClientWrapper.Send(write.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
            }
        }
	}
}
