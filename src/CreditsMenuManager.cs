using UnityEngine;
using Welremex.UI.Localization;
using System.IO;
using UnityEngine.UI;

public class CreditsMenuManager : MonoBehaviour {
	[SerializeField]
	private RawImage image;

	Texture2D text;

	void OnEnable() {
		// The texture is loaded only when missing; Destroy in OnDisable makes the next enable
		// reload it.
		if (text == null) {
			text = new Texture2D(1, 1);
			// The size passed here is a placeholder; LoadImage resizes the texture to the image,
			// and true marks it no longer readable.
			text.LoadImage(File.ReadAllBytes(Locale.GetLocaleFolder("credits.png", null)), true);
			image.texture = text;
		}
	}

	void OnDisable() {
		Destroy(text);
	}
}
