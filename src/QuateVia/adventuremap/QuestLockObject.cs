/*
 * Handles clicks on a quest's lock object: it shows a text from the quest's data and, once the
 * lock may open, ends the quest through the shared quest state. It reads that state from
 * AdventureState.Instance.QuestState and relies on QuestObject.SanityCheck to confirm that the
 * active quest matches this object's QuestID.
 */
using QuateVia.adventuremap.serialization;
using UnityEngine;

namespace QuateVia.adventuremap
{
    public class QuestLockObject : QuestObject
    {
        public override void OnActivate()
        {
            QuestState questState = AdventureState.Instance.QuestState;
            // An already completed lock only repeats its completion text, which is looked up by
            // QuestID rather than through ActiveQuest.
            if (QuestCompleted)
            {
                // Lock opened
                if (questState.questAssets != null)
                {
                    QuestAsset qa = questState.questAssets.GetQuestAsset(QuestID);

                    if (qa != null)
                    {
                        DisplayQuestText(qa.GetCompletionTextLock(), null, gameObject);
                    }
                }

                return;
            }

            if (!SanityCheck())
            {
                return;
            }

            // The lock opens either when the phase already says so, or when the quest is not a
            // fetch quest and every key is done. The phase is then stored, so later clicks take
            // the first branch.
            if (ActiveQuest.CurrentPhase == QuestState.QuestPhase.NeedToOpenLock || (!ActiveQuest.asset.isFetchQuest && ActiveQuest.AreAllKeysCompleted())
                )
            {
                ActiveQuest.CurrentPhase = QuestState.QuestPhase.NeedToOpenLock;

                // With no completion texts, the lock text is shown first and EndQuest runs from
                // the dialog's end callback; otherwise EndQuest is called at once.
                if (ActiveQuest.asset.completionTexts == null || ActiveQuest.asset.completionTexts.Length <= 0)
                {
                    DisplayQuestText(ActiveQuest.asset.GetCompletionTextLock(), null, gameObject, () => {
                        AdventureState.Instance.QuestState.EndQuest(gameObject);
                    });
                }
                else
                {
                    AdventureState.Instance.QuestState.EndQuest(gameObject);
                }
            }
            else
            {
                DisplayQuestText(ActiveQuest.asset.GetLockedText(), null, gameObject);
            }
        }

    }
}
