/*
 * Runs the in-game HUD as a small state machine that moves between first-person play and popup
 * mode, reachable through the static Instance set in Awake. Awake collects the child popups into a
 * dictionary keyed by name. Opening a popup first tries to close all the others through
 * TryDeactivateAll. TryClosePopups then restores the inventory bar, the crosshair and the cursor
 * lock, but a popup that refuses to close blocks the return to first person. Update separately
 * shows a destruction progress slider while a hit is underway.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace ColonySurvival.Client.UI.Ingame {
	public class InGameMenu : MonoBehaviour {
		private static InGameMenu _instance;
		public static InGameMenu Instance => _instance;

		[SerializeField]
		private GameObject crosshair;
		[SerializeField]
		private GameObject devMenu;
		[SerializeField]
		private SelectionSizeOverlay sizeOverlay;
		[SerializeField]
		private InventoryBarDescription inventoryBarDescription;
		[SerializeField]
		private ChatBox chatBox;
		[SerializeField]
		private Slider destructionProgress;

		private readonly Dictionary<string, Popup> Popups = new Dictionary<string, Popup>();

		/// <summary>
		/// IsMenu is true in both the Inactive and Popup states.
		/// </summary>
		private State state = State.FirstPerson;
		public bool IsMenu => state != State.FirstPerson;

		[SerializeField]
		private void Awake() {
			_instance = this;
			// Passing true includes inactive children, so hidden popups are registered too. A
			// duplicate identifier makes Dictionary.Add throw.
			Popup[] popups = GetComponentsInChildren<Popup>(true);
			for (int i = 0; i < popups.Length; i++) {
				RegisterPopup(popups[i].GetPopupIdentifier(), popups[i]);
			}
			GetComponentInChildren<InventoryHover>(true).RegisterInstance();
		}

		void Start() {
			Welremex.UI.SettingsMenu.SettingsVideo.Reload();
			Welremex.UI.SettingsMenu.SettingsVideo.Apply();
			// Without the marker file the quick start popup opens. Otherwise popups are closed
			// while InputProcessor.CurrentEventIsF1 is held true, and only for the duration of
			// that call.
			if (!File.Exists("gamedata/savegames/donotshowquickstart")) {
				ActivatePopup("QuickStart");
			}
			else {
				InputProcessor.CurrentEventIsF1 = true;
				TryClosePopups(); // Make sure that everything plays nice;
				InputProcessor.CurrentEventIsF1 = false;
			}
		}


		void Update() {
			float progress = ToolActionManager.Implementations.OnHit.DestructionProgress;
			if (progress > 0) {
				destructionProgress.value = progress;
			}
			// Changes active state only when needed, and hides the slider whenever progress is
			// zero or below.
			if (destructionProgress.gameObject.activeSelf != progress > 0) {
				destructionProgress.gameObject.SetActive(progress > 0);
			}
		}

		/// <summary>
		/// Stops at the first popup that refuses to close. Popups closed before it stay closed,
		/// while the chat box and state are left unchanged, and the method returns false.
		/// </summary>
		private bool TryDeactivateAll() {
			sizeOverlay.SetActive(false);
			crosshair.SetActive(false);
			foreach (KeyValuePair<string, Popup> popup in Popups) {
				if (!popup.Value.TrySetPopupState(false)) {
					Welremex.Log.Write("Tried to close popup {0} but was refused.", popup.Value.GetPopupIdentifier());
					return false;
				}
			}
			chatBox.TrySetPopupState(false);
			state = State.Inactive;
			return true;
		}

		public bool IsActivePopup(string name) {
			// Throws KeyNotFoundException for a name that was never registered.
			return Popups[name].IsActive;
		}

		public void RegisterPopup(string name, Popup popup) {
			Popups.Add(name, popup);
		}
		
		public void ActivatePopup(string popupName) {
			// The result is ignored, so a popup that refused to close stays open beside the
			// requested one.
			TryDeactivateAll();
			Popups[popupName].TrySetPopupState(true);
			state = State.Popup;
			GameManager.SetCursorLock(false);
		}

		public void ActivatePopup(string popupNameA, string popupNameB) {
			TryDeactivateAll();
			Popups[popupNameA].TrySetPopupState(true);
			Popups[popupNameB].TrySetPopupState(true);
			GameManager.SetCursorLock(false);
			state = State.Popup;
		}

		public bool TryClosePopups() {
			if (TryDeactivateAll()) {
				// "InventoryBar" must be registered, because TryDeactivateAll has just closed it
				// and it is reopened here.
				Popups["InventoryBar"].TrySetPopupState(true);
				crosshair.SetActive(true);
				GameManager.SetCursorLock(true);
				state = State.FirstPerson;
				return true;
			}
			return false;
		}

		public void ToggleDevMenu() {
			devMenu.SetActive(!devMenu.activeSelf);
		}

		public void ToggleInventory() {
			// From first person, this opens the inventory together with its bar. In popup mode it
			// closes popups only when the inventory is the open one, so other popups ignore the
			// toggle.
			if (state == State.FirstPerson) {
				ActivatePopup("Inventory", "InventoryBar");
			}
			else if (Popups["Inventory"].IsActive) {
				TryClosePopups();
			}
		}

		public void SetInventoryBarDescription(string text) {
			inventoryBarDescription.SetText(text);
		}

		public void ShowSelectionSize(bool state) {
			sizeOverlay.SetActive(state);
		}

		public void SetSelectionText(string text) {
			sizeOverlay.SetText(text);
		}

		/// <summary>
		/// Returns true when Escape is consumed. A chat box that closed recently swallows it, and
		/// in popup mode it is consumed even if a popup refuses to close.
		/// </summary>
		public bool OnEscape() {
			if (chatBox.ClosedRecently) {
				return true;
			}
			if (state == State.Popup) {
				TryClosePopups();
				return true;
			}
			return false;
		}

		private enum State {
			Invalid,
			Inactive,
			FirstPerson,
			Popup
		}
	}
}
