using System.Collections.Generic;
using QuateVia.adventuremap;
using QuateVia.adventuremap.serialization;
using QuateVia.game;
using QuateVia.player;
using QuateViaHost;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;
using Phase = QuateVia.adventuremap.serialization.QuestState.QuestPhase;

namespace QuateVia.Tests
{
    public class QuestTests : GameTest
    {
        private static QuestState Quests
        {
            get { return AdventureState.Instance.QuestState; }
        }

        /// <summary>
        /// Opens a map as the map screen does, with the host's quests and the conversation view.
        /// </summary>
        private static AdventureMap Open(string scene)
        {
            AdventureState.LoadState();
            Quests.questAssets = QuestContent.Assets();
            Quests.LoadState();
            if (scene != null)
                AdventureState.Instance.AddMapToHistory(scene);
            SceneManager.LoadSceneAsync(AdventureState.Instance.CurrentMap);
            Frames(1);
            AdventureMap map = AdventureMap.Instance;
            map.SaveName = AdventureState.Instance.CurrentMapInstance;
            if (!map.LoadContent())
                map.InitializeMap();
            Quests.CheckForBrokenQuests();
            QuestContent.AddToMapScreen(new GameObject("Canvas", typeof(RectTransform)));
            new GameObject("EventSystem", typeof(EventSystem));
            Frames(2);
            return map;
        }

        /// <summary>
        /// A player who has passed enough levels for quests, on a new map whose quest gate has been reached.
        /// </summary>
        private AdventureMap AtGate(int usedKeyNode = 0)
        {
            StartGame(GameID.GL_General_Groups_and_Mobile);
            PlayerHandler.CurrentPlayer.playedLevels.AddTimes("Stream 0:Kirjaimet 1", 5, 5);
            AdventureMap map = Open("MapMeadow");
            if (usedKeyNode != 0)
                Trigger(map, usedKeyNode).TriggerUsed = true;
            Activate(map, 4);
            return map;
        }

        private static void Save(AdventureMap map)
        {
            AdventureState.Instance.SaveState();
            map.SaveContent();
        }

        private static QuestTrigger Trigger(AdventureMap map, int id)
        {
            return map.FindMapObjectByID(id).GetComponent<QuestTrigger>();
        }

        private static void Activate(AdventureMap map, int id)
        {
            MapNodeManager.NodeActivated(map.FindMapObjectByID(id).GetComponent<SaveableMapObject>());
        }

        private static GameObject Spawned(AdventureMap map, int pathNodeID)
        {
            QuestState.Quest quest = Quests.ActiveQuest;
            IdentifiableMapObject obj = map.FindMapObjectByID(quest.questObjectIDs[quest.pathNodeIDs.LastIndexOf(pathNodeID)]);
            return obj == null ? null : obj.gameObject;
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
            StartGame(GameID.GL_General_Groups_and_Mobile);
            AdventureMap map = Open("MapMeadow");
            QuestTrigger gate = Trigger(map, 4);
            Assert.False(Quests.QueryQuestAvailable(gate));
            PlayerHandler.CurrentPlayer.playedLevels.AddTimes("Stream 0:Kirjaimet 1", 5, 5);
            Assert.True(Quests.QueryQuestAvailable(gate));
            GameSettings.adventureMapSettings.EnableQuests = false;
            Assert.False(Quests.QueryQuestAvailable(gate));
            GameSettings.adventureMapSettings.EnableQuests = true;
            Trigger(map, 6).TriggerUsed = Trigger(map, 8).TriggerUsed = true;
            Assert.False(Quests.QueryQuestAvailable(gate));
            Trigger(map, 6).TriggerUsed = Trigger(map, 8).TriggerUsed = false;

            gate.questGatePair = null;
            Assert.False(Quests.BeginQuest(gate));
            Assert.Contains("No end gate found!", log.ToString());
            gate.questGatePair = Trigger(map, 5);
            Assert.False(Quests.QueryQuestAvailable(gate));
            Assert.False(Quests.BeginQuest(gate));
            Assert.True(Trigger(map, 5).TriggerUsed);
            Assert.False(Quests.QueryQuestAvailable(gate));
            Assert.False(Quests.HasActiveQuest);

            Save(map);
            map = Open("MapForest");
            Assert.True(Quests.QueryQuestAvailable(Trigger(map, 4)));
        }

        [Fact]
        public void SheepQuestGoesFromTheGateThroughItsKeysToTheOpenedLock()
        {
            AdventureMap map = AtGate();
            QuestState.Quest quest = Quests.ActiveQuest;
            Assert.Equal("LostSheep", quest.asset.questId);
            GameObject sheep = Spawned(map, 4);
            Assert.Equal(Phase.ReadyToStart, quest.CurrentPhase);
            Assert.Equal(-5f, sheep.transform.position.x);
            Assert.DoesNotContain("Gate(4) -> Meadow(7)", log.ToString());

            Talk(sheep);
            Assert.Equal(Phase.InProgress, quest.CurrentPhase);
            Assert.Contains("Conversation (Avatar & Sheep): Will you find them for me?", log.ToString());
            Assert.Contains("Gate(4) -> KeyNodeA(6)", log.ToString());
            int notified = 0;
            sheep.GetComponent<QuestObject>().onKeyCollected.AddListener(() => notified++);
            Activate(map, 8);
            Activate(map, 6);
            Activate(map, 5);
            Assert.Equal(new[] { "bell", "ribbon" }, quest.spawnedKeys);
            GameObject bell = Spawned(map, 8), ribbon = Spawned(map, 6), gateLock = Spawned(map, 5);
            Assert.Equal("bell", bell.GetComponent<QuestKeyObject>().KeyInfo.keyID);
            Talk(gateLock);
            Assert.Contains("(Avatar & SheepGate): The gate is locked.", log.ToString());

            Talk(bell);
            Assert.Contains("(Avatar & QuestKey): The bell! Now the sheep can be heard again.", log.ToString());
            Assert.Equal(1, notified);
            Assert.False(bell.activeSelf);
            Talk(ribbon);
            Assert.Equal(2, notified);
            Assert.Equal(Phase.NeedToOpenLock, quest.CurrentPhase);

            Talk(gateLock);
            Assert.Contains("(Avatar & SheepGate): The gate opens! The sheep is home again.", log.ToString());
            Assert.Null(Quests.ActiveQuest);
            Assert.True(Quests.HaveCompletedQuest("LostSheep"));
            Assert.True(sheep.GetComponent<QuestObject>().QuestCompleted);
            Frames(1);
            Assert.True(ribbon == null);
            Assert.True(gateLock.GetComponent<QuestObject>().QuestCompleted);
            Assert.Contains("EndGate(5) -> PortalB(2)", log.ToString());
            Assert.DoesNotContain("Didn't find QuestTrigger", log.ToString());
            Assert.False(Quests.QueryQuestAvailable(Trigger(map, 4)));
        }

        [Fact]
        public void FetchQuestIsTurnedInAtItsIntroWithoutVisitingTheGate()
        {
            AdventureMap map = AtGate(usedKeyNode: 6);
            QuestState.Quest quest = Quests.ActiveQuest;
            Assert.Equal("Basket", quest.asset.questId);
            GameObject hedgehog = Spawned(map, 4);
            Talk(hedgehog);
            Talk(hedgehog);
            Assert.Contains("(Avatar & Hedgehog): The basket must be somewhere near.", log.ToString());
            Activate(map, 8);
            GameObject basket = Spawned(map, 8);
            Talk(basket);
            Assert.Equal(Phase.ReadyToTurnIn, quest.CurrentPhase);

            Talk(hedgehog);
            Assert.Contains("(Avatar & Hedgehog): Thank you! Here is your reward.", log.ToString());
            Assert.Contains("(Avatar & Hedgehog): The hedgehog shares its berries with you.", log.ToString());
            Assert.Null(Quests.ActiveQuest);
            Assert.True(Quests.HaveCompletedQuest("Basket"));
            Frames(1);
            Assert.True(hedgehog == null && basket == null);
        }

        [Fact]
        public void QuestTextsNameThePlayerTranslateKeysAndFallBackToTheMessageDialog()
        {
            AdventureMap map = AtGate();
            Talk(Spawned(map, 4));
            Assert.Contains("Baa! Player 1, I have lost", log.ToString());
            Quests.DisplayQuestText("@sheep_in_progress", null, null);
            Quests.DisplayQuestText("@no_such_text", null, null);
            Host.MouseMove(640f, 360f);
            Host.MouseButton(0, true);
            Frames(1);
            Host.MouseButton(0, false);
            Frames(1);
            Assert.Contains("(Avatar & -): Have you found my bell and my ribbon?", log.ToString());
            Assert.Contains("Didn't find quest text translation for key 'no_such_text'!", log.ToString());
            Assert.Contains("(Avatar & -): <color=#FF0000>@no_such_text</color>", log.ToString());

            Object.Destroy(ConversationSystem.Instance.gameObject);
            SceneManager.LoadSceneAsync("PlayerGroups", LoadSceneMode.Additive);
            Frames(2);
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
            AdventureMap map = AtGate();
            Quests.EndQuest(null);
            Read();
            GameSettings.adventureMapSettings.QuestSpawnInterval = 1;
            Save(map);
            map = Open("MapForest");
            Activate(map, 4);
            Talk(Spawned(map, 4));
            Activate(map, 6);
            Activate(map, 8);
            Talk(map.levelNodesHolder.GetComponentInChildren<QuestKeyObject>().gameObject);
            Assert.Equal("Basket", Quests.ActiveQuest.asset.questId);
            Save(map);
            byte[] saved = PlayerHandler.CurrentPlayer.progress.GetSetting<byte[]>(ProgressID.AdventureQuestState, null);
            Host.Quit();

            Host.Reset();
            Host.PersistentDataPath = dataFolder;
            Scenes.Register();
            StartGame(GameID.GL_General_Groups_and_Mobile);
            map = Open(null);
            Quests.SaveState();
            Assert.Equal(saved, PlayerHandler.CurrentPlayer.progress.GetSetting<byte[]>(ProgressID.AdventureQuestState, null));
            Assert.Equal(Phase.ReadyToTurnIn, Quests.ActiveQuest.CurrentPhase);
            Assert.True(Quests.HaveCompletedQuest("LostSheep"));
            QuestKeyObject key = map.levelNodesHolder.gameObject.GetComponentInChildren<QuestKeyObject>(true);
            Assert.Equal("basket", key.KeyInfo.keyID);
            Assert.False(key.gameObject.activeSelf);
            AdventureState.Instance.TravelMapHistory(-1);
            Assert.Null(Quests.ActiveQuest);
            AdventureState.Instance.TravelMapHistory(1);

            saved[0] = 9;
            PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.AdventureQuestState, saved);
            Quests.LoadState();
            Assert.Contains("QuestState version is too new, probably causes problems! 9 vs 2", log.ToString());

            GameObject hedgehog = Spawned(map, 4);
            map.DeleteMapObject(hedgehog.GetComponent<IdentifiableMapObject>().mapObjectID);
            Object.Destroy(hedgehog);
            Quests.CheckForBrokenQuests();
            Frames(1);
            Assert.Contains("Quest state is in error, aborting the quest..", log.ToString());
            Assert.Null(Quests.ActiveQuest);
            Assert.Empty(map.levelNodesHolder.GetComponentsInChildren<QuestObject>(true));
            Assert.Contains("Gate(4) -> Meadow(7)", log.ToString());
        }

        [Fact]
        public void SheepFollowsAndWandersThenTheOpenedLockDrawsItToSleepAndBothStaySo()
        {
            AdventureMap map = AtGate();
            GameObject sheep = Spawned(map, 4);
            NavMeshAgent agent = sheep.GetComponent<NavMeshAgent>();
            WalkAroundQuest walker = sheep.GetComponent<WalkAroundQuest>();
            Talk(sheep);
            Assert.True(walker.isWake());
            Assert.False(agent.enabled);
            Frames(70);
            Assert.True(agent.enabled);
            Assert.Equal(-45f, agent.destination.x);

            walker.followTarget = false;
            sheep.transform.position = new Vector3(-40f, 0f, 0f);
            Frames(420);
            Assert.NotEqual(-45f, agent.destination.x);
            sheep.transform.position = new Vector3(30f, 0f, 0f);
            Vector3 destination = agent.destination;
            Frames(420);
            Assert.Equal(destination, agent.destination);
            walker.followTarget = true;
            sheep.transform.position = new Vector3(10f, 0f, 0f);

            Activate(map, 6);
            Activate(map, 8);
            Activate(map, 5);
            Talk(Spawned(map, 6));
            Talk(Spawned(map, 8));
            GameObject gateLock = Spawned(map, 5);
            GenericQuestLock opening = gateLock.GetComponent<GenericQuestLock>();
            Talk(gateLock);
            Frames(60);
            Assert.True(map.MapCamera.GetComponent<MapCamera>().ShakeTimer > 0f);
            Assert.True(opening.openingEffect.activeSelf);
            Frames(900);
            Assert.True(opening.openedPrefab.activeSelf);
            Assert.False(opening.lockedPrefab.activeSelf);
            Assert.Equal(14, gateLock.GetComponentsInChildren<SpriteRenderer>(false).Length);
            Assert.False(walker.isWake());
            Assert.True(Vector3.Distance(sheep.transform.position, gateLock.transform.position) < 1.6f);

            Save(map);
            map = Open(null);
            gateLock = GameObject.Find("SheepGate");
            Assert.True(gateLock.GetComponent<GenericQuestLock>().openedPrefab.activeSelf);
            Assert.Equal(14, gateLock.GetComponentsInChildren<SpriteRenderer>(false).Length);
            Assert.False(GameObject.Find("Sheep").GetComponent<WalkAroundQuest>().isWake());
            Assert.False(GameObject.Find("Sheep").GetComponent<NavMeshAgent>().enabled);
        }
    }
}
