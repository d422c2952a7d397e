/*
 * Rebuilds the Dropdown's options from the translated Options keys whenever the saved
 * LocaleVersion differs from the version last applied. appliedLocaleVersion starts at -1, so the
 * first Update applies the translations.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Welremex.UI.Localization
{
	[RequireComponent(typeof(Dropdown))]
	public class LocalizedDropdown : MonoBehaviour
	{
		private void Update()
		{
			if (this.appliedLocaleVersion != SavedVariables.Get.LocaleVersion)
			{
				this.appliedLocaleVersion = SavedVariables.Get.LocaleVersion;
				List<Dropdown.OptionData> translatedOptions = new List<Dropdown.OptionData>(this.Options.Count);
				for (int i = 0; i < this.Options.Count; i++)
				{
					translatedOptions.Add(new Dropdown.OptionData(Locale.GetTranslation(this.Options[i])));
				}
				// The whole option list is replaced, in the same order as Options.
				base.GetComponent<Dropdown>().options = translatedOptions;
			}
		}

		[SerializeField]
		private List<string> Options;

		private int appliedLocaleVersion = -1;
	}
}
