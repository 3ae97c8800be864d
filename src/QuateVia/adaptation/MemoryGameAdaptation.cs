/*
 * Builds memory-matching trials in which each picked pool item appears twice: once as an image
 * item and once as a text item with its own sound, with all items shuffled together.
 * SetupAdaptation reads and clamps the pair range and sets how many trials there are. SetContent
 * supplies the item pool. Each GetNextTrialInternal call uses up one trial, and TrialFinished adds
 * one pair, so successive trials grow from the first pair count to the last.
 */
using QuateVia.game;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.adaptation
{
	public class MemoryGameAdaptation : AdaptationBase
	{
		public enum AdaptationParams
		{
			[Template(typeof(int))]
			firstTrialPairs,
			[Template(typeof(int))]
			lastTrialPairs

		}

		private int firstTrialPairs = 2;

		private int lastTrialPairs = 5;

		private int currentPairs;

		private int trialsLeft;

		private List<TrialItem> itemPool;

		public MemoryGameAdaptation() : base()
		{
		}

		public override Trial GetNextTrialInternal()
		{
			// No trial is produced when content was never set or is empty, or when every trial of
			// the range has been handed out.
			if (this.itemPool == null || this.itemPool.Count <= 0 || this.trialsLeft <= 0)
			{
				return null;
			}
			Trial trial = new Trial();
			trial.IsMultipleChoice = true;
			// Picks come from a copy, so removing a picked item keeps pairs unique within the
			// trial without shrinking the pool. A pool smaller than currentPairs simply yields
			// fewer pairs.
			List<TrialItem> list = new List<TrialItem>(this.itemPool);
			for (int i = 0; i < this.currentPairs && list.Count > 0; i++)
			{
				int index = UnityEngine.Random.Range(0, list.Count);
				TrialItem poolItem = list[index];
				list.RemoveAt(index);
				TrialItem imageItem = new TrialItem(poolItem.name, null, poolItem.Image);
				// The "txt_" prefix keeps the text item's name distinct from the image item built
				// from the same pool entry.
				TrialItem textItem = new TrialItem("txt_" + poolItem.name, poolItem.RichText, null);
				textItem.presetSoundName = ((!string.IsNullOrEmpty(poolItem.presetSoundName)) ? poolItem.presetSoundName : poolItem.name);
				textItem.InitItemSound(true);
				imageItem.FindImage(base.level.settings.trialSettings.imageFolder);
				trial.AddItem(imageItem);
				trial.AddItem(textItem);
			}
			trial.Items.Shuffle<TrialItem>();
			this.trialsLeft--;
			return trial;
		}

		public override int GetTrialsLeft(bool includePracticeTrials = true)
		{
			return this.trialsLeft;
		}

		public override void SetContent(IList<string> content)
		{
			this.itemPool = (List<TrialItem>)base.ParseItemList(content);
		}

		public override void SetupAdaptation()
		{
			this.firstTrialPairs = this.level.adaptationSettings.GetAdaptationParam<int>(MemoryGameAdaptation.AdaptationParams.firstTrialPairs, this.firstTrialPairs);
			this.lastTrialPairs = this.level.adaptationSettings.GetAdaptationParam<int>(MemoryGameAdaptation.AdaptationParams.lastTrialPairs, this.lastTrialPairs);
			// Both ends are forced into 2..5 and then ordered. For example, a configured first of
			// 6 and last of 3 become 5 and 3, which the swap turns into 3 and 5.
			this.firstTrialPairs = Mathf.Clamp(this.firstTrialPairs, 2, 5);
			this.lastTrialPairs = Mathf.Clamp(this.lastTrialPairs, 2, 5);
			if (this.firstTrialPairs > this.lastTrialPairs)
			{
				int swap = this.firstTrialPairs;
				this.firstTrialPairs = this.lastTrialPairs;
				this.lastTrialPairs = swap;
			}
			this.currentPairs = this.firstTrialPairs;
			// With first 2 and last 5 this gives 4 trials of 2, 3, 4 and 5 pairs, because
			// TrialFinished adds one pair after each trial.
			this.trialsLeft = this.lastTrialPairs - this.firstTrialPairs + 1;
		}

		public override void TrialFinished(QuateVia.ingame.TrialResult trialResult, int answerClickedTimes)
		{
			// The pair count grows after every finished trial, whatever its result.
			this.currentPairs++;
		}
	}
}
