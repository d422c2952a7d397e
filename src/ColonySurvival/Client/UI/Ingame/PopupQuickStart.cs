/*
 * A paged quick-start help popup used both in first-person play and outside it; outside play,
 * mainMenuItems are shown. Index 3 is treated as the final page by the button logic and by
 * lastPage. The "do not show" choice is kept as the presence of an empty marker file under
 * gamedata/savegames.
 */
using System.Collections.Generic;
using System.IO;
using ColonySurvival.Client.Scenes;
using ColonySurvival.Client.Scenes.Ingame.FirstPerson;
using Welremex.UI.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace ColonySurvival.Client.UI.Ingame
{
	public class PopupQuickStart : Popup
	{
		private void OnEnable()
		{
			this.UpdateToggleables();
			if (this.IsInGame)
			{
				// The first Toggle found, inactive ones included, is set from whether the marker
				// file exists.
				this.GetComponentInChildren<Toggle>(true).isOn = File.Exists("gamedata/savegames/donotshowquickstart");
			}
			this.SetIndex(0);
		}

		private void OnDisable()
		{
			// Reopening always starts on the first page.
			this.index = 0;
			if (this.IsInGame)
			{
				ManagementObject.ClosePopup();
			}
		}

		public override string GetPopupIdentifier()
		{
			return "QuickStart";
		}

		public override bool TrySetPopupState(bool state)
		{
			if (base.gameObject.activeSelf != state)
			{
				// Hiding is refused unless the current input event is F1; showing is always
				// allowed.
				if (!state && !InputProcessor.CurrentEventIsF1)
				{
					return false;
				}
				base.gameObject.SetActive(state);
			}
			return true;
		}

		private bool IsInGame
		{
			get
			{
				return SceneManagerWrapper.GetStateGeneral() == SceneManagerWrapper.SceneStateGeneral.Ingame && SceneManagerWrapper.GetStateFirstPerson() == SceneStateIngame.FirstPerson;
			}
		}

		public void Previous()
		{
			if (this.index > 0)
			{
				this.SetIndex(this.index - 1);
			}
		}

		public void Next()
		{
			this.SetIndex(this.index + 1);
		}

		public void ShowManual()
		{
			UnityEngine.Application.OpenURL("file://" + Path.GetFullPath(Locale.GetLocaleFolder("manual.pdf", null)));
			SteamManager.StatsManager.SetStat("ManualOpened", 1);
		}

		public void DoNotShow(bool val)
		{
			if (val)
			{
				File.WriteAllText("gamedata/savegames/donotshowquickstart", string.Empty);
				SteamManager.StatsManager.SetStat("DisabledHelp", 1);
				return;
			}
			File.Delete("gamedata/savegames/donotshowquickstart");
		}

		private void SetIndex(int index)
		{
			this.index = index;
			this.UpdateToggleables();
			// Only the page at index is shown; an index past the end of the list hides them all.
			for (int i = 0; i < this.pages.Count; i++)
			{
				this.pages[i].SetActive(index == i);
			}
		}

		private void UpdateToggleables()
		{
			if (this.IsInGame)
			{
				this.lastPage.SetActive(this.index == 3);
			}
			if (this.mainMenuItems != null)
			{
				this.mainMenuItems.SetActive(!this.IsInGame);
			}
			this.previousButton.SetActive(this.index > 0);
			this.nextButton.SetActive(this.index < 3);
		}

		private int index;

		[SerializeField]
		private GameObject lastPage;

		[SerializeField]
		private GameObject previousButton;

		[SerializeField]
		private GameObject nextButton;

		[SerializeField]
		private GameObject mainMenuItems;

		[SerializeField]
		private List<GameObject> pages;
	}
}
