/*
 * Switches the info screen among the main buttons (-1), quick start (0), credits (1) and changelog
 * (2), and SetIndex activates at most one of them.
 */
using UnityEngine;

public class InfoMenuManager : MonoBehaviour {
	[SerializeField]
	private GameObject MainButtons;
	[SerializeField]
	private GameObject QuickStartMenu;
	[SerializeField]
	private GameObject CreditsMenu;
	[SerializeField]
	private GameObject ChangelogMenu;

	/// <summary>
	/// Set before this screen starts to open a sub-menu directly. It is reset after use so it
	/// applies once.
	/// </summary>
	public static int QueuedOpen = -1;

	void Start() {
		SetIndex(QueuedOpen);
		QueuedOpen = -1;
	}

	void Update() {
		// If a sub-menu deactivates itself and leaves nothing shown, this falls back to the main
		// buttons on the next frame.
		if (!MainButtons.activeSelf && !QuickStartMenu.activeSelf && !CreditsMenu.activeSelf && !ChangelogMenu.activeSelf) {
			SetIndex(-1);
		}
	}

	public void SetIndex(int i) {
		MainButtons.SetActive(i == -1);
		QuickStartMenu.SetActive(i == 0);
		CreditsMenu.SetActive(i == 1);
		ChangelogMenu.SetActive(i == 2);
	}

	/// <summary>
	/// Escape inside a sub-menu returns to the main buttons and is consumed. At the main buttons,
	/// or with no manager present, it is passed on.
	/// </summary>
	public static bool TryConsumeEscape() {
		InfoMenuManager imm = FindObjectOfType<InfoMenuManager>();
		if (imm == null) {
			return false;
		}
		if (imm.MainButtons.activeSelf) {
			return false;
		}
		else if(imm.QuickStartMenu.activeSelf || imm.CreditsMenu.activeSelf || imm.ChangelogMenu.activeSelf) {
			imm.SetIndex(-1);
			return true;
		}
		return false;
	}
}
