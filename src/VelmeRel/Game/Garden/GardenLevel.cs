/*
 * Holds the running state of one garden level and the small data types around it. It tracks
 * remaining moves, goal progress, purchase and combo counters, and weighted spawn tables for
 * pieces and tile additions. Goals and spawn weights are filled through AddGoal and AddOccurance.
 * The scoring and move methods change state and then raise OnScoreUpdate so listeners can refresh.
 * The config classes resolve localized text with a fallback, and GardenSaveGame round-trips a
 * saved board through Unity's JsonUtility.
 */
using System.Collections.Generic;
using System;
using VelmeRel.Game.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

namespace VelmeRel.Game.Garden {
    [Serializable]
    public class GardenFeatureUnlock {
        public GardenFeature feature;
        public int unlockLevel;
    }

    [Serializable]
    public class GardenProduceConfig {
        public GardenProduceType type;
        public Sprite icon;
        public Sprite iconMini;
        public string levelText;
        public int levelI18n;
        /// <summary>
        /// When levelI18n is -1 no lookup is made. Otherwise the Localization.Get result is used,
        /// falling back to levelText only when that lookup returns null.
        /// </summary>
        public string LevelText {
            get {
                string text = null;
                if(levelI18n != -1) {
                    text = Localization.Get(levelI18n);
                }
                return text ?? levelText;
            }
        }
    }

    [Serializable]
    public class GardenRewardConfig {
        public GardenRewardType type;
        public GardenRewardRarity rarity;
        public Sprite icon;
        public string levelText;
        public string levelTextSub;   
        public int levelI18n;
        public int levelSubI18n;

        /// <summary>
        /// Same rule as the produce config: an id of -1 skips Localization.Get, and a null lookup
        /// result falls back to levelText.
        /// </summary>
        public string LevelText {
            get {
                string text = null;
                if (levelI18n != -1) {
                    text = Localization.Get(levelI18n);
                }
                return text ?? levelText;
            }
        }

        /// <summary>
        /// Follows the same rule with levelSubI18n and levelTextSub, independently of the main
        /// text.
        /// </summary>
        public string LevelTextSub {
            get {
                string text = null;
                if (levelSubI18n != -1) {
                    text = Localization.Get(levelSubI18n);
                }
                return text ?? levelTextSub;
            }
        }
    }

    public class GardenReward {
        public GardenRewardType type;
        public GardenRewardRarity rarity;
        /// <summary>
        /// A reward counts as a single item unless amount is set otherwise.
        /// </summary>
        public int amount = 1;
        public string unlockId;
    }

    /// <summary>
    /// amount is the progress so far and target the required total; a goal counts as met once
    /// amount &gt;= target, and AddGoal never stores a target below 1.
    /// </summary>
    public class GardenLevelGoal {
        public GardenProduceType produce;
        public int amount;
        public int target;
    }

    public class GardenLevelState {
        public string state;
        public int amount;
    }

    /// <summary>
    /// value is a spawn weight; only entries with value &gt; 0 reach the table through
    /// AddOccurance.
    /// </summary>
    public class GardenAdditionOccurance {
        public GardenAdditionType type;
        public int value;

        public GardenAdditionOccurance(GardenAdditionType type, int value) {
            this.type = type;
            this.value = value;
        }
    }
    public class GardenPieceOccurance {
        public GardenPieceType type;
        public int value;

        public GardenPieceOccurance(GardenPieceType type, int value) {
            this.type = type;
            this.value = value;
        }
    }

    public class GardenLevel {
        public GardenModel model;
        public string levelData;
        public DateTime timeStarted = DateTime.Now;
        public int level;
        public int revision;
        public int moves;
        /// <summary>
        /// A movesMax of zero or less makes HasMoves always true, so the level plays with unlimited
        /// moves.
        /// </summary>
        public int movesMax;
        public int fieldSize;
        public int movesBought;
        public int bombsBought;
        public int tilesBought;
        public int comboSunCount;
        public int comboRainCount;
        public int comboRainbowCount;

        public List<GardenLevelState> initialStates = new List<GardenLevelState>();
        public List<GardenLevelGoal> goals = new List<GardenLevelGoal>();
        public List<GardenPieceOccurance> statsPieces = new List<GardenPieceOccurance>();
        public List<GardenAdditionOccurance> statsTiles = new List<GardenAdditionOccurance>();

        public GardenReward reward;

        /// <summary>
        /// Raised after every change to moves or goal progress: BuyMoves, Reset, AddMove, SetMoves,
        /// AddScore and UpdateScore.
        /// </summary>
        public UnityEvent OnScoreUpdate = new UnityEvent();
        public GardenLevel(GardenModel model) {
            this.model = model;
        }

        /// <summary>
        /// Drops listeners, the model reference, goals, both spawn tables and the reward, so the
        /// level object should not be used afterwards.
        /// </summary>
        public void Destroy() {
            OnScoreUpdate.RemoveAllListeners();
            model = null;
            goals.Clear();
            statsPieces.Clear();
            statsTiles.Clear();
            reward = null;
        }

        /// <summary>
        /// Builds a comma-separated list of "produce:remaining" for unmet goals, with the produce
        /// as its enum integer. Example: goals (produce 2, target 10, amount 4) and (produce 5,
        /// target 3, amount 3) give "2:6". The result is an empty string when every goal is met or
        /// there are no goals.
        /// </summary>
        public string GoalsMissing {
            get {
                string missing = string.Empty;
                foreach (var goal in goals) {
                    if (goal.amount >= goal.target)
                        continue;
                    // The separator goes in only before the second and later entries, so the list
                    // has no leading comma.
                    if (missing != string.Empty)
                        missing += ",";

                    missing += (int)goal.produce+":"+(goal.target - goal.amount);
                }
                return missing;
            }
        }

        public int fieldX {
            get { return 4; }
        }

        /// <summary>
        /// Rows grow in pairs with fieldSize: fieldSize 0 gives 2 rows, 1 gives 4 and 2 gives 6,
        /// while the column count stays at 4.
        /// </summary>
        public int fieldY {
            get { return 2 + fieldSize * 2; }
        }

        /// <summary>
        /// Add a special ability to the total combo.
        /// </summary>
        public void AddSpecial(GardenAddition addition) {
            if(addition == null)
                return;

            // Only the three special addition types are counted; any other type falls through the
            // switch and is ignored.
            switch (addition.type) {
                case GardenAdditionType.SPECIAL_RAIN:
                    comboRainCount += 1;
                    break;
                case GardenAdditionType.SPECIAL_SUN:
                    comboSunCount += 1;
                    break;
                case GardenAdditionType.SPECIAL_RAINBOW:
                    comboRainbowCount += 1;
                    break;
            }
        }

        public bool HasMoves {
            get { return moves > 0 || movesMax <= 0; }
        }

        /// <summary>
        /// Use a bomb and increase cost of next one.
        /// </summary>
        public void BuyBomb() {
            // Only the counter changes here, and unlike BuyMoves no OnScoreUpdate is raised.
            bombsBought += 1;
        }

        /// <summary>
        /// Use a tile and increase cost of next one.
        /// </summary>
        public void BuyTile() {
            tilesBought += 1;
        }

        /// <summary>
        /// Use a coin for more moves and increase cost of next one.
        /// </summary>
        public void BuyMoves(int amount) {
            // Bought moves are added to the live counter and also tallied separately in
            // movesBought.
            movesBought += amount;
            moves += amount;
            OnScoreUpdate.Invoke();
        }

        /// <summary>
        /// Restore the moves, clear the goal progress and update data.
        /// </summary>
        public void Reset() {
            // Only moves and goal amounts are restored; purchase counters, combo counters and
            // spawn tables keep their values.
            moves = movesMax;

            foreach (var goal in goals) {
                goal.amount = 0;
            }

            OnScoreUpdate.Invoke();
        }

        public void AddMove() {
            // Consumes one move. There is no lower bound, so with unlimited moves (movesMax <= 0)
            // the counter simply goes negative while HasMoves stays true.
            moves -= 1;
            OnScoreUpdate.Invoke();
        }

        public void SetMoves(int amount) {
            moves = amount;
            OnScoreUpdate.Invoke();
        }

        /// <summary>
        /// Return true if all the goals are reached.
        /// </summary>
        public bool IsGoalAchieved() {
            // With no goals the loop never runs and the level counts as achieved.
            foreach (var goal in goals) {
                if (goal.amount < goal.target)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Get a goal by type.
        /// </summary>
        public GardenLevelGoal GetGoal(GardenProduceType produce) {
            // The first goal with a matching produce wins if several share it; null is returned
            // when none matches.
            foreach (var goal in goals) {
                if (goal.produce == produce)
                    return goal;
            }
            return null;
        }

        /// <summary>
        /// Update goals and cummulative score with values produced by tile as reward.
        /// </summary>
        public void AddScore(GardenTile tile, GardenProduceType produce, int amount = 1, int points = 0) {
            // POINT goals receive points on every call, whatever produce is given. Other goals
            // receive amount only when their produce matches, and a POINT produce never adds
            // amount. Example: with a POINT goal and a goal for produce A, AddScore(tile, A, 2,
            // 50) adds 50 to the first and 2 to the second.
            foreach (var goal in goals) {
                if (goal.produce == GardenProduceType.POINT) {
                    goal.amount += points;
                    continue;
                }
                if (goal.produce != produce || produce == GardenProduceType.POINT)
                    continue;

                goal.amount += amount;
            }
            OnScoreUpdate.Invoke();
        }

        /// <summary>
        /// Picks a piece type with probability proportional to its weight. Example: weights [3, 5,
        /// 2] total 10 and rand is in 0..9. Walking from the end, maxweight drops to 8, so 8–9
        /// select the last entry. It then drops to 3, so 3–7 select the middle one, and finally to
        /// 0, so 0–2 select the first.
        /// </summary>
        public GardenPieceType GetRandomPiece() {
            int maxweight = 0;
            foreach (var occurance in statsPieces) {
                maxweight += occurance.value;
            }

            int rand = Random.Range(0, maxweight);

            for (int i = statsPieces.Count - 1; i >= 0; i--) {
                maxweight -= statsPieces[i].value;
                if (rand >= maxweight) {
                    return statsPieces[i].type;
                }
            }
            
            // Reached when the table is empty: Random.Range(0, 0) returns 0 and the loop never
            // runs. While entries come only from AddOccurance, each weight is at least 1 and a
            // non-empty table always returns from the loop.
            return GardenPieceType.TILE_1;
        }

        /// <summary>
        /// An addition counts as present only with a positive weight, so a zero-weight entry placed
        /// directly in statsTiles reads as absent.
        /// </summary>
        public bool HasAddition(GardenAdditionType type) {
            foreach (var occurance in statsTiles) {
                if (occurance.type == type && occurance.value > 0) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same weighted walk as GetRandomPiece, over the addition table.
        /// </summary>
        public GardenAdditionType GetRandomAddition() {
            int maxweight = 0;
            foreach (var occurance in statsTiles) {
                maxweight += occurance.value;
            }

            int rand = Random.Range(0, maxweight);

            for (int i = statsTiles.Count - 1; i >= 0; i--) {
                maxweight -= statsTiles[i].value;
                if (rand >= maxweight) {
                    return statsTiles[i].type;
                }
            }
         
            // Fallback when the addition table is empty.
            return GardenAdditionType.WATER;
        }

        /// <summary>
        /// Lets callers refresh listeners without changing any counter.
        /// </summary>
        public void UpdateScore() {
            OnScoreUpdate.Invoke();
        }

        /// <summary>
        /// Targets of zero or less are dropped, so every stored goal needs at least one unit.
        /// Duplicate produce types are not merged, and GetGoal only ever finds the first.
        /// </summary>
        public void AddGoal(GardenProduceType type, int target) {
            if (target <= 0)
                return;

            goals.Add(new GardenLevelGoal() {
                produce = type,
                target = target,
                amount = 0
            });
        }

        public void AddOccurance(GardenPieceType type, int value) {
            if (value <= 0)
                return;

            statsPieces.Add(new GardenPieceOccurance(type, value));
        }

        public void AddOccurance(GardenAdditionType type, int value) {
            if (value <= 0)
                return;

            statsTiles.Add(new GardenAdditionOccurance(type, value));
        }
    }

    /// <summary>
    /// Public fields are what JsonUtility serializes, so renaming one changes the saved JSON key
    /// and older saves lose that value.
    /// </summary>
    public class GardenSaveGame {
        public int levelId;
        public int moves;
        public int cumulativePoints;
        public int cumulativeMoves;
        public string data;
        public string boardState;
        public int[] goals;
        public int[] currentPiece;
        public int[] storagePiece;
        public int specialBomb;
        public int specialFiveMoves;
        public int specialDiscard;
        
        public string ToJson() {
            // The second argument asks JsonUtility for indented, human-readable output.
            return JsonUtility.ToJson(this, true);
        }

        /// <summary>
        /// Null or empty input returns null without parsing, and a parse exception is logged and
        /// also yields null, so callers must handle null.
        /// </summary>
        public static GardenSaveGame FromJson(string json) {
            if (string.IsNullOrEmpty(json))
                return null;
            try {
                return JsonUtility.FromJson<GardenSaveGame>(json);
            } catch (Exception e) {
                Debug.LogException(e);
            }
            return null;
        }

        /// <summary>
        /// Debug text only; the three special counters are left out of it.
        /// </summary>
        public override string ToString() {
            return string.Format(
                "[GardenSaveGame\n\tlevelId: {0}\n\tmoves: {1}\n\tcumuilativePoints: {2}\n\tcumulativeMoves: {3}\n\tdata: {4}" +
                "\n\tboardState: {5}\n\tgoals: {6}\n\tcurrentPiece: {7}\n\tstoragePiece: {8}\n" +
                "]",
                levelId, moves, cumulativePoints, cumulativeMoves, data, boardState,
                Utilities.ToString(goals, ','),
                Utilities.ToString(currentPiece, ','),
                Utilities.ToString(storagePiece, ','));
        }
    }
}
