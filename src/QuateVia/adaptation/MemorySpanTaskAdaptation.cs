/*
 * Runs a span task in which each trial holds every content item, but only a random sequence of
 * them is played as sound between two beep instructions. The sequence gets correctOrder positions,
 * forward or reversed, while every other item keeps -1. Sequence length starts at two and grows by
 * one every two trials, over at most 10 trials. TrialFinished counts non-practice results in
 * blocks of two, and enough errors within a block end the level early; the level passes when more
 * than half of the counted trials were correct on the first try. SetContent has to run before
 * GetNextTrialInternal, which reads allItems without a null check.
 */
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.sound;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.adaptation
{
	public class MemorySpanTaskAdaptation : AdaptationBase
	{
		public enum AdaptationParams
		{
			[Template(typeof(bool))]
			backwards,
			[Template(typeof(bool))]
			fixedOrderItems,
			[Template(typeof(int))]
			maxWrongAnswers

		}

		private IList<TrialItem> allItems;

		private bool backwards = true;

		private bool fixedOrderItems = true;

		private int maxWrongAnswersLimit = 2;

		private const int maxTrials = 10;

		private int trialsLeft;

		private int twoCounter;

		private int errorCounter;

		private RandomSound instructionsEndedAudioClip;

		private int passedTrialCounter;

		private int playedTrialCounter;

		private System.Random rand;

		public MemorySpanTaskAdaptation() : base()
		{
		}

		public override void SetupAdaptation()
		{
			this.passedTrialCounter = 0;
			this.playedTrialCounter = 0;
			this.errorCounter = 0;
			this.twoCounter = 0;
			this.trialsLeft = maxTrials;
			this.instructionsEndedAudioClip = TrialItem.FindItemSound("piip.ogg", "sound/effects/");
			this.backwards = this.levelSettings.adaptationSettings.GetAdaptationParam<bool>(MemorySpanTaskAdaptation.AdaptationParams.backwards, this.backwards);
			this.fixedOrderItems = this.levelSettings.adaptationSettings.GetAdaptationParam<bool>(MemorySpanTaskAdaptation.AdaptationParams.fixedOrderItems, this.fixedOrderItems);
			this.maxWrongAnswersLimit = this.levelSettings.adaptationSettings.GetAdaptationParam<int>(MemorySpanTaskAdaptation.AdaptationParams.maxWrongAnswers, this.maxWrongAnswersLimit);
			// The fixed seed makes every setup draw the same sequence picks and shuffles.
			this.rand = new System.Random(100);
		}

		public override Trial GetNextTrialInternal()
		{
			if (this.allItems.Count == 0)
			{
				return null;
			}
			if (this.trialsLeft <= 0)
			{
				return null;
			}
			Trial trial = new Trial();
			trial.AddSoundInstruction(this.instructionsEndedAudioClip);
			List<TrialItemWithOrder> unpickedItems = new List<TrialItemWithOrder>(this.allItems.Count);
			// Content is walked from the end, so trial items sit in reverse content order unless
			// they are shuffled later. Each item is wrapped fresh, with -1 marking it as not part
			// of the sequence.
			for (int i = this.allItems.Count - 1; i >= 0; i--)
			{
				TrialItemWithOrder item = new TrialItemWithOrder(this.allItems[i]);
				if (!string.IsNullOrEmpty(item.Image))
				{
					item.itemType = ItemType.TEXT;
				}
				item.correctOrder = -1;
				unpickedItems.Add(item);
				trial.AddItem(item);
			}
			// Length is 2 plus one for each two trials already used, capped by the item count. For
			// example, trialsLeft 10 or 9 gives 2, 8 or 7 gives 3, and 1 gives 6.
			int sequenceLength = Math.Min(2 + (maxTrials - this.trialsLeft) / 2, unpickedItems.Count);
			int pickedCount = 0;
			while (unpickedItems.Count > 0 && pickedCount < sequenceLength)
			{
				int index = this.rand.Next(unpickedItems.Count);
				TrialItemWithOrder pickedItem = unpickedItems[index];
				unpickedItems.RemoveAt(index);
				// In backwards mode the first item played gets the last position; with a length of
				// 3 the picks get 2, 1, 0.
				pickedItem.correctOrder = ((!this.backwards) ? pickedCount : (sequenceLength - pickedCount - 1));
				trial.AddSoundInstruction(pickedItem.ItemSounds);
				pickedCount++;
			}
			if (!this.fixedOrderItems)
			{
				// The shuffle uses the same seeded generator, so the layout is repeatable as well.
				trial.Items.Shuffle(this.rand);
			}
			trial.AddSoundInstruction(this.instructionsEndedAudioClip);
			this.trialsLeft--;
			return trial;
		}

		public override void TrialFinished(QuateVia.ingame.TrialResult trialResult, int answerClickedTimes)
		{
			// A cancelled trial counts toward nothing, although its trialsLeft decrement has
			// already happened.
			if (trialResult == QuateVia.ingame.TrialResult.Canceled)
			{
				return;
			}
			if (!this.activeTrial.practiceTrial)
			{
				this.playedTrialCounter++;
				if (trialResult != QuateVia.ingame.TrialResult.CorrectOnFirst)
				{
					// Errors are counted only within the current two-trial block, because the
					// counter is cleared whenever twoCounter reaches 2. With the default limit of
					// 2, missing both trials of a block ends the level.
					this.errorCounter++;
					if (this.errorCounter == this.maxWrongAnswersLimit)
					{
						this.trialsLeft = 0;
					}
				}
				else
				{
					this.passedTrialCounter++;
				}
				this.twoCounter++;
				if (this.twoCounter == 2)
				{
					this.twoCounter = 0;
					this.errorCounter = 0;
				}
			}
		}

		public override void SetContent(IList<string> content)
		{
			this.allItems = base.ParseItemList(content);
			foreach (TrialItem item in this.allItems)
			{
				item.InitItemSound(true);
			}
		}

		public override int GetTrialsLeft(bool includePracticeTrials = true)
		{
			return this.trialsLeft;
		}

		public override bool IsLevelPassed()
		{
			// For example, 4 first-try passes out of 6 played trials passes, while 3 out of 6 does
			// not. With nothing played, 0 > 0 is false.
			return this.passedTrialCounter > this.playedTrialCounter * 0.5f;
		}
	}
}
