/*
 * Builds the garden's popup definitions from XML when it is constructed. It also keeps a table of
 * level rows in a comma-separated text format. LoadLevel fills that table on first use, from a
 * cached file or from an embedded resource. It then turns one row into a GardenLevel, checks it,
 * swaps it in as the current level and raises OnLevelUpdate. NextLevel and PreviousLevel step
 * through level ids with wrap-around until a load succeeds. The move and score methods pass work
 * on to the current level, then ask the board to check for the end of the game, so they need a
 * loaded level.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using UnityEngine;
using UnityEngine.Events;
using VelmeRel.Game.Utils;

namespace VelmeRel.Game.Garden {
	public class GardenModel {
		/// <summary>
		/// Maps each level id to its full row, including the leading id. Row 0 is never stored
		/// here; SetData feeds it to ParseProducePoints.
		/// </summary>
		public Dictionary<int, string> levels;
		/// <summary>
		/// Highest level id stored so far, used as the wrap-around bound by NextLevel and
		/// PreviousLevel.
		/// </summary>
		int levelMax;

		public int cumulativeMoves;
		public int cumulativePoints;
		public int specialBombCount;
		public int specialDiscardCount;
		public int specialFiveMoves;
		public UnityEvent OnLevelUpdate = new UnityEvent();

		public GardenLevel level;
		
		[HideInInspector]
		public Dictionary<string, GardenPop> popups = new Dictionary<string, GardenPop>();
		
		public GameGarden garden;
		public bool running;

		/// <summary>
		/// Each garden/popups/popup node becomes a GardenPop. Its child elements with the listed
		/// names become content entries, and missing attributes take the defaults given here.
		/// </summary>
		public GardenModel(GameGarden garden, string data)
		{
			this.garden = garden;
			
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(data);
			
			foreach (XmlNode node in doc.SelectNodes("garden/popups/popup")) {
				GardenPop pop = new GardenPop() {
					id = Utilities.GetValue(node.Attributes["id"], null),
					height = Utilities.GetValue(node.Attributes["height"], 400),
					width = Utilities.GetValue(node.Attributes["width"], 260),
					sound = Utilities.GetValue(node.Attributes["sound"], null)
				};
				
				foreach (XmlNode content in node.SelectNodes("title | text | chainAnimate | chain | image | reward | page | button | pack | buttonBuyMoves | buttonBuyBomb | buttonOk | score | levelstart | recipes | reward | buttonStory")) {
					pop.content.Add(new GardenPopContent() {
						type = content.Name,
						value = Utilities.GetValue(content.Attributes["value"], null),
						background = Utilities.GetValue(content.Attributes["background"], false),
						text = Utilities.GetValueNode(content, null),
						i18n = Utilities.GetValue(content.Attributes["i18n"], -1),
					});
				}
				
				// Dictionary.Add throws when a popup id is repeated or missing, so each popup
				// needs a unique id.
				popups.Add(pop.id, pop);
			}
		}

		/// <summary>
		/// Splits the text on any line-ending style. Each line needs leading digits, a comma and at
		/// least one more character. For example, "12,R,E,F,..." is stored under 12 with the text
		/// unchanged.
		/// </summary>
		public void SetData(string data)
		{
			running = false;
			var lines = new List<string>(Regex.Split(data, "\r\n|\n\r|\n|\r"));
			if (lines.Count <= 0)
				return;
			levels = new Dictionary<int, string>();
			for (var i = 0; i < lines.Count; i++) {
				var match = Regex.Match(lines[i], @"(^\d+),(.+)");
				if (match.Groups.Count != 3)
					continue;
				
				// A line that does not match leaves group 1 empty, so TryParse rejects it here.
				if (!int.TryParse(match.Groups[1].Value, out var levelId))
					continue;

				if (string.IsNullOrEmpty(match.Groups[2].Value))
					continue;
					
				if (levelId == 0) {
					ParseProducePoints(levelId + "," + match.Groups[2].Value);
				} else {
					
					try {
						// A repeated id makes Add throw, and the empty catch swallows it. The
						// first row for that id is kept, and levelMax is not touched for the
						// repeat.
						levels.Add(levelId, levelId + "," + match.Groups[2].Value);
						levelMax = Mathf.Max(levelMax, levelId);
					} catch {
					}
						
				}

			}
		}

		/// <summary>
		/// Tries up to 100 ids, wrapping modulo levelMax + 1. Example: with levelMax 30, current 29
		/// and count 2, the next id is 31 % 31 = 0. Id 0 is never in levels, so that load fails and
		/// the loop tries 2.
		/// </summary>
		public void NextLevel(int count = 1)
		{
			int current = level != null ? level.level : 0;
			int n = 100;
			do {
				current = (current + count) % (levelMax + 1);
				n--;
			} while (!LoadLevel(current) && n > 0);
		}

		/// <summary>
		/// Going below 0 jumps straight to levelMax and drops the remainder. Example: current 1
		/// with count 2 gives -1, so the next try is levelMax.
		/// </summary>
		public void PreviousLevel(int count = 1)
		{
			int current = level != null ? level.level : 0;
			int n = 100;
			do {
				current = current - count;
				if (current < 0) {
					current = levelMax;
				}
				n--;
			} while (!LoadLevel(current) && n > 0);
		}


		public void RestartLevel()
		{
			if (level != null)
				LoadLevel(level.level);
		}

		/// <summary>
		/// Strips percent signs, so "25%" parses as 25. Empty or unparseable text gives def.
		/// </summary>
		int ParseInt(string data, int def) {
			if (string.IsNullOrEmpty(data))
				return def;
			if (int.TryParse(data.Replace("%", string.Empty), out var value))
				return value;
			return def;
		}

		/// <summary>
		/// Reads produce point values from columns 7 to 12 of row 0, with built-in defaults for
		/// empty cells. The row must have at least 13 columns.
		/// </summary>
		void ParseProducePoints(string data)
		{
			if (data == null)
				return;

			// Splits only at commas followed by an even number of double quotes up to the end,
			// meaning commas outside quoted text. For example, a,"b,c",d gives three fields, and
			// the quotes stay in the middle one.
			var row = Regex.Split(data, @",(?=(?:[^""]*""[^""]*"")*(?![^""]*""))");

			garden.SetRewardPoints(GardenProduceType.HIBISKUS, ParseInt(row[7], 10));
			garden.SetRewardPoints(GardenProduceType.FERN, ParseInt(row[8], 13));
			garden.SetRewardPoints(GardenProduceType.SUNFLOWER, ParseInt(row[9], 17));
			garden.SetRewardPoints(GardenProduceType.LOTUS, ParseInt(row[10], 20));
			garden.SetRewardPoints(GardenProduceType.CACTUS, ParseInt(row[11], 18));
			garden.SetRewardPoints(GardenProduceType.ROSE, ParseInt(row[12], 30));
		}

		/// <summary>
		/// When data is null or empty, the row comes from the level table. Passing data loads that
		/// row directly. On failure the method returns false and leaves the current level in place.
		/// </summary>
		public bool LoadLevel(int levelId, string data = null)
		{
			Debug.Log("Load level "+levelId+": "+data);
			running = false;
			if (levels == null) {
				// A cached copy in the temporary cache folder takes priority over the embedded
				// garden_levels resource.
				string cacheFile = Application.temporaryCachePath + Path.DirectorySeparatorChar + "garden_levels.txt";
				if (File.Exists(cacheFile)) {
					Debug.Log("load cached: " + Application.temporaryCachePath + Path.DirectorySeparatorChar + "garden_levels.txt");
					SetData(File.ReadAllText(Application.temporaryCachePath + Path.DirectorySeparatorChar + "garden_levels.txt", Encoding.UTF8));
				} else {
					Debug.Log("load embeded");
					SetData(Resources.Load<TextAsset>("garden_levels").text);
				}

			}

			if (string.IsNullOrEmpty(data)) {
				if (!levels.ContainsKey(levelId))
					return false;
				data = levels[levelId];
			}
				
			
			var row = Regex.Split(data, @",(?=(?:[^""]*""[^""]*"")*(?![^""]*""))");
		
			// A parsable id in column 0 overrides levelId, so supplied data loads under its own
			// id.
			levelId = ParseInt(row[0], levelId);

			var lvl = new GardenLevel(this);
			lvl.levelData = data;
			lvl.level = levelId;
			
			GardenRewardType rewardType = GardenRewardType.ESSENCE;
			GardenRewardRarity rewardRarity = GardenRewardRarity.COMMON;

			// Column 1 sets rarity (C, R or E); any other letter keeps COMMON. Column 2 sets the
			// reward type; an unknown letter means UNLOCK, and an empty cell keeps ESSENCE.
			if (!string.IsNullOrEmpty(row[1])) {
				switch (row[1].ToUpper()) {
				case "C": rewardRarity = GardenRewardRarity.COMMON; break;
				case "R": rewardRarity = GardenRewardRarity.RARE; break;
				case "E": rewardRarity = GardenRewardRarity.EPIC; break;
				}
			}

			if (!string.IsNullOrEmpty(row[2])) {
				switch (row[2].ToUpper()) {
				case "E": rewardType = GardenRewardType.ESSENCE; break;
				case "R": rewardType = GardenRewardType.ROOSTER; break;
				case "P": rewardType = GardenRewardType.PIGEON; break;
				case "K": rewardType = GardenRewardType.KIWI; break;
				case "W": rewardType = GardenRewardType.WOODPECKER; break;
				default: rewardType = GardenRewardType.UNLOCK; break;
				}
			}
	
			// unlockId joins both columns in upper case. For example, "r" and "x" give "R_X".
			lvl.reward = new GardenReward()
			{
				type = rewardType,
				rarity = rewardRarity,
				unlockId = row[1].ToUpper() + "_" + row[2].ToUpper(),
				amount = 1
			};
			
			// Column 3 sets the field size: N is 0, S is 1, F is 2. Anything else keeps 2.
			lvl.fieldSize = 2;
			switch (row[3].ToUpper()) {
			case "N": lvl.fieldSize = 0; break;
			case "S": lvl.fieldSize = 1; break;
			case "F": lvl.fieldSize = 2; break;
			}
			// Column 4 is a semicolon-separated list of a count followed by a state id. For
			// example, "3D;2M" adds 3 of D and 2 of M. Counts of zero or less are skipped, and
			// unknown state ids are skipped with a warning.
			string initial = row[4];
			if (!string.IsNullOrEmpty(initial)) {
				string[] states = initial.Split(';');
				for (int i = 0; i < states.Length; i++) {
					if (string.IsNullOrEmpty(states[i]))
						continue;
					var match = Regex.Match(states[i], @"(^\d+)(.+)");
					if (match.Groups.Count != 3)
						continue;
					if (!int.TryParse(match.Groups[1].Value, out int amount) || amount <= 0)
						continue;
					if (string.IsNullOrEmpty(match.Groups[2].Value))
						continue;
					string stateId = match.Groups[2].Value;
					
					var state = garden.GetState(stateId);
					if (state != null) {
						lvl.initialStates.Add(new GardenLevelState() {state = stateId, amount = amount});
					} else {
						if (!string.IsNullOrEmpty(stateId))
							Debug.LogWarning("Cannot find stateId "+stateId+" @ level "+levelId);
					}
				}
			}
			// Column 5 is the move limit, column 6 the point goal, and columns 7 to 12 the produce
			// goals.
			lvl.movesMax = ParseInt(row[5], 0);
			
			lvl.AddGoal(GardenProduceType.POINT, ParseInt(row[6], 0));
			
			lvl.AddGoal(GardenProduceType.HIBISKUS, ParseInt(row[7], 0));
			lvl.AddGoal(GardenProduceType.FERN, ParseInt(row[8], 0));
			lvl.AddGoal(GardenProduceType.SUNFLOWER, ParseInt(row[9], 0));
			lvl.AddGoal(GardenProduceType.LOTUS, ParseInt(row[10], 0));
			lvl.AddGoal(GardenProduceType.CACTUS, ParseInt(row[11], 0));
			lvl.AddGoal(GardenProduceType.ROSE, ParseInt(row[12], 0));
			
			// The old level is still current at this point, so rejecting the row here leaves it
			// untouched.
			if (lvl.goals.Count == 0) {
				Debug.Log("no goals");
				return false;
			}
			// Columns 13 to 16 give tile piece occurrences, and columns 17 to 25 give addition
			// occurrences. Either group being empty rejects the level.
			lvl.AddOccurance(GardenPieceType.TILE_1, ParseInt(row[13], 0));
			lvl.AddOccurance(GardenPieceType.TILE_2, ParseInt(row[14], 0));
			lvl.AddOccurance(GardenPieceType.TILE_3, ParseInt(row[15], 0));
			lvl.AddOccurance(GardenPieceType.TILE_4, ParseInt(row[16], 0));
			if (lvl.statsPieces.Count == 0) {
				Debug.Log("no statPieces");
				return false;
			}
			lvl.AddOccurance(GardenAdditionType.WATER, ParseInt(row[17], 0));
			lvl.AddOccurance(GardenAdditionType.SUN, ParseInt(row[18], 0));
			lvl.AddOccurance(GardenAdditionType.SHOVEL, ParseInt(row[19], 0));
			lvl.AddOccurance(GardenAdditionType.HIBISKUS, ParseInt(row[20], 0));
			lvl.AddOccurance(GardenAdditionType.FERN, ParseInt(row[21], 0));
			lvl.AddOccurance(GardenAdditionType.SUNFLOWER, ParseInt(row[22], 0));
			lvl.AddOccurance(GardenAdditionType.LOTUS, ParseInt(row[23], 0));
			lvl.AddOccurance(GardenAdditionType.CACTUS, ParseInt(row[24], 0));
			lvl.AddOccurance(GardenAdditionType.ROSE, ParseInt(row[25], 0));

			if (lvl.statsTiles.Count == 0) {
				Debug.Log("no statTiles");
				return false;
			}
			
			// Column 26, the revision, is optional.
			if (row.Length > 26) {
				lvl.revision = ParseInt(row[26], 0);
			}
			lvl.Reset();

			// The old level is destroyed only after the new one is fully built. OnLevelUpdate
			// listeners therefore see the new level, and running is set only after they have run.
			if (level != null) {
				level.Destroy();
			}
			level = lvl;

			OnLevelUpdate.Invoke();
			running = true;
			return true;
		}

		public void SetMoves(int amount)
		{
			level.SetMoves(amount);
			garden.board.CheckEndGame();
		}

		public void AddMove()
		{
			cumulativeMoves++;
			level.AddMove();
			garden.board.CheckEndGame();
		}

		/// <summary>
		/// Only POINT produce adds to cumulativePoints; every produce type is passed to the level.
		/// </summary>
		public void AddScore(GardenTile tile, GardenProduceType produce, int amount = 1)
		{
			if (produce == GardenProduceType.POINT)
				cumulativePoints += amount;
			level.AddScore(tile, produce, amount, 0);
		}

		/// <summary>
		/// The level updates first, then the header commits the score, and only then is the end of
		/// the game checked.
		/// </summary>
		public void UpdateScore()
		{
			level.UpdateScore();
			garden.header.CommitScore();
			garden.board.CheckEndGame();
		}

		/// <summary>
		/// Clears garden, so the model cannot handle moves or scores afterwards.
		/// </summary>
		public void Destroy()
		{
			if (level != null)
				level.Destroy();
			garden = null;
			OnLevelUpdate.RemoveAllListeners();
		}

	}
}
