/*
 * Level choosers decide which game levels the current player gets next, reading either
 * played-level results or recent mini logs through PlayerHandler.CurrentPlayer.
 * MonilukutaitoLevelChooser holds back passed levels played within six hours after the last Reset.
 * OptimalLevelChooser computes recent accuracy from mini logs before deferring to the base choice.
 * ReadAllLevelChooser first walks a chain of pretest streams, branching on results against limits,
 * and then gives the first unpassed level from the reached stream onward. SanatreeniLevelChooser
 * forces writing levels after two slow non-writing levels, and SpelEttLevelChooser mixes shuffled
 * letter and easy-word levels weighted by letter knowledge.
 */
using QuateVia.adaptation;
using QuateVia.Analysis;
using QuateVia.game;
using QuateVia.levelselector;
using QuateVia.levels;
using QuateVia.levels.generic;
using QuateVia.player;
using QuateVia.Protobuf.Logging;
using QuateVia.Protobuf.Player;
using System;
using System.Collections.Generic;

namespace QuateVia.levelchooser {

	public class MonilukutaitoLevelChooser : DefaultLevelChooser {

        /// <summary>
        /// Millisecond Unix timestamp; results stamped at or before it stop blocking a replay.
        /// </summary>
        private long resetTime;

        public MonilukutaitoLevelChooser() : base() { }

        public void Reset() {
            resetTime = DateTime.UtcNow.UnixTimeStampMilliSeconds();
        }
        protected override GameLevel GetNextPlayLevel(GameLevels levels) {
            // 6 * 60 * 60 * 1000 = 21,600,000 milliseconds.
            long replayThreshold = 6 * 60 * 60 * 1000; // 6h minimum for replays
            // The predicate runs per level, and the first level it accepts is chosen. For example,
            // a passed level whose newest post-reset result is 2 hours old is skipped, while one
            // whose results are all 7 hours old, or older than the reset, is offered again.
            GameLevel playLevel = levels.GetFirstApplicableLevel(unit => {
                PlayedLevels playedLevels = PlayerHandler.CurrentPlayer.playedLevels;
                bool isPassed = playedLevels.IsPassed(unit);
                if (isPassed) {
                    List<ProtoPlayedLevelResult> results = playedLevels.GetLevelResults(unit.FullName);
                    long now = DateTime.UtcNow.UnixTimeStampMilliSeconds();
                    foreach (ProtoPlayedLevelResult result in results) {
                        long timeSinceResult = now - result.timeStamp;
                        // if last play result is after reset time
                        // and play time was within threshold -> do not replay
                        // if there was no reset at all, default value is 0 -> works for all values in results
                        if (resetTime < result.timeStamp && timeSinceResult < replayThreshold) {
                            return false; 
                        }
                    }
                    return true; // all results were beyond threshold -> replay allowed
                } else {
                    return true; // all unpassed levels can be played
                }
            });
            // The match is handed out as a deep copy; null means no level qualified.
            return playLevel != null ? playLevel.DeepCopy() : null;
        }

    }

	public class OptimalLevelChooser : DefaultLevelChooser {

		public OptimalLevelChooser() : base() { }

		protected override GameLevel GetNextPlayLevel(GameLevels levels) {

            GameLevel nextLevel = null;
            List<ProtoMiniLog> miniLogs = PlayerHandler.CurrentPlayer.MiniLogs.miniLogs;
            // Averages at most the last 10 mini logs and stops at the first gap longer than 15
            // minutes.
            float averagePerformance = CalculatePerformance(miniLogs, 10, 15f);
			// At 80% or more, a non-null base choice is returned directly. Otherwise the base is
			// asked again and its result is deep-copied.
			if (averagePerformance >= 80f) {
				nextLevel = base.GetNextPlayLevel(levels);
				if (nextLevel != null) {
					return nextLevel;
				}
			}
			nextLevel = base.GetNextPlayLevel(levels);
			return nextLevel != null ? nextLevel.DeepCopy() : null;
		}

		private float CalculatePerformance(List<ProtoMiniLog> miniLogs, int maxLevels, float maxBreakMinutes) {
			float totalPercentages = 0f;
			int calculatedLevels = 0;
			long currentLastPointStamp = DateTime.UtcNow.UnixTimeStampMilliSeconds();
			// Walks from the newest log backwards over at most maxLevels entries, stopping at
			// index 0 for shorter lists.
			for (int i = miniLogs.Count-1; i >= miniLogs.Count-maxLevels && i >= 0; --i) {
				ProtoMiniLog log = miniLogs[i];
				// The first gap is measured from now and each later one from the start of the
				// newer counted log, so every step between level starts must stay within the
				// limit. For example, logs started 10 and 30 minutes ago give gaps of 10 and 20
				// minutes, so only the newest is counted.
				TimeSpan breakTime = new TimeSpan((currentLastPointStamp-log.startDate)*TimeSpan.TicksPerMillisecond);
				if (breakTime.TotalMinutes > maxBreakMinutes) {
					break; // Too long a break..
				}
				currentLastPointStamp = log.startDate;
				// For example, 8 correct out of 10 trials adds 80.
				float percentage = 100f*log.GetCorrectTrialCount()/log.trials.Count;
				totalPercentages += percentage;
				calculatedLevels++;
			}
			if (calculatedLevels > 0) {
				totalPercentages /= calculatedLevels;
			} else {
				// With no qualifying log, because the list is empty or the newest one is too old,
				// performance counts as 100%.
				totalPercentages = 100f;
			}
			
			return totalPercentages;
		}

	}


	public class ReadAllLevelChooser : DefaultLevelChooser {

        /// <summary>
        /// Both dictionaries are keyed by pretest stream name: one holds that stream's pretest
        /// levels in the order they were added, the other the branch to the next stream.
        /// </summary>
        private Dictionary<string, List<Pretest>> pretests;
        private Dictionary<string, PretestCondition> conditions;
        private List<string> streamNames;
        /// <summary>
        /// Stream of the first AddPretestLevel call, where the pretest chain starts.
        /// </summary>
        private string firstPretest;
        private GameLevelStream currentStream;
        /// <summary>
        /// Position in streamNames of the first non-pretest stream the chain reached;
        /// GetNextPlayLevel skips earlier streams. It stays 0 until set.
        /// </summary>
        private int startStreamIndex;

		public ReadAllLevelChooser() {
            pretests = new Dictionary<string, List<Pretest>>();
            conditions = new Dictionary<string, PretestCondition>();
        }

		public override List<GameLevel> FindNextPlayLevels(int preferredCount, IGenericModuleChooser genericModuleChooser, string[] restrictToLevels) {
			List<GameLevel> levelList = new List<GameLevel>();
			GameLevels levels = GameLevels.Instance;
            // The stream order is read once and reused for every later call.
            if (streamNames == null) {
                streamNames = levels.GetStreamNamesList();
            }
            int pretestsHandled = 0;

			PlayedLevels playedLevels = PlayerHandler.CurrentPlayer.playedLevels;
            GameLevel nextLevel = null;
            // The chain stops at a stream with no pretests (it becomes the start stream) or at a
            // stream with an untried pretest (that level is played). A stream whose tests are all
            // tried is left through its condition.
            if (pretests.Count > 0) {
                // Check if we need to show any pretest levels...
                currentStream = levels.GetStream(firstPretest).DeepCopy();
                // At most pretests.Count + 1 streams are checked, so a condition chain that leads
                // back to an earlier stream cannot loop forever.
                while(pretestsHandled <= pretests.Count) {
                    UnityEngine.Debug.Log("- checking stream " + currentStream.streamName + " (checked tests: " + pretestsHandled + "/" + pretests.Count + ")");
                    List<Pretest> tests = null;

                    if (!pretests.TryGetValue(currentStream.streamName, out tests)) {
                        startStreamIndex = streamNames.IndexOf(currentStream.streamName);
                        UnityEngine.Debug.Log(" -> Starting stream index: " + startStreamIndex + ", " + currentStream.streamName);
                        break;
                    }

                    foreach (Pretest test in tests) {
                        bool played = test.IsPlayed(playedLevels);
                        // The first untried test in add order is chosen. Any earlier attempt
                        // counts as played, even one with no stored result.
                        if (!played) {
                            nextLevel = levels.GetLevel(test.FullLevelName);
                            UnityEngine.Debug.Log("- going to play pretest level " + nextLevel.FullName);
                            break;
                        }
                    }
                    if (nextLevel == null) {
                        
                        // Okay, evaluate the condition to figure out next pretest...
                        string nextPretest = EvaluatePretestCondition(currentStream.streamName);
                        // Null comes back when no condition is registered for the stream, when the
                        // chosen branch field is empty, or when a result reads as unplayed.
                        if (string.IsNullOrEmpty(nextPretest)) {
                            UnityEngine.Debug.LogError("Pretest " + currentStream.streamName + " evaluated to null next stream!");
                            break;
                        }
                        GameLevelStream nextStream = levels.GetStream(nextPretest);
                        if (nextStream == null) {
                            UnityEngine.Debug.LogError("Didn't find next stream: " + nextPretest);
                            break;
                        }
                        currentStream = nextStream.DeepCopy();
                        pretestsHandled++;
                        continue;
                    } else {
                        break;
                    }
                }
            }

            // When the pretests give nothing to play, the regular choice starts from
            // startStreamIndex.
            if (nextLevel == null) {
    			nextLevel = GetNextPlayLevel(levels);
            }
			if (nextLevel == null) {
				return null;
			}
			// Levels without a game module get a generic one. With preferredCount above 1, that
			// many deep copies are filled and returned together; otherwise the single level is
			// filled and returned alone.
			if (nextLevel.settings.moduleSettings.gameModule == GameModule.None) {
				if (preferredCount > 1) {
					for (int i = 0; i < preferredCount; ++i) {
						levelList.Add(nextLevel.DeepCopy());
					}
					genericModuleChooser.ChooseGenericModules(levelList);
					return levelList;
				} else {
					genericModuleChooser.ChooseGenericModule(nextLevel);
				}
			}
			levelList.Add(nextLevel);
			return levelList;
		}

		protected override GameLevel GetNextPlayLevel(GameLevels levels) {
			GameLevel playLevel = levels.GetFirstApplicableLevel((unit) => {

                // A stream missing from streamNames gets -1 and is therefore skipped whenever
                // startStreamIndex is 0 or more.
                int idx = streamNames.IndexOf(unit.StreamName);
                if (idx < startStreamIndex) {
                    return false; // A not yet reached stream (pretest handling)
                }

				// Inactive level?
				if (unit.settings.inactive) {
					return false;
				}
				// Playable level?
				if (!IsLevelAllowed(unit.FullName)) {
					return false;
				}
				// If stream passed, do not give new, not yet passed levels
				return !PlayerHandler.CurrentPlayer.playedLevels.IsPassed(unit);
			});
			return playLevel != null ? playLevel.DeepCopy() : null;
		}

        /// <summary>
        /// Several pretests may share a stream and are checked in the order they were added.
        /// </summary>
        public void AddPretestLevel(string streamName, string levelName, int minLimit, int maxLimit) {
            Pretest pretest = new Pretest {
                streamName = streamName,
                levelName = levelName,
                minLimit = minLimit,
                maxLimit = maxLimit
            };
            List<Pretest> list = null;
            if (!pretests.TryGetValue(streamName, out list)) {
                list = new List<Pretest>();
            }
            list.Add(pretest);
            pretests[streamName] = list;
            if (firstPretest == null) {
                firstPretest = streamName;
            }
        }

        /// <summary>
        /// testName has to be the pretest's stream name, since EvaluatePretestCondition looks up
        /// both dictionaries with it. A later call for the same name replaces the condition.
        /// </summary>
        public void SetPretestCondition(string testName, string failStream, string successStream, string elseStream) {
            PretestCondition condition = new PretestCondition {
                failStream = failStream,
                successStream = successStream,
                elseStream = elseStream
            };
            conditions[testName] = condition;
        }

        private string EvaluatePretestCondition(string testName) {
            List<Pretest> tests = null;
            if (pretests.TryGetValue(testName, out tests)) {
                PretestCondition condition = null;
                if (!conditions.TryGetValue(testName, out condition)) {
                    UnityEngine.Debug.LogError("No pretest condition set for pretest '" + testName + "'!");
                    return null;
                }
                // Tests must all agree to give below or above. For example, Below and Below lead
                // to failStream, while Below and Above become WithinLimits and lead to elseStream.
                // Any unplayed test yields null.
                PretestResult combinedResult = PretestResult.Unplayed;
                foreach(Pretest t in tests) {
                    PretestResult result = t.GetPretestResult();
                    if (result == PretestResult.Unplayed) {
                        return null;
                    }
                    if (combinedResult == PretestResult.Unplayed) {
                        combinedResult = result;
                    } else if (combinedResult != result) {
                        combinedResult = PretestResult.WithinLimits;
                        break;
                    }
                }
                UnityEngine.Debug.Log(" -- pretest " + testName + " evaluates to " + combinedResult);
                // Figure out the next stream by test outcome
                if (combinedResult == PretestResult.BelowMinLimit) {
                    return condition.failStream;
                } else if (combinedResult == PretestResult.AboveMaxLimit) {
                    return condition.successStream;
                } else { // WithinLimits
                    return condition.elseStream;
                }
            }
            return null;
        }


        private class Pretest {
            public string streamName;
            public string levelName;
            public int minLimit;
            public int maxLimit;
            private string fullLevelName;

            /// <summary>
            /// The "stream:level" name is built on first use and cached.
            /// </summary>
            internal string FullLevelName {
                get {
                    if (fullLevelName == null) {
                        fullLevelName = streamName + ":" + levelName;
                    }
                    return fullLevelName;
                }
            }

            public PretestResult GetPretestResult() {
                PlayedLevels playedLevels = PlayerHandler.CurrentPlayer.playedLevels;
                if (playedLevels == null) {
                    return PretestResult.Unplayed;
                }

                ProtoPlayedLevelResult result = playedLevels.GetBestResult(FullLevelName);
                bool triedBefore = playedLevels.GetTimesTried(FullLevelName) > 0;

                // A level that was tried but has no best result counts as failing.
                if (result == null && triedBefore) {
                    UnityEngine.Debug.Log(" -- pretest " + levelName + " was likely skipped..");
                    return PretestResult.BelowMinLimit;
                }
                if (result == null) {
                    UnityEngine.Debug.Log(" -- pretest " + levelName + " is not yet played..");
                    return PretestResult.Unplayed;
                } else if (result.correct <= minLimit) {
                    UnityEngine.Debug.Log(" -- pretest " + levelName + " result: " + result.correct + " <= " + minLimit);
                    return PretestResult.BelowMinLimit;
                } else if (result.correct >= maxLimit) {
                    UnityEngine.Debug.Log(" ++ pretest " + levelName + " result: " + result.correct + " >= " + maxLimit);
                    return PretestResult.AboveMaxLimit;
                } else {
                    UnityEngine.Debug.Log(" +- pretest " + levelName + " result: " + minLimit + " < " + result.correct + " < " + maxLimit);
                    return PretestResult.WithinLimits;
                }
            }

            /// <summary>
            /// Only the try count decides; the best result is just logged.
            /// </summary>
            public bool IsPlayed(PlayedLevels playedLevels) {
                ProtoPlayedLevelResult result = playedLevels.GetBestResult(FullLevelName);
                bool triedBefore = playedLevels.GetTimesTried(FullLevelName) > 0;
                UnityEngine.Debug.Log("*** " + levelName + ".IsPlayed() : best result:" + result + ", tried:" + triedBefore);

                return triedBefore;
            }

        }

        private class PretestCondition {
            public string successStream;
            public string failStream;
            public string elseStream;
        }

        private enum PretestResult {
            Unplayed, BelowMinLimit, WithinLimits, AboveMaxLimit
        }
	}


    class SanatreeniLevelChooser : EkapeliAlkuLevelChooser {

        public SanatreeniLevelChooser(string letterStream, string wordStream, string fluencyStreamName, string auditoryDurationStreamName) : base(letterStream, wordStream, fluencyStreamName, auditoryDurationStreamName) { }

        public override List<GameLevel> FindNextPlayLevels(int preferredCount, IGenericModuleChooser genericModuleChooser, string[] restrictToLevels) {
            // Force writing levels if child likely off-task due to slow writing
            List<ProtoMiniLog> miniLogs = PlayerHandler.CurrentPlayer.MiniLogs.miniLogs;
            int slowLevelCount = 0;
            // Looks at the last two logs only, so a writing level is forced only when both ran
            // over 20 and neither name contains "Writing".
            for (int i = miniLogs.Count - 1; i >= 0 && i >= miniLogs.Count - 2; --i) {
                ProtoMiniLog lastLevelLog = miniLogs[i];
                // - if last level was a non-writing level the child was off-task
                if (lastLevelLog.GetLevelTime() > 20f && !lastLevelLog.levelName.Contains("Writing")) {
                    slowLevelCount++;
                    if (slowLevelCount >= 2) {
                        return GiveWritingLevel(preferredCount, genericModuleChooser, restrictToLevels);
                    }
                }
            }
            return base.FindNextPlayLevels(preferredCount, genericModuleChooser, restrictToLevels);
        }

        private List<GameLevel> GiveWritingLevel(int preferredCount, IGenericModuleChooser genericModuleChooser, string[] restrictToLevels) {
            UnityEngine.Debug.Log("Forcing a writing level");
            // The normal choice is computed only to learn which streams it would draw from; its
            // levels are then dropped in favour of writing levels from those streams, or from
            // every stream when it chose none.
            List<GameLevel> normalNextLevels = base.FindNextPlayLevels(preferredCount, genericModuleChooser, restrictToLevels);
            HashSet<string> streamNames = new HashSet<string>();
            foreach (GameLevel level in normalNextLevels) {
                streamNames.Add(level.StreamName);
            }
            IList<GameLevel> allLevels = new List<GameLevel>();
            GameLevels.Instance.GetLevelList(allLevels);
            List<GameLevel> writingLevels = new List<GameLevel>();
            foreach (GameLevel level in allLevels) {
                if (level.FullName.Contains("Writing") && (streamNames.Contains(level.StreamName) || streamNames.Count == 0)) {
                    writingLevels.Add(level.DeepCopy());
                }
            }
            // When those streams contain no writing level, every writing level in the game is
            // used.
            if (writingLevels.Count == 0) {
                foreach (GameLevel level in allLevels) {
                    if (level.FullName.Contains("Writing")) {
                        writingLevels.Add(level.DeepCopy());
                    }
                }
            }
            // The list holds every matching writing level rather than preferredCount entries.
            return writingLevels;
        }
    }


    class SpelEttLevelChooser : LevelChooser {

        private string easyWordStreamName;
        private string letterStreamName;

        public static bool ForceAutomaticReadingLevel { get; set; }

        public SpelEttLevelChooser(string letterStream, string easyWordStream) {
            letterStreamName = letterStream;
            easyWordStreamName = easyWordStream;
        }

        public virtual List<GameLevel> FindNextPlayLevels(int preferredCount, IGenericModuleChooser genericModuleChooser, string[] restrictToLevels) {
            GameLevels levels = GameLevels.Instance;

            // Both streams are copies trimmed to the restriction and shuffled, which varies the
            // first letter level and the order of equal-weight picks.
            GameLevelStream letterStream = HandleRestriction(levels.CopyStream(letterStreamName, true), restrictToLevels);
            GameLevelStream easyWordStream = HandleRestriction(levels.CopyStream(easyWordStreamName, true), restrictToLevels);
            if (letterStream != null) {
                letterStream.streamLevels.Shuffle();
            }
            if (easyWordStream != null) {
                easyWordStream.streamLevels.Shuffle();
            }

            List<GameLevel> list = new List<GameLevel>(preferredCount);

            // A letter counts as learned when its lower- or upper-case knowledge is at least 4.
            // For example, 15 of 20 letters gives a ratio of 0.75 and a word probability of 0.5,
            // while half or fewer gives 0.
            float currentWordProb = 0f;
            if (easyWordStream.streamLevels.Count > 0) {
                int learnedLetters = 0;
                string[] letters = GameSettings.generalSettings.letterScreenLetters;
                foreach (string letter in letters) {
                    float knowledge = PlayerKnowledge.GetItemKnowledge(letter.ToLowerInvariant());
                    float knowledgeCaps = PlayerKnowledge.GetItemKnowledge(letter.ToUpperInvariant());
                    float effective = Math.Max(knowledge, knowledgeCaps);
                    if (effective >= 4) {
                        learnedLetters++;
                    }
                }
                float ratio = (float)learnedLetters / letters.Length;
                currentWordProb = Math.Max(0, (ratio - 0.5f) * 2); // 50% -> 0.0 WordLevelProb, 100% -> 1.0 WordLevelProb
            }

            // Choose main game level & insert into list
            if (letterStream.streamLevels.Count > 0) {
                list.Add(letterStream.streamLevels[0]);
                letterStream.streamLevels.RemoveAt(0);
            }

            // Each pass either adds one level or, when the chosen stream is empty, adds nothing.
            // The 100-pass cap therefore ends the loop, and the list can end shorter than
            // preferredCount.
            for (int failsafe = 0; list.Count < preferredCount && failsafe < 100; ++failsafe) {
                GameLevelStream stream = letterStream;
                if (UnityEngine.Random.Range(0f, 1f) < currentWordProb) {
                    stream = easyWordStream;
                }

                // Weighted draw by levelProbabilityMultiplier. For example, weights 1, 2, 1 sum to
                // 4, and a draw of 2.5 passes the accumulated 1 and lands below 3, picking the
                // second level. Picked levels are removed, so none repeats within a call.
                float weightSum = 0f;
                for (int i = 0; i < stream.streamLevels.Count; ++i) {
                    float weight = stream.streamLevels[i].levelProbabilityMultiplier;
                    weightSum += weight;
                }
                float randomNum = UnityEngine.Random.Range(0f, weightSum);
                float accum = 0;
                for (int i = 0; i < stream.streamLevels.Count; ++i) {
                    float weight = stream.streamLevels[i].levelProbabilityMultiplier;
                    accum += weight;
                    if (randomNum < accum) {
                        list.Add(stream.streamLevels[i]);
                        stream.streamLevels.RemoveAt(i);
                        break;
                    }
                }
            }

            // Modules are chosen before the final shuffle, so the guaranteed letter level can end
            // up anywhere in the list.
            genericModuleChooser.ChooseGenericModules(list);

            list.Shuffle();

            return list;
        }

        /// <summary>
        /// Removes unlisted levels in place; the i-- step rechecks the element that shifted into
        /// the removed slot. A null restriction keeps every level.
        /// </summary>
        private GameLevelStream HandleRestriction(GameLevelStream gameLevelStream, string[] restrictToLevels) {
            if (restrictToLevels != null) {
                for (int i = 0; i < gameLevelStream.streamLevels.Count; ++i) {
                    bool isListed = false;
                    for (int j = 0; j < restrictToLevels.Length; ++j) {
                        if (restrictToLevels[j] == gameLevelStream.streamLevels[i].FullName) {
                            isListed = true;
                            break;
                        }
                    }
                    if (!isListed) {
                        gameLevelStream.streamLevels.RemoveAt(i);
                        i--;
                    }
                }
            }
            return gameLevelStream;
        }
    }

}
