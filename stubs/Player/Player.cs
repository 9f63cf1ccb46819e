// Part of the player (the start): the Unity player's part for Driftwood Island, for the console program and the tests.
// Start makes a fresh world on a data folder (PlayerPrefs, the save folder, Application.persistentDataPath) and loads
// the first scene, as the player does at launch; Execute runs one typed command (tick, click, drag, call, show, quit)
// and gives what it prints. The game's own Debug output goes to standard output as it is written.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.StandIn;

namespace PlayerStandIn
{
	public class Player
	{
		private Player() { }

		/// <summary>The folder of PlayerPrefs, the save games and Application.persistentDataPath.</summary>
		public string DataFolder => Engine.DataFolder;

		/// <summary>Whether "tick" keeps pace with the clock, as a device does (default): the game times its work by the
		/// clock (DateTime.UtcNow), so it sees the seconds pass only if they really pass. Without it the frames run at once.</summary>
		public bool RealTime { get; set; } = true;

		/// <summary>Set by "quit" or when the game quits.</summary>
		public bool HasQuit => Engine.QuitRequested;

		/// <summary>Starts the game as the player launches it: a fresh world on the data folder (null: a fresh temp
		/// folder), then the first scene of the build. No frame runs yet ("tick" runs them).</summary>
		public static Player Start(string dataFolder = null)
		{
			Engine.Reset(dataFolder);
			// The player's one network: the title server's folder (GameScenes' Loader scene), reachable while it is there.
			Engine.NetworkFolder = Path.Combine(Engine.DataFolder, "server");
			Engine.SceneLoader = GameScenes.Load;
			Engine.PrefabFactory = GameScenes.Prefab;
			Engine.LoadScene(GameScenes.First);
			return new Player();
		}

		/// <summary>Runs one command line and gives what it prints (empty for none). Blank lines and lines starting
		/// with '#' do nothing.</summary>
		public string Execute(string commandLine)
		{
			List<string> words = Words(commandLine ?? string.Empty);
			if (words.Count == 0 || words[0].StartsWith("#")) return string.Empty;
			string command = words[0].ToLowerInvariant();
			words.RemoveAt(0);
			switch (command)
			{
				case "tick":
					if (words.Count != 1 || !float.TryParse(words[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds) || seconds < 0f)
						return "usage: tick SECONDS";
					Tick(seconds);
					return string.Empty;
				case "click":
					if (words.Count != 1) return "usage: click PATH";
					return WithObject(words[0], PointerInput.Click);
				case "drag":
					if (words.Count != 2) return "usage: drag FROM TO";
					GameObject to = HierarchyPath.Find(words[1]);
					if (to == null) return "no object at " + words[1];
					return WithObject(words[0], from => PointerInput.Drag(from, to, () => Tick(Engine.FrameDelta)));
				case "call":
					if (words.Count < 2) return "usage: call PATH Component.Method [ARG...]";
					string target = words[1];
					string[] args = words.GetRange(2, words.Count - 2).ToArray();
					return WithObject(words[0], go => InspectorCall.Call(go, target, args));
				case "show":
					if (words.Count > 1) return "usage: show [PATH]";
					if (words.Count == 0) return HierarchyPrinter.Print(null);
					return WithObject(words[0], HierarchyPrinter.Print);
				case "quit":
					Engine.Quit();
					return string.Empty;
				default:
					return "unknown command '" + command + "' (tick, click, drag, call, show, quit)";
			}
		}

		/// <summary>Runs frames of Engine.FrameDelta for the given seconds, each frame starting on time when RealTime.</summary>
		public void Tick(float seconds)
		{
			int frames = Math.Max(1, (int)Math.Ceiling(seconds / Engine.FrameDelta - 1e-4));
			float delta = seconds / frames;
			Stopwatch clock = Stopwatch.StartNew();
			for (int i = 0; i < frames && !Engine.QuitRequested; i++)
			{
				if (RealTime)
				{
					double wait = (i + 1) * (double)delta - clock.Elapsed.TotalSeconds;
					if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
				}
				Engine.Frame(delta);
			}
		}

		/// <summary>Runs the commands of a script (or standard input) until "quit" or its end, which quits the game as
		/// closing it does; writes what the commands print.</summary>
		public void Run(TextReader commands, TextWriter output)
		{
			string line;
			while (!HasQuit && (line = commands.ReadLine()) != null)
			{
				string result = Execute(line);
				if (result.Length > 0) output.WriteLine(result);
				output.Flush();
			}
			if (!HasQuit) Engine.Quit();
		}

		private static string WithObject(string path, Func<GameObject, string> action)
		{
			GameObject go = HierarchyPath.Find(path);
			return go == null ? "no object at " + path : action(go);
		}

		// Words split at spaces; "double quotes" keep spaces in one word.
		private static List<string> Words(string line)
		{
			List<string> words = new List<string>();
			StringBuilder word = null;
			bool quoted = false;
			foreach (char ch in line.Trim())
			{
				if (ch == '"') { quoted = !quoted; word = word ?? new StringBuilder(); continue; }
				if (char.IsWhiteSpace(ch) && !quoted)
				{
					if (word != null) words.Add(word.ToString());
					word = null;
					continue;
				}
				(word = word ?? new StringBuilder()).Append(ch);
			}
			if (word != null) words.Add(word.ToString());
			return words;
		}
	}
}
