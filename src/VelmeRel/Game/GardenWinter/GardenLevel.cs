using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace VelmeRel.Game.GardenWinter
{
    /// <summary>
    /// Garden level.
    /// </summary>
    public class GardenLevel
    {
        /// <summary>
        /// The model.
        /// </summary>
        public GardenModel model;
        /// <summary>
        /// The level data.
        /// </summary>
        public string levelData;
        /// <summary>
        /// The level.
        /// </summary>
        public int level;
        /// <summary>
        /// Defaults to the local time at which this instance is constructed.
        /// </summary>
        public int revision;
        public string fieldType = "F";
        public DateTime timeStarted = DateTime.Now;
        /// <summary>
        /// The group identifier.
        /// </summary>
        public string groupId;
        /// <summary>
        /// The is last in group.
        /// </summary>
        public bool isLastInGroup;
        /// <summary>
        /// The on score update.
        /// </summary>
        public UnityEvent OnScoreUpdate = new UnityEvent();
        /// <summary>
        /// The initial states.
        /// </summary>
        public List<GardenLevelState> initialStates = new List<GardenLevelState>();
        /// <summary>
        /// The goals.
        /// </summary>
        public List<GardenLevelGoal> goals = new List<GardenLevelGoal>();
        /// <summary>
        /// The stats pieces.
        /// </summary>
        public List<GardenPieceOccurance> statsPieces = new List<GardenPieceOccurance>();
        /// <summary>
        /// The stats tiles.
        /// </summary>
        public List<GardenAdditionOccurance> statsTiles = new List<GardenAdditionOccurance>();
        /// <summary>
        /// The temporary list of level keys.
        /// </summary>
        private List<int> _tmpList = new List<int>();
        /// <summary>
        /// The moves.
        /// </summary>
        public int moves;
        /// <summary>
        /// The moves max.
        /// </summary>
        public int movesMax;
        /// <summary>
        /// The moves bought.
        /// </summary>
        public int movesBought;
        /// <summary>
        /// The bombs bought.
        /// </summary>
        public int bombsBought;
        /// <summary>
        /// The tiles bought.
        /// </summary>
        public int tilesBought;
        /// <summary>
        /// Number of combo sun specials used.
        /// </summary>
        public int comboSunCount;
        /// <summary>
        /// Number of combo rain specials used.
        /// </summary>
        public int comboRainCount;
        /// <summary>
        /// Number of combo rainbow specials used.
        /// </summary>
        public int comboRainbowCount;
        /// <summary>
        /// The reward.
        /// </summary>
        public GardenReward reward;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:VelmeRel.Game.GardenWinter.GardenLevel"/> class.
        /// </summary>
        /// <param name="model">Model.</param>
        public GardenLevel(GardenModel model)
        {
            this.model = model;
        }

        /// <summary>
        /// Destroy this instance.
        /// </summary>
        public void Destroy()
        {
            // Listeners are dropped first, so nothing is notified while the goal and stats lists
            // are being cleared.
            OnScoreUpdate.RemoveAllListeners();
            model = null;
            goals.Clear();
            statsPieces.Clear();
            statsTiles.Clear();
            reward = null;
        }

        /// <summary>
        /// Returns the level in group serialization index (not the actual level number in the entire game).
        /// For example, level 20 might be the 15th level in the group.
        /// </summary>
        /// <returns>The in group.</returns>
        public int LevelInGroup()
        {
            // The shared scratch list is cleared before and after use, so a call never sees keys
            // left over from an earlier call.
            _tmpList.Clear();
            foreach (int key in model.levelGroups.Keys)
            {
                string id = model.levelGroups[key];
                if (id == groupId)
                {
                    _tmpList.Add(key);
                }
            }
            _tmpList.Sort();
            // The result is the 1-based position among the sorted keys of this group. For example,
            // keys 5, 12 and 20 with level 20 give 3. It is -1 when level is not a key of this
            // group.
            int result = _tmpList.FindIndex(X => X == level);
            _tmpList.Clear();
            if (result >= 0)
            {
                return result + 1;
            }
            return -1;
        }

        /// <summary>
        /// Returns the total level in group.
        /// </summary>
        /// <returns>The level in group.</returns>
        public int TotalLevelsInGroup()
        {
            int result = 0;
            foreach (int key in model.levelGroups.Keys)
            {
                string id = model.levelGroups[key];
                if (id == groupId)
                {
                    result++;
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the goals missing.
        /// </summary>
        /// <value>The goals missing.</value>
        public string GoalsMissing{
            get{
                // The format is "produce:remaining" pairs joined by commas, with the produce as
                // its enum number. A goal with produce 3, target 10 and amount 6 gives "3:4".
                // Completed goals are left out, so the result is empty when all goals are met.
                string result = string.Empty;
                foreach(GardenLevelGoal goal in goals)
                {
                    if (goal.amount >= goal.target)
                    {
                        continue;
                    }
                    if (result != string.Empty)
                    {
                        result += ",";
                    }
                    result += ((int)goal.produce) + ":" + (goal.target - goal.amount);
                }
                return result;
            }
        }

        /// <summary>
        /// Adds the special.
        /// </summary>
        /// <param name="addition">Addition.</param>
        public void AddSpecial(GardenAddition addition)
        {
            if (addition == null)
            {
                return;
            }
            switch (addition.type)
            {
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

        /// <summary>
        /// Gets a value indicating whether this <see cref="GardenLevel"/> has moves.
        /// </summary>
        /// <value><c>true</c> if has moves; otherwise, <c>false</c>.</value>
        public bool HasMoves{
            // A movesMax of zero or less counts as having no move limit, so this stays true even
            // when moves is zero or negative.
            get { return moves > 0 || !(movesMax > 0); }
        }


        /// <summary>
        /// Buys the bomb.
        /// </summary>
        public void BuyBomb()
        {
            bombsBought++;
        }

        /// <summary>
        /// Buys the tile.
        /// </summary>
        public void BuyTile()
        {
            tilesBought++;
        }

        /// <summary>
        /// Buys the sun.
        /// </summary>
        public void BuySun()
        {
            
        }

        /// <summary>
        /// Buys the rain.
        /// </summary>
        public void BuyRain()
        {
        }

        /// <summary>
        /// Buys the moves.
        /// </summary>
        /// <param name="amount">Amount.</param>
        public void BuyMoves(int amount)
        {
            // Bought moves are added both to the running count and to the movesBought total, then
            // listeners are notified.
            movesBought += amount;
            moves += amount;
            OnScoreUpdate.Invoke();
        }

        /// <summary>
        /// Reset this instance.
        /// </summary>
        public void Reset(){
            // Moves and goal progress are restored, but the bought counters and special counts
            // keep their values.
            moves = movesMax;
            foreach (GardenLevelGoal goal in goals)
            {
                goal.amount = 0;
            }
            OnScoreUpdate.Invoke();
        }

        /// <summary>
        /// Substracts the moves.
        /// </summary>
        public void AddMove(){
            // This spends a move by decrementing moves. Nothing stops the count from going below
            // zero.
            moves--;
            OnScoreUpdate.Invoke();
        }

        /// <summary>
        /// Sets the moves.
        /// </summary>
        /// <param name="amount">Amount.</param>
        public void SetMoves(int amount){
            moves = amount;
            OnScoreUpdate.Invoke();
        }

        /// <summary>
        /// Determines whether this instance is goal achieved.
        /// </summary>
        /// <returns><c>true</c> if this instance is goal achieved; otherwise, <c>false</c>.</returns>
        public bool IsGoalAchieved()
        {
            // With no goals at all, this returns true.
            foreach(GardenLevelGoal goal in goals)
            {
                if (goal.amount < goal.target)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Gets the goal.
        /// </summary>
        /// <returns>The goal.</returns>
        /// <param name="produce">Produce.</param>
        public GardenLevelGoal GetGoal(GardenProduceType produce)
        {
            // Only the first goal with this produce is returned, or null if there is none.
            foreach(GardenLevelGoal goal in goals)
            {
                if (goal.produce == produce)
                {
                    return goal;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds the score.
        /// </summary>
        /// <param name="tile">Tile.</param>
        /// <param name="produce">Produce.</param>
        /// <param name="amount">Amount.</param>
        /// <param name="points">Points.</param>
        public void AddScore(GardenTile tile, GardenProduceType produce, int amount = 1, int points = 0)
        {
            foreach(GardenLevelGoal goal in goals)
            {
                // POINT goals always receive the points, whatever produce is passed. Other goals
                // receive amount only when their produce matches and is not POINT.
                if (goal.produce == GardenProduceType.POINT)
                {
                    goal.amount += points;
                    continue;
                }
                if (goal.produce != produce || produce == GardenProduceType.POINT)
                {
                    continue;
                }
                goal.amount += amount;
            }
            OnScoreUpdate.Invoke();
        }

        /// <summary>
        /// Gets the random piece.
        /// </summary>
        /// <returns>The random piece.</returns>
        public GardenPieceType GetRandomPiece()
        {
            // This is a weighted pick. With weights 5, 3 and 2, the total is 10 and rnd is in
            // 0..9. Scanning from the end, rnd 8-9 picks the last entry, 5-7 the middle one and
            // 0-4 the first.
            int total = 0;
            foreach (GardenPieceOccurance stats in statsPieces)
            {
                total += stats.value;
            }
            // The integer overload of UnityEngine.Random.Range excludes its upper bound, so rnd is
            // always below total.
            int rnd = UnityEngine.Random.Range(0, total);
            for (int i = statsPieces.Count - 1; i >= 0; i--)
            {
                total -= statsPieces[i].value;
                if (rnd < total)
                {
                    continue;
                }
                return statsPieces[i].type;
            }
            // This is reached only when statsPieces is empty, because the first entry catches any
            // rnd of zero or more.
            return GardenPieceType.TILE_1;
        }

        /// <summary>
        /// Determines whether this instance has addition.
        /// </summary>
        /// <returns><c>true</c> if this instance has addition the specified type; otherwise, <c>false</c>.</returns>
        /// <param name="type">Type.</param>
        public bool HasAddition(GardenAdditionType type)
        {
            foreach (GardenAdditionOccurance occurance in statsTiles)
            {
                // Zero or negative weights do not count, so the type must have a positive weight
                // here.
                if (occurance.type == type && occurance.value > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the random addition.
        /// </summary>
        /// <returns>The random addition.</returns>
        public GardenAdditionType GetRandomAddition()
        {
            // This uses the same weighted scan as GetRandomPiece. It falls back to WATER when
            // statsTiles is empty.
            int total = 0;
            foreach (GardenAdditionOccurance stats in statsTiles)
            {
                total += stats.value;
            }
            int rnd = UnityEngine.Random.Range(0, total);
            for (int i = statsTiles.Count - 1; i >= 0; i--)
            {
                total -= statsTiles[i].value;
                if (rnd < total)
                {
                    continue;
                }
                return statsTiles[i].type;
            }
            return GardenAdditionType.WATER;
        }

        /// <summary>
        /// Updates the score.
        /// </summary>
        public void UpdateScore()
        {
            OnScoreUpdate.Invoke();
        }

        /// <summary>
        /// Adds the goal.
        /// </summary>
        /// <param name="type">Type.</param>
        /// <param name="target">Target.</param>
        public void AddGoal(GardenProduceType type, int target)
        {
            // Targets of zero or less are ignored, so every stored goal starts incomplete.
            if (target <= 0)
            {
                return;
            }
            goals.Add(new GardenLevelGoal{
                produce = type,
                target = target,
                amount = 0
            });
        }

        /// <summary>
        /// Adds the occurance.
        /// </summary>
        /// <param name="type">Type.</param>
        /// <param name="value">Value.</param>
        public void AddOccurance(GardenPieceType type, int value)
        {
            // Weights of zero or less are ignored, which keeps them out of the weighted total.
            if (value <= 0)
            {
                return;
            }
            statsPieces.Add(new GardenPieceOccurance(type, value));
        }

        /// <summary>
        /// Adds the occurance.
        /// </summary>
        /// <param name="type">Type.</param>
        /// <param name="value">Value.</param>
        public void AddOccurance(GardenAdditionType type, int value)
        {
            // Weights of zero or less are ignored, which keeps them out of the weighted total.
            if (value <= 0)
            {
                return;
            }
            statsTiles.Add(new GardenAdditionOccurance(type, value));
        }
    }
}
