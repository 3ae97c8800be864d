/*
 * Drives the quest-giver object. On activation it shows the text for the active quest's current
 * phase and moves the phase on where the intro is the deciding visit. A first visit moves
 * ReadyToStart to InProgress; after the conversation it opens the path and can hide the object.
 * For fetch quests in ReadyToTurnIn, the visit either moves on to NeedToOpenLock or ends the
 * quest, depending on lockMustBeVisited. Once the quest is completed, it shows only the
 * later-visit text.
 */
using QuateVia.adventuremap.serialization;

namespace QuateVia.adventuremap
{
	public class QuestIntroObject : QuestObject {
		public bool hideAfterStarted;

		public override void OnActivate()
		{
			// With no quest asset collection or no matching asset, a completed quest shows
			// nothing.
			if (QuestCompleted)
			{
				QuestState questState = AdventureState.Instance.QuestState;
				if (questState.questAssets != null)
				{
					QuestAsset questAsset = questState.questAssets.GetQuestAsset(QuestID);
					if (questAsset != null)
					{
						DisplayQuestText(questAsset.GetCompletionTextIntro(), 
							null, gameObject, null);
					}
				}

				return;
			}

			if (!SanityCheck())
				return;

			switch (ActiveQuest.CurrentPhase)
			{
				case QuestState.QuestPhase.ReadyToStart:
					// The phase changes before the text is shown, so clicking again during the
					// conversation gets the in-progress text instead of starting the quest twice.
					this.ActiveQuest.CurrentPhase = QuestState.QuestPhase.InProgress;
					DisplayQuestText(ActiveQuest.asset.GetIntroText(), null, gameObject, OnConversationDone);
					break;

				case QuestState.QuestPhase.InProgress:
					DisplayQuestText(ActiveQuest.asset.GetIntroInProgressText(), null, gameObject, null);
					break;

				case QuestState.QuestPhase.ReadyToTurnIn:
					DisplayQuestText(ActiveQuest.asset.GetIntroReadyToTurnInText(), null, gameObject, null);

					// If fetch quest, player needs to open the lock
					if (ActiveQuest.asset.isFetchQuest)
					{
						// Non-fetch quests only show text here; their phase is moved on by the key
						// objects.
						if (ActiveQuest.asset.lockMustBeVisited)
						{
							ActiveQuest.CurrentPhase = QuestState.QuestPhase.NeedToOpenLock;
						}
						else
						{
							AdventureState.Instance.QuestState.EndQuest(gameObject);
						}
					}
					
					break;
					
				case QuestState.QuestPhase.NeedToOpenLock:
					DisplayQuestText(ActiveQuest.asset.GetIntroNeedToOpenLockText(), null, gameObject, null);
					break;
				
				default:
					break;
			}
		}

		/// <summary>
		/// Runs only after the intro conversation ends, so the object stays visible while its text
		/// is on screen.
		/// </summary>
		private void OnConversationDone() {
			OpenPath();
			if (hideAfterStarted) {
				gameObject.SetActive(false);
			}
		}
	}
}
