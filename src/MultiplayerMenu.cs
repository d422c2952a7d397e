/*
 * Switches the multiplayer panel between an online server browser (index 0), a LAN browser (1) and
 * a hosting panel (2), and any other index hides both. Hosting shows the online browser before it
 * starts the server.
 */
using Welremex;
using Scenes;
using UnityEngine;
using UnityEngine.UI;

public class MultiplayerMenu : MonoBehaviour
{
    [SerializeField]
    private GameObject hostObject;
    [SerializeField]
    private ServerMenuJoinInternet joinInternetScript;

    public void SetSubMenuIndex(int index)
    {
        if (index == 0)
        {
            joinInternetScript.SetActive(true);
            joinInternetScript.SetOnline(true);
            hostObject.SetActive(false);
        }
        else if(index == 1)
        {
            joinInternetScript.SetActive(true);
            joinInternetScript.SetOnline(false);
            hostObject.SetActive(false);
        }
        else
        {
            // Only index 2 shows the host panel; every other value here hides both panels.
            joinInternetScript.SetActive(false);
            hostObject.SetActive(index == 2);
        }
    }

    public void HostServer()
    {
        SetSubMenuIndex(0);
        GameManager.StartServer(string.Empty);
    }
}
