/*
 * Play-mode tests of the adventure-map quest flow: when a quest is available at a gate, how it
 * starts and spawns its objects and keys along a path, how conversations move it through its
 * phases, how a lock is opened or a fetch quest turned in, how quest state is saved per map
 * instance, how broken quests are aborted, and how the quest sheep walks on the NavMesh. ShowMap
 * and Until wait frame by frame for the map screen. AtGate prepares a player who has played enough
 * levels and activates gate node 4, which begins a quest. Travel, Activate and Talk then drive the
 * map as a player would. Map objects are addressed by ID: the log strings name 4 as Gate, 5 as
 * EndGate and 6 as KeyNodeA, and 1 and 2 are the portals.
 */
using QuateVia.adventuremap;
using QuateVia.adventuremap.serialization;
using QuateVia.game;
using QuateVia.player;
using QuateViaHost;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using Xunit;
using Phase = QuateVia.adventuremap.serialization.QuestState.QuestPhase;

namespace QuateVia.Tests
{
    public class QuestTests : GameTest
    {
        /// <summary>
        /// These are read on each access, so after a reload or travel they return the current
        /// instances.
        /// </summary>
        private static QuestState Quests
        {
            get { return AdventureState.Instance.QuestState; }
        }

        private static AdventureMap Map
        {
            get { return AdventureMap.Instance; }
        }

        /// <summary>
        /// Starts the build (quests on) and waits until the map screen shows its map.
        /// </summary>
        private void ShowMap()
        {
            StartGame(GameID.GL_General_Groups_and_Mobile);
            // The map counts as ready once both singletons exist and no "ZoomFill" object remains.
            Until(() => AdventureMap.HasInstance && AvatarNavigator.HasInstance && GameObject.Find("ZoomFill") == null);
        }

        private static void Until(System.Func<bool> condition)
        {
            // Stepping stops after at most 1500 frames; the final assert then fails the test if
            // the condition is still false, instead of looping forever.
            for (int i = 0; i < 1500 && !condition(); i++)
                Frames(1);
            Assert.True(condition());
        }

        /// <summary>
        /// A player who has passed enough levels for quests, on a new map whose quest gate has been reached.
        /// </summary>
        private void AtGate(int usedKeyNode = 0)
        {
            ShowMap();
            // Playing this level five times is what makes the gate's quest available;
            // QuestStartsOnly… checks this.
            PlayerHandler.CurrentPlayer.playedLevels.AddTimes("Stream 0:Kirjaimet 1", 5, 5);
            // Marking a key node used before the gate fires changes which quest starts: with node
            // 6 used, "Basket" starts instead of "LostSheep".
            if (usedKeyNode != 0)
                Trigger(usedKeyNode).TriggerUsed = true;
            Activate(4);
        }

        /// <summary>
        /// Through the end portal (2) to the next map or the start portal (1) back (the map screen saves the one left).
        /// </summary>
        private static void Travel(int portal = 2)
        {
            // The current instance is kept so that Until can wait for it to change after the
            // portal click.
            string from = AdventureState.Instance.CurrentMapInstance;
            // Invoking onClick directly stands in for the avatar reaching the portal.
            Map.FindMapObjectByID(portal).GetComponent<MapObjectClickable>().onClick.Invoke();
            Until(() => AdventureState.Instance.CurrentMapInstance != from && AdventureMap.HasInstance && GameObject.Find("ZoomFill") == null);
        }

        private static QuestTrigger Trigger(int id)
        {
            return Map.FindMapObjectByID(id).GetComponent<QuestTrigger>();
        }

        private static void Activate(int id)
        {
            MapNodeManager.NodeActivated(Map.FindMapObjectByID(id).GetComponent<SaveableMapObject>());
        }

        /// <summary>
        /// The quest object the active quest spawned at the node.
        /// </summary>
        private static GameObject Spawned(int nodeID)
        {
            QuestState.Quest quest = Quests.ActiveQuest;
            // pathNodeIDs and questObjectIDs are read as parallel lists; LastIndexOf takes the
            // last entry for the node, so the object spawned last there is returned.
            return Map.FindMapObjectByID(quest.questObjectIDs[quest.pathNodeIDs.LastIndexOf(nodeID)]).gameObject;
        }

        private static GameObject SpawnedKey()
        {
            // Inactive children are included, so a key that has been hidden is still found.
            return Map.levelNodesHolder.gameObject.GetComponentInChildren<QuestKeyObject>(true).gameObject;
        }

        /// <summary>
        /// Clicks the object (as the avatar reaching it does) and reads the conversation to its end with Space.
        /// </summary>
        private static void Talk(GameObject obj)
        {
            obj.GetComponent<MapObjectClickable>().onClick.Invoke();
            Read();
        }

        private static void Read()
        {
            // Space is pressed and released on separate frames, so each press is seen as a new
            // key-down, until the conversation system disables itself.
            while (ConversationSystem.Instance.enabled)
            {
                Host.Key(KeyCode.Space, true);
                Frames(1);
                Host.Key(KeyCode.Space, false);
                Frames(1);
            }
        }

        [Fact]
        public void QuestStartsOnlyWithQuestsOnEnoughLevelsInItsRegionWithAFittingAssetAndOneEndGate()
        {
            ShowMap();
            QuestTrigger gate = Trigger(4);
            // The availability rules are checked one at a time: no played levels, quests switched
            // off, and key nodes 6 and 8 both used each block the quest.
            Assert.False(Quests.QueryQuestAvailable(gate));
            PlayerHandler.CurrentPlayer.playedLevels.AddTimes("Stream 0:Kirjaimet 1", 5, 5);
            Assert.True(Quests.QueryQuestAvailable(gate));
            GameSettings.adventureMapSettings.EnableQuests = false;
            Assert.False(Quests.QueryQuestAvailable(gate));
            GameSettings.adventureMapSettings.EnableQuests = true;
            Trigger(6).TriggerUsed = Trigger(8).TriggerUsed = true;
            Assert.False(Quests.QueryQuestAvailable(gate));
            Trigger(6).TriggerUsed = Trigger(8).TriggerUsed = false;

            // Without an end gate, BeginQuest fails and logs "No end gate found!".
            gate.questGatePair = null;
            Assert.False(Quests.BeginQuest(gate));
            Assert.Contains("No end gate found!", log.ToString());
            gate.questGatePair = Trigger(5);
            Assert.False(Quests.QueryQuestAvailable(gate));
            Assert.False(Quests.BeginQuest(gate));
            // The failed begin with node 5 as the pair still marks node 5 used, and no quest
            // becomes active.
            Assert.True(Trigger(5).TriggerUsed);
            Assert.False(Quests.QueryQuestAvailable(gate));
            Assert.False(Quests.HasActiveQuest);

            // After travelling to the next map, gate 4 there is available again.
            Travel();
            Assert.True(Quests.QueryQuestAvailable(Trigger(4)));
        }

        [Fact]
        public void SheepQuestGoesFromTheGateThroughItsKeysToTheOpenedLockAndTheBanner()
        {
            AtGate();
            QuestState.Quest quest = Quests.ActiveQuest;
            Assert.Equal("LostSheep", quest.asset.questId);
            GameObject sheep = Spawned(4);
            Assert.Equal(Phase.ReadyToStart, quest.CurrentPhase);
            // The sheep spawns at x = -5 in ReadyToStart, and the path has not yet been drawn to
            // Meadow.
            Assert.Equal(-5f, sheep.transform.position.x);
            Assert.DoesNotContain("Gate(4) -> Meadow(7)", log.ToString());

            // Talking starts the quest and redraws the path from the gate to KeyNodeA.
            Talk(sheep);
            Assert.Equal(Phase.InProgress, quest.CurrentPhase);
            Assert.Contains("Conversation (Avatar & " + sheep.name + "): Will you find them for me?", log.ToString());
            Assert.Contains("Gate(4) -> KeyNodeA(6)", log.ToString());
            int notified = 0;
            sheep.GetComponent<QuestObject>().onKeyCollected.AddListener(() => notified++);
            Activate(8);
            Activate(6);
            // Activating nodes 8 and 6 spawns the two keys, and activating node 5 spawns the lock.
            Activate(5);
            Assert.Equal(new[] { "bell", "ribbon" }, quest.spawnedKeys);
            GameObject bell = Spawned(8), ribbon = Spawned(6), gateLock = Spawned(5);
            Assert.Equal("bell", bell.GetComponent<QuestKeyObject>().KeyInfo.keyID);
            // Before the keys are collected, the lock only reports that it is locked.
            Talk(gateLock);
            Assert.Contains("The gate is locked. The sheep's things are still missing.", log.ToString());

            // Each key collected fires the sheep's onKeyCollected once and deactivates the key;
            // after both, the phase is NeedToOpenLock.
            Talk(bell);
            Assert.Contains("The bell! Now the sheep can be heard again.", log.ToString());
            Assert.Equal(1, notified);
            Assert.False(bell.activeSelf);
            Talk(ribbon);
            Assert.Equal(2, notified);
            Assert.Equal(Phase.NeedToOpenLock, quest.CurrentPhase);

            // Opening the lock completes the quest, clears the active quest, marks both objects
            // completed and redraws the path from EndGate to PortalB.
            Talk(gateLock);
            Assert.Contains("The gate opens! The sheep is home again.", log.ToString());
            Assert.Null(Quests.ActiveQuest);
            Assert.True(Quests.HaveCompletedQuest("LostSheep"));
            Assert.True(sheep.GetComponent<QuestObject>().QuestCompleted && gateLock.GetComponent<QuestObject>().QuestCompleted);
            // Unity destroys objects at the end of the frame, so the ribbon compares equal to null
            // only after one frame.
            Frames(1);
            Assert.True(ribbon == null);
            Assert.Contains("EndGate(5) -> PortalB(2)", log.ToString());
            Assert.DoesNotContain("Didn't find QuestTrigger", log.ToString());
            Assert.False(Quests.QueryQuestAvailable(Trigger(4)));

            GameObject banner = GameObject.Find("QuestCompletionBanner");
            Assert.Null(banner);
            // The banner appears about 70 frames after completion; while it is shown the map
            // buttons are not interactable, and closing it makes them interactable again.
            Frames(70);
            banner = GameObject.Find("QuestCompletionBanner");
            Assert.False(GameObject.Find("ButtonsHolder").GetComponent<CanvasGroup>().interactable);
            Frames(60);
            GameObject.Find("BannerCloseButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Frames(70);
            Assert.False(banner.activeSelf);
            Assert.True(GameObject.Find("ButtonsHolder").GetComponent<CanvasGroup>().interactable);
        }

        [Fact]
        public void FetchQuestIsTurnedInAtItsIntroWithoutVisitingTheGate()
        {
            AtGate(usedKeyNode: 6);
            QuestState.Quest quest = Quests.ActiveQuest;
            Assert.Equal("Basket", quest.asset.questId);
            GameObject hedgehog = Spawned(4);
            // The first talk starts the quest and the second gives the hint.
            Talk(hedgehog);
            Talk(hedgehog);
            Assert.Contains("The basket must be somewhere near.", log.ToString());
            Activate(8);
            GameObject basket = Spawned(8);
            Talk(basket);
            Assert.Equal(Phase.ReadyToTurnIn, quest.CurrentPhase);

            // A fetch quest is turned in at its intro object, the hedgehog, and never at the gate.
            // After turn-in, both objects are destroyed one frame later.
            Talk(hedgehog);
            Assert.Contains("): Thank you! Here is your reward.", log.ToString());
            Assert.Contains("): The hedgehog shares its berries with you.", log.ToString());
            Assert.Null(Quests.ActiveQuest);
            Assert.True(Quests.HaveCompletedQuest("Basket"));
            Frames(1);
            Assert.True(hedgehog == null && basket == null);
        }

        [Fact]
        public void QuestTextsNameThePlayerTranslateKeysAndFallBackToTheMessageDialog()
        {
            AtGate();
            Talk(Spawned(4));
            // The quest text contains the player's name in place of a placeholder.
            Assert.Contains("Baa! Player 1, I have lost", log.ToString());
            // A text starting with "@" is looked up as a translation key. An unknown key is logged
            // and shown in red as the raw text.
            Quests.DisplayQuestText("@sheep_in_progress", null, null);
            Quests.DisplayQuestText("@no_such_text", null, null);
            // A click in the middle of the screen advances the conversation opened by these calls.
            Host.MouseMove(640f, 360f);
            Host.MouseButton(0, true);
            Frames(1);
            Host.MouseButton(0, false);
            Frames(1);
            Assert.Contains("(Avatar & -): Have you found my bell and my ribbon?", log.ToString());
            Assert.Contains("Didn't find quest text translation for key 'no_such_text'!", log.ToString());
            Assert.Contains("(Avatar & -): <color=#FF0000>@no_such_text</color>", log.ToString());

            // With the conversation system gone, quest text falls back to a message dialog. The
            // dialog pauses the game and runs the callback only after it has been deactivated, and
            // the game is unpaused after that.
            Object.Destroy(ConversationSystem.Instance.gameObject);
            Frames(1);
            bool done = false;
            Quests.DisplayQuestText("Hello", null, null, () => done = true);
            Assert.Contains("Message dialog: Quest updated: Hello", log.ToString());
            Assert.True(Game.Paused);
            Frames(2);
            Assert.False(done);
            GameObject.Find("ErrorDialog").SetActive(false);
            Frames(1);
            Assert.True(done);
            Assert.False(Game.Paused);
        }

        [Fact]
        public void QuestStateIsKeptPerMapInstanceAndBrokenQuestsAreAborted()
        {
            AtGate();
            // Ending the sheep quest still counts it as completed, as the reloaded state shows at
            // the check of "LostSheep".
            Quests.EndQuest(null);
            Read();
            // A spawn interval of 1 lets the next map start a new quest right away.
            GameSettings.adventureMapSettings.QuestSpawnInterval = 1;
            Travel();
            Activate(4);
            Talk(Spawned(4));
            Activate(6);
            Activate(8);
            Talk(SpawnedKey());
            Assert.Equal("Basket", Quests.ActiveQuest.asset.questId);
            AdventureState.Instance.SaveState();
            Map.SaveContent();
            byte[] saved = PlayerHandler.CurrentPlayer.progress.GetSetting<byte[]>(ProgressID.AdventureQuestState, null);
            // Quitting and resetting the host, then registering the scenes again, reloads the
            // player from the same data folder.
            Host.Quit();

            Host.Reset();
            Host.PersistentDataPath = dataFolder;
            Scenes.Register();
            ShowMap();
            // Saving again after the load gives the same bytes, so the round trip keeps the whole
            // quest state.
            Quests.SaveState();
            Assert.Equal(saved, PlayerHandler.CurrentPlayer.progress.GetSetting<byte[]>(ProgressID.AdventureQuestState, null));
            Assert.Equal(Phase.ReadyToTurnIn, Quests.ActiveQuest.CurrentPhase);
            Assert.True(Quests.HaveCompletedQuest("LostSheep"));
            Assert.Equal("basket", SpawnedKey().GetComponent<QuestKeyObject>().KeyInfo.keyID);
            Assert.False(SpawnedKey().activeSelf);
            // The previous map instance has no active quest, so quest state is kept for each map
            // instance.
            AdventureState.Instance.TravelMapHistory(-1);
            Assert.Null(Quests.ActiveQuest);
            AdventureState.Instance.TravelMapHistory(1);

            // The log shows the first byte being read as the state version, and a newer version
            // only produces a warning.
            saved[0] = 9;
            PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.AdventureQuestState, saved);
            Quests.LoadState();
            Assert.Contains("QuestState version is too new, probably causes problems! 9 vs 2", log.ToString());

            GameObject hedgehog = Spawned(4);
            // Once the hedgehog is deleted from the map, its quest is broken: the check aborts it,
            // removes every QuestObject and restores the path to Meadow.
            Map.DeleteMapObject(hedgehog.GetComponent<IdentifiableMapObject>().mapObjectID);
            Object.Destroy(hedgehog);
            Quests.CheckForBrokenQuests();
            Frames(1);
            Assert.Contains("Quest state is in error, aborting the quest..", log.ToString());
            Assert.Null(Quests.ActiveQuest);
            Assert.Empty(Map.levelNodesHolder.GetComponentsInChildren<QuestObject>(true));
            Assert.Contains("Gate(4) -> Meadow(7)", log.ToString());

            // Resetting the map clears the completed "LostSheep" quest as well.
            AdventureMapLevelSelector.Instance.ResetMap();
            AdventureState.Instance.SaveState();
            Until(() => AdventureMap.HasInstance && GameObject.Find("ZoomFill") == null);
            Assert.False(Quests.HaveCompletedQuest("LostSheep"));
        }

        [Fact]
        public void SheepFollowsAndWandersThenTheOpenedLockDrawsItToSleepAndBothStaySo()
        {
            AtGate();
            GameObject sheep = Spawned(4);
            NavMeshAgent agent = sheep.GetComponent<NavMeshAgent>();
            WalkAroundQuest walker = sheep.GetComponent<WalkAroundQuest>();
            Talk(sheep);
            // Right after the talk the sheep is awake but its agent is still off; about 70 frames
            // later the agent is on and heads for the avatar.
            Assert.True(walker.isWake());
            Assert.False(agent.enabled);
            Frames(70);
            Assert.True(agent.enabled);
            Assert.Equal(AvatarNavigator.Instance.transform.position, agent.destination);

            // With following off and the sheep near the avatar, it wanders to other destinations.
            // Placed far away at x = 30, it keeps the same destination for 420 frames.
            walker.followTarget = false;
            sheep.transform.position = AvatarNavigator.Instance.transform.position + new Vector3(5f, 0f, 0f);
            Frames(420);
            Assert.NotEqual(AvatarNavigator.Instance.transform.position, agent.destination);
            sheep.transform.position = new Vector3(30f, 0f, 0f);
            Vector3 destination = agent.destination;
            Frames(420);
            Assert.Equal(destination, agent.destination);
            walker.followTarget = true;
            sheep.transform.position = new Vector3(10f, 0f, 0f);

            Activate(6);
            Activate(8);
            Activate(5);
            Talk(Spawned(6));
            Talk(Spawned(8));
            GameObject gateLock = Spawned(5);
            GenericQuestLock opening = gateLock.GetComponent<GenericQuestLock>();
            Talk(gateLock);
            // Opening the lock shakes the map camera, shows the effect, plays the sound and
            // disables map input. About 900 frames later input is back and the opened prefab is
            // shown.
            Frames(45);
            Assert.True(Map.MapCamera.GetComponent<MapCamera>().ShakeTimer > 0f);
            Assert.True(opening.openingEffect.activeSelf);
            Assert.True(opening.openingSound[0].isPlaying);
            Assert.False(AdventureMapLevelSelector.Instance.EnableInputs);
            Frames(900);
            Assert.True(AdventureMapLevelSelector.Instance.EnableInputs);
            Assert.True(opening.openedPrefab.activeSelf);
            Assert.False(opening.lockedPrefab.activeSelf);
            Assert.Equal(14, gateLock.GetComponentsInChildren<SpriteRenderer>(false).Length);
            Assert.False(walker.isWake());
            // The sheep ends asleep within 1.6 units of the lock.
            Assert.True(Vector3.Distance(sheep.transform.position, gateLock.transform.position) < 1.6f);

            // After leaving the map and coming back, the lock is still open and the sheep is still
            // asleep with its agent off.
            Travel();
            Travel(1);
            opening = Object.FindObjectOfType<GenericQuestLock>();
            Assert.True(opening.openedPrefab.activeSelf);
            Assert.Equal(14, opening.GetComponentsInChildren<SpriteRenderer>(false).Length);
            Assert.False(Object.FindObjectOfType<WalkAroundQuest>().isWake());
            Assert.False(Object.FindObjectOfType<WalkAroundQuest>().GetComponent<NavMeshAgent>().enabled);
        }
    }
}
