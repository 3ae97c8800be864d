/*
 * Runs the player group dialog in the menus against a local PlayerGroupServer on a free port,
 * whose address goes to GameServer through an environment variable. Helpers find UI by GameObject
 * name on each use and step frames while polling, so server replies can reach the game between
 * checks. The tests cover name checks on the submit button, the case with no server set, and
 * creating and renaming groups, including server refusals and a lost connection. They also cover
 * the order in which queued server calls run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using GameServerStandIn;
using QuateVia.connection;
using QuateVia.player;
using QuateVia.ui.menus;
using QuateVia.user;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace QuateVia.Tests
{
    /// <summary>
    /// The player group dialog in the menus scene, against the game server stand-in on a free port.
    /// </summary>
    public class PlayerGroupTests : GameTest, IDisposable
    {
        /// <summary>
        /// Set only by StartWithServer; Dispose closes it when present.
        /// </summary>
        private PlayerGroupServer server;
        private long id;

        /// <summary>
        /// Hides the base Dispose: it clears the server variable so later tests start without a
        /// server, closes the server, then runs the base cleanup.
        /// </summary>
        public new void Dispose()
        {
            Environment.SetEnvironmentVariable(GameServer.ServerVariable, null);
            if (server != null) server.Dispose();
            base.Dispose();
        }

        private static TMP_InputField Field => GameObject.Find("NameField").GetComponent<TMP_InputField>();

        private static List<PlayerGroup> Groups => UserHandler.Instance.CurrentUser.GetAllPlayerGroups();

        private static bool Shown(string name) => GameObject.Find(name) != null;

        private static Button ButtonOf(string name) => GameObject.Find(name).GetComponent<Button>();

        /// <summary>
        /// Port 0 lets the server take a free port, read back from Port; the variable is set before
        /// StartGame, and the wait ends once GameServer reports a connection.
        /// </summary>
        private void StartWithServer()
        {
            server = new PlayerGroupServer(0);
            Environment.SetEnvironmentVariable(GameServer.ServerVariable, "http://127.0.0.1:" + server.Port);
            StartGame();
            WaitFor(() => GameServer.ConnectionAvailable);
        }

        private static void OpenMenus()
        {
            UnityEngine.Object.FindObjectOfType<Ekapeli>().ActivateModule(SceneName.PlayerGroups);
            WaitFor(() => Shown("NewGroupButton"));
        }

        /// <summary>
        /// Polls every 2 ms plus one frame and fails after 10 seconds; the frame step lets the game
        /// handle replies between checks.
        /// </summary>
        private static void WaitFor(Func<bool> done)
        {
            Stopwatch time = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(time.Elapsed.TotalSeconds < 10, "timed out");
                Thread.Sleep(2);
                Frames(1);
            }
        }

        private static void Enter(string name)
        {
            // One frame after setting the text lets the dialog react to the new name.
            Field.text = name;
            Frames(1);
        }

        [Fact]
        public void SubmitIsOnOnlyForAValidNewGroupName()
        {
            StartWithServer();
            Groups.Add(new PlayerGroup { groupID = 7, groupName = "Bears" });
            OpenMenus();
            Click("NewGroupButton");
            // Valid names are 3 to 64 characters. / and . are rejected, as are names ending in
            // _default or _archived, while a longer suffix passes. bEARS clashes with the existing
            // Bears regardless of case; Bears 2 doesn't.
            var names = new Dictionary<string, bool>
            {
                { "", false }, { "ab", false }, { "abc", true }, { new string('x', 64), true }, { new string('x', 65), false },
                { "Ä9 -_&+#!%", true }, { "a/b", false }, { "a.b", false }, { "Cubs_default", false }, { "Cubs_archived", false },
                { "Cubs_defaults", true }, { "bEARS", false }, { "Bears 2", true }
            };
            foreach (KeyValuePair<string, bool> name in names)
            {
                Enter(name.Key);
                Assert.True(name.Value == ButtonOf("SubmitButton").interactable, name.Key);
            }
        }

        [Fact]
        public void WithoutAServerSetTheButtonsStayOffAndNothingIsContacted()
        {
            StartGame();
            OpenMenus();
            Click("NewGroupButton");
            Enter("Bears");
            Frames(400);
            // Without the variable, the game keeps the launch config's server URL, logs that no
            // server is set, never logs reaching one, and leaves submit off even after 400 frames.
            Assert.False(ButtonOf("SubmitButton").interactable);
            Assert.Equal("https://game-a.example:443/gameclient", LaunchConfig.Instance.GameServerSettings.ServerURL);
            Assert.Contains("No game server set", log.ToString());
            Assert.DoesNotContain("Game server reached", log.ToString());
        }

        [Fact]
        public void CreatingAGroup()
        {
            StartWithServer();
            server.Add("Wolves", out id);
            OpenMenus();
            Click("NewGroupButton");
            CreatePlayerGroup dialog = UnityEngine.Object.FindObjectOfType<CreatePlayerGroup>();
            int updates = 0;
            // The dialog's own handler is wrapped to count calls; after one successful create it
            // has run once and been cleared.
            DefaultDelegate listGroups = dialog.OnGroupUpdated;
            dialog.OnGroupUpdated = () => { updates++; listGroups(); };
            Assert.Equal("", Field.text);
            Assert.True(Shown("TitleText") && Shown("SubmitButton") && !Shown("RenameGroupButton"));

            Host.Type("Bears");
            Frames(2);
            Assert.Equal("Bears", Field.text);
            Click("SubmitButton");
            Assert.True(Shown("ProgressDialog"));
            WaitFor(() => !Shown("ProgressDialog"));
            PlayerGroup group = Assert.Single(Groups);
            Assert.Equal("Bears", group.groupName);
            // With Wolves already on the server, the new group gets ID 2.
            Assert.Equal(2, group.groupID);
            Assert.False(Shown("GroupDialog"));
            Assert.True(Shown("Group Bears"));
            Assert.Equal(1, updates);
            Assert.Null(dialog.OnGroupUpdated);

            Click("NewGroupButton");
            // wolves clashes with the seeded Wolves regardless of case: the server refuses it, an
            // error dialog shows, the field is emptied and no group is added.
            Enter("wolves");
            Click("SubmitButton");
            WaitFor(() => Shown("ErrorDialog"));
            Assert.Contains("Error dialog: Virhe: Ryhmän nimi ei kelpaa tai on jo käytössä.", log.ToString());
            Assert.Equal("", Field.text);
            Assert.Single(Groups);
            Click("ErrorOkButton");

            // With the server closed, CreateGroup fails with ConnectionFailed and keeps the typed
            // name; a frame later the connection is marked unavailable and submit is off.
            server.Dispose();
            Enter("Foxes");
            dialog.CreateGroup();
            WaitFor(() => Shown("ErrorDialog"));
            Assert.Contains("Ryhmän luonti epäonnistui. ConnectionFailed", log.ToString());
            Assert.Equal("Foxes", Field.text);
            Frames(1);
            Assert.False(GameServer.ConnectionAvailable || ButtonOf("SubmitButton").interactable);
        }

        [Fact]
        public void RenamingAGroup()
        {
            StartWithServer();
            server.Add("Tigers", out id);
            // The group is created through GameServer directly, so it exists locally before the
            // menus open.
            GameServer.Instance.AddPlayerGroup("Bears", (status, name, groupID) => { });
            WaitFor(() => Groups.Count == 1);
            PlayerGroup group = Groups[0];
            OpenMenus();
            Click("Rename Bears");
            CreatePlayerGroup dialog = UnityEngine.Object.FindObjectOfType<CreatePlayerGroup>();
            Assert.Equal("Bears", Field.text);
            Assert.True(!Shown("TitleText") && !Shown("SubmitButton") && Shown("RenameGroupButton"));
            // Rename is off while the field still holds the group's current name.
            Assert.False(ButtonOf("RenameGroupButton").interactable);

            // tigers clashes with the seeded Tigers; after the refusal, the field shows Bears
            // again and the group keeps its name.
            Host.Type("tigers");
            Frames(2);
            Assert.Equal("tigers", Field.text);
            Click("RenameGroupButton");
            WaitFor(() => Shown("ErrorDialog"));
            Assert.Contains("Error dialog: Virhe: Ryhmän nimi ei kelpaa tai on jo käytössä.", log.ToString());
            Assert.Equal("Bears", Field.text);
            Assert.Equal("Bears", group.groupName);
            Click("ErrorOkButton");

            Enter("Lions");
            Click("RenameGroupButton");
            WaitFor(() => !Shown("GroupDialog"));
            Assert.Equal("Lions", group.groupName);
            // A rename keeps the group's ID and renames its list button.
            Assert.Equal(2, group.groupID);
            Assert.True(Shown("Rename Lions"));

            // A group known only locally, with ID 99, is refused by the server as NotFound and
            // keeps its name.
            PlayerGroup ghost = new PlayerGroup { groupID = 99, groupName = "Ghosts" };
            Groups.Add(ghost);
            dialog.GroupToRename = ghost;
            MenuManager.Instance.ShowMenu(dialog);
            Enter("Phantoms");
            dialog.RenameGroup();
            WaitFor(() => Shown("ErrorDialog"));
            Assert.Contains("Ryhmien päivitys epäonnistui. NotFound", log.ToString());
            Assert.Equal("Ghosts", ghost.groupName);
        }

        [Fact]
        public void QueuedCallsRunOneAtATimeHighestPriorityFirstWithCallbacksOnTheMainThread()
        {
            StartWithServer();
            int mainThread = Environment.CurrentManagedThreadId;
            var answers = new List<string>();
            // With priorities 1, 10 and 10, the two 10s run first in the order queued, then Low.
            // high clashes with High regardless of case and gets ID 0, while Low takes ID 2. Each
            // callback notes whether it ran on the thread that started the test.
            foreach (var call in new[] { Tuple.Create("Low", 1), Tuple.Create("High", 10), Tuple.Create("high", 10) })
            {
                GameServer.Instance.QueueNetworkCall(() => GameServer.Instance.AddPlayerGroup(call.Item1, (status, name, groupID) =>
                    answers.Add(name + " " + status + " " + groupID + (Environment.CurrentManagedThreadId == mainThread ? "" : " off the main thread"))), call.Item2);
            }
            WaitFor(() => answers.Count == 3);
            Assert.Equal(new[] { "High OK 1", "high InvalidGroupName 0", "Low OK 2" }, answers);
            // Only the accepted names are stored locally, in the order they were created.
            Assert.Equal(new[] { "High", "Low" }, Groups.ConvertAll(g => g.groupName));
        }
    }
}
