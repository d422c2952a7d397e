/*
 * Shows the translation of KeyPhrase in its Text component with the Norse or the regular font from
 * Locale. It applies the translation again on SetPhrase and whenever the saved LocaleVersion
 * changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Welremex.UI.Localization
{
	[RequireComponent(typeof(Text))]
	public class LocalizedText : MonoBehaviour
	{
		public void SetPhrase(string phrase)
		{
			this.KeyPhrase = phrase;
			this.UpdateTranslation();
		}

		private void Update()
		{
			if (this.appliedLocaleVersion != SavedVariables.Get.LocaleVersion)
			{
				this.appliedLocaleVersion = SavedVariables.Get.LocaleVersion;
				this.UpdateTranslation();
			}
		}

		private void UpdateTranslation()
		{
			// An empty key leaves the current text and font untouched.
			if (string.IsNullOrEmpty(this.KeyPhrase))
			{
				return;
			}
			Font usableFont;
			string text;
			Locale.GetTranslation(this.KeyPhrase, this.UseNorse, out usableFont, out text);
			// The Norse font is kept only if every character is at most U+00FF. A single higher
			// character, such as any Cyrillic letter, makes it fetch the text again with the
			// regular font.
			if (this.UseNorse)
			{
				for (int i = 0; i < text.Length; i++)
				{
					if (text[i] > 'ÿ')
					{
						Locale.GetTranslation(this.KeyPhrase, false, out usableFont, out text);
						break;
					}
				}
			}
			Text component = base.GetComponent<Text>();
			component.font = usableFont;
			component.text = text;
		}

		[SerializeField]
		private string KeyPhrase;

		[SerializeField]
		private bool UseNorse;

		private int appliedLocaleVersion = -1;
	}
}
