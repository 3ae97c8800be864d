/*
 * Drives the game host's mouse with Host.MouseMove and Host.MouseButton, steps frames, and checks
 * which EventDispatcher events reach named scene objects and which cursor texture is shown. Listen
 * subscribes to all eight dispatcher events of one object and appends "name event" strings to the
 * shared events list, so each test can assert the exact order in which events arrive. MouseAt
 * takes a world point and projects it through Camera.main, so positions are given in world space.
 * Both MouseAt and Press advance frames, so each input is processed before the next step.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace QuateVia.Tests
{
    public class PointerTests : GameTest
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test starts with an empty
        /// list.
        /// </summary>
        private readonly List<string> events = new List<string>();

        /// <summary>
        /// Unity's GameObject.Find skips inactive objects, so the object must exist and be active
        /// when this runs; tests that create objects step a frame first.
        /// </summary>
        private void Listen(string name)
        {
            EventDispatcher d = GameObject.Find(name).GetComponent<EventDispatcher>();
            d.MouseDown += e => events.Add(name + " down");
            d.MouseUp += e => events.Add(name + " up");
            d.MouseClicked += e => events.Add(name + " clicked");
            d.MouseEnter += e => events.Add(name + " enter");
            d.MouseExit += e => events.Add(name + " exit");
            d.DragStarted += e => events.Add(name + " drag started");
            d.DragMoved += e => events.Add(name + " drag moved");
            d.DragEnded += e => events.Add(name + " drag ended");
        }

        private static void MouseAt(Vector3 world)
        {
            // Only x and y of the projected point are used; the depth component is dropped.
            Vector3 screen = Camera.main.WorldToScreenPoint(world);
            Host.MouseMove(screen.x, screen.y);
            Frames();
        }

        private static void Press(bool down)
        {
            Host.MouseButton(0, down);
            Frames();
        }

        [Fact]
        public void PointerReachesForemostObjectAsEnterDownUpClickAndExit()
        {
            StartGame();
            Listen("Stone");
            Listen("Pebble");

            // The cursor is placed on Pebble, the foremost object; Stone is also listened to, but
            // the expected list holds no Stone entries.
            MouseAt(GameObject.Find("Pebble").transform.position);
            // Cursor textures follow the press: "lit" while hovering, "click" on the frame of the
            // press, "click_lit" one frame later, and plain "cursor_hand" after leaving.
            Assert.Equal("cursor_hand_lit", Cursor.texture.name);
            Press(true);
            Assert.Equal("cursor_hand_click", Cursor.texture.name);
            Frames();
            Assert.Equal("cursor_hand_click_lit", Cursor.texture.name);
            Press(false);
            // Screen point (5, 5) is away from both objects, so this move produces the exits.
            Host.MouseMove(5f, 5f);
            Frames();

            // Enter and exit each appear twice, and clicked comes after up, in this exact order.
            Assert.Equal(new[] { "Pebble enter", "Pebble enter", "Pebble down", "Pebble up", "Pebble clicked", "Pebble exit", "Pebble exit" }, events);
            Assert.Equal("cursor_hand", Cursor.texture.name);
        }

        [Fact]
        public void DragPastThresholdStartsMovesAndEndsWithoutClick()
        {
            StartGame();
            Listen("Stone");
            // A world point on Stone; z = -1 is the position that gets projected to the screen.
            Vector3 start = new Vector3(-0.5f, 0.5f, -1f);
            MouseAt(start);
            Press(true);
            // A 0.01-unit move stays under the drag threshold, so no drag may start yet.
            MouseAt(start + new Vector3(0.01f, 0f, 0f));
            Assert.DoesNotContain("Stone drag started", events);

            // The next two moves cross the threshold: the first starts the drag and the second
            // moves it, giving one "drag moved".
            MouseAt(start + new Vector3(-0.2f, 0f, 0f));
            MouseAt(start + new Vector3(-0.4f, 0f, 0f));
            Press(false);

            // Once a drag has started, releasing gives no "clicked", and "drag ended" comes after
            // both up and exit.
            Assert.Equal(new[] { "Stone enter", "Stone enter", "Stone down", "Stone drag started", "Stone drag moved", "Stone up", "Stone exit", "Stone drag ended" }, events);
        }

        [Fact]
        public void TwoDimensionalColliderIsHitOnItsPlane()
        {
            StartGame();
            Listen("Sign");
            // The offset (0.9, 0.4) lies inside Sign's 2D collider and (1.2, 0) lies outside it,
            // which yields exactly one enter and one exit.
            MouseAt(GameObject.Find("Sign").transform.position + new Vector3(0.9f, 0.4f, 0f));
            MouseAt(GameObject.Find("Sign").transform.position + new Vector3(1.2f, 0f, 0f));

            Assert.Equal(new[] { "Sign enter", "Sign exit" }, events);
        }

        [Fact]
        public void ObjectOutsideCameraCullingMaskGetsNoEvents()
        {
            StartGame();
            GameObject.Find("Pebble").SetActive(false);
            GameObject.Find("Stone").SetActive(false);
            // Every layer except 3 stays visible, so Hidden on layer 3 sits under the cursor at
            // the origin but is not visible to the camera.
            Camera.main.cullingMask = ~(1 << 3);
            // Pebble and Stone are deactivated above so that no other object can take the hit.
            GameObject hidden = new GameObject("Hidden", typeof(BoxCollider), typeof(EventDispatcher));
            hidden.layer = 3;
            Frames();
            Listen("Hidden");

            MouseAt(Vector3.zero);
            Press(true);
            Press(false);

            // Neither hover nor press reaches an object that the camera's culling mask excludes.
            Assert.Empty(events);
        }

        [Fact]
        public void CameraWithHigherDepthShowsTheForemostObject()
        {
            StartGame();
            GameObject.Find("Stone").SetActive(false);
            Camera main = Camera.main;
            // The overlay camera shares the main camera's position and has depth 1, above the main
            // camera. It sees only layer 3, and the main camera sees every layer except 3.
            GameObject overlay = new GameObject("Overlay Camera", typeof(Camera));
            overlay.transform.position = main.transform.position;
            overlay.GetComponent<Camera>().depth = 1f;
            overlay.GetComponent<Camera>().cullingMask = 1 << 3;
            main.cullingMask = ~(1 << 3);
            GameObject far = new GameObject("Far", typeof(BoxCollider), typeof(EventDispatcher));
            far.layer = 3;
            // Far sits at z = 5 and is scaled by 4, so it lies behind Pebble and covers the cursor
            // ray.
            far.transform.position = new Vector3(0.5f, 0f, 5f);
            far.transform.localScale = Vector3.one * 4f;
            Frames();
            Listen("Pebble");
            Listen("Far");

            MouseAt(GameObject.Find("Pebble").transform.position);

            // Only Far's enter is expected: the hit from the higher-depth camera wins over the
            // nearer Pebble seen by the main camera.
            Assert.Equal(new[] { "Far enter" }, events);
        }

        [Fact]
        public void PausedGameIsNotRaycastThroughTheGuiCamera()
        {
            StartGame();
            GameObject.Find("Stone").SetActive(false);
            // The setup matches the overlay test above, except that it uses the GUI layer and
            // places the menu at z = -4, in front of Pebble.
            Camera.main.cullingMask = ~(1 << QuateViaHost.Scenes.GuiLayer);
            Camera gui = new GameObject("GUI Camera", typeof(Camera)).GetComponent<Camera>();
            gui.transform.position = Camera.main.transform.position;
            gui.depth = 1f;
            gui.cullingMask = 1 << QuateViaHost.Scenes.GuiLayer;
            GameObject menu = new GameObject("PauseMenu", typeof(BoxCollider), typeof(EventDispatcher));
            menu.layer = QuateViaHost.Scenes.GuiLayer;
            menu.transform.position = new Vector3(0.5f, 0f, -4f);
            Frames();
            Listen("Pebble");
            Listen("PauseMenu");

            // Once the game is paused, Pebble still gets its enter and the GUI-layer menu does
            // not, so the GUI camera is not raycast while paused.
            Game.SetPaused(true, PauseCause.OTHER);
            MouseAt(GameObject.Find("Pebble").transform.position);

            Assert.Contains("Pebble enter", events);
            Assert.DoesNotContain("PauseMenu enter", events);
        }

        [Fact]
        public void DisabledInputIsSilent()
        {
            StartGame();
            Listen("Pebble");
            // Either switch on its own silences all pointer events; the second phase re-enables
            // this flag and turns off the touch handler's flag instead.
            GInput.inputEnabled = false;
            MouseAt(GameObject.Find("Pebble").transform.position);
            Press(true);
            Press(false);
            Assert.Empty(events);

            GInput.inputEnabled = true;
            TouchHandler.Instance.enableInputs = false;
            MouseAt(GameObject.Find("Pebble").transform.position);
            Press(true);
            Press(false);
            Assert.Empty(events);
            // With touch inputs disabled, no cursor texture is set either.
            Assert.Null(Cursor.texture);
        }

        [Fact]
        public void UguiClickReachesPointerClickEventWithClickCountAndHidesWorld()
        {
            StartGame();
            Listen("Stone");
            List<int> counts = new List<int>();
            GameObject button = GameObject.Find("PlayButton");
            button.GetComponent<PointerClickEvent>().onPointerClick.AddListener(counts.Add);
            // The button is moved to the screen point of the world origin, so the cursor is over
            // both the uGUI button and the world; the events list stays empty.
            button.transform.position = Camera.main.WorldToScreenPoint(Vector3.zero);

            Host.MouseMove(button.transform.position.x, button.transform.position.y);
            Frames();
            Press(true);
            Press(false);
            Press(true);
            Press(false);
            // Waiting 30 frames resets the click count, so the third click reports 1 again after
            // the 1 and 2 of the double click.
            Frames(30);
            Press(true);
            Press(false);

            Assert.Equal(new[] { 1, 2, 1 }, counts);
            Assert.Empty(events);
        }
    }
}
