// The host's scenes: the objects each scene holds, with their serialized fields, as the scene files would.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace QuateViaHost
{
    /// <summary>
    /// Holds the scene registration and the builder of the player selection scene, which makes all
    /// of its objects in code.
    /// </summary>
    public static class Scenes
    {
        public const int TerrainLayer = 8;
        public const int GuiLayer = 9;

        /// <summary>
        /// Names the layers and gives TouchReader its execution order before any scene is
        /// registered; each RegisterScene call passes the builder method itself, so nothing is
        /// built here.
        /// </summary>
        public static void Register()
        {
            Host.SetLayerName(TerrainLayer, "Terrain");
            Host.SetLayerName(GuiLayer, "GUI");
            Host.SetExecutionOrder(typeof(TouchReader), -100);
            Host.RegisterScene("PlayerSelection", BuildPlayerSelection);
            LevelScenes.Register();
            Host.RegisterScene("Shop", ShopScene.Build);
            MenuScenes.Register();
            MapScenes.Register();
            AdventureMapScene.Register();
        }

        /// <summary>
        /// A camera looking at two player stones (the nearer one partly in front of the other), a 2D name sign,
        /// and a UI button with a click event.
        /// </summary>
        private static void BuildPlayerSelection()
        {
            // The camera sits at z = -10 with the default rotation, so it looks along +z toward
            // both stones: the Stone at z 0 is 10 away, the Pebble at z -2 only 8.
            GameObject cameraObject = new GameObject("Main Camera", typeof(Camera));
            cameraObject.tag = "MainCamera";
            cameraObject.transform.position = new Vector3(0f, 0f, -10f);

            Stone("Stone", new Vector3(0f, 0f, 0f), 2f);
            // The Pebble's unit box spans x 0 to 1 and the Stone's 2-wide box spans x -1 to 1, so
            // the nearer Pebble covers part of the Stone.
            Stone("Pebble", new Vector3(0.5f, 0f, -2f), 1f);

            GameObject sign = new GameObject("Sign", typeof(BoxCollider2D), typeof(EventDispatcher));
            sign.transform.position = new Vector3(-4f, 2f, 0f);
            sign.GetComponent<BoxCollider2D>().size = new Vector2(2f, 1f);

            new GameObject("EventSystem", typeof(EventSystem));
            GameObject canvas = new GameObject("Canvas", typeof(RectTransform));
            canvas.layer = GuiLayer;
            GameObject button = new GameObject("PlayButton", typeof(RectTransform), typeof(PointerClickEvent));
            button.layer = GuiLayer;
            button.transform.SetParent(canvas.transform, false);
            RectTransform rect = (RectTransform)button.transform;
            rect.sizeDelta = new Vector2(160f, 40f);
            rect.position = new Vector3(1100f, 60f, 0f);
        }

        /// <summary>
        /// The box collider is a unit cube scaled by size, so size 2 gives a 2 by 2 by 2 box.
        /// </summary>
        private static void Stone(string name, Vector3 position, float size)
        {
            GameObject stone = new GameObject(name, typeof(BoxCollider), typeof(EventDispatcher));
            stone.transform.position = position;
            stone.transform.localScale = Vector3.one * size;
            stone.GetComponent<EventDispatcher>().draggingEnabled = true;
        }
    }
}
