/*
 * Loads popup definitions from XML and a table of comma-separated level lines, then builds a
 * GardenLevel from one line at a time and keeps it as the current level. The level table is loaded
 * lazily by GetFirstLevel or LoadLevel, from a cached file if one exists and otherwise from the
 * embedded resource. NextLevel, PreviousLevel and RestartLevel all go through LoadLevel, which
 * replaces the level only when every check passes. Move and score calls pass through to the
 * current level and then ask the board to check for the end of the game, so a level must be loaded
 * first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using System.Xml;
using VelmeRel.Game.Utils;

namespace VelmeRel.Game.GardenWinter {
	public class GardenModel {
		
		/// <summary>
		/// Level number to the whole raw line for that level; line number 0 is never stored here
		/// because it holds the produce points.
		/// </summary>
		public Dictionary<int, string> levels;
		/// <summary>
		/// Level number to the group id taken from the text after the last comma, or null when that
		/// text is empty.
		/// </summary>
		public Dictionary<int, string> levelGroups;
		/// <summary>
		/// Highest level number stored so far; NextLevel and the last-in-group scan stop at it.
		/// </summary>
		private int levelMax;

		public int cumulativeMoves;
		public int cumulativePoints;

		public GardenLevel level;
		public GameGarden garden;

		public bool running;

		public UnityEvent OnLevelUpdate = new UnityEvent();
		public UnityEvent OnLevelStart = new UnityEvent();

		[HideInInspector]
		public Dictionary<string, GardenPop> popups = new Dictionary<string, GardenPop>();

		/// <summary>
		/// The data is XML whose garden/popups/popup nodes each become a GardenPop keyed by its id
		/// attribute.
		/// </summary>
		public GardenModel(GameGarden garden, string data) {
			this.garden = garden;

			// Load popups
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(data);
			XmlNodeList nodePopups = doc.SelectNodes("garden/popups/popup");
			for (int i = 0; i < nodePopups.Count; i++) {
				XmlNode nodePopup = nodePopups[i];

				GardenPop pop = new GardenPop {
					id = Utilities.GetValue(nodePopup.Attributes["id"], (string)null),
					height = Utilities.GetValue(nodePopup.Attributes["height"], 400),
					width = Utilities.GetValue(nodePopup.Attributes["width"], 260),
					sound = Utilities.GetValue(nodePopup.Attributes["sound"], (string)null)
				};

				// The XPath union returns the matching child nodes in document order, so the
				// popup's content keeps the order written in the XML.
				XmlNodeList nodeContents = nodePopup.SelectNodes("title | text | chainAnimate | chain | image | reward | page | button | pack | buttonBuyMoves | buttonBuyBomb | buttonOk | score | levelstart | recipes | reward | buttonStory");
				for (int j = 0; j < nodeContents.Count; j++) {
					XmlNode nodeContent = nodeContents[j];
					pop.content.Add(new GardenPopContent {
						type = nodeContent.Name,
						value = Utilities.GetValue(nodeContent.Attributes["value"], (string)null),
						background = Utilities.GetValue(nodeContent.Attributes["background"], false),
						text = Utilities.GetValueNode(nodeContent, null),
						i18n = Utilities.GetValue(nodeContent.Attributes["i18n"], -1)
					});
				}

				// Dictionary.Add throws on a duplicate or missing id, so each popup needs its own
				// id attribute.
				popups.Add(pop.id, pop);
			}
		}

		public void StartLevel() {
			OnLevelStart.Invoke();
		}

		public void SetData(string data) {
			Debug.Log("SetData\n" + data);
			running = false;

			// Splits on any of CRLF, LFCR, LF or CR, so files saved on any platform give one entry
			// per line.
			List<string> allLines = new List<string>(Regex.Split(data, "\\r\\n|\\n\\r|\\n|\\r"));
			if (allLines.Count <= 0) {
				return;
			}

			levels = new Dictionary<int, string>();
			levelGroups = new Dictionary<int, string>();
			for (int i = 0; i < allLines.Count; i++) {
				// The greedy middle group makes group 3 the text after the last comma, which is
				// the group id column; a line that does not match leaves group 1 empty, so the
				// TryParse below skips it.
				Match match = Regex.Match(allLines[i], "(^\\d+),(.+),(.*)$");
				if (match.Groups.Count != 4) {
					continue;
				}

				int num;
				if (!int.TryParse(match.Groups[1].Value, out num)) {
					continue;
				}

				if (num == 0) {
					ParseProducePoints(match.Groups[0].Value);
				} else {
					string groupId = string.IsNullOrEmpty(match.Groups[3].Value) ? null : match.Groups[3].Value;
					// A repeated level number makes levels.Add throw before levelGroups.Add runs,
					// so the first line with that number is kept and both dictionaries stay in
					// step.
					try {
						levels.Add(num, match.Groups[0].Value);
						levelGroups.Add(num, groupId);
						levelMax = Mathf.Max(levelMax, num);
					} catch {
					}
				}
			}
		}

		/// <summary>
		/// Steps forward by count and keeps trying until LoadLevel accepts a level, staying in the
		/// current level's group unless ignoreGroup is set. Example: at level 5 of group g with
		/// count 1, levels 6, 7 and so on are tried, and any of another group is refused by
		/// LoadLevel, so the next level of group g is loaded.
		/// </summary>
		public int NextLevel(int count = 1, bool ignoreGroup = false) {
			string groupId = (level != null && !ignoreGroup) ? level.groupId : null;
			int baseLevel = level != null ? level.level : 0;

			int maxTries = 100;
			do {
				baseLevel += count;
				// Going past the highest stored level returns -1 without changing the current
				// level.
				if (baseLevel > levelMax) {
					return -1;
				}
				maxTries--;
			} while(!LoadLevel(baseLevel, null, groupId) && maxTries > 0);

			return baseLevel;
		}

		/// <summary>
		/// Mirror of NextLevel that steps backwards and returns -1 once the number drops below
		/// zero.
		/// </summary>
		public int PreviousLevel(int count = 1, bool ignoreGroup = false) {
			string groupId = (level != null && !ignoreGroup) ? level.groupId : null;
			int baseLevel = level != null ? level.level : 0;

			int maxTries = 100;
			do {
				baseLevel -= count;
				if (baseLevel < 0) {
					return -1;
				}
				maxTries--;
			} while(!LoadLevel(baseLevel, null, groupId) && maxTries > 0);

			return baseLevel;
		}

		public void RestartLevel() {
			if (level != null) {
				LoadLevel(level.level);
			}
		}

		/// <summary>
		/// Strips percent signs before parsing, so "25%" gives 25; an empty or unparsable value
		/// gives def.
		/// </summary>
		private static int ParseInt(string data, int def) {
			if (string.IsNullOrEmpty(data)) {
				return def;
			}
            int result;
            if (!int.TryParse(data.Replace("%", string.Empty), out result)) {
				return def;
			}
			return result;
		}
		
		// Set revenue for flowers, snowmen, etc.
		private void ParseProducePoints(string data) {
			if (data == null) {
			    return;
			}

			Debug.Log("PARSE POINTS");

			// Splits only on commas followed by an even number of double quotes, so a quoted
			// column that contains commas stays one entry.
			string[] array = Regex.Split(data, ",(?=(?:[^\"]*\"[^\"]*\")*(?![^\"]*\"))");
			Debug.LogFormat("point values length: {0}", array.Length);
			
			garden.SetRewardPoints(GardenProduceType.FISH, ParseInt(array[7], 12));
            garden.SetRewardPoints(GardenProduceType.IGLOO, ParseInt(array[8], 10));
            garden.SetRewardPoints(GardenProduceType.CAVEMAN, ParseInt(array[9], 1));
            garden.SetRewardPoints(GardenProduceType.SNOWMAN, ParseInt(array[10], 20));
            garden.SetRewardPoints(GardenProduceType.PINE, ParseInt(array[11], 17));
            garden.SetRewardPoints(GardenProduceType.PENGUIN, ParseInt(array[12], 30));
		}

		/// <summary>
		/// Scans upward from 0, so it returns the lowest level number in the group, or -1 if none;
		/// a null groupId matches levels whose group column is empty.
		/// </summary>
		public int GetFirstLevel(string groupId) {
			Debug.Log("GetFirstLevel"+groupId);

			if (levels == null) {
				if (File.Exists(Application.temporaryCachePath + "/garden_winter_levels.txt")) {
					Debug.Log("load cached: " + Application.temporaryCachePath + "/garden_winter_levels.txt");
					SetData(File.ReadAllText(Application.temporaryCachePath + "/garden_winter_levels.txt", System.Text.Encoding.UTF8));
				} else {
					Debug.Log("load embeded");
					SetData(Resources.Load<TextAsset>("garden_winter_levels").text);
				}
			}

			for (int i = 0; i <= levelMax; i++) {
				if (!levelGroups.ContainsKey(i)) {
					continue;
				}
				if (levelGroups[i] == groupId) {
					Debug.Log("Level found " + i + "," + levelGroups[i] + "," + levels[i]);
					return i;
				}
			}
			return -1;
		}

		// loads level by index, or directly by text/groupId
		public bool LoadLevel(int levelId, string data = null, string groupId = null) {
			running = false;

			if (levels == null) {
				if (File.Exists(Application.temporaryCachePath + "/garden_winter_levels.txt")) {
					Debug.Log("load cached");
					SetData(File.ReadAllText(Application.temporaryCachePath + "/garden_winter_levels.txt", System.Text.Encoding.UTF8));
				} else {
					Debug.Log("load embeded");
					SetData(Resources.Load<TextAsset>("garden_winter_levels").text);
				}
			}

			if (string.IsNullOrEmpty(data)) {
				if (!levels.ContainsKey(levelId)) {
					return false;
				}
				data = levels[levelId];
			}

			string[] array = Regex.Split(data, ",(?=(?:[^\"]*\"[^\"]*\")*(?![^\"]*\"))");

			// A number in column 0 overrides levelId, which matters when data is passed in
			// directly.
			levelId = ParseInt(array[0], levelId);

			// Ignore other group levels
			if (groupId != null && groupId != array[24]) {
				return false;
			}

			GardenLevel levelNew = new GardenLevel(this);
			levelNew.levelData = data;
			levelNew.level = levelId;

			// Is this the group's last level?
			bool isLastInGroup = true;
			// A later level counts as the same group when its stored line ends with this level's
			// group column.
			for (int i = levelId + 1; i <= levelMax; i++) {
				if (!levels.ContainsKey(i)) {
					continue;
				}
				if (levels[i].EndsWith(array[24])) {
					isLastInGroup = false;
					break;
				}
			}
			levelNew.isLastInGroup = isLastInGroup;

			// Reward
			GardenRewardType rewardType = GardenRewardType.UNLOCK;
			GardenRewardRarity rewardRarity = GardenRewardRarity.COMMON;
			// Unknown letters keep the defaults, COMMON and UNLOCK; the unlock id joins both
			// letters, so "r" and "p" give "R_P".
			if (!string.IsNullOrEmpty(array[1])) {
				switch (array[1].ToUpper()) {
				case "C": rewardRarity = GardenRewardRarity.COMMON; break;
				case "R": rewardRarity = GardenRewardRarity.RARE; break;
				case "E": rewardRarity = GardenRewardRarity.EPIC; break;
				}
			}
			if (!string.IsNullOrEmpty(array[2])) {
				switch (array[2].ToUpper()) {
				case "E": rewardType = GardenRewardType.ESSENCE; break;
				case "R": rewardType = GardenRewardType.ROOSTER; break;
				case "P": rewardType = GardenRewardType.PIGEON; break;
				case "K": rewardType = GardenRewardType.KIWI; break;
				case "W": rewardType = GardenRewardType.WOODPECKER; break;
				}
			}
			levelNew.reward = new GardenReward{
				type = rewardType,
				rarity = rewardRarity,
				unlockId = array[1].ToUpper() + "_" + array[2].ToUpper(),
				amount = 1
			};

			// Field type
			levelNew.fieldType = "F";
			switch (array[3].ToUpper())
			{
			case "F": levelNew.fieldType = "F"; break;
			case "C": levelNew.fieldType = "C"; break;
			case "I": levelNew.fieldType = "I"; break;
			case "A": levelNew.fieldType = "A"; break;
			}

			// Load state data (E.g. 24:RB;80:RB;81:RB;82:RB)
			string d = array[4];
			if (!string.IsNullOrEmpty(d))
			{
				string[] tmp = d.Split(new char[] { ';' });
				for (int k = 0; k < tmp.Length; k++)
				{
					// Ignore empty items
					if (string.IsNullOrEmpty(tmp[k]))
					{
						continue;
					}

					int amount = 1;
					string stateId = null;
					int x = -1;
					int y = -1;
					int value = 0;

					// Matches digits, a colon, digits, then the state id, so "3:5RB" gives x 3, y
					// 5 and state RB.
					Match match = Regex.Match(tmp[k], "(^\\d+):(\\d+)(.+)");

					// position:stateId
					if (match.Groups.Count == 4)
					{
						int.TryParse(match.Groups[1].Value, out x);
						int.TryParse(match.Groups[2].Value, out y);
						stateId = match.Groups[3].Value;
					}
					// amount:stateId
					else
					{
						// Matches a count followed by the state id, so "2RB" gives amount 2 and
						// state RB with no position.
						match = Regex.Match(tmp[k], "(^\\d+)(.+)");
						if (match.Groups.Count == 3)
						{
							int.TryParse(match.Groups[1].Value, out amount);
							stateId = match.Groups[2].Value;
						}
					}

					// Still invalid
					if (amount <= 0 || string.IsNullOrEmpty(stateId))
					{
						continue;
					}
					
					// Sun? Initial sun values.
					if (stateId.StartsWith("C")) {
						string sunValue = stateId.Substring(1);
						stateId = "C";
						if (!string.IsNullOrEmpty(sunValue)) {
							value = int.Parse(sunValue);
						}
					}

					// Check for state in game resources
					var state = garden.GetState(stateId);
					if (state == null) {
						Debug.LogWarning("Cannot find stateId " + stateId + " @ level "+levelId);
						continue;
					}

					// Valid item
					GardenLevelState lstate = new GardenLevelState {
						x = x,
						y = y,
						state = stateId,
						amount = amount,
						value = value
					};
					levelNew.initialStates.Add(lstate);
				}
			}

			// Moves
			levelNew.movesMax = ParseInt(array[5], 0);

			// Add goals for points, produce
			levelNew.AddGoal(GardenProduceType.POINT, ParseInt(array[6], 0));
			levelNew.AddGoal(GardenProduceType.FISH, ParseInt(array[7], 0));
			levelNew.AddGoal(GardenProduceType.IGLOO, ParseInt(array[8], 0));
			levelNew.AddGoal(GardenProduceType.CAVEMAN, ParseInt(array[9], 0));
			levelNew.AddGoal(GardenProduceType.SNOWMAN, ParseInt(array[10], 0));
			levelNew.AddGoal(GardenProduceType.PINE, ParseInt(array[11], 0));
			levelNew.AddGoal(GardenProduceType.PENGUIN, ParseInt(array[12], 0));
			if (levelNew.goals.Count == 0) {
				Debug.Log("no goals");
				return false;
			}

			// Piece occurrance percentages
			levelNew.AddOccurance(GardenPieceType.TILE_1, ParseInt(array[13], 0));
			levelNew.AddOccurance(GardenPieceType.TILE_2, ParseInt(array[14], 0));
			levelNew.AddOccurance(GardenPieceType.TILE_3, ParseInt(array[15], 0));
			levelNew.AddOccurance(GardenPieceType.TILE_4, ParseInt(array[16], 0));
			if (levelNew.statsPieces.Count == 0) {
				Debug.Log("no statPieces");
				return false;
			}

			// Addition occurrance percentages
			levelNew.AddOccurance(GardenAdditionType.SUN, ParseInt(array[17], 0));
			levelNew.AddOccurance(GardenAdditionType.WATER, ParseInt(array[18], 0));
			levelNew.AddOccurance(GardenAdditionType.WORM, ParseInt(array[19], 0));
			levelNew.AddOccurance(GardenAdditionType.SNOWBALL, ParseInt(array[20], 0));
			levelNew.AddOccurance(GardenAdditionType.PINECONE, ParseInt(array[21], 0));
			levelNew.AddOccurance(GardenAdditionType.EGG, ParseInt(array[22], 0));
			if (levelNew.statsTiles.Count == 0) {
				Debug.Log("no statTiles");
				return false;
			}

			// Reset board at given revision
			levelNew.revision = ParseInt(array[23], 0);
			levelNew.groupId = string.IsNullOrEmpty(array[24]) ? null : array[24];
			// The old level is destroyed only after the new one is fully built and reset, so
			// listeners of OnLevelUpdate see the new level.
			levelNew.Reset();

			if (level != null) {
				level.Destroy();
			}
			level = levelNew;
			OnLevelUpdate.Invoke();

			running = true;
			return true;
		}
		
		public void SetMoves(int amount) {
			level.SetMoves(amount);
			garden.board.CheckEndGame();
		}
		
		public void AddMove() {
			// cumulativeMoves counts across levels and is never reset here.
			cumulativeMoves++;

			level.AddMove();
			
			garden.board.CheckEndGame();
		}
		
		public void AddScore(GardenTile tile, GardenProduceType produce, int amount = 1) {
			// Only POINT produce adds to the cross-level total; other produce goes to the level
			// alone.
			if (produce == GardenProduceType.POINT) {
				cumulativePoints += amount;
			}

			level.AddScore(tile, produce, amount, 0);
		}
		
		/// <summary>
		/// The level recomputes its score before the header commits it and the board checks for the
		/// end of the game.
		/// </summary>
		public void UpdateScore() {
			level.UpdateScore();
			
			garden.header.CommitScore();
			garden.board.CheckEndGame();
		}

		public void Destroy() {
			if (level != null) {
				level.Destroy();
			}

			// garden is cleared, so no method that reaches garden may be called afterwards; only
			// OnLevelUpdate listeners are removed.
			garden = null;

			OnLevelUpdate.RemoveAllListeners();
		}
	}
}
