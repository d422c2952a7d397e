/*
 * Loads the file at ImagePath into a new texture for the RawImage on each enable and destroys that
 * texture on disable, so repeated enables do not pile up textures.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RawImage))]
public class ImageLoader : MonoBehaviour
{
	private void OnEnable()
	{
		if (!string.IsNullOrEmpty(this.ImagePath))
		{
			Texture2D texture = new Texture2D(1, 1);
			// LoadImage resizes the 1×1 placeholder to the image's own size.
			texture.LoadImage(File.ReadAllBytes(this.ImagePath), true);
			base.GetComponent<RawImage>().texture = texture;
		}
	}

	private void OnDisable()
	{
		if (!string.IsNullOrEmpty(this.ImagePath))
		{
			UnityEngine.Object.Destroy(base.GetComponent<RawImage>().texture);
		}
	}

	[SerializeField]
	private string ImagePath;
}
