// The adventure map's quests, as their assets would hold them: the lost sheep (two keys to find in order, then its
// gate to open; the sheep follows the avatar and goes home when the gate opens) and the hedgehog's basket (a fetch
// quest ended at the hedgehog, its gate need not be visited), with their intro, key and lock prefabs; and the map
// screen's conversation view and quest completion banner.
using QuateVia;
using QuateVia.adventuremap;
using QuateVia.adventuremap.serialization;
using QuateVia.ui;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using static QuateViaHost.MenuScenes;

namespace QuateViaHost
{
    public static class QuestContent
    {
        private static QuestAssets assets;
        private static GameObject keyPrefab;

        /// <summary>
        /// The quest assets, made once (and again after the host's reset, which takes their prefabs).
        /// </summary>
        public static QuestAssets Assets()
        {
            if (keyPrefab != null)
                return assets;
            keyPrefab = Prefab("QuestKey", typeof(QuestKeyObject));

            GameObject sheep = Intro("Sheep", true);
            sheep.AddComponent<SheepQuestIntro>();
            Host.AddPersistentListener(OnClick(sheep), sheep.AddComponent<StartAnimQuest>(), "WakeUp");
            sheep.GetComponent<StartAnimQuest>().animName = "Awake";
            sheep.GetComponent<QuestObject>().persistAfterQuestCompletion = true;
            GameObject sheepGate = Lock("SheepGate", true);
            SheepQuestLock attract = sheepGate.AddComponent<SheepQuestLock>();
            attract.particles = Child(sheepGate, "Hearts", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            attract.particles.gameObject.SetActive(false);
            Host.AddPersistentListener(sheepGate.GetComponent<QuestObject>().onQuestCompleted, attract, "AttractSheep");
            QuestAsset lostSheep = Quest("LostSheep", 0, sheep, sheepGate, Key("bell", "@sheep_bell"), Key("ribbon", "The ribbon! Now the gate can be opened."));
            lostSheep.randomKeyOrder = false;
            lostSheep.introTexts = new[] { "Baa! #player, I have lost my bell and my ribbon.\nWill you find them for me?" };
            lostSheep.introInProgressTexts = new[] { "@sheep_in_progress" };
            lostSheep.introReadyToTurnInText = lostSheep.introNeedToOpenLockText = new[] { "@sheep_open_lock" };
            lostSheep.lockedTexts = new[] { "@sheep_locked" };
            lostSheep.completionTexts = new[] { "@sheep_completed" };
            lostSheep.completionTextsLaterIntro = new[] { "Baa!" };

            QuestAsset basket = Quest("Basket", 1, Intro("Hedgehog", false), Lock("BasketGate", false), Key("basket", "@basket_found"));
            basket.isFetchQuest = true;
            basket.lockMustBeVisited = false;
            basket.introTexts = new[] { "@basket_intro" };
            basket.introInProgressTexts = new[] { "@basket_in_progress" };
            basket.introReadyToTurnInText = new[] { "@basket_thanks" };
            basket.lockedTexts = new[] { "The gate stays shut." };
            basket.completionTexts = new[] { "@basket_completed" };

            assets = new QuestAssets();
            Host.Set(assets, "questAssets", new[] { lostSheep, basket });
            return assets;
        }

        /// <summary>
        /// Adds the conversation view and the quest completion banner (over the rest) to the map screen's canvas.
        /// </summary>
        public static QuestCompletionBanner AddToMapScreen(GameObject canvas)
        {
            GameObject conversation = Ui("Conversation", canvas, 640f, 360f, 1280f, 720f);
            conversation.SetActive(false);
            Host.Set(conversation.AddComponent<ConversationSystem>(), "lineText", Text("ConversationLine", conversation, 640f, 120f));
            conversation.SetActive(true);

            GameObject bannerObject = Ui("QuestCompletionBanner", canvas, 640f, 360f, 1280f, 720f);
            bannerObject.SetActive(false);
            bannerObject.AddComponent<EmptyBlockingGraphic>().raycastTarget = false;
            bannerObject.AddComponent<CanvasGroup>();
            QuestCompletionBanner banner = bannerObject.AddComponent<QuestCompletionBanner>();
            GameObject contents = Ui("BannerContents", bannerObject, 640f, 400f, 600f, 300f);
            Text("BannerText", contents, 640f, 450f).text = "Quest completed!";
            NewButton("BannerCloseButton", contents, 640f, 300f).onClick.AddListener(banner.Close);
            Host.Set(banner, "contents", contents);
            Host.Set(banner, "fanfareSound", AudioClip.Create("Fanfare", 88200, 1, 44100, false));
            Host.Set(banner, "particles", Child(bannerObject, "BannerParticles", typeof(ParticleSystem)).GetComponent<ParticleSystem>());
            return banner;
        }

        private static QuestAsset Quest(string id, int priority, GameObject intro, GameObject questLock, params QuestKeyInfo[] keys)
        {
            QuestAsset quest = new QuestAsset();
            quest.name = quest.questId = id;
            quest.questPriority = priority;
            quest.questIntroPrefab = intro;
            quest.questLockPrefab = questLock;
            quest.questKeys = keys;
            return quest;
        }

        private static QuestKeyInfo Key(string id, string text)
        {
            return new QuestKeyInfo { keyID = id, completionText = text, keyPrefab = keyPrefab };
        }

        /// <summary>
        /// An intro that wakes when talked to, then follows the avatar or wanders; its animator has the speed.
        /// </summary>
        private static GameObject Intro(string name, bool follow)
        {
            GameObject intro = Prefab(name, typeof(QuestIntroObject), typeof(NavMeshObstacle));
            Child(intro, "Body", typeof(Animator)).GetComponent<Animator>().SetFloat(Animator.StringToHash("Speed"), 0f);
            WalkAroundQuest walker = intro.AddComponent<WalkAroundQuest>();
            walker.followTarget = follow;
            Host.AddPersistentListener(OnClick(intro), walker, "WakeUp");
            return intro;
        }

        /// <summary>
        /// A gate that opens with sounds, a shake and a ring of path stones when its quest completes.
        /// </summary>
        private static GameObject Lock(string name, bool persist)
        {
            GameObject gateObject = Prefab(name, typeof(QuestLockObject), typeof(SphereCollider), typeof(NavMeshObstacle), typeof(AudioSource));
            gateObject.AddComponent<NavMeshSpace>().makeNavMeshSpace = false;
            GenericQuestLock gate = gateObject.AddComponent<GenericQuestLock>();
            gate.lockedPrefab = Child(gateObject, "Locked");
            gate.openedPrefab = Child(gateObject, "Opened");
            gate.openingEffect = Child(gateObject, "OpeningEffect");
            gate.openedPrefab.SetActive(false);
            gate.openingEffect.SetActive(false);
            gate.lockedParticleEffect = Child(gateObject, "Sparkles", typeof(ParticleSystem));
            gate.waitBeforeOpeningTime = 0.5f;
            gate.openingAnimationTime = 1.5f;
            gateObject.GetComponent<AudioSource>().clip = AudioClip.Create("GateSound", 22050, 1, 44100, false);
            gate.openingSound = new[] { gateObject.GetComponent<AudioSource>() };
            gate.finishSound = gate.pathAppearSound = gate.openingSound[0];
            gate.path = Host.MakePrefab(new GameObject("PathStone", typeof(SpriteRenderer)));
            gateObject.GetComponent<QuestObject>().persistAfterQuestCompletion = persist;
            Host.AddPersistentListener(gateObject.GetComponent<QuestObject>().onQuestCompleted, gate, "OpenAnimation");
            return gateObject;
        }

        /// <summary>
        /// A quest object prefab: spawned at run time, clicked through the avatar to activate.
        /// </summary>
        private static GameObject Prefab(string name, params System.Type[] components)
        {
            GameObject prefab = Host.MakePrefab(new GameObject(name, typeof(BoxCollider), typeof(DynamicMapObject)));
            foreach (System.Type type in components)
                prefab.AddComponent(type);
            Host.AddPersistentListener(OnClick(prefab), prefab.GetComponent<QuestObject>(), "OnActivate");
            return prefab;
        }

        private static UnityEvent OnClick(GameObject prefab)
        {
            return prefab.GetComponent<MapObjectClickable>().onClick;
        }

        private static GameObject Child(GameObject parent, string name, params System.Type[] components)
        {
            GameObject child = new GameObject(name, components);
            child.transform.SetParent(parent.transform, false);
            return child;
        }
    }
}
