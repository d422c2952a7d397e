/*
 * Fills the resolution dropdown with sizes the display can show and stores the chosen one in
 * SettingsVideo.ScreenResolution. On Start, RemakeList merges the engine's reported resolutions
 * with a fixed list and drops duplicates. It also drops sizes outside the range from 1024x720 up
 * to the display's own size, sorts the rest largest first and selects the current window size.
 * Update keeps the dropdown usable only in full screen. When full screen is switched on, it copies
 * the shown entry into the pending setting. Option index and list index agree because both come
 * from one list in one order.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Welremex.UI.SettingsMenu
{
    public class VideoResolution : MonoBehaviour
    {
        /// <summary>
        /// Extra candidate sizes merged with what Screen.resolutions reports. RemakeList filters
        /// out any larger than the display or smaller than 1024x720, so on a 1920x1080 display
        /// 2560x1440 is dropped and 1280x720 kept.
        /// </summary>
        private static readonly List<Vector2Int> additionalResolutions = new List<Vector2Int>()
        {
            new Vector2Int(10240, 4320),
            new Vector2Int(8192, 4608),
            new Vector2Int(8192, 8192),
            new Vector2Int(7680, 4800),
            new Vector2Int(7680, 4320),
            new Vector2Int(6400, 4800),
            new Vector2Int(6400, 4096),
            new Vector2Int(5120, 4096),
            new Vector2Int(5120, 3200),
            new Vector2Int(5120, 2880),
            new Vector2Int(5120, 2160),
            new Vector2Int(4500, 3200),
            new Vector2Int(4096, 3072),
            new Vector2Int(4096, 2304),
            new Vector2Int(3840, 2400),
            new Vector2Int(3840, 2160),
            new Vector2Int(3440, 1440),
            new Vector2Int(3200, 2400),
            new Vector2Int(3200, 2048),
            new Vector2Int(3200, 1800),
            new Vector2Int(2880, 1800),
            new Vector2Int(2880,  900),
            new Vector2Int(2800, 2100),
            new Vector2Int(2736, 1824),
            new Vector2Int(2732, 2048),
            new Vector2Int(2560, 2048),
            new Vector2Int(2560, 1920),
            new Vector2Int(2560, 1800),
            new Vector2Int(2560, 1700),
            new Vector2Int(2560, 1600),
            new Vector2Int(2560, 1440),
            new Vector2Int(2560, 1080),
            new Vector2Int(2538, 1080),
            new Vector2Int(2304, 1728),
            new Vector2Int(2304, 1440),
            new Vector2Int(2160, 1440),
            new Vector2Int(2048, 1536),
            new Vector2Int(2048, 1280),
            new Vector2Int(2048, 1152),
            new Vector2Int(1920, 1440),
            new Vector2Int(1920, 1400),
            new Vector2Int(1920, 1280),
            new Vector2Int(1920, 1200),
            new Vector2Int(1920, 1080),
            new Vector2Int(1856, 1392),
            new Vector2Int(1800, 1440),
            new Vector2Int(1792, 1344),
            new Vector2Int(1776, 1000),
            new Vector2Int(1768,  992),
            new Vector2Int(1680, 1050),
            new Vector2Int(1600, 1280),
            new Vector2Int(1600, 1200),
            new Vector2Int(1600, 1024),
            new Vector2Int(1600,  900),
            new Vector2Int(1600,  768),
            new Vector2Int(1440, 1080),
            new Vector2Int(1440, 1024),
            new Vector2Int(1440,  960),
            new Vector2Int(1440,  900),
            new Vector2Int(1400, 1050),
            new Vector2Int(1366,  768),
            new Vector2Int(1334,  750),
            new Vector2Int(1280, 1024),
            new Vector2Int(1280,  960),
            new Vector2Int(1280,  854),
            new Vector2Int(1280,  800),
            new Vector2Int(1280,  768),
            new Vector2Int(1280,  720),
            new Vector2Int(1152,  900),
            new Vector2Int(1152,  864),
            new Vector2Int(1152,  768),
            new Vector2Int(1152,  720),
            new Vector2Int(1024,  768),
        };

        /// <summary>
        /// Kept resolutions in dropdown order. SetIndex reads this list by option index, so it must
        /// be rebuilt whenever the options are.
        /// </summary>
        private readonly List<Vector2Int> supportedResolutions = new List<Vector2Int>();

        private void Start()
        {
            RemakeList();
        }

        /// <summary>
        /// Acts only when the full-screen state changes. Turning full screen on copies the shown
        /// entry into ScreenResolution, since windowed mode ignores that value at Apply; turning it
        /// off just locks the dropdown.
        /// </summary>
        private void Update()
        {
            if (GetComponent<Dropdown>().interactable != SettingsVideo.FullScreen)
            {
                if (SettingsVideo.FullScreen)
                {
                    SetIndex(GetComponent<Dropdown>().value);
                }

                GetComponent<Dropdown>().interactable = SettingsVideo.FullScreen;
            }
        }

        private void RemakeList()
        {
            supportedResolutions.Clear();

            int defaultIndex = -1;

            // A HashSet of width-height pairs removes duplicates, such as one size reported at
            // several refresh rates or also present in the fixed list.
            var resolutions = new HashSet<Vector2Int>(Screen.resolutions.Select(res => new Vector2Int(res.width, res.height)).Concat(additionalResolutions));
            // LINQ OrderByDescending is stable, so sorting by height and then by width orders by
            // width first and by height within equal widths: 1920x1200, 1920x1080, 1680x1050.
            List<Vector2Int> orderByResolutions = resolutions.ToList().OrderByDescending(res => res.y).OrderByDescending(res => res.x).ToList();

            for (var i = 0; i < orderByResolutions.Count; i++)
            {
                Vector2Int res = orderByResolutions[i];

                // Width must lie between 1024 and the display's width, and height between 720 and
                // its height; anything else gets no dropdown entry.
                if (res.x < 1024 || res.x > Display.main.systemWidth)
                {
                    continue;
                }

                if (res.y < 720 || res.y > Display.main.systemHeight)
                {
                    continue;
                }

                // Records the position the current window size is about to get, for the first
                // match only. If the size is filtered out or not listed, defaultIndex stays -1 and
                // is passed to the dropdown as is.
                if (res.x == Screen.width && res.y == Screen.height && defaultIndex == -1)
                {
                    defaultIndex = supportedResolutions.Count;
                }

                supportedResolutions.Add(res);
            }

            List<Dropdown.OptionData> options = new List<Dropdown.OptionData>(supportedResolutions.Count);
            for (int i = 0; i < supportedResolutions.Count; i++)
            {
                Vector2Int resolution = supportedResolutions[i];
                options.Add(new Dropdown.OptionData(string.Format("{0}x{1}", resolution.x, resolution.y)));
            }
            GetComponent<Dropdown>().options = options;
            GetComponent<Dropdown>().value = defaultIndex;
        }

        /// <summary>
        /// The index must be a valid position in supportedResolutions. It only changes the pending
        /// value, which takes effect at Apply when FullScreen is set.
        /// </summary>
        public void SetIndex(int newIndex)
        {
            SettingsVideo.ScreenResolution = supportedResolutions[newIndex];
        }
    }
}
