/*
 * One row of the saved-world list. SetData fills the name and date labels and attaches a click
 * listener that forwards the name and the row to the owner. The static comparers order rows by
 * their label text when used with List.Sort. OnSelect and OnDeselect change the colours and turn
 * the Button off or on.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class LoadingMenuItem : MonoBehaviour
{
    [SerializeField]
    private Text worldName;

    [SerializeField]
    private Text worldDate;

    public void SetData(string name, string date, RectTransform parent, Action<string, LoadingMenuItem> action)
    {
        gameObject.transform.SetParent(parent);
        worldName.text = name;
        worldDate.text = date;
        // The lambda captures the name given here, so later changes to the label do not change
        // what is reported.
        gameObject.GetComponent<Button>().onClick.AddListener(() => action(name, this));
        gameObject.SetActive(true);
    }

    public static int CompareByDateDescending(LoadingMenuItem a, LoadingMenuItem b)
    {
        // Dates are compared as text. This matches time order only because the owner formats them
        // as "yyyy-MM-dd - HH:mm".
        return string.Compare(a.worldDate.text, b.worldDate.text);
    }

    public static int CompareByDateAscending(LoadingMenuItem a, LoadingMenuItem b)
    {
        return -string.Compare(a.worldDate.text, b.worldDate.text);
    }

    public static int CompareByNameDescending(LoadingMenuItem a, LoadingMenuItem b)
    {
        return string.Compare(a.worldName.text, b.worldName.text);
    }

    public static int CompareByNameAscending(LoadingMenuItem a, LoadingMenuItem b)
    {
        return -string.Compare(a.worldName.text, b.worldName.text);
    }

    /// <summary>
    /// The sibling index under the container decides where the row appears in the layout.
    /// </summary>
    public void SetIndex(int i)
    {
        transform.SetSiblingIndex(i);
    }

    public void OnSelect()
    {
        // Disabling the Button stops further clicks on the selected row until OnDeselect turns it
        // back on.
        GetComponent<Button>().enabled = false;
        GetComponent<Image>().color = new Color(58f / 255f, 36f / 255f, 18f / 255f);
        worldName.color = Color.white;
        worldDate.color = Color.white;
    }

    public void OnDeselect()
    {
        GetComponent<Button>().enabled = true;
        GetComponent<Image>().color = new Color(187f / 255f, 170f / 255f, 161f / 255f);
        worldName.color = Color.black;
        worldDate.color = Color.black;
    }
}
