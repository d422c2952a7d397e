/*
 * Drives the singleplayer menu. Start resets the static WorldGenerationSettings to their defaults,
 * the UI setters write the player's choices into them, and MakeWorld starts a singleplayer
 * session. SetSubMenuIndex shows the new-world panel for 0, the load list for 1, and hides both
 * for any other value.
 */
using UnityEngine;
using Scenes.ConnectionScreen;

public class SingleplayerMenu : MonoBehaviour
{
    [SerializeField]
    private GameObject newWorldMenu;

    [SerializeField]
    private LoadingMenu loadWorldMenu;

    private void Start()
    {
        WorldGenerationSettings.InitialSettings = "normal";
        // A null name means no colony name has been entered yet. SetColonyName or
        // LoadingMenu.LoadWorld fills it in.
        WorldGenerationSettings.Name = null;
        WorldGenerationSettings.MonstersEnabled = true;
        WorldGenerationSettings.MonstersDoubled = false;
        WorldGenerationSettings.MonstersDayTime = false;
    }

    public void MakeWorld()
    {
        GameManager.StartNetworking(ConnectionType.Singleplayer, null);
    }

    public void SetSubMenuIndex(int index)
    {
        newWorldMenu.SetActive(index == 0);
        // LoadingMenu.SetActive rebuilds its list when shown and destroys its rows when hidden.
        loadWorldMenu.SetActive(index == 1);
    }

    public void SetColonyName(string name)
    {
        WorldGenerationSettings.Name = name;
    }
    public void SetZombiesEnabled(bool state)
    {
        WorldGenerationSettings.MonstersEnabled = state;
    }

    public void SetMonstersDoubled(bool state)
    {
        WorldGenerationSettings.MonstersDoubled = state;
    }

    public void SetMonstersDaytime(bool state)
    {
        WorldGenerationSettings.MonstersDayTime = state;
    }
}
