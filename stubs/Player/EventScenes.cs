// Part of the player (the start): what the game scene and its assets hold for the live events and the event isles.
// The live events' assets (LiveEventDispatcher's list) with the serialized values that their code can't run without;
// the isle prefabs (the temple, the damsel's castle) with the chunks that their views show stage by stage; the castle
// event's timer prefab (a DamselTimer); the isle prefabs that TempleManager and DamselManager instantiate.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

using static PlayerStandIn.SceneValues;

namespace PlayerStandIn
{
	internal static class EventScenes
	{
		/// <summary>Fills a live event's asset by its id: every event shows a timer while it teases ("starts in", text
		/// 577) and while it is active ("ends in", text 578; winter, halloween and the castle tell theirs on activation);
		/// the seasons' timers open their reward view (winter's lists no rewards); winter tells its activation story; halloween starts for players who
		/// discovered the swamp, with its story; the castle is teased and started by the waterfall and the valley, and
		/// tells the damsel's stories.</summary>
		internal static void Asset(LiveEventBase liveEvent)
		{
			Set(liveEvent, "m_HasTeasingTimer", true);
			Set(liveEvent, "m_HasActiveTimer", true);
			Set(liveEvent, "m_TeaseTimerId", 577);
			Set(liveEvent, "m_ActiveTimerId", 578);
			switch (liveEvent.Id)
			{
				case "xmas":
					Info(liveEvent, "XmasRewardView");
					break;
				case "christmas":
					Info(liveEvent, "ChristmasRewardView");
					break;
				case "winter":
					Info(liveEvent, "WinterRewardView");
					Set(liveEvent, "rewards", new List<WinterReward>());
					Set(liveEvent, "m_ActivateStoryId", "story_winter_intro");
					break;
				case "halloween_2017":
					Set(liveEvent, "m_UnlockExploreId", "explore_swamp");
					Set(liveEvent, "m_ActivateStoryId", "story_halloween_intro");
					break;
				case "castle":
					Set(liveEvent, "m_TeaseExploreId", "explore_waterfall");
					Set(liveEvent, "m_UnlockExploreId", "explore_valley");
					Set(liveEvent, "m_TeaseStoryId", "story_damsel_tease");
					Set(liveEvent, "m_ActivateStoryId", "story_damsel_intro");
					Set(liveEvent, "m_EndedStoryId", "story_damsel_fail");
					Set(liveEvent, "m_CompletedBackupStoryId", "story_damsel_win");
					break;
			}
		}

		private static void Info(LiveEventBase liveEvent, string view)
		{
			Set(liveEvent, "m_HasTimerInfo", true);
			Set(liveEvent, "m_TimerInfoContent", view);
		}

		/// <summary>The event prefab at the path, or null if the path names none.</summary>
		internal static GameObject Prefab(string path)
		{
			switch (path)
			{
				// Each call makes a new castle, so the isle that DamselManager holds and the one
				// loaded here by path are separate objects. In Unity, an asset loaded twice from
				// the same path is one object.
				case "DamselIslandView": return Castle();
				case "CastleEventTimer": return Engine.CreateAsset(path).AddComponent<DamselTimer>().gameObject;
				default: return null;
			}
		}

		/// <summary>Points TempleManager and DamselManager at the isle prefabs that they instantiate.</summary>
		internal static void Managers(List<GameObject> roots)
		{
			foreach (GameObject root in roots)
			{
				if (root.GetComponent<TempleManager>() != null) Set(root.GetComponent<TempleManager>(), "IsleViewPrefab", Temple().GetComponent<TempleIsleView>());
				if (root.GetComponent<DamselManager>() != null) Set(root.GetComponent<DamselManager>(), "DamselIsland", Castle());
			}
		}

		// The castle: its picture (the first chunk, stage 1) and the seven chunks that stages 2 to 8 add.
		private static GameObject Castle()
		{
			GameObject prefab = Engine.CreateAsset("DamselIslandView");
			DamselIsleView view = prefab.AddComponent<DamselIsleView>();
			Image picture = (Image)Get(view, "CastleImage");
			picture.gameObject.AddComponent<CastleChunk>();
			Set(view, "castleChunks", Chunks<CastleChunk>(prefab, "castleChunk", 7));
			return prefab;
		}

		// The temple: a button (its tap), the overgrowth that the first stage clears, the five chunks of the stages, and
		// the reward buttons of the three coral productions (a tap on one collects).
		private static GameObject Temple()
		{
			GameObject prefab = Engine.CreateAsset("TempleIsleView");
			TempleIsleView view = prefab.AddComponent<TempleIsleView>();
			Engine.AddPersistentListener(prefab.AddComponent<Button>().onClick, view.OnClick);   // a tap on the isle
			((Component)Get(view, "Overgrown")).gameObject.AddComponent<Image>();
			Set(view, "templeChunks", Chunks<TempleChunk>(prefab, "templeChunk", 5));
			List<TempleRewardButton> rewards = Chunks<TempleRewardButton>(prefab, "templeReward", 3);
			foreach (TempleRewardButton reward in rewards) Engine.AddPersistentListener(((Button)Get(reward, "CollectButton")).onClick, reward.OnClick);
			Set(view, "rewardButtons", rewards);
			return prefab;
		}

		private static List<T> Chunks<T>(GameObject prefab, string name, int count) where T : Component
		{
			List<T> chunks = new List<T>();
			for (int i = 0; i < count; i++)
			{
				GameObject chunk = Engine.CreateAsset(name + i);
				chunk.transform.SetParent(prefab.transform, false);
				chunk.AddComponent<Image>();
				chunks.Add(chunk.AddComponent<T>());
			}
			return chunks;
		}
	}
}
