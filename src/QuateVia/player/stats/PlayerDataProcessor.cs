/*
 * Runs registered listeners over a player's mini logs and their trials, then serializes the
 * player's alerts into the progress overview. Listeners sit in a backwards list, walked from the
 * last log to the first, or a forwards list, walked from the first; the backwards pass runs first.
 * A listener stops receiving one kind of callback (log start, trial or log end) by returning
 * false, tracked in three reusable done arrays indexed like the listener list. Begin and end
 * notifications go to every listener of a pass, even when the walk stops early.
 */
using QuateVia.player.stats;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.player.stats
{
    public class PlayerDataProcessor
    {
        /// <summary>
        /// Per-listener stop flags, indexed by position in the list being processed and reused
        /// across both passes and across calls.
        /// </summary>
        private bool[] trialListenersDone;
        private bool[] LogListenersDone;
        private bool[] LogEndedListenersDone;

        /// <summary>
        /// A listener is in at most one of these lists, because AddListener checks both before
        /// adding.
        /// </summary>
        private readonly List<IProcessPlayerData> listenersBackWards = new List<IProcessPlayerData>();
        private readonly List<IProcessPlayerData> listenersForwards = new List<IProcessPlayerData>();

        public PlayerDataProcessor()
        {
        }

        /// <summary>
        /// Listeners go to the backwards list by default; a duplicate only logs a warning and keeps
        /// the existing registration, even if its direction differs.
        /// </summary>
        public void AddListener(IProcessPlayerData listener, bool backwards = true)
        {
            if (listenersBackWards.Contains(listener) || listenersForwards.Contains(listener))
            {
                Debug.LogWarning("Trying to add already existing data processing listener: " + listener.GetType());
                return;
            }

            if (backwards)
            {
                listenersBackWards.Add(listener);
            }
            else
            {
                listenersForwards.Add(listener);
            }
        }

        public void RemoveListener(IProcessPlayerData listener)
        {
            listenersBackWards.Remove(listener);
            listenersForwards.Remove(listener);
        }

        /// <summary>
        /// Backwards listeners finish completely before forwards listeners begin, and alerts are
        /// serialized only after both passes.
        /// </summary>
        public void ProcessPlayerData(Player player)
        {
            ProcessDataForListeners(player, listenersBackWards, true);
            ProcessDataForListeners(player, listenersForwards, false);
            player.Alerts.SerializeTo(player.progressOverview);
        }

        private void ProcessDataForListeners(Player player, List<IProcessPlayerData> listeners, bool backwards)
        {
            // An empty list skips the whole pass, including the progress overview load and the
            // begin and end notifications.
            if (listeners.Count <= 0) return;

            var logs = player.MiniLogs.miniLogs;

            // create progress overview if it doesn't exist
            if (player.progressOverview == null)
            {
                player.LoadLocalProgressOverview(true);
            }

            // inform listeners data processing will begin
            for (int l = 0; l < listeners.Count; l++)
            {
                listeners[l].OnPlayerDataProcessBegin(player);
            }

            // Each callback kind starts with every listener active; the counts fall as listeners
            // return false.
            int trialListenersCount = listeners.Count;
            int LogListenersCount = listeners.Count;
            int LogEndedListenersCount = listeners.Count;
            InitializeListenersDone(ref trialListenersDone, trialListenersCount);
            InitializeListenersDone(ref LogListenersDone, LogListenersCount);
            InitializeListenersDone(ref LogEndedListenersDone, LogEndedListenersCount);
            if (logs != null)
            {
                if (backwards)
                {
                    for (int i = logs.Count - 1; i >= 0; i--)
                    {
                        var log = logs[i];

                        LogListenersCount = ProcessLog(player, listeners, LogListenersCount, log, false, LogListenersDone);
                        // Checked after this log's start callbacks, so remaining start listeners
                        // still see the log; if all three counts are zero, the walk stops before
                        // this log's trials and end callbacks.
                        if (trialListenersCount <= 0 && LogListenersCount <= 0 && LogEndedListenersCount <= 0) break;

                        for (int t = log.trials.Count - 1; t >= 0; t--)
                        {
                            trialListenersCount = ProcessTrial(player, listeners, trialListenersCount, log, log.trials[t]);
                            // Stops this log's trials once no listener wants trials; later logs
                            // then break here after one pass over listeners whose flags are all
                            // set.
                            if (trialListenersCount <= 0) break;
                        }

                        // End callbacks still run for this log even when its trial loop stopped
                        // early.
                        LogEndedListenersCount = ProcessLog(player, listeners, LogEndedListenersCount, log, true, LogEndedListenersDone);
                    }
                }
                else
                {
                    for (int i = 0; i < logs.Count; i++)
                    {
                        var log = logs[i];

                        LogListenersCount = ProcessLog(player, listeners, LogListenersCount, log, false, LogListenersDone);
                        if (trialListenersCount <= 0 && LogListenersCount <= 0 && LogEndedListenersCount <= 0) break;

                        for (int t = 0; t < log.trials.Count; t++)
                        {
                            trialListenersCount = ProcessTrial(player, listeners, trialListenersCount, log, log.trials[t]);
                            if (trialListenersCount <= 0) break;
                        }

                        LogEndedListenersCount = ProcessLog(player, listeners, LogEndedListenersCount, log, true, LogEndedListenersDone);
                    }
                }
            }

            // inform listeners data processing was finished
            for (int l = 0; l < listeners.Count; l++)
            {
                listeners[l].OnPlayerDataProcessEnd(player);
            }
        }

        /// <summary>
        /// Reallocates only when the array is too short; otherwise clears every slot, including
        /// slots beyond count left from a larger earlier list.
        /// </summary>
        private static void InitializeListenersDone(ref bool[] listenersDone, int count)
        {
            if (listenersDone == null || listenersDone.Length < count)
            {
                listenersDone = new bool[count];
            }
            for (int i = 0; i < listenersDone.Length; i++)
            {
                listenersDone[i] = false;
            }
        }

        /// <summary>
        /// Sends the start callback, or the end callback when ended is true, to each listener not
        /// yet marked in listenersDone; a false result marks it and lowers the count, so 3 active
        /// listeners with one returning false gives 2.
        /// </summary>
        private int ProcessLog(Player player, List<IProcessPlayerData> listeners, int activeListenersCount, Protobuf.Logging.ProtoMiniLog log, bool ended, bool[] listenersDone)
        {
            for (int i = 0; i < listeners.Count; ++i)
            {
                if (!listenersDone[i])
                {
                    bool resultContinue;
                    if (ended)
                    {
                        resultContinue = listeners[i].OnPlayerDataEndProcessLog(player, log);
                    }
                    else
                    {
                        resultContinue = listeners[i].OnPlayerDataProcessLog(player, log);
                    }
                    if (!resultContinue)
                    {
                        listenersDone[i] = true;
                        --activeListenersCount;
                    }
                }
            }
            return activeListenersCount;
        }

        /// <summary>
        /// Works like ProcessLog for a single trial, but always uses the trialListenersDone field,
        /// so that array must already be reset for the current listener list.
        /// </summary>
        private int ProcessTrial(Player player, List<IProcessPlayerData> listeners, int activeListenersCount, Protobuf.Logging.ProtoMiniLog log, Protobuf.Logging.ProtoMiniLogTrial trial)
        {
            for (int i = 0; i < listeners.Count; ++i)
            {
                if (!trialListenersDone[i])
                {
                    var resultTrialContinue = listeners[i].OnPlayerDataProcessTrial(player, trial, log);
                    if (!resultTrialContinue)
                    {
                        trialListenersDone[i] = true;
                        --activeListenersCount;
                    }
                }
            }
            return activeListenersCount;
        }
    }
}
