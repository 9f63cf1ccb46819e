// Part of the player (the start): the garden mini-games' prefabs (Engine.PrefabFactory). "GameGarden" (the classic
// garden) and "GameGardenWinter" hold the serialized values that their code cannot play a level without: the board
// size, the piece storage, the border's sprites, and the states, additions, transitions and chains of the plants and
// the produce that the level data (garden_levels, garden_winter_levels) names, and the levels after which the gardens'
// features unlock. The popups' content prefabs ("GardenPopupText", ...) carry the popup class of the garden that is
// open: the two gardens' classes share their names.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;
using Classic = VelmeRel.Game.Garden;
using Winter = VelmeRel.Game.GardenWinter;

namespace PlayerStandIn
{
	internal static class GardenPrefabs
	{
		/// <summary>The garden prefab at the path, or null if the path names none.</summary>
		internal static GameObject Prefab(string path)
		{
			if (path == "GameGarden") return ClassicGarden();
			if (path == "GameGardenWinter") return WinterGarden();
			if (!path.StartsWith("GardenPopup")) return null;
			string ns = UnityEngine.Object.FindObjectOfType<Winter.GameGarden>() != null ? typeof(Winter.GameGarden).Namespace : typeof(Classic.GameGarden).Namespace;
			Type popup = typeof(Classic.GameGarden).Assembly.GetType(ns + "." + path);
			if (popup == null) return null;
			GameObject prefab = Engine.CreateAsset(path);
			prefab.AddComponent(popup);
			return prefab;
		}

		// The classic garden: a 4 x 6 board, and the hibiscus (planted on an empty tile, watered, sunned, harvested).
		private static GameObject ClassicGarden()
		{
			GameObject prefab = Engine.CreateAsset("GameGarden");
			Classic.GameGarden g = prefab.AddComponent<Classic.GameGarden>();
			g.sizeX = 4;
			g.sizeY = 6;
			g.backgrounds = new[] { new Sprite() };
			g.storage = new[] { Child(g.panel, "storage").AddComponent<Classic.GardenStorage>() };
			g.storage[0].isMain = true;
			g.popup.gameObject.AddComponent<CanvasGroup>();
			Border(g.board.border);
			// The features that unlock after a level: the storage, the specials (a new piece, the shovel, five moves), the card pack.
			g.features = new[]
			{
				new Classic.GardenFeatureUnlock { feature = Classic.GardenFeature.STORAGE, unlockLevel = 1 },
				new Classic.GardenFeatureUnlock { feature = Classic.GardenFeature.SPECIAL_DISCARD, unlockLevel = 1 },
				new Classic.GardenFeatureUnlock { feature = Classic.GardenFeature.SPECIAL_BOMB, unlockLevel = 2 },
				new Classic.GardenFeatureUnlock { feature = Classic.GardenFeature.SPECIAL_MOVES, unlockLevel = 3 },
				new Classic.GardenFeatureUnlock { feature = Classic.GardenFeature.CARDPACK, unlockLevel = 2 },
			};

			g.states = new List<Classic.GardenState> { ClassicState("E"), ClassicState("V") };
			g.additions = new List<Classic.GardenAddition>();
			foreach (Classic.GardenAdditionType type in new[] { Classic.GardenAdditionType.WATER, Classic.GardenAdditionType.SUN,
				Classic.GardenAdditionType.SHOVEL, Classic.GardenAdditionType.CLICK })
				g.additions.Add(new Classic.GardenAddition { type = type });
			// The specials (rain, sun, rainbow) come with levels that the level data doesn't have.
			foreach (Classic.GardenAdditionType type in new[] { Classic.GardenAdditionType.SPECIAL_RAIN, Classic.GardenAdditionType.SPECIAL_SUN,
				Classic.GardenAdditionType.SPECIAL_RAINBOW })
				g.additions.Add(new Classic.GardenAddition { type = type, unlockLevel = 99 });
			g.transitionShovel = ClassicTransition(Classic.GardenAdditionType.SHOVEL, "E");
			g.transitionVermin = ClassicTransition(Classic.GardenAdditionType.NONE, "V");
			g.transitionNone = ClassicTransition(Classic.GardenAdditionType.NONE, null);
			g.chains = new[]
			{
				new Classic.GardenChain
				{
					name = "Hibiscus", i18n = -1, sourceState = "E",
					addition = new Classic.GardenAddition { type = Classic.GardenAdditionType.HIBISKUS },
					sourceTransition = ClassicTransition(Classic.GardenAdditionType.HIBISKUS, "H1"),
					states = new[]
					{
						ClassicState("H1", ClassicTransition(Classic.GardenAdditionType.WATER, "H2")),
						ClassicState("H2", ClassicTransition(Classic.GardenAdditionType.SUN, "H3")),
						ClassicState("H3", ClassicTransition(Classic.GardenAdditionType.NONE, "E", true,
							new Classic.GardenStateReward { produce = Classic.GardenProduceType.HIBISKUS, amount = 1, points = 10 })),
					},
				},
			};
			g.produce = new[]
			{
				new Classic.GardenProduceConfig { type = Classic.GardenProduceType.POINT, levelText = "Points", levelI18n = 32142 },
				new Classic.GardenProduceConfig { type = Classic.GardenProduceType.HIBISKUS, levelText = "Hibiscus", levelI18n = 32143 },
			};
			return prefab;
		}

		// The winter garden: a 4 x 4 board, and fishing (the sun melts a hole in the ice, a worm catches a fish).
		private static GameObject WinterGarden()
		{
			GameObject prefab = Engine.CreateAsset("GameGardenWinter");
			Winter.GameGarden g = prefab.AddComponent<Winter.GameGarden>();
			g.sizeX = 4;
			g.sizeY = 4;
			g.storage = new[] { Child(g, "storage").AddComponent<Winter.GardenStorage>() };
			g.storage[0].isMain = true;
			g.popup.gameObject.AddComponent<CanvasGroup>();
			Border(g.board.border);
			g.features = new[] { new Winter.GardenFeatureUnlock { feature = Winter.GardenFeature.STORAGE, unlockLevel = 1 } };

			g.states = new List<Winter.GardenState> { WinterState("L"), WinterState("T1") };
			g.additions = new List<Winter.GardenAddition>();
			foreach (Winter.GardenAdditionType type in new[] { Winter.GardenAdditionType.SUN, Winter.GardenAdditionType.WATER,
				Winter.GardenAdditionType.CLICK })
				g.additions.Add(new Winter.GardenAddition { type = type });
			foreach (Winter.GardenAdditionType type in new[] { Winter.GardenAdditionType.SPECIAL_RAIN, Winter.GardenAdditionType.SPECIAL_SUN,
				Winter.GardenAdditionType.SPECIAL_RAINBOW })
				g.additions.Add(new Winter.GardenAddition { type = type, unlockLevel = 99 });
			g.transitionNone = WinterTransition(Winter.GardenAdditionType.NONE, null);
			g.transitionReset = WinterTransition(Winter.GardenAdditionType.NONE, "L");
			g.chains = new[]
			{
				new Winter.GardenChain
				{
					name = "Fishing", i18n = -1, sourceState = "L",
					addition = new Winter.GardenAddition { type = Winter.GardenAdditionType.WORM },
					sourceTransition = WinterTransition(Winter.GardenAdditionType.SUN, "H"),
					states = new[]
					{
						WinterState("H", WinterTransition(Winter.GardenAdditionType.WORM, "F1")),
						WinterState("F1", WinterTransition(Winter.GardenAdditionType.NONE, "L", true,
							new Winter.GardenStateReward { produce = Winter.GardenProduceType.FISH, amount = 1 })),
					},
				},
			};
			g.produce = new[]
			{
				new Winter.GardenProduceConfig { type = Winter.GardenProduceType.POINT, levelText = "Points", levelI18n = 32142 },
				new Winter.GardenProduceConfig { type = Winter.GardenProduceType.FISH, levelText = "Fish", levelI18n = 32144 },
			};
			return prefab;
		}

		private static GameObject Child(Component parent, string name)
		{
			GameObject child = Engine.CreateAsset(name);
			child.transform.SetParent(parent.transform, false);
			return child;
		}

		// The border drawn around a dragged piece: a normal and a red sprite for each of its parts.
		private static void Border(Component border)
		{
			foreach (string part in new[] { "imageTL", "imageTR", "imageBL", "imageBR", "imageV", "imageH" })
				border.GetType().GetField(part, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
					.SetValue(border, new[] { new Sprite(), new Sprite() });
		}

		// A state or transition as the prefab holds it (its arrays and lists empty, not missing).
		private static Classic.GardenState ClassicState(string id, params Classic.GardenStateTransition[] transitions) =>
			new Classic.GardenState { id = id, spriteAnimation = new Sprite[0], transitions = new List<Classic.GardenStateTransition>(transitions) };

		private static Classic.GardenStateTransition ClassicTransition(Classic.GardenAdditionType addition, string state, bool auto = false,
			params Classic.GardenStateReward[] reward) =>
			new Classic.GardenStateTransition { addition = addition, state = state, autoTrigger = auto, animation = new Sprite[0],
				reward = new List<Classic.GardenStateReward>(reward) };

		private static Winter.GardenState WinterState(string id, params Winter.GardenStateTransition[] transitions) =>
			new Winter.GardenState { id = id, spriteAnimation = new Sprite[0], transitions = new List<Winter.GardenStateTransition>(transitions) };

		private static Winter.GardenStateTransition WinterTransition(Winter.GardenAdditionType addition, string state, bool auto = false,
			params Winter.GardenStateReward[] reward) =>
			new Winter.GardenStateTransition { addition = addition, state = state, autoTrigger = auto, animation = new Sprite[0],
				reward = new List<Winter.GardenStateReward>(reward) };
	}
}
