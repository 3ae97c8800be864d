/*
 * Defines a quest as an asset: its id, level, priority, intro and lock prefabs, the keys to
 * collect, the text pools for each phase, the fetch-quest and lock rules, and the reward. Each
 * text getter picks one random entry from its pool and replaces "#player" with the current
 * player's name. An empty or missing pool returns null. QuestKeyInfo describes one key.
 * GetQuestKeyInfo finds a key by its id, and VerifyAssets checks that each referenced prefab is
 * assigned.
 */
using System;
using QuateVia;
using QuateVia.adventuremap;
using QuateVia.player;
using UnityEngine;
using Random = UnityEngine.Random;

namespace QuateVia.adventuremap
{

	/// <summary>
	/// Describes one collectible key. Key objects save keyID and look it up again through
	/// GetQuestKeyInfo on load.
	/// </summary>
	[Serializable]
	public class QuestKeyInfo
	{
		[Tooltip("Key serialization ID. Should not change!")]
		public string keyID;
		[Multiline]
		[Tooltip("Text shown when player earns the key")]
		public string completionText;
		public GameObject keyPrefab;
		[Tooltip("If true, the key object is hidden after player has interacted with it / completed the key")]
		public bool hideAfterCompletion = true;
	}

	[CreateAssetMenu(fileName = "NewQuest", menuName = "Adventure Map/Quest definition")]
	public class QuestAsset : ScriptableObject
	{
		// A string identifier created from this quest's name and a hash to identify quests
		[HideInInspector]
		public string questId;

		[Range(0, 10)]
		[Tooltip("Quest level / difficulty, could be used to restrict some quests based on player knowledge")]
		public int questLevel;

		[Tooltip("Priority: unplayed quests with higher priority (lowest value) are picked first. If there are several with same priority, resulting quest is randomly chosen.")]
		public int questPriority;

		[Header("Prefabs")]
		public GameObject questIntroPrefab;
		public GameObject questLockPrefab;
		/// <summary>
		/// Each entry's keyID is the value key objects save and later match on load.
		/// </summary>
		public QuestKeyInfo[] questKeys;

		[Header("Quests texts: \"@translation_key\" or rich text")]
		[Multiline]
		[Tooltip("Text shown when quest is initiated")]
		public string[] introTexts;
		[Multiline]
		[Tooltip("Text shown when quest is in progress")]
		public string[] introInProgressTexts;
		[Multiline]
		[Tooltip("Text shown when keys have been found")]
		public string[] introReadyToTurnInText;
		[Multiline]
		[Tooltip("Text shown when player visits the intro when he still needs to open the lock")]
		public string[] introNeedToOpenLockText;
		[Multiline]
		[Tooltip("Text shown when quest is completed")]
		public string[] completionTexts;
		[Multiline]
		[Tooltip("Text shown when quest is completed and the player comes to visit the lock again")]
		public string[] completionTextsLaterLock;
		[Multiline]
		[Tooltip("Text shown when quest is completed and the player comes to visit the intro again")]
		public string[] completionTextsLaterIntro;
		[Multiline]
		[Tooltip("Text shown when player tries to go through lock before having all the keys")]
		public string[] lockedTexts;

		[Header("Fetch quest")]
		[Tooltip("Fetch quests mean player has to go back to quest intro-object")]
		public bool isFetchQuest;

		[Header("Quest key objects")]
		[Tooltip("If false, quest lock is opened when all keys have been found in non-fetch quests, or when intro has been visited with keys in fetch quests.")]
		public bool lockMustBeVisited = true;
		[Tooltip("If true, keys are spawned in random order. Otherwise sequentially.")]
		public bool randomKeyOrder = true;

		[Header("Quest reward")]
		public QuestRewardType rewardType = QuestRewardType.Coins;
		[Tooltip("How many seconds of delay before showing the quest completion banner")]
		public float delayCompletionBanner = 1;

		/// <summary>
		/// QuestCompletionBanner.Open receives this value along with delayCompletionBanner.
		/// </summary>
		public enum QuestRewardType
		{
			None,
			Coins,
		}

		/// <summary>
		/// A null key array counts as zero keys.
		/// </summary>
		public int KeyCount
		{
			get { return questKeys == null ? 0 : questKeys.Length; }
		}

		public string GetIntroText()
		{
			return GetRandomTextOrNull(introTexts);
		}

		public string GetIntroInProgressText()
		{
			return GetRandomTextOrNull(introInProgressTexts);
		}

		public string GetIntroReadyToTurnInText()
		{
			return GetRandomTextOrNull(introReadyToTurnInText);
		}

		public string GetIntroNeedToOpenLockText()
		{
			return GetRandomTextOrNull(introNeedToOpenLockText);
		}

		public string GetCompletionText()
		{
			return GetRandomTextOrNull(completionTexts);
		}

		public string GetCompletionTextLock()
		{
			return GetRandomTextOrNull(completionTextsLaterLock);
		}

		public string GetCompletionTextIntro()
		{
			return GetRandomTextOrNull(completionTextsLaterIntro);
		}

		public string GetLockedText()
		{
			return GetRandomTextOrNull(lockedTexts);
		}

		/// <summary>
		/// Random.Range with int arguments excludes the upper bound, so 3 texts give an index of 0,
		/// 1 or 2. An unassigned or empty pool returns null without drawing a random number.
		/// </summary>
		static string GetRandomTextOrNull(string[] texts)
		{
			if (texts == null || texts.Length == 0)
				return null;
			return HandleKeyWords(texts[Random.Range(0, texts.Length)]);
		}

		static string HandleKeyWords(string s)
		{
			if (s == null)
				return s;

			// Used when there is no current player. For example, "Well done, #player!" becomes
			// "Well done, Test!".
			string playerName = "Test";

			if (PlayerHandler.CurrentPlayer != null)
			{
				playerName = PlayerHandler.CurrentPlayer.playerName;
			}

			// Replaces every occurrence, so "#players" also becomes the name followed by "s".
			s = s.Replace("#player", playerName);

			return s;
		}

		/// <summary>
		/// Returns false at the first unassigned prefab: intro first, then lock, then each key in
		/// array order.
		/// </summary>
		public bool VerifyAssets()
		{
			if (questIntroPrefab == null)
				return false;
			if (questLockPrefab == null)
				return false;
			foreach (QuestKeyInfo key in questKeys)
			{
				if (key.keyPrefab == null)
					return false;
			}
			return true;
		}

		public QuestKeyInfo GetQuestKeyInfo(string keyID)
		{
			foreach (QuestKeyInfo info in questKeys)
			{
				// Returns the first key whose id matches through EqualsIgnoreCase, or null if none
				// matches.
				if (info.keyID.EqualsIgnoreCase(keyID))
				{
					return info;
				}
			}
			return null;
		}
	}
}
