// What the player would see of the game's state that the game does not log itself: the cursor, the pause,
// and the pointer events that reach the scene's objects.
using System;
using System.Collections.Generic;
using QuateVia;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace QuateViaHost
{
    /// <summary>
    /// Keeps what it last printed between Report calls, so each call prints only changes and each
    /// object is hooked once.
    /// </summary>
    public class Watcher
    {
        private readonly HashSet<Object> watched = new HashSet<Object>();
        private readonly Dictionary<Button, bool> buttons = new Dictionary<Button, bool>();
        private string cursor;
        private bool paused;

        /// <summary>
        /// The first call always prints the cursor, since cursor starts null; a pause is printed
        /// only once Game.Paused differs from the last seen value, which starts false.
        /// </summary>
        public void Report()
        {
            foreach (EventDispatcher dispatcher in Object.FindObjectsOfType<EventDispatcher>()) Watch(dispatcher);
            foreach (PointerClickEvent clickEvent in Object.FindObjectsOfType<PointerClickEvent>()) Watch(clickEvent);
            foreach (Button button in Object.FindObjectsOfType<Button>()) Watch(button);

            // A null texture prints as none.
            string now = Cursor.texture == null ? "none" : Cursor.texture.name;
            if (now != cursor) Console.WriteLine("host: cursor " + now);
            cursor = now;

            if (Game.Paused != paused) Console.WriteLine("host: " + (Game.Paused ? "paused" : "running") + ", time scale " + Time.timeScale);
            paused = Game.Paused;
            AdventureMapScene.Report();
        }

        /// <summary>
        /// Tells when a shown button turns on or off (and when one is first seen off).
        /// </summary>
        private void Watch(Button button)
        {
            bool was;
            bool known = buttons.TryGetValue(button, out was);
            // Skips inactive buttons; an unseen button is recorded only when it is off. A new
            // interactable button prints nothing and stays unknown; if it later turns off it
            // prints off, and after that turning on prints on.
            if (!button.isActiveAndEnabled || (known ? was == button.interactable : button.interactable)) return;
            buttons[button] = button.interactable;
            Say(button, button.interactable ? "on" : "off");
        }

        private void Watch(EventDispatcher d)
        {
            // Add returns false for an object already hooked, so handlers are never subscribed
            // twice.
            if (!watched.Add(d)) return;
            d.MouseDown += e => Say(d, "down");
            d.MouseUp += e => Say(d, "up");
            d.MouseClicked += e => Say(d, "clicked");
            d.MouseEnter += e => Say(d, "enter");
            d.MouseExit += e => Say(d, "exit");
            d.DragStarted += e => Say(d, "drag started at " + e.dragStartPosition);
            d.DragMoved += e => Say(d, "dragged to " + e.position);
            d.DragEnded += e => Say(d, "drag ended at " + e.position);
        }

        private void Watch(PointerClickEvent clickEvent)
        {
            if (!watched.Add(clickEvent)) return;
            clickEvent.onPointerClick.AddListener(count => Say(clickEvent, "clicked, click count " + count));
        }

        private static void Say(Component source, string what)
        {
            Console.WriteLine("host: " + source.name + " " + what);
        }
    }
}
