using UnityEngine;

namespace QuateVia.treasure
{
    public static class TreasureCard
    {
    }
}

namespace QuateVia
{
    public class Card : MonoBehaviour
    {
    }

    public class CardsMap
    {
    }

    public class ShopButton : MonoBehaviour
    {
    }

    public static class ShopScreen
    {
    }
}
