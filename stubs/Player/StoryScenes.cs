// Part of the player (the start): what the game scene holds for the logbook's jobs: the achievements dialog (opened by
// a button wired in the scene), the inspector values of the hunt and pirate managers that their code can't run without,
// the icons that the pirates' rewards name, and the logbook's choice button and the hunt's map item prefabs.
using System;
using System.Collections.Generic;
using DriftwoodIsland;
using UnityEngine;
using UnityEngine.StandIn;

using static PlayerStandIn.SceneValues;

namespace PlayerStandIn
{
	internal static class StoryScenes
	{
		/// <summary>Adds the achievements dialog to the roots and sets the hunt and pirate managers' inspector values (the
		/// hunts start once the beach is a fifth discovered and open the trophy shelf; the pirates' flag pole, fighters and
		/// bets) and the pirates' reward icons.</summary>
		internal static void Views(List<GameObject> roots)
		{
			foreach (Type t in new[] { typeof(AchievementsView) })
			{
				GameObject go = new GameObject(t.Name);
				go.SetActive(false);
				go.AddComponent(t);
				roots.Add(go);
			}

			HuntManager hunt = Find<HuntManager>(roots);
			Set(hunt, "unlockLocationId", "explore_beach");
			Set(hunt, "unlockAllLocations", new List<string> { "build_collection" });

			PirateManager pirateManager = Find<PirateManager>(roots);
			// the visits that the title data's pirateSettings replaces: every two weeks (from 2024-01-01 UTC) for one week, in minutes
			Set(pirateManager, "_settings", new PirateSettings { Visit = new PirateVisitSettings { _start = 28401120, _delay = 20160, _duration = 10080 } });
			PirateCommonSettings pirates = pirateManager._commonSettings;
			pirates.unlockList = new List<string> { "build_flag_collection" };
			pirates.pirateIds = new List<string> { "person_pirate_bones" };
			pirates.petIds = new List<string> { "person_pirate_parrot" };
			pirates.betTemplateIds = new List<string> { "template_pirate_bet_crabs", "template_pirate_bet_arm" };

			// the icons that the pirates' rewards show by name: a flag, and a pearl
			List<Sprite> icons = Find<Icons>(roots).List;
			foreach (string icon in new[] { "collect_flagque", "consumables_buffbeadorange" }) icons.Add(new Sprite { name = icon });
		}

		/// <summary>The logbook's choice button: a Button whose click runs the choice's OnButtonClick.</summary>
		internal static GameObject ChoiceButton()
		{
			GameObject prefab = Engine.CreateAsset("LogbookChoiceButton");
			Engine.AddPersistentListener(prefab.AddComponent<UnityEngine.UI.Button>().onClick, prefab.AddComponent<LogbookButton>().OnButtonClick);
			return prefab;
		}

		/// <summary>What the hunt's map item holds: the font switch of its timer text and a frame for each of its flames.</summary>
		internal static void HuntItem(HuntItemView view)
		{
			((Component)Get(view, "timerText")).gameObject.AddComponent<FontReplace>();
			foreach (string flame in new[] { "leftFlame", "rightFlame" })
				((FrameAnimation)Get(view, flame)).frames.Add(new Sprite { name = flame });
		}
	}
}
