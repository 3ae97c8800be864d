/*
 * Checks that registered log callbacks receive each Unity log message with its type until they are
 * unregistered. It also checks that the game's error log keeps errors, exceptions and ErrorLog
 * info lines, but not plain logs or warnings, and returns only the newest entries when given a
 * count.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace QuateVia.Tests
{
    public class LogTests : GameTest
    {
        [Fact]
        public void LoggedMessagesReachCallbacksAndErrorsAreKeptByTheGame()
        {
            Ekapeli game = StartGame();
            List<string> received = new List<string>();
            Application.LogCallback callback = (condition, stackTrace, type) => received.Add(type + " " + condition);
            LogCallbackHandler.RegisterLogCallback(callback);

            Debug.Log("plain line");
            Debug.LogWarning("warned");
            Debug.LogError("first error");
            ErrorLog.LogInfo("opening map");
            Debug.LogException(new System.InvalidOperationException("broken"));
            // Unregistering a registered callback returns true, and the error logged after that
            // never reaches the list.
            Assert.True(LogCallbackHandler.UnregisterLogCallback(callback));
            Debug.LogError("after unregister");

            // Exceptions arrive as the exception type name, a colon and the message.
            Assert.Equal(new[] { "Log plain line", "Warning warned", "Error first error", "Exception InvalidOperationException: broken" }, received);

            // Asking for 10 entries returns all of them: the error is present, but the plain line
            // and the warning were never kept.
            string all = game.GetErrorLog(10);
            Assert.Contains("first error", all);
            Assert.DoesNotContain("plain line", all);
            Assert.DoesNotContain("warned", all);

            // Asking for 3 returns the newest three: the info line, the exception and the last
            // error. The first error is dropped.
            string newest = game.GetErrorLog(3);
            Assert.DoesNotContain("first error", newest);
            Assert.Contains("Info: opening map", newest);
            Assert.Contains("broken", newest);
            Assert.Contains("after unregister", newest);
        }
    }
}
