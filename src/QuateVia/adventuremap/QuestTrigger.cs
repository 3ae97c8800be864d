/*
 * Marks a spot on the map that drives quest progress when activated: a gate starts a quest or
 * places its lock, and a key places the next key object. Activation is one-shot through
 * TriggerUsed, which is saved as a single byte so a used trigger stays used after loading. The
 * QuestState on AdventureState.Instance decides through BeginQuest, GetLock and GetNextKey whether
 * this trigger may act. IsQuestTriggerBlockingPath reports whether the trigger still stands in the
 * way of progress.
 */
using System;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using QuateVia.adventuremap.serialization;
using UnityEngine;

namespace QuateVia.adventuremap
{
    [DisallowMultipleComponent]
    public class QuestTrigger : SaveableScript
    {
        [Header("Quest Trigger")]
        [SerializeField]
        QuestTriggerType triggerType = QuestTriggerType.QuestKey;

        [Tooltip("For quest gate triggers, end gate pair should be provided, i.e. the gate that closes this quest region.")]
        public QuestTrigger questGatePair;



        public enum QuestTriggerType
        {
            QuestGate,
            QuestKey
        }

        public QuestTriggerType TriggerType { get { return triggerType; } }


        #region Runtime Fields


        public bool TriggerUsed { get; set; } = false;



        #endregion








        /// <summary>
        /// Checks gate pairing: the pair must itself be a gate and point back here. A missing back
        /// link is filled in with a warning, while a back link to a different gate is logged as an
        /// error.
        /// </summary>
        private void Awake()
        {
            if (TriggerType == QuestTriggerType.QuestGate)
            {
                if (questGatePair != null)
                {
                    if (questGatePair.TriggerType != QuestTriggerType.QuestGate)
                        Debug.LogError("Quest gate pair " + questGatePair + " for " + gameObject + " is not a gate!", gameObject);

                    if (questGatePair.questGatePair == null)
                    {
                        questGatePair.questGatePair = this;
                        Debug.LogWarning("Quest gate pair should be set for both quest gates, begin and end! Set pair on " + questGatePair.name + " to " + name + "!", questGatePair.gameObject);
                    }
                    else if (questGatePair.questGatePair != this)
                    {
                        Debug.LogError("Inconsistent quest gate pairing: " + questGatePair + " <-> " + gameObject + ", check the map structure!", gameObject);
                    }
                }
            }
        }

        internal bool OnActivate()
        {
            // TriggerUsed is set before any other check, so a key activated with no active quest,
            // or any trigger whose spawn fails, is still spent and returns false on every later
            // call.
            if (TriggerUsed) return false;

            try
            {
                var questState = AdventureState.Instance.QuestState;
                TriggerUsed = true;
                if (triggerType == QuestTriggerType.QuestKey && !questState.HasActiveQuest)
                {
                    return false;
                }

                // With a quest already running, a gate becomes the place for that quest's lock
                // instead of a new quest.
                if (TriggerType == QuestTriggerType.QuestGate)
                {
                    if (!questState.HasActiveQuest)
                    {
                        // A gate with no active quest tries to begin one; on success the quest's
                        // intro is spawned at this trigger's transform.
                        var result = questState.BeginQuest(this);
                        if (!result) return false;

                        questState.ActiveQuest.SpawnIntro(transform, AdventureMap.Instance);

                        return true;
                    }
                    else
                        return SpawnQuestLock();
                }
                else if (triggerType == QuestTriggerType.QuestKey && questState.HasActiveQuest )
                {
                    // GetNextKey returns null when this trigger should not hold a key. Otherwise
                    // the key prefab is spawned here and given its key info, so the spawned object
                    // knows which key it is.
                    var nextQuestKey = questState.GetNextKey(this);
                    if (nextQuestKey == null) return false;

                    var spawnedKey = questState.ActiveQuest.SpawnQuestObject(nextQuestKey.keyPrefab, transform, AdventureMap.Instance);
                    var key = spawnedKey.GetComponent<QuestKeyObject>();
                    if (key == null)
                        throw new MissingComponentException("Quest key object " + spawnedKey + " needs to have 'QuestKeyObject' component!");

                    key.KeyInfo = nextQuestKey;
                    return true;
                }

            }
            catch (Exception e)
            {
                // Any exception, including a missing QuestKeyObject or QuestLockObject component,
                // is logged and the method returns false.
                Debug.LogError("Error while triggering " + TriggerType + " " + gameObject.name + ": " + e);
            }

            return false;
        }

        /// <summary>
        /// Spawns the active quest's lock prefab here once GetLock approves this trigger; it throws
        /// when the prefab lacks QuestLockObject, which OnActivate catches.
        /// </summary>
        internal bool SpawnQuestLock()
        {
            var questState = AdventureState.Instance.QuestState;


            if (!questState.GetLock(this)) return false;

            var spawnedLock = questState.ActiveQuest.SpawnQuestObject(questState.ActiveQuest.asset.questLockPrefab, transform, AdventureMap.Instance);
            var lockObj = spawnedLock.GetComponent<QuestLockObject>();
            if (lockObj == null)
                throw new MissingComponentException("Quest lock object " + spawnedLock + " needs to have 'QuestLockObject' component!");

            return true;
        }


        /// <summary>
        /// Call from Component.SerializeBytes().
        /// </summary>
        public override byte[] SerializeBytes()
        {
            // One byte: 1 when used, 0 otherwise. DeserializeBytes reads only the first byte and
            // treats any value other than 1 as unused.
            return new byte[] { TriggerUsed ? (byte)1 : (byte)0 };
        }

        /// <summary>
        /// Call from Component.DeserializeBytes().
        /// </summary>
        public override void DeserializeBytes(byte[] bytes)
        {
            TriggerUsed = (bytes[0] == 1);
        }

        /// <summary>
        /// Check if the quest trigger belongs to the next possbile sub-objective,
        /// thus still blocking progress onwards towards the goal.
        /// </summary>
        public bool IsQuestTriggerBlockingPath()
        {
            // Without an active quest, a gate blocks while its quest is available.
            if (!AdventureState.Instance.QuestState.HasActiveQuest)
                return TriggerType == QuestTriggerType.QuestGate && AdventureState.Instance.QuestState.QueryQuestAvailable(this);

            // Quest gate blocks path while the quest is not completed.
            if (TriggerType == QuestTriggerType.QuestGate)
            {
                // While a quest runs, every gate counts as blocking, whichever quest it belongs
                // to.
                return true;
            }
            // Quest key blocks path if it is proceed trigger (the spawned key) and not collected yet.
            else if (TriggerType == QuestTriggerType.QuestKey)
            {
                var quest = AdventureState.Instance.QuestState.ActiveQuest;
                if (quest == null || quest.asset == null) return false;

                // A key blocks only while the quest is in progress and the quest state would place
                // a key at this trigger.
                return quest.CurrentPhase == QuestState.QuestPhase.InProgress
                    && AdventureState.Instance.QuestState.WillSpawnKeyHere(this);
            }

            return false;
        }
    }
}
