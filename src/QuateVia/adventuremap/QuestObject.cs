/*
 * Abstract base for map objects bound to one quest: it keeps the quest ID, the path node to open
 * and a completed flag, and saves them as bytes for the map's save system. Subclasses implement
 * OnActivate, as QuestLockObject does by calling SanityCheck and then DisplayQuestText, both of
 * which go through the QuestState held by AdventureState.Instance. Start fires the UnityEvents
 * that match the current quest state, so listeners can set up the scene to fit it.
 */
using System.Diagnostics;
using System.IO;
using QuateVia;
using QuateVia.adventuremap.serialization;
using UnityEngine;
using UnityEngine.Events;
using Debug = UnityEngine.Debug;

namespace QuateVia.adventuremap
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(MapObjectClickable))]
    public abstract class QuestObject : SaveableScript
    {
        [Tooltip("If true, quest object will remain in the world after the associated quest has been completed.")]
        public bool persistAfterQuestCompletion = false;

        public abstract void OnActivate();

        public string QuestID { get; set; }

        public int QuestPathNodeID { get; internal set; }

        public bool QuestCompleted { get; set; }

        /// <summary>
        /// Both properties read the shared quest state on every access instead of caching it.
        /// </summary>
        public bool HasActiveQuest { get { return AdventureState.Instance.QuestState.HasActiveQuest; } }

        public QuestState.Quest ActiveQuest { get { return AdventureState.Instance.QuestState.ActiveQuest; } }

        public bool QuestInError { get; protected set; }
        
        [Header("Quest Events")]

        public UnityEvent onQuestCompleted = new UnityEvent();
        public UnityEvent onNeedToOpenLock = new UnityEvent();
        public UnityEvent onKeyCollected = new UnityEvent();
        public UnityEvent onAllKeysCollected = new UnityEvent();

        private void Awake()
        {

        }

        /// <summary>
        /// Each event is checked on its own, so several can fire in one Start; ActiveQuest is read
        /// only after HasActiveQuest is true.
        /// </summary>
        protected virtual void Start()
        {
            if (QuestCompleted && onQuestCompleted != null) onQuestCompleted.Invoke();
            if (HasActiveQuest && ActiveQuest.CurrentPhase == QuestState.QuestPhase.NeedToOpenLock && onNeedToOpenLock != null) onNeedToOpenLock.Invoke();
            if (HasActiveQuest && ActiveQuest.AreAllKeysCompleted() && onAllKeysCollected != null) onAllKeysCollected.Invoke();
        }

        private void OnDestroy()
        {

        }

        /// <summary>
        /// Call with null both portraits to show "NPC mumbles to himself".
        /// </summary>
        protected void DisplayQuestText(string text, GameObject leftPortraitTarget, GameObject rightPortraitTarget, DefaultDelegate conversationEndCallback = null)
        {
            AdventureState.Instance.QuestState.DisplayQuestText(text, leftPortraitTarget, rightPortraitTarget, conversationEndCallback);
        }

        /// <summary>
        /// Looks up the map object whose ID is stored in QuestPathNodeID and asks AdventureState to
        /// queue a level for it; a missing node is logged and nothing is queued.
        /// </summary>
        internal void OpenPath()
        {
            var otherNode = AdventureMap.Instance.FindMapObjectByID(QuestPathNodeID);
            if (otherNode == null)
            {
                Debug.LogError("Did't find path node with ID " + QuestPathNodeID + " connected to quest object " + gameObject, gameObject);
                return;
            }

            AdventureState.Instance.QueueLevelCreation(otherNode);
        }


        /// <summary>
        /// Returns true only when this object's quest is not completed, a quest is active, and that
        /// quest's asset ID equals QuestID; the last two failures are logged.
        /// </summary>
        protected bool SanityCheck()
        {
            if (QuestCompleted) return false;

            if (!HasActiveQuest)
            {
                Debug.LogError("No active quest when activating " + gameObject);
                return false;
            }

            if (ActiveQuest.asset.questId != QuestID)
            {
                Debug.LogError("Active quest is " + ActiveQuest.asset.questId + ", but activated quested object " + gameObject + " expects " + QuestID);
                return false;
            }

            return true;
        }



        /// <summary>
        /// Call from Component.SerializeBytes().
        /// </summary>
        public override byte[] SerializeBytes()
        {
            using (var ms = new MemoryStream())
            {
                using (var writer = new BinaryWriter(ms))
                {
                    // Layout: one version byte (0), the quest ID string (empty when unset), the
                    // completed flag, then the path node ID as a 32-bit int; DeserializeBytes
                    // reads them in the same order.
                    writer.Write((byte)0); //version
                    if (string.IsNullOrEmpty(QuestID))
                    {
                        UnityEngine.Debug.LogError("QuestID is null for quest object " + this.name + ", this should not happen!?");

                        writer.Write(string.Empty);
                    }
                    else
                        writer.Write(QuestID);
                    writer.Write(QuestCompleted);
                    writer.Write(QuestPathNodeID);
                }

                return ms.ToArray();
            }
        }

        /// <summary>
        /// Call from Component.DeserializeBytes().
        /// </summary>
        public override void DeserializeBytes(byte[] bytes)
        {
            using (var ms = new MemoryStream(bytes))
            {
                using (var reader = new BinaryReader(ms))
                {
                    // The version byte is read only to advance the stream; every layout is parsed
                    // the same way.
                    reader.ReadByte(); //version

                    QuestID = reader.ReadString();
                    QuestCompleted = reader.ReadBoolean();
                    QuestPathNodeID = reader.ReadInt32();
                }
            }
        }

    }
}
