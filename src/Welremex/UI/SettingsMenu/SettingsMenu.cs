using UnityEngine;
using UnityEngine.UI;

namespace Welremex.UI.SettingsMenu
{
    public class SettingsMenu : MonoBehaviour
    {
        [SerializeField]
        SettingsVideo videoMenu;
        [SerializeField]
        SettingsAudio audioMenu;
        [SerializeField]
        SettingsGameplay gameplayMenu;
        [SerializeField]
        SettingsLanguage languageMenu;

        /// <summary>
        /// Exactly one page is active; any other index hides all four. The gameplay page goes
        /// first: hiding it saves the key bindings, which the other pages' Reload reads back.
        /// </summary>
        public void SetSubMenuIndex(int index)
        {
            gameplayMenu.SetActive(index == 2);
            videoMenu.SetActive(index == 0);
            audioMenu.SetActive(index == 1);
            languageMenu.SetActive(index == 3);
        }
    }
}
