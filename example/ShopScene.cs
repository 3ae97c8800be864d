// The shop scene: the shop screen with its contents grid in a scroll view, the loading animation, the avatar, the
// card prefab and the scene's own shop, with their serialized fields, as the scene file would hold them.
using QuateVia;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace QuateViaHost
{
    public static class ShopScene
    {
        /// <summary>
        /// Builds objects in dependency order: the prefabs, store and grid exist before
        /// ShopContents is given them, and ShopContents and the store exist before ShopScreen and
        /// the back button's listener point at them.
        /// </summary>
        public static void Build()
        {
            new GameObject("EventSystem", typeof(EventSystem));
            // A 1280 by 720 root placed at half its size, 640 by 360; the other children are
            // placed relative to it.
            RectTransform canvas = Rect("Canvas", null, new Vector2(1280f, 720f), new Vector3(640f, 360f, 0f));

            GameObject prefabs = new GameObject("Prefabs");
            // Inactive, so the store and the card prefab beneath it stay inactive in the hierarchy
            // while other components reference them.
            prefabs.SetActive(false);
            ShopInventory store = Rect("GeneralStore", prefabs.transform, Vector2.zero, Vector3.zero).gameObject.AddComponent<ShopInventory>();
            store.categories = CardCategory.MAP | CardCategory.INVENTORY | CardCategory.WordCardOptions | CardCategory.WordCardOptionsIdealLearn;
            store.features = CardFeature.Colorable | CardFeature.AvatarColorUnlock | CardFeature.Consumable;

            RectTransform scrollView = Rect("ScrollView", canvas, new Vector2(1200f, 440f), new Vector3(0f, -60f, 0f));
            RectTransform viewport = Rect("Viewport", scrollView, new Vector2(1200f, 440f), Vector3.zero);
            RectTransform grid = Rect("Grid", viewport, new Vector2(1200f, 420f), Vector3.zero);
            GridLayoutGroup layout = grid.gameObject.AddComponent<GridLayoutGroup>();
            // Cells match the 150 by 200 card prefab; across the 1200-wide grid, 7 cells need 7 ×
            // 150 + 6 × 10 = 1110, while 8 would need 1270, so a row holds 7 cards with the
            // default zero padding.
            Host.Set(layout, "m_CellSize", new Vector2(150f, 200f));
            Host.Set(layout, "m_Spacing", new Vector2(10f, 20f));
            grid.gameObject.AddComponent<ContentSizeFitter>();
            // Inactive from the start and passed to ShopContents as nonVisibleCardsParent.
            GameObject hiddenCards = Rect("HiddenCards", scrollView, Vector2.zero, Vector3.zero).gameObject;
            hiddenCards.SetActive(false);
            GameObject loadingAnim = Rect("LoadingAnim", canvas, new Vector2(100f, 100f), Vector3.zero).gameObject;
            loadingAnim.SetActive(false);

            AvatarSyncWithScrollBar avatarSync = canvas.gameObject.AddComponent<AvatarSyncWithScrollBar>();
            // The avatar starts at x -560, which equals minX; the range -560 to 560 lies inside
            // the canvas half-width of 640.
            Host.Set(avatarSync, "avatar", Rect("Avatar", canvas, new Vector2(100f, 150f), new Vector3(-560f, 250f, 0f)));
            Host.Set(avatarSync, "content", grid);
            Host.Set(avatarSync, "minX", -560f);
            Host.Set(avatarSync, "maxX", 560f);

            ShopContents contents = grid.gameObject.AddComponent<ShopContents>();
            Host.Set(contents, "m_cardPrefab", CardPrefab(prefabs.transform));
            Host.Set(contents, "loadingAnim", loadingAnim);
            contents.avatarSync = avatarSync;
            contents.nonVisibleCardsParent = hiddenCards;

            ShopScreen screen = canvas.gameObject.AddComponent<ShopScreen>();
            Host.Set(screen, "contents", contents);
            Host.Set(screen, "defaultInventory", store);
            Button back = Rect("BackButton", canvas, new Vector2(160f, 40f), new Vector3(-540f, -320f, 0f)).gameObject.AddComponent<Button>();
            // The method is named by a string, so the compiler does not check that ShopScreen has
            // a Back method.
            Host.AddPersistentListener(back.onClick, screen, "Back");
        }

        /// <summary>
        /// A card with a button, a size fitter and a row of marks laid out by a grid (the marks hidden at first).
        /// </summary>
        private static ShopCard CardPrefab(Transform parent)
        {
            // The same 150 by 200 as the grid's cell size.
            RectTransform rect = Rect("ShopCard", parent, new Vector2(150f, 200f), Vector3.zero);
            rect.gameObject.AddComponent<ContentSizeFitter>();
            ShopCard card = rect.gameObject.AddComponent<ShopCard>();
            card.button = rect.gameObject.AddComponent<Button>();
            RectTransform marks = Rect("Marks", rect, new Vector2(150f, 40f), new Vector3(0f, -80f, 0f));
            GridLayoutGroup marksLayout = marks.gameObject.AddComponent<GridLayoutGroup>();
            Host.Set(marksLayout, "m_CellSize", new Vector2(30f, 20f));
            Host.Set(card, "layouts", new Behaviour[] { marksLayout });
            // Each name is used both for the object and for the ShopCard field that Host.Set
            // fills, so the two must stay spelled alike; the five 30-wide cells fill the 150-wide
            // row exactly.
            foreach (string mark in new[] { "tooExpensiveMark", "soldOutMark", "lockedMark", "newMark", "colorableMark" })
            {
                GameObject markObject = Rect(mark, marks, Vector2.zero, Vector3.zero).gameObject;
                markObject.SetActive(false);
                Host.Set(card, mark, markObject);
            }
            return card;
        }

        /// <summary>
        /// The parent is set with worldPositionStays false before the position, so localPosition is
        /// relative to that parent; a null parent leaves the object at the root.
        /// </summary>
        private static RectTransform Rect(string name, Transform parent, Vector2 size, Vector3 localPosition)
        {
            RectTransform rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            rect.SetParent(parent, false);
            rect.sizeDelta = size;
            rect.localPosition = localPosition;
            return rect;
        }
    }
}
