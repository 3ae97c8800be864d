/*
 * Runs a started level trial by trial from the keyboard. Start builds the adaptation for the
 * level's module and a mini log. NextTrial asks the adaptation for each trial and logs it. Answer
 * records the result and reaction time, reports it back and moves on. End or Cancel then hands the
 * outcome to GameHandler. The adaptation field doubles as the running flag, and the Escape handler
 * is removed on every way out, including OnDestroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuateVia.adaptation;
using QuateVia.levels;
using QuateVia.Protobuf.Logging;
using UnityEngine;

namespace QuateVia.ingame
{
    /// <summary>
    /// Plays the level GameHandler started with the adaptation its module names: shows each trial (in the log) and takes
    /// its answer from the keyboard, Y right at the first try, N wrong; Escape cancels the level.
    /// </summary>
    public class LevelScreen : MonoBehaviour
    {
        /// <summary>
        /// Null while no level runs: before Start succeeds, and after End or Cancel. Update checks
        /// it, so no answers are taken then.
        /// </summary>
        private AdaptationBase adaptation;

        private ProtoMiniLog miniLog;

        /// <summary>
        /// The item names logged as the trial's target, in correct order when the trial has ordered
        /// items, otherwise the image items' names.
        /// </summary>
        private string target;

        /// <summary>
        /// Time.time when the trial was shown. An answer given 1.25 s later logs a reaction time of
        /// 1250 ms.
        /// </summary>
        private float trialStartTime;

        private void Start()
        {
            GameLevel level = GameHandler.Instance.CurrentLevel;
            // Without a started level the screen stays idle: the adaptation stays null, so Update
            // does nothing, and Escape is never subscribed.
            if (level == null)
            {
                Debug.LogError("No level was started");
                return;
            }
            // Any module other than MemorySpanTask, None included, is played with
            // MemoryGameAdaptation.
            adaptation = level.settings.moduleSettings.gameModule == GameModule.MemorySpanTask ? new MemorySpanTaskAdaptation() : new MemoryGameAdaptation();
            adaptation.level = level;
            adaptation.SetContent(level.content);
            // The level and its content are set before SetupAdaptation so the setup can use them.
            adaptation.SetupAdaptation();
            miniLog = new ProtoMiniLog { levelName = level.FullName, startDate = DateTime.UtcNow.UnixTimeStampMilliSeconds() };
            GInput.OnEscapePressedEvent += Cancel;
            NextTrial();
        }

        private void Update()
        {
            if (adaptation == null)
                return;
            if (GInput.GetKeyDown(KeyCode.Y))
                Answer(TrialResult.CorrectOnFirst);
            else if (GInput.GetKeyDown(KeyCode.N))
                Answer(TrialResult.Wrong);
        }

        private void OnDestroy()
        {
            GInput.OnEscapePressedEvent -= Cancel;
        }

        private void NextTrial()
        {
            Trial trial = adaptation.GetNextTrial();
            if (trial == null)
            {
                End();
                return;
            }
            // Only items with correctOrder of 0 or more count, sorted by it. Items with orders 2,
            // 0 and 1 give a target of the names in order 0, 1, 2.
            List<TrialItemWithOrder> order = trial.Items.OfType<TrialItemWithOrder>().Where(i => i.correctOrder >= 0).OrderBy(i => i.correctOrder).ToList();
            target = order.Count > 0 ? string.Join(" ", order.Select(i => i.name)) : string.Join(" ", trial.Items.Where(i => i.itemType == ItemType.IMAGE).Select(i => i.name));
            trialStartTime = Time.time;
            Debug.Log("Trial " + (miniLog.trials.Count + 1) + ": " + string.Join(" ", trial.Items.Select(i => i.itemType == ItemType.IMAGE ? "[" + (i.Image ?? i.name) + "]" : i.RichText))
                + (order.Count > 0 ? "; order: " : "; pairs: ") + target
                + (trial.soundInstructions.Count > 0 ? "; sounds: " + string.Join(" ", trial.soundInstructions.Select(s => s.GetClip().name)) : ""));
        }

        private void Answer(TrialResult result)
        {
            bool correct = result == TrialResult.CorrectOnFirst;
            Debug.Log(correct ? "Right" : "Wrong");
            // The trial's number is the count of logged trials plus one, so the entry is added
            // before the next trial is fetched and logged.
            miniLog.trials.Add(new ProtoMiniLogTrial { target = target, correct = correct, reactionTimeMs = (int)((Time.time - trialStartTime) * 1000f) });
            adaptation.TrialFinished(result, 1);
            NextTrial();
        }

        private void End()
        {
            GInput.OnEscapePressedEvent -= Cancel;
            miniLog.endDate = DateTime.UtcNow.UnixTimeStampMilliSeconds();
            bool passed = adaptation.IsLevelPassed();
            // Cleared before LevelFinished switches modules, so no key reaches this adaptation
            // again.
            adaptation = null;
            GameHandler.Instance.LevelFinished(passed, miniLog);
        }

        private bool Cancel()
        {
            // A null mini log makes GameHandler record nothing: the level is not passed and gives
            // no coins. The canceled trial is reported with a count of 0.
            GInput.OnEscapePressedEvent -= Cancel;
            adaptation.TrialFinished(TrialResult.Canceled, 0);
            adaptation = null;
            Debug.Log("Level canceled");
            GameHandler.Instance.LevelFinished(false, null);
            return true;
        }
    }
}
