using System;
using System.Collections.Generic;
using UnityEngine;
using VelmeRel.Game.Utils;

namespace VelmeRel.Game.GardenWinter {

	// Addition = item object to add to board
	[Serializable]
	public class GardenAddition {
		public GardenAdditionType type;
		public Sprite sprite;
		public Sprite spriteMini;
		public int unlockLevel;
	}

	// Transition = effect of an item on a state
	// * replaces state with new state
	// * gives out reward
	[Serializable]
	public class GardenStateTransition {
		public GardenAdditionType addition;
		public string state;
		
		// background bar sprite 
		public Sprite spriteBack;

		// transition animation
		public Sprite[] animation;
		public ImageAnimate.ImageAnimatePlayDirection animationDirection;
		public ImageAnimate.ImageAnimatePlayLoop animationLoop;
		
		// Switch states automatically (E.g. sprouting seed)
		public bool autoTrigger;
		/// <summary>
		/// Zero or negative means no repeat limit. A positive value caps how often this transition
		/// can fire on one tile, unless the tile's stateRepeatsTarget overrides it.
		/// </summary>
		public int loopTrigger = -1;
		/// <summary>
		/// Compared against Random.value in [0,1], so 1 always passes.
		/// </summary>
		public float chanceTrigger = 1f;
		
		// one time icon (e.g. "switch to Rule b")
		public Sprite icon;
		public bool iconShow = true;
		public Vector2 positionOffset = new Vector2(0,-14);

		// produce reward (flowers, snowman, etc)
		public List<GardenStateReward> reward;
		
		// Spawns special item?
		public bool spawnSpecial;

		public bool addSourceTransitionToState = true;

		public override string ToString() {
			return string.Format("[GardenStateTranstition addition={0} state={1} reward={2}]", addition, state, reward != null ? reward.Count.ToString() : "null");
		}
	}

	// Drag tile onto X ->  X becomes Y and gives reward
	[Serializable]
	public class GardenStateReward {
		public GardenProduceType produce;
		public int points;
		public int amount = 1;
	}

	// State = an object/tile on the board and its transitions
	[Serializable]
	public class GardenState {
		public string id;
		public Sprite sprite;
		
		//state background bas sprite
		public Sprite spriteBack;
		
		// state aniamtion sprites [chained]
		public Sprite[] spriteAnimation;

		public bool showBar;
		public bool showParticles;
		public bool showInChain = true;
		
		public Color particleColor = Color.white;
		public Vector2 positionOffset = new Vector2(0,-14); // apply on state sprite and the background bar
		
		// transitions
		public List<GardenStateTransition> transitions;

		public GardenState() {
		}

		/// <summary>
		/// Returns null until the tile has repeated this state enough times. With loopTrigger 3 and
		/// no target, 2 repeats gives null and 3 repeats gives the first auto transition that
		/// passes its chance roll.
		/// </summary>
		public GardenStateTransition GetAutoTransition(int stateRepeats, int stateRepeatTarget) {
			int loopCount = GetLoopCount();
			// A positive stateRepeatTarget replaces the loop count only when some transition
			// actually has a loop.
			if (loopCount > 0 && stateRepeatTarget > 0) {
				loopCount = stateRepeatTarget;
			}
			if (loopCount > 0 && loopCount > stateRepeats) {
				return null;
			}

			for (int i = 0; i < transitions.Count; i++) {
				var t = transitions[i];
				if (!t.autoTrigger) {
					continue;
				}
				if (UnityEngine.Random.value > t.chanceTrigger) {
					continue;
				}
				return t;
			}
			return null;
		}

		/// <summary>
		/// The first transition with a positive loopTrigger decides. A positive loopTarget replaces
		/// its value, and 0 means the state has no loop.
		/// </summary>
		public int GetLoopCount(int loopTarget = -1) {
			for (int i = 0; i < transitions.Count; i++) {
				var t = transitions[i];
				if (t.loopTrigger <= 0) {
					continue;
				}
				if (loopTarget > 0) {
					return loopTarget;
				}
				return t.loopTrigger;
			}
			return 0;
		}

		/// <summary>
		/// Same matching as GetTransition, but with no chance roll and no fallbacks when nothing
		/// matches.
		/// </summary>
		public GardenStateTransition GetInherentTransition(GameGarden garden, GardenAddition addition, GardenTile tile) {
			for (int i = 0; i < transitions.Count; i++) {
				var t = transitions[i];
				if (t.addition != addition.type) {
					continue;
				}

				// A stateRepeatsTarget of -1 means the transition's own loopTrigger is the limit.
				// Once the repeats reach the limit, this transition is skipped.
				if (t.loopTrigger > 0) {
					var target = tile.stateRepeatsTarget;
					if (target == -1) {
						target = t.loopTrigger;
					}
					if (tile.stateRepeats >= target) {
						continue;
					}
				}

				return t;
			}
			return null;
		}

		// Iterate possible transitions for addition on given tile
		public GardenStateTransition GetTransition(GameGarden garden, GardenAddition addition, GardenTile tile) {
			for (int i = 0; i < transitions.Count; i++) {
				var t = transitions[i];
				if (t.addition != addition.type) {
					continue;
				}
				if (t.loopTrigger > 0) {
					var target = tile.stateRepeatsTarget;
					if (target == -1) {
						target = t.loopTrigger;
					}
					if (tile.stateRepeats >= target) {
						continue;
					}
				}
				if (UnityEngine.Random.value > t.chanceTrigger) {
					continue;
				}
				return t;
			}
			
			// The fallbacks below are checked in this order, and only when no listed transition
			// matched.
			if (id == "SR" || id == "SS" || id == "SRB") {
				return null;
			}

			// Sun on flower recovers it
			if (id == "C" && addition.type != GardenAdditionType.SUN) {
				// The state C needs at least one transition for this branch.
				return transitions[0];
			}

			// Flowers, Trees, snowmen shouldn't be reset
			if (id[0] == 'T') {
				return null;
			}

			// Hints & clicks never eject from grid
			if (id == "H" || addition.type == GardenAdditionType.CLICK) {
				return garden.transitionNone;
			}

			// No transition attached to tile, reset state
			return garden.transitionReset;
		}

		// Destination state id which contains addition type as a transition
		public string GetDestinationState(GardenAddition addition) {
			// The first transition for this addition wins, ignoring loop limits and chance.
			foreach (GardenStateTransition item in transitions) {
				if (item.addition == addition.type) {
					return item.state;
				}
			}
			return null;
		}

		public override string ToString() {
			return string.Format("[GardenState id={0} transtions={1}]", id, transitions != null ? transitions.Count.ToString() : "null");
		}
	}
	
	// Chain is a collection of states only
	// * student has to drag the tile to a specified target (GemdenState sourceTransition)
	[Serializable]
	public class GardenChain {
		public string name;
		public int i18n;
		public GardenAddition addition;
		public string sourceState;
		public GardenStateTransition sourceTransition;
		public GardenState[] states;

		/// <summary>
		/// Linear search; the first state with a matching id wins, and null means none does.
		/// </summary>
		public GardenState GetState(string id) {
			foreach (GardenState item in states) {
				if (item.id == id) {
					return item;
				}
			}
			return null;
		}
		
		/// <summary>
		/// An i18n of -1 skips localization. A null lookup also falls back to the raw name.
		/// </summary>
		public string Name {
			get {
				string translated = null;
				if (i18n != -1) {
					translated = Localization.Get(i18n);
				}
				if (translated == null) {
					translated = name;
				}
				return translated;
			}
		}
	}

	/// <summary>
	/// One child element of a popup in the XML; type is the element name.
	/// </summary>
	public struct GardenPopContent {
		public string type;
		public string value;
		public string text;
		public int i18n;
		public bool background;
		
		public string Text {
			get {
				string translated = null;
				if (i18n != -1) {
					translated = Localization.Get(i18n);
				}
				if (translated == null) {
					translated = text;
				}
				return translated;
			}
		}
	}

	public class GardenPop {
		public string id;
		/// <summary>
		/// These defaults match the ones GardenModel uses when the width or height attribute is
		/// missing.
		/// </summary>
		public int width = 260;
		public int height = 400;
		public string sound;
		public List<GardenPopContent> content = new List<GardenPopContent>();
	}
}
