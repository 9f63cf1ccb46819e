// Part of the player (the start): the included source data that the editor's SourceDataCreator and VersionData
// made and DataLoader reads: the cookbook XML in Resources (driftwoodisland, map, camp) made into a CookBook by the
// game's own Factory, and that cookbook and its version serialized by the game's own SaveLoad.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DriftwoodIsland.Data;
using UnityEngine;

namespace PlayerStandIn
{
	internal static class IncludedCookBook
	{
		private static byte[] cookBookBytes;
		private static byte[] versionBytes;

		/// <summary>The icon names that the cookbook gives its objects (their icon and group icon): the sprites the scene's
		/// Icons list holds.</summary>
		internal static SortedSet<string> IconNames()
		{
			SortedSet<string> names = new SortedSet<string>();
			foreach (string file in new[] { "driftwoodisland", "map", "camp" })
			{
				TextAsset xml = Resources.Load<TextAsset>(file);
				if (xml == null) continue;
				foreach (Match m in IconElement.Matches(xml.text)) names.Add(m.Groups[1].Value);
			}
			return names;
		}

		private static readonly Regex IconElement = new Regex("<(?:icon|groupIcon)\\s+id=\"([^\"]+)\"");

		/// <summary>A new IncludedSourceData holding the serialized cookbook and its version (made once a run).</summary>
		internal static IncludedSourceData Create()
		{
			if (cookBookBytes == null)
			{
				SourceDataCreator creator = ScriptableObject.CreateInstance<SourceDataCreator>();
				creator.DataXML = Resources.Load<TextAsset>("driftwoodisland");
				creator.MapXML = Resources.Load<TextAsset>("map");
				creator.CampXML = Resources.Load<TextAsset>("camp");
				if (creator.DataXML == null || creator.MapXML == null || creator.CampXML == null)
					throw new InvalidOperationException("The cookbook XML (driftwoodisland, map, camp) is missing from " + UnityEngine.StandIn.Engine.ResourcesFolder);

				Collection.Factory.CreateCookBook(creator.DataXML.text, creator.MapXML.text, creator.CampXML.text);
				cookBookBytes = Collection.SaveLoad.ToByteArray(Collection.CookBook);
				versionBytes = Collection.SaveLoad.ToByteArray(Collection.Factory.GetVersion(creator.DataXML.text));
				if (cookBookBytes == null || versionBytes == null)
					throw new InvalidOperationException("The cookbook could not be serialized.");
			}

			IncludedSourceData data = ScriptableObject.CreateInstance<IncludedSourceData>();
			data.name = "IncludedSourceData";
			data.CookBookData = new TextAsset(cookBookBytes) { name = "CookBookData" };
			data.CookBookVersion = new TextAsset(versionBytes) { name = "CookBookVersion" };
			return data;
		}
	}
}
