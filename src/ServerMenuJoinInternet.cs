/*
 * Runs a Steam server query, internet or LAN, and turns each response into a clickable row.
 * StartRefresh clears the list and hands the shared response queue to SteamManager. Update drains
 * that queue every frame and clones the row prototype for each server. Clicking a row records its
 * server for JoinServer, and the three sort methods reorder both the items list and the rows'
 * sibling order. Enabling the object starts a query and disabling it stops one.
 */
using System;
using System.Collections.Generic;
using Welremex;
using Welremex.Collections.Threadsafe;
using Welremex.UI.Localization;
using Scenes;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;

public class ServerMenuJoinInternet : MonoBehaviour
{
    [SerializeField]
    private ServerMenuItem ItemPrototype;
    [SerializeField]
    private RectTransform ItemContainer;
    [SerializeField]
    private Sprite DescendingSprite;
    [SerializeField]
    private Sprite AscendingSprite;
    [SerializeField]
    private Sprite TransparentSprite;
    [SerializeField]
    private Image NameSortIndicator;
    [SerializeField]
    private Image PlayerSortIndicator;
    [SerializeField]
    private Image PingSortIndicator;
    [SerializeField]
    private LocalizedText Header;
    [SerializeField]
    private GameObject RefreshingObj;

    private gameserveritem_t currentSelectedServer;
    private bool currentSelectedServerIsValid;
    private bool isOnline = true;
    private List<ServerMenuItem> items = new List<ServerMenuItem>(10);
    private ServerMenuItem currentSelectedItem;
    /// <summary>
    /// Filled through the SteamManager browser calls and emptied by Update and StartRefresh.
    /// </summary>
    private ThreadedQueue<gameserveritem_t> serverResponses = new ThreadedQueue<gameserveritem_t>(16);

    /// <summary>
    /// Sort state per column: 0 means it is not the current sort, 2 means the last sort used the
    /// Descending comparer, and 1 means it used the Ascending one.
    /// </summary>
    private int playerSorting;
    private int nameSorting;
    private int pingSorting;

    void Update()
    {
        while(serverResponses != null && serverResponses.Count > 0)
        {
            gameserveritem_t server = serverResponses.Dequeue();

            ServerMenuItem item = Instantiate(ItemPrototype);
            // server and item are declared inside the loop, so each row's click closure selects
            // its own server rather than the last one dequeued.
            item.SetData(server.GetServerName(), string.Format("{0}/{1}", server.m_nPlayers, server.m_nMaxPlayers), server.m_nPing.ToString(), ItemContainer, ()=>{ SetSelected(server, item);});

            items.Add(item);
        }
    }

    void OnEnable()
    {
        StartRefresh();
    }

    void OnDisable()
    {
        StopRefresh();
    }

    public void SetOnline(bool state)
    {
        if(state)
        {
            Header.SetPhrase("multiplayermenu.joininternet");
        }
        else
        {
            Header.SetPhrase("multiplayermenu.joinserverlan");
        }
        // Stopping before isOnline changes ends the query of the old mode; StartRefresh then
        // queries the new one.
        StopRefresh();
        isOnline = state;
        StartRefresh();
    }

    void ResetList()
    {
        nameSorting = 0;
        playerSorting = 0;
        pingSorting = 0;

        while(items.Count > 0)
        {
            Destroy(items[items.Count-1].gameObject);
            items.RemoveAt(items.Count-1);
        }
        // Clearing the selection makes JoinServer do nothing until a new row is clicked.
        currentSelectedItem = null;
        currentSelectedServer = null;
        currentSelectedServerIsValid = false;
    }

    public void SetActive(bool state)
    {
        if(gameObject.activeSelf == state)
            return;

        if(state)
        {
            // The refresh starts before activation; OnEnable then starts another, which stops this
            // one first.
            StartRefresh();
        }
        gameObject.SetActive(state);
    }

    public void StartRefresh()
    {
        StopRefresh();
        ResetList();
        // Emptying the queue after stopping drops responses still pending from the previous query,
        // so Update adds none of them to the new list.
        serverResponses.Clear();
        if (isOnline)
        {
            SteamManager.StartServerBrowserInternet(serverResponses, OnRefreshComplete);
            Welremex.Log.Write("Started quering internet");
        }
        else
        {
            SteamManager.StartServerBrowserLAN(serverResponses, OnRefreshComplete);
            Welremex.Log.Write("Started quering LAN");
        }
        RefreshingObj.SetActive(true);
    }

    public void StopRefresh()
    {
        RefreshingObj.SetActive(false);
        SteamManager.StopServerRequest();
    }

    void OnRefreshComplete()
    {
        // Only the indicator is hidden; rows still queued keep appearing as Update drains them.
        RefreshingObj.SetActive(false);
    }

    void SetSelected(gameserveritem_t server, ServerMenuItem item)
    {
        item.OnSelect();
        
        if(currentSelectedItem != null)
        {
            currentSelectedItem.OnDeselect();
        }
        currentSelectedItem = item;
        Log.Write("Selected "+server.GetServerName());
        currentSelectedServer = server;
        currentSelectedServerIsValid = true;
    }

    [SerializeField]
    public void ConnectLocalServer()
    {
        GameManager.StartNetworking(Scenes.ConnectionScreen.ConnectionType.LocalHost, null);
    }

    public void JoinServer()
    {
        // If no row has been clicked since the last reset, this does nothing.
        if(currentSelectedServerIsValid)
        {
            GameManager.StartNetworking(Scenes.ConnectionScreen.ConnectionType.Steam, currentSelectedServer);
        }
    }

    public void SortAlphabet()
    {
        // The first click, or a click after the Ascending order, uses the Descending comparer.
        // State goes from 0 to 2, then from 2 to 1, then from 1 back to 2.
        if(nameSorting == 0 || nameSorting == 1)
        {
            items.Sort(ServerMenuItem.CompareByNameDescending);   
            NameSortIndicator.sprite = DescendingSprite;
            nameSorting = 2;
        }
        else
        {
            items.Sort(ServerMenuItem.CompareByNameAscending);
            NameSortIndicator.sprite = AscendingSprite;
            nameSorting = 1;
        }
        // The other columns return to state 0 with blank indicators, so their next click starts
        // again with the Descending comparer.
        playerSorting = 0;
        pingSorting = 0;

        PlayerSortIndicator.sprite = TransparentSprite;
        PingSortIndicator.sprite = TransparentSprite;

        // Sorting the list alone does not move the UI. Setting each row's sibling index to its
        // list position makes the layout show the new order.
        for(int i = 0; i < items.Count; i++)
        {
            items[i].SetIndex(i);
        }
    }

    public void SortPlayer()
    {
        if(playerSorting == 0 || playerSorting == 1)
        {
            items.Sort(ServerMenuItem.CompareByPlayersDescending);   
            PlayerSortIndicator.sprite = DescendingSprite;
            playerSorting = 2;
        }
        else
        {
            items.Sort(ServerMenuItem.CompareByPlayersAscending);
            PlayerSortIndicator.sprite = AscendingSprite;
            playerSorting = 1;
        }
        NameSortIndicator.sprite = TransparentSprite;
        PingSortIndicator.sprite = TransparentSprite;

        nameSorting = 0;
        pingSorting = 0;
        for(int i = 0; i < items.Count; i++)
        {
            items[i].SetIndex(i);
        }
    }

    public void SortPing()
    {
        if(pingSorting == 0 || pingSorting == 1)
        {
            items.Sort(ServerMenuItem.CompareByPingDescending);   
            PingSortIndicator.sprite = DescendingSprite;
            pingSorting = 2;
        }
        else
        {
            items.Sort(ServerMenuItem.CompareByPingAscending);
            PingSortIndicator.sprite = AscendingSprite;
            pingSorting = 1;
        }

        NameSortIndicator.sprite = TransparentSprite;
        PlayerSortIndicator.sprite = TransparentSprite;

        nameSorting = 0;
        playerSorting = 0;

        // Same state cycle and sibling reordering as SortAlphabet, applied with the ping
        // comparers.
        for(int i = 0; i < items.Count; i++)
        {
            items[i].SetIndex(i);
        }
    }
}
