/*
 * Lists the saved worlds, one per subfolder of gamedata/savegames, as LoadingMenuItem rows that
 * the user can sort by name or by date, select, load or delete. SetActive(true) builds the rows
 * through ReloadList, and SetActive(false) destroys them and clears the sort and selection state.
 * A clicked row calls SetSelected, which stores the world name that LoadWorld and DeleteWorld act
 * on. nameSorting and dateSorting record the last sort: 0 means not sorted by that key. Each Sort
 * method flips its own field between 1 and 2 and resets the other field to 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Scenes.ConnectionScreen;
using UnityEngine;
using UnityEngine.UI;

public class LoadingMenu : MonoBehaviour
{
    [SerializeField]
    private LoadingMenuItem ItemPrototype;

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
    private Image DateSortIndicator;

    private List<LoadingMenuItem> items = new List<LoadingMenuItem>(10);

    private string currentSelectedWorld;
    private LoadingMenuItem currentSelectedItem;

    public void SetActive(bool state)
    {
        // Returning when the state is unchanged keeps an open list and its selection from being
        // rebuilt.
        if (gameObject.activeSelf == state)
        {
            return;
        }
        if (state)
        {
            ReloadList();
        }
        else
        {
            // Resetting both fields makes the next opening fall back to the default date sort.
            dateSorting = 0;
            nameSorting = 0;
            for (int i = 0; i < items.Count; i++)
            {
                Destroy(items[i].gameObject);
            }
            items.Clear();
            currentSelectedItem = null;
            currentSelectedWorld = null;
        }
        gameObject.SetActive(state);
    }

    private void ReloadList()
    {
        for (int i = 0; i < items.Count; i++)
        {
            Destroy(items[i].gameObject);
        }
        items.Clear();

        string[] worldFolders = Directory.GetDirectories("gamedata/savegames/", "*", SearchOption.TopDirectoryOnly);
        for (int i = 0; i < worldFolders.Length; i++)
        {
            // This format puts the larger units first with fixed widths, so comparing the strings
            // as text also orders them by time. The date comparers in LoadingMenuItem depend on
            // that.
            string writeTime = File.GetLastWriteTime(worldFolders[i] + "/settings.json").ToString("yyyy-MM-dd - HH:mm");
            string worldName = Path.GetFileName(worldFolders[i]);

            LoadingMenuItem newItem = Instantiate(ItemPrototype);
            // SetSelected is passed as the click callback, so each row reports its own name and
            // itself back to this menu.
            newItem.SetData(worldName, writeTime, ItemContainer, SetSelected);
            items.Add(newItem);
        }

        //sort data
        if (nameSorting != 0)
        {
            //reset direction, toggle sorting
            nameSorting = nameSorting == 1 ? 2 : 1;
            // The sort methods flip direction on each call, so the field is flipped here first to
            // keep the current direction. Example: nameSorting 2 becomes 1, SortAlphabet sees 1,
            // uses CompareByNameDescending again and sets 2.
            SortAlphabet();
        }
        else if (dateSorting != 0)
        {
            //reset direction, toggle sorting
            dateSorting = dateSorting == 1 ? 2 : 1;
            // Same round trip for dates. dateSorting 1 becomes 2, SortDate takes its else branch,
            // uses CompareByDateAscending again and stores 1.
            SortDate();
        }
        else
        {
            //no sorting chosen yet, sort by date.
            SortDate();
        }
    }

    /// <summary>
    /// The new row is highlighted before the old one is cleared. OnSelect disables the Button, so a
    /// row that is already selected cannot fire this callback again.
    /// </summary>
    private void SetSelected(string worldName, LoadingMenuItem item)
    {
        item.OnSelect();
        if (currentSelectedItem != null)
            currentSelectedItem.OnDeselect();
        currentSelectedItem = item;
        currentSelectedWorld = worldName;
    }

    private int nameSorting = 0;
    public void SortAlphabet()
    {
        // Both "none" (0) and 1 lead to the comparer that orders by plain string.Compare, which
        // puts "A" before "B". A second click then reverses the order.
        if (nameSorting == 0 || nameSorting == 1)
        {
            items.Sort(LoadingMenuItem.CompareByNameDescending);
            NameSortIndicator.sprite = DescendingSprite;
            nameSorting = 2;
        }
        else
        {
            items.Sort(LoadingMenuItem.CompareByNameAscending);
            NameSortIndicator.sprite = AscendingSprite;
            nameSorting = 1;
        }
        dateSorting = 0;
        DateSortIndicator.sprite = TransparentSprite;
        // List.Sort only reorders the list. Setting sibling indexes reorders the rows on screen.
        for (int i = 0; i < items.Count; i++)
        {
            items[i].SetIndex(i);
        }
    }
    private int dateSorting = 0;
    public void SortDate()
    {
        if (dateSorting == 1)
        {
            items.Sort(LoadingMenuItem.CompareByDateDescending);
            DateSortIndicator.sprite = DescendingSprite;
            dateSorting = 2;
        }
        else
        {
            // The default date sort negates string.Compare, so the latest timestamp comes first.
            items.Sort(LoadingMenuItem.CompareByDateAscending);
            DateSortIndicator.sprite = AscendingSprite;
            dateSorting = 1;
        }
        NameSortIndicator.sprite = TransparentSprite;
        nameSorting = 0;
        for (int i = 0; i < items.Count; i++)
        {
            items[i].SetIndex(i);
        }
    }

    public void LoadWorld()
    {
        // WorldGenerationSettings.Name must be set before StartNetworking so the singleplayer
        // session opens this world.
        if (currentSelectedWorld != null)
        {
            WorldGenerationSettings.Name = currentSelectedWorld;
            GameManager.StartNetworking(ConnectionType.Singleplayer, null);
        }
    }

    public void DeleteWorld()
    {
        // An empty name would make the path the savegames folder itself, and the recursive delete
        // would remove every world.
        if (currentSelectedWorld != null && currentSelectedWorld != string.Empty)
        {
            Directory.Delete("gamedata/savegames/" + currentSelectedWorld, true);
            // The selected row is destroyed by ReloadList, so the references are cleared first.
            currentSelectedItem = null;
            currentSelectedWorld = null;
            ReloadList();
        }
    }
}
