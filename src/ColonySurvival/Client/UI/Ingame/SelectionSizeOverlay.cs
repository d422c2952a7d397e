/*
 * A label for the selection size that writes to the UI Text only when the new string differs from
 * the last one set, so repeated calls with the same text do no UI work.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace ColonySurvival.Client.UI.Ingame
{
	public class SelectionSizeOverlay : MonoBehaviour
	{
		public void SetText(string text)
		{
			if (!string.Equals(text, this.lastText))
			{
				this.lastText = text;
				this.textField.text = text;
			}
		}

		public void SetActive(bool state)
		{
			base.gameObject.SetActive(state);
		}

		[SerializeField]
		private Text textField;

		private string lastText = string.Empty;
	}
}
