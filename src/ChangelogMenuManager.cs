/*
 * Shows one changelog text at a time, chosen by its position in the JSON index that is reread on
 * each enable. It starts at the last entry in the index. Stepping clamps to the index bounds, so
 * moves past either end do nothing.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Welremex;
using Welremex.JSON;

public class ChangelogMenuManager : MonoBehaviour {
	[SerializeField]
	private Text changelogText;

	int index = -1;
	JSONNode versionIndex;

	void OnEnable() {
		versionIndex = JSON.Deserialize("gamedata/changelogs/index.json");
		SetIndex(versionIndex.ChildCount - 1);
	}
	void OnDisable() {

	}

	void SetIndex(int i) {
		i = Mathf.Clamp(i, 0, versionIndex.ChildCount - 1);
		// Clamping can leave the index unchanged, for example IncreaseIndex at the last entry, and
		// then the file is not read again.
		if (i != index) {
			index = i;
			string indexName = versionIndex[i].GetAs<string>();
			string text = File.ReadAllText(string.Format("gamedata/changelogs/{0}.txt", indexName));
			changelogText.text = text;
		}
	}

	public void IncreaseIndex() {
		SetIndex(index + 1);
	}

	public void DecreaseIndex() {
		SetIndex(index - 1);
	}
}
