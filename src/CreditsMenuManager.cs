/*
 * Loads the localized credits image into a texture when enabled and destroys the texture when
 * disabled.
 */
using UnityEngine;
using Welremex.UI.Localization;
using System.IO;
using UnityEngine.UI;

public class CreditsMenuManager : MonoBehaviour {
	[SerializeField]
	private RawImage image;

	Texture2D texture;

	void OnEnable() {
		// Unity reports a destroyed texture as null, so after OnDisable the next enable loads the
		// image again.
		if (texture == null) {
			texture = new Texture2D(1, 1);
			texture.LoadImage(File.ReadAllBytes(Locale.GetLocaleFolder("credits.png", null)), true);
			image.texture = texture;
		}
	}

	void OnDisable() {
		Destroy(texture);
	}
}
