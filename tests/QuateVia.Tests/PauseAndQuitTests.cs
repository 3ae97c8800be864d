/*
 * Covers pausing and quitting through Game and the host. A pause sets the time scale to 0 and
 * freezes Time.time, a resume restores Game.TimeScale, and listeners hear each change with its
 * cause. A pause from the host is undone by the host's resume only when it was the cause. Quitting
 * runs the quit listeners, logs a listener's exception, clears the game instance and persistent
 * object, and later unpause calls no longer clear Paused.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace QuateVia.Tests
{
    public class PauseAndQuitTests : GameTest
    {
        [Fact]
        public void PauseStopsTimeAndResumeRestoresItForListeners()
        {
            Ekapeli game = StartGame();
            List<string> heard = new List<string>();
            game.PauseEvent += (paused, cause) => heard.Add(paused + " " + cause);

            Game.SetPaused(true, PauseCause.OTHER);
            Assert.True(Game.Paused);
            Assert.Equal(0f, Time.timeScale);
            float before = Time.time;
            Frames(10);
            Assert.Equal(before, Time.time);

            Game.SetPaused(false, PauseCause.OTHER);
            Assert.Equal(Game.TimeScale, Time.timeScale);
            Assert.Equal(new[] { "True OTHER", "False OTHER" }, heard);
        }

        [Fact]
        public void SystemResumeOnlyUndoesSystemPause()
        {
            Ekapeli game = StartGame();
            Host.Pause(true);
            Assert.True(Game.Paused);
            Assert.Equal(PauseCause.system, game.pauseCause);
            Host.Pause(false);
            Assert.False(Game.Paused);

            Game.SetPaused(true, PauseCause.OTHER);
            // The host pause arrives while the game is already paused for OTHER and keeps that
            // cause, so the host resume leaves the game paused.
            Host.Pause(true);
            Host.Pause(false);
            Assert.True(Game.Paused);
            Assert.Equal(PauseCause.OTHER, game.pauseCause);
        }

        [Fact]
        public void QuitRunsQuitEventLogsListenerExceptionAndIgnoresLaterPause()
        {
            Ekapeli game = StartGame();
            Assert.NotNull(Game.PersistentObject);
            int quits = 0;
            game.QuitEvent += () => { quits++; throw new InvalidOperationException("listener failed"); };

            Host.Quit();

            Assert.Equal(1, quits);
            Assert.True(Game.Exited);
            Assert.Contains("[Exception] InvalidOperationException: listener failed", log.ToString());
            Assert.Null(Game.PersistentObject);
            Assert.Null(Game.Instance);
            // After exit, unpausing has no effect.
            Game.SetPaused(false, PauseCause.OTHER);
            Assert.True(Game.Paused);
        }
    }
}
