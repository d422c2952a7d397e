/*
 * Draws a scrolling bar chart into a raw RGB24 texture shown by the RawImage. Each AddValue call
 * writes one column at a wrapping x position and paints the following column grey as a cursor.
 * Update rebuilds the texture when the rect size changes, then uploads the byte buffer if anything
 * was written. Until the first resize, sizeX is 0 and values are dropped.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RawImage))]
public class Graph : MonoBehaviour {
    int sizeX;
    int sizeY;

    bool changed = true;
    int xIndex;
    RectTransform rectTransform;
    byte[] usedPixels;
    Texture2D usedTexture;

    public void AddValue(double percent) {
        if (this.sizeX == 0) {
            return;
        }
        if (percent >= 1) {
            percent = 1;
        }
        // The column index wraps around the width. With a width of 100, index 99 moves to 0 and
        // the cursor column becomes 1.
        this.xIndex = (this.xIndex + 1) % this.sizeX;
        int xIndexAfter = (this.xIndex + 1) % this.sizeX;
        // Values above 1 are clamped to 1, and a negative value gives no dark rows. For example,
        // with a height of 60, 0.25 paints rows 0 to 14 black and rows 15 to 59 white.
        int yIndex = (int)(percent * this.sizeY);
        for (int a = 0; a < yIndex; a++) {
            this.SetPixel(this.xIndex, a, 0, 0, 0);
            this.SetPixel(xIndexAfter, a, 127, 127, 127);
        }
        for (int a = yIndex; a < this.sizeY; a++) {
            this.SetPixel(this.xIndex, a, 255, 255, 255);
            this.SetPixel(xIndexAfter, a, 127, 127, 127);
        }
    }

    public void Start() {
        this.rectTransform = this.transform as RectTransform;
    }

    void Resize() {
        // A resize replaces the texture with a new one, so the plotted history is lost.
        this.sizeX = Mathf.FloorToInt(this.rectTransform.rect.width);
        this.sizeY = Mathf.FloorToInt(this.rectTransform.rect.height);
        if (this.usedTexture != null) {
            Destroy(this.usedTexture);
        }
        this.usedTexture = new Texture2D(this.sizeX, this.sizeY, TextureFormat.RGB24, false, linear: false);
        this.usedTexture.name = "Graph texture";
        this.usedTexture.filterMode = FilterMode.Point;
        // SetPixel writes into this array. The texture only sees those writes when Update calls
        // LoadRawTextureData.
        this.usedPixels = this.usedTexture.GetRawTextureData();
        this.GetComponent<RawImage>().texture = this.usedTexture;
    }

    public void Update() {
        if (this.sizeX != Mathf.FloorToInt(this.rectTransform.rect.width) || this.sizeY != Mathf.FloorToInt(this.rectTransform.rect.height)) {
            this.Resize();
        }
        // Until the first Resize there is no texture to load into.
        if (this.changed && this.usedTexture != null) {
            this.usedTexture.LoadRawTextureData(this.usedPixels);
            this.usedTexture.Apply(false, false);
            changed = false;
        }
    }

    void SetPixel(int x, int y, byte r, byte g, byte b) {

        // Each pixel takes 3 bytes, and each row is sizeX pixels long. For example, with a width
        // of 100, pixel (2,1) starts at 3 × (100 + 2) = 306.
        int index = 3 * (y * sizeX + x);
        this.usedPixels[index++] = r;
        this.usedPixels[index++] = g;
        this.usedPixels[index] = b;
        changed = true;
    }
}
