using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.adventuremap
{

	[CreateAssetMenu(fileName = "QuestAssets", menuName = "Adventure Map/Quest assets map")]
	public class QuestAssets : ScriptableObject
	{
		[SerializeField]
		QuestAsset[] questAssets;

		/// <summary>Returns the quest assets as a list.</summary>
		/// <param name="list">This list is cleared and populated with the quest assets.
		/// If this is null, a new list is instantiated.</param>
		public void GetQuestAssetsAsList(ref List<QuestAsset> list)
		{
			if (list == null)
				list = new List<QuestAsset>(questAssets);
			else
			{
				list.Clear();
				list.AddRange(questAssets);
			}
		}

		/// <summary>
		/// Null and empty IDs both throw ArgumentNullException. An unknown ID returns null.
		/// </summary>
		public QuestAsset GetQuestAsset(string questID)
		{
			if (string.IsNullOrEmpty(questID))
				throw new ArgumentNullException("questID", "Cannot be empty/null!");

			if (questAssets == null || questAssets.Length <= 0)
				return null;

			foreach (QuestAsset c in questAssets)
			{
				// Exact, case-sensitive comparison. The first matching asset wins.
				if (c.questId == questID)
					return c;
			}

			return null;
		}
	}
}
