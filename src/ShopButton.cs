using UnityEngine;

/// <summary>
/// A shop to choose on the map: the inventory the shop screen shows.
/// </summary>
public class ShopButton : MonoBehaviour
{
    /// <summary>
    /// Only holds the reference; this class has no behaviour of its own.
    /// </summary>
    public ShopInventory shopInventoryPrefab;
}
