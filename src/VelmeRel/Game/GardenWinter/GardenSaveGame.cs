using System;
using UnityEngine;
using VelmeRel.Game.Utils;

namespace VelmeRel.Game.GardenWinter
{
    /// <summary>
    /// Garden save game.
    /// </summary>
    public class GardenSaveGame
    {
        /// <summary>
        /// The level identifier.
        /// </summary>
        public int levelId;
        /// <summary>
        /// The group identifier.
        /// </summary>
        public string groupId;
        /// <summary>
        /// The moves.
        /// </summary>
        public int moves;
        /// <summary>
        /// The cumulative points earned, but only for the goal receiving game end bonus.
        /// </summary>
        public int cumulativePoints;
        /// <summary>
        /// The cumulative moves.
        /// </summary>
        public int cumulativeMoves;
        /// <summary>
        /// The data.
        /// </summary>
        public string data;
        /// <summary>
        /// The board state.
        /// </summary>
        public string boardState;
        /// <summary>
        /// The goals.
        /// </summary>
        public int[] goals;
        /// <summary>
        /// The current piece.
        /// </summary>
        public int[] currentPiece;
        /// <summary>
        /// The storage piece.
        /// </summary>
        public int[] storagePiece;

        /// <summary>
        /// Converts to json.
        /// </summary>
        /// <returns>The json.</returns>
        public string ToJson()
        {
            // JsonUtility writes the public fields, and true makes the output indented.
            return JsonUtility.ToJson(this, true);
        }

        /// <summary>
        /// Froms the json.
        /// </summary>
        /// <returns>The json.</returns>
        /// <param name="json">Json.</param>
        public static GardenSaveGame FromJson(string json)
        {
            // Empty or null text gives null, as does a parse error, which is logged. Callers must
            // handle null.
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            try
            {
                GardenSaveGame game = JsonUtility.FromJson<GardenSaveGame>(json);
                return game;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }

        /// <summary>
        /// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:VelmeRel.Game.GardenWinter.GardenSaveGame"/>.
        /// </summary>
        /// <returns>A <see cref="T:System.String"/> that represents the current <see cref="T:VelmeRel.Game.GardenWinter.GardenSaveGame"/>.</returns>
        public override string ToString()
        {
            // groupId is the last argument but appears first in the text, as {9}.
            return string.Format("[GardenSaveGame\n\tgroupId: {9}\n\tlevelId: {0}\n\tmoves: {1}\n\tcumuilativePoints: {2}\n\tcumulativeMoves: {3}\n\tdata: {4}\n\tboardState: {5}\n\tgoals: {6}\n\tcurrentPiece: {7}\n\tstoragePiece: {8}\n]", levelId, moves, cumulativePoints, cumulativeMoves, data, boardState, goals.ToString(','), currentPiece.ToString(','), storagePiece.ToString(','), groupId);
        }

    }
}
