// Stands in for the Unity engine (part: PlayerPrefs, kept in a file of the data folder across runs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		// Each value keeps its kind (int, float or string), as the engine does: a key read as another kind gives the default.
		private static readonly Dictionary<string, object> values = new Dictionary<string, object>();
		private static string file;

		private static void Ensure()
		{
			if (file == null) _ = StandIn.Engine.DataFolder;
		}

		// Reads the given file ({"key": {"int"|"float"|"string": value}}) into memory; a missing file gives no keys.
		internal static void Load(string path)
		{
			file = path;
			values.Clear();
			if (!File.Exists(path)) return;
			try
			{
				using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path));
				foreach (JsonProperty p in doc.RootElement.EnumerateObject())
					foreach (JsonProperty v in p.Value.EnumerateObject())
					{
						if (v.Name == "int") values[p.Name] = v.Value.GetInt32();
						else if (v.Name == "float") values[p.Name] = v.Value.GetSingle();
						else values[p.Name] = v.Value.GetString();
					}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		private static void Set(string key, object value)
		{
			Ensure();
			values[key] = value;
			Save();
		}

		public static void SetString(string key, string value) => Set(key, value ?? string.Empty);
		public static void SetInt(string key, int value) => Set(key, value);
		public static void SetFloat(string key, float value) => Set(key, value);

		private static T Get<T>(string key, T defaultValue)
		{
			Ensure();
			return values.TryGetValue(key, out object v) && v is T t ? t : defaultValue;
		}

		public static string GetString(string key) => Get(key, string.Empty);
		public static string GetString(string key, string defaultValue) => Get(key, defaultValue);
		public static int GetInt(string key) => Get(key, 0);
		public static int GetInt(string key, int defaultValue) => Get(key, defaultValue);
		public static float GetFloat(string key) => Get(key, 0f);
		public static float GetFloat(string key, float defaultValue) => Get(key, defaultValue);

		public static void DeleteKey(string key)
		{
			Ensure();
			if (values.Remove(key)) Save();
		}

		public static void Save()
		{
			Ensure();
			using (FileStream stream = File.Create(file + ".tmp"))
			using (Utf8JsonWriter w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true }))
			{
				w.WriteStartObject();
				foreach (KeyValuePair<string, object> pair in values)
				{
					w.WriteStartObject(pair.Key);
					switch (pair.Value)
					{
						case int i: w.WriteNumber("int", i); break;
						case float f: w.WriteNumber("float", f); break;
						default: w.WriteString("string", (string)pair.Value); break;
					}
					w.WriteEndObject();
				}
				w.WriteEndObject();
			}
			File.Move(file + ".tmp", file, true);
		}
	}
}
