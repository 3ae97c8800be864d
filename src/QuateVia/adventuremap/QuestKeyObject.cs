using System;
using System.IO;
using QuateVia.adventuremap.serialization;

namespace QuateVia.adventuremap
{

	public class QuestKeyObject : QuestObject
	{
		private bool keyCollected;

		public QuestKeyInfo KeyInfo { get; set; }

		protected override void Start()
		{
			// keyCollected is restored by DeserializeBytes before Start, so the collection effects
			// are replayed for a loaded object.
			if (keyCollected && onKeyCollected != null)
			{
				// Something went wrong with the last save and this object doesn't match the "keyCollected" 
				// recorded in the quest state, fix this object
				onKeyCollected.Invoke();
			}
			base.Start();
		}

		public override void OnActivate()
		{
			if (!SanityCheck())
				return;

			if (KeyInfo == null)
			{
				UnityEngine.Debug.LogError("KeyInfo not set for key object " + gameObject);
				return;
			}

			// keyCollected is set before the dialog, so a repeated click during the conversation
			// returns here.
			if (keyCollected || ActiveQuest.IsKeyCompleted(KeyInfo.keyID))
			{
				// already used this key. just go away
				// we get here in case dialogs are handled over big chase and player clicks the key object again
				// while conversation is still in progress
				return;
			}

			// The key state is recorded immediately, but the path opens only when the conversation
			// ends.
			ActiveQuest.keyStates[KeyInfo.keyID] = true;
			keyCollected = true;
			DisplayQuestText(KeyInfo.completionText, null, gameObject, OnConversationDone);
		}

		private void OnConversationDone()
		{
			OpenPath();

			ActiveQuest.NotifyKeyCollected();

			if (KeyInfo.hideAfterCompletion)
			{
				gameObject.SetActive(false);
			}

			if (ActiveQuest.AreAllKeysCompleted())
			{
				ActiveQuest.CurrentPhase = QuestState.QuestPhase.ReadyToTurnIn;

				// Fetch quests stay ReadyToTurnIn; other quests either wait for the lock or end at
				// once.
				if(!ActiveQuest.asset.isFetchQuest)
				{
					// If the lock must be visited, the player needs to open it; otherwise the quest ends here
					if (ActiveQuest.asset.lockMustBeVisited)
					{
						ActiveQuest.CurrentPhase = QuestState.QuestPhase.NeedToOpenLock;
					}
					else
					{
						AdventureState.Instance.QuestState.EndQuest(gameObject);
					}
				}
			}
		}

		public override byte[] SerializeBytes()
		{
			using (MemoryStream m = new MemoryStream())
			{
				using (BinaryWriter writer = new BinaryWriter(m))
				{
					byte[] baseData = base.SerializeBytes();
					MapSerialization.WriteBytesOrNull(writer, baseData);

					// The order is the base blob, the key ID string, then the flag;
					// DeserializeBytes reads in the same order.
					writer.Write(KeyInfo.keyID);
					writer.Write(keyCollected);
				}
				return m.ToArray();
			}
		}

		public override void DeserializeBytes(byte[] bytes)
		{
			using (MemoryStream m = new MemoryStream(bytes))
			{
				using (BinaryReader reader = new BinaryReader(m))
				{
					// Any failure flags the object as QuestInError; fields set before the failure
					// keep their new values.
					try
					{
						byte[] baseData = MapSerialization.ReadBytesOrNull(reader);
						base.DeserializeBytes(baseData);

						string key = reader.ReadString();

						QuestState.Quest activeQuest = ActiveQuest;
						if (activeQuest == null)
							throw new NullReferenceException("Active quest is null, can't get " +
							                                 "quest key data for key object " + gameObject);

						// Key info comes from the active quest, so loading needs that quest to be
						// active.
						KeyInfo = ActiveQuest.GetQuestKeyInfo(key);

						if (KeyInfo == null)
							throw new System.InvalidOperationException("Didn't find key info with ID " + key);

						keyCollected = reader.ReadBoolean();
					}
					catch (System.Exception e)
					{
						UnityEngine.Debug.LogError("Unable to deserialize quest key object, exception: " + e);
						QuestInError = true;
					}
				}
			}
		}
	}
}
