/*
 * Loading-screen UI. It shows an optional splash image read from disk and moves a progress slider
 * one step per finished task. Its manager calls Initialize, sets the maximum, calls AddProgress
 * after each task and calls Clear at the end.
 */
using System.IO;
using Welremex;
using UnityEngine;
using UnityEngine.UI;

namespace ColonySurvival.Client.Scenes.LoadingScreen
{
    public class InterfaceObject : MonoBehaviour
    {
        [SerializeField]
        RawImage BackgroundImage = null;
        [SerializeField]
        Slider ProgressSlider = null;

        Texture2D BackgroundTexture;
        int value;

        public void Initialize()
        {
            Log.Write("Loading loading background texture");
            string fileBackground = "gamedata/textures/splash.jpg";
            if (File.Exists(fileBackground))
            {
                // A 1x1 placeholder; LoadImage replaces its size and contents with the decoded
                // JPEG. If the file is missing, the image keeps its scene settings.
                BackgroundTexture = new Texture2D(1, 1, TextureFormat.RGB24, false, false);
                BackgroundTexture.LoadImage(File.ReadAllBytes(fileBackground));
                BackgroundTexture.name = fileBackground;
                BackgroundImage.texture = BackgroundTexture;
                BackgroundImage.color = Color.white;
            }
        }

        public void Clear()
        {
            Log.Write("Destroying loading screen");
            // The texture is created at runtime, so it is destroyed explicitly along with the
            // screen object.
            Destroy(BackgroundTexture);
            Destroy(gameObject);
        }

        public void SetMaximumProgress(int maximum)
        {
            ProgressSlider.maxValue = maximum;
        }

        public void AddProgress()
        {
            // Counts completed tasks; the slider shows this count against the maximum.
            value++;
            ProgressSlider.value = value;
        }
    }
}
