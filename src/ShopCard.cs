/*
 * Holds one shop entry: the card it shows, its price and its flags, each flag mirrored by a mark
 * object. Setting a flag stores it and shows or hides its mark, and RemoveUnusedChildren later
 * prunes hidden marks from the hierarchy while keeping the card and the too-expensive and sold-out
 * marks.
 */
using QuateVia;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A card for sale: the card object, its price, and the marks for too expensive, sold out, locked, new and colorable.
/// </summary>
public class ShopCard : MonoBehaviour
{
    public Button button;
    public bool visibleNow;

    [SerializeField] private GameObject tooExpensiveMark;
    [SerializeField] private GameObject soldOutMark;
    [SerializeField] private GameObject lockedMark;
    [SerializeField] private GameObject newMark;
    [SerializeField] private GameObject colorableMark;
    [SerializeField] private Behaviour[] layouts;

    private Card card;
    private bool tooExpensive, soldOut, locked, isNewItem, colorable;

    public Card Card
    {
        get { return card; }
        set
        {
            card = value;
            // Parented without keeping its world position, so it keeps its local placement
            // relative to the entry; a null card is only cleared.
            if (card != null)
                card.transform.SetParent(transform, false);
        }
    }

    public int Price { get; set; }

    public bool TooExpensive
    {
        get { return tooExpensive; }
        set { tooExpensive = Show(tooExpensiveMark, value); }
    }

    public bool SoldOut
    {
        get { return soldOut; }
        set { soldOut = Show(soldOutMark, value); }
    }

    public bool Locked
    {
        get { return locked; }
        set { locked = Show(lockedMark, value); }
    }

    public bool IsNewItem
    {
        get { return isNewItem; }
        set { isNewItem = Show(newMark, value); }
    }

    public bool Colorable
    {
        get { return colorable; }
        set { colorable = Show(colorableMark, value); }
    }

    private static bool Show(GameObject mark, bool value)
    {
        // A missing or already destroyed mark is skipped, but the flag value is still returned and
        // stored.
        if (mark != null)
            mark.SetActive(value);
        return value;
    }

    /// <summary>
    /// Destroys the hidden marks below the parent that cannot show any more (all but too expensive and sold out).
    /// </summary>
    public void RemoveUnusedChildren(Transform parent)
    {
        // Runs from the last child back; the card's subtree is never touched, hidden children
        // other than the two kept marks are destroyed, and every other child is searched in turn.
        for (int i = parent.childCount - 1; i >= 0; i--)
        {
            GameObject child = parent.GetChild(i).gameObject;
            if (card != null && child == card.gameObject)
                continue;
            if (!child.activeSelf && child != tooExpensiveMark && child != soldOutMark)
                Destroy(child);
            else
                RemoveUnusedChildren(child.transform);
        }
    }

    public void SetContentSizeFitterEnabled(bool value)
    {
        GetComponent<ContentSizeFitter>().enabled = value;
    }

    public void SetLayoutsEnabled(bool value)
    {
        // Toggles every behaviour listed in layouts.
        foreach (Behaviour layout in layouts)
            layout.enabled = value;
    }
}
