/*
 * Displays one server row and supplies comparers for List.Sort, along with the colours for a
 * selected row. SetData parents the row under the list container, fills its three texts and wires
 * the click to the given callback. The comparers read those texts back, so sorting depends on them
 * keeping the formats written when the row was created.
 */
using System;
using Welremex;
using Scenes;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row in the server list; sorting compares the displayed texts, players and ping as numbers.
/// </summary>
public class ServerMenuItem : MonoBehaviour
{
    [SerializeField]
    private Text serverName;
    [SerializeField]
    private Text serverPlayers;
    [SerializeField]
    private Text serverPing;

    public void SetData(string name, string players, string ping, RectTransform transf, Action deleg)
    {
        gameObject.transform.SetParent(transf);
        serverName.text = name;
        serverPlayers.text = players;
        serverPing.text = ping;
        gameObject.GetComponent<Button>().onClick.AddListener(deleg.Invoke);
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Compares the player counts before the slash as numbers: "2/16" sorts before "10/16".
    /// </summary>
    public static int CompareByPlayersDescending(ServerMenuItem a, ServerMenuItem b)
    {
        // Only the part before '/' is compared, with a.CompareTo(b), so List.Sort puts the lower
        // count first. The texts are built from integer fields in ServerMenuJoinInternet.Update,
        // so they parse.
        return int.Parse(a.serverPlayers.text.Split('/')[0]).CompareTo(int.Parse(b.serverPlayers.text.Split('/')[0]));
    }

    public static int CompareByPlayersAscending(ServerMenuItem a, ServerMenuItem b)
    {
        // Negating the result reverses the other comparer's order; the name and ping pairs follow
        // the same pattern.
        return -ServerMenuItem.CompareByPlayersDescending(a, b);
    }

    public static int CompareByNameDescending(ServerMenuItem a, ServerMenuItem b)
    {
        return string.Compare(a.serverName.text, b.serverName.text);
    }

    public static int CompareByNameAscending(ServerMenuItem a, ServerMenuItem b)
    {
        return -ServerMenuItem.CompareByNameDescending(a, b);
    }

    public static int CompareByPingDescending(ServerMenuItem a, ServerMenuItem b)
    {
        // Ping text is a bare integer, so it parses whole, and the lower ping sorts first.
        return int.Parse(a.serverPing.text).CompareTo(int.Parse(b.serverPing.text));
    }

    public static int CompareByPingAscending(ServerMenuItem a, ServerMenuItem b)
    {
        return -ServerMenuItem.CompareByPingDescending(a, b);
    }

    public void SetIndex(int i)
    {
        transform.SetSiblingIndex(i);
    }

    public void OnSelect()
    {
        // Disabling the button keeps a selected row from being clicked again until OnDeselect
        // re-enables it.
        GetComponent<Button>().enabled = false;
        
        GetComponent<Image>().color = new Color(58f/255f,36f/255f,18f/255f);
        serverName.color = Color.white;
        serverPlayers.color = Color.white;
        serverPing.color = Color.white;
    }

    public void OnDeselect()
    {
        GetComponent<Button>().enabled = true;
        GetComponent<Image>().color = new Color(187f/255f,170f/255f,161f/255f);
        serverName.color = Color.black;
        serverPlayers.color = Color.black;
        serverPing.color = Color.black;
    }
}
