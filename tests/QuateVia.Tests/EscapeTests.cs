/*
 * Checks GInput's escape handlers: a host Escape press calls them from newest to oldest and stops
 * at the first one that returns true. SendEscapeHandlerToTop moves a registered handler to the
 * front and logs a warning for one that is not registered.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace QuateVia.Tests
{
    public class EscapeTests : GameTest
    {
        /// <summary>
        /// Presses Escape and runs Frames, then releases it and runs Frames again, so each call
        /// gives one press and leaves the key up for the next.
        /// </summary>
        private static void PressEscape()
        {
            Host.Key(KeyCode.Escape, true);
            Frames();
            Host.Key(KeyCode.Escape, false);
            Frames();
        }

        [Fact]
        public void NewestHandlerThatReturnsTrueConsumesEscape()
        {
            StartGame();
            List<string> calls = new List<string>();
            EscapeHandler menu = () => { calls.Add("menu"); return true; };
            EscapeHandler dialog = () => { calls.Add("dialog"); return false; };
            GInput.OnEscapePressedEvent += menu;
            GInput.OnEscapePressedEvent += dialog;

            PressEscape();
            Assert.Equal(new[] { "dialog", "menu" }, calls);

            calls.Clear();
            GInput.SendEscapeHandlerToTop(menu);
            PressEscape();
            Assert.Equal(new[] { "menu" }, calls);

            calls.Clear();
            GInput.OnEscapePressedEvent -= menu;
            GInput.SendEscapeHandlerToTop(menu);
            Assert.Contains("[Warning] Cannot send escape handler", log.ToString());
            PressEscape();
            Assert.Equal(new[] { "dialog" }, calls);
            Assert.False(GInput.UpdateEscapeHandlers());
        }
    }
}
