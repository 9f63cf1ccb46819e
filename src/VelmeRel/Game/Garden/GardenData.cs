/*
 * Serializable data types for the garden's additions, tile states, transitions, rewards, chains
 * and popups. A GardenState holds its transitions as a list and picks one for a given addition and
 * repeat count. GetTransition falls back to transitions that GameGarden supplies, chosen by the
 * state's id. Chain names and popup text use a localized string when one exists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VelmeRel.Game.Garden {
	[Serializable]
	public class GardenAddition {
		public GardenAdditionType type;
		public Sprite sprite;
		public Sprite spriteMini;
		public int unlockLevel;
	}

	[Serializable]
	public class GardenStateTransition {
		public GardenAdditionType addition;
		public string state;

		public Sprite[] animation;
		public bool animationReverse;

		public bool autoTrigger;
		/// <summary>
		/// A positive value limits how often this transition is offered: the lookups skip it once
		/// stateRepeats reaches the value. Zero or the default -1 means no limit.
		/// </summary>
		public int loopTrigger = -1;
		public Sprite icon;

		/// <summary>
		/// Uses the same default as GardenState.positionOffset.
		/// </summary>
		public Vector2 positionOffset = new Vector2(0, -14);
		
		public List<GardenStateReward> reward;

		public override string ToString()
		{
			return $"[GardenStateTranstition addition={addition} state={state} reward={(reward != null ? reward.Count.ToString() : "null")}]";
		}
	}

	[Serializable]
	public class GardenStateReward {
		public GardenProduceType produce;
		public int points;
		public int amount = 1;
	}

	[Serializable]	
	public class GardenState {
		public string id;
		public Sprite sprite, spriteBack;
		public Sprite[] spriteAnimation;
		public bool showBar;
		public bool showParticles;

		public List<GardenStateTransition> transitions;

		public Color particleColor = Color.white;
		public Vector2 positionOffset = new Vector2(0, -14);
		
		/// <summary>
		/// Returns the first transition in list order that has autoTrigger set, or null if there is
		/// none.
		/// </summary>
		public GardenStateTransition GetAutoTransition()
		{
			foreach (var transition in transitions) {
				if (transition.autoTrigger)
					return transition;
			}
			return null;
		}

		/// <summary>
		/// Returns the first positive loopTrigger in list order, or 0 when no transition has a
		/// limit.
		/// </summary>
		public int GetLoopCount()
		{
			for (int i = 0; i < transitions.Count; i++) {
				var transition = transitions[i];
				if (transition.loopTrigger > 0)
					return transition.loopTrigger;
			}
			return 0;
		}

		/// <summary>
		/// Uses the same match as GetTransition but has no fallback, so an unmatched addition gives
		/// null.
		/// </summary>
		public GardenStateTransition GetInherentTransition(GameGarden garden, GardenAddition addition, int stateRepeats)
		{
			for (int i = 0; i < transitions.Count; i++) {
				var transition = transitions[i];

				// Example: with loopTrigger 3, stateRepeats 2 still returns the transition, while
				// stateRepeats 3 skips it and the search goes on to later entries.
				if (transition.addition != addition.type || (transition.loopTrigger > 0 && stateRepeats >= transition.loopTrigger))
					continue;
				return transition;
			}
			return null;
		}

		public GardenStateTransition GetTransition(GameGarden garden, GardenAddition addition, int stateRepeats)
		{
			for (int i = 0; i < transitions.Count; i++) {
				var transition = transitions[i];

				if (transition.addition != addition.type || (transition.loopTrigger > 0 && stateRepeats >= transition.loopTrigger))
					continue;
				return transition;
			}
			// Vermin is returned only when no transition at all names this addition type, because
			// GetDestinationState ignores loop limits. If a matching transition is only exhausted,
			// the code falls through to the checks below.
			if (id == "D" || id == "M") {
				if (GetDestinationState(addition) == null && addition.type != GardenAdditionType.SHOVEL) {
					return garden.transitionVermin;
				}
			}

			// In state "V", only the shovel does anything; every other addition is refused with
			// null.
			if (id == "V") {
				if (addition.type == GardenAdditionType.SHOVEL)
					return garden.transitionShovel;

				return null;
			}

			// A shovel that reaches this point, in any state other than "V", gives transitionNone.
			if (addition.type == GardenAdditionType.SHOVEL) {
				return garden.transitionNone;
			}
			// These ids refuse any unmatched addition other than the shovel. Every other id falls
			// back to transitionShovel.
			if (id == "SR" || id == "SS" || id == "SRB") {
				return null;
			}
			return garden.transitionShovel;
		}

		/// <summary>
		/// Matches on addition type alone, with no loop limit, and returns the first match's target
		/// state id or null.
		/// </summary>
		public string GetDestinationState(GardenAddition addition)
		{
			foreach (var transition in transitions) {
				if (transition.addition == addition.type)
					return transition.state;
			}
			return null;
		}

		public override string ToString()
		{
			return $"[GardenState id={id} transtions={(transitions != null ? transitions.Count.ToString() : "null")}]";
		}
	}

	[Serializable]
	public class GardenChain {
		public GardenAddition addition;
		public string sourceState;
		public GardenStateTransition sourceTransition;
		public GardenState[] states;
		public string name;
		public int i18n;
		
		public string Name {
			get {
				string result = null;
				// An i18n of -1 means no key. A null result from Localization.Get also falls back
				// to the raw name.
				if (i18n != -1) {
					result = Localization.Get(i18n);
				}
				if (result == null) {
					result = this.name;
				}
				return result;
			}
		}

		public GardenState GetState(string id)
		{
			foreach (var state in states) {
				if (state.id == id)
					return state;
			}
			return null;
		}
	}

	public struct GardenPopContent {
		public string type;
		public string value;
		public string text;
		public int i18n;
		public bool background;

		public string Text {
			get {
				string result = null;
				if (i18n != -1) {
					result = Localization.Get(i18n);
				}
				if (result == null) {
					result = this.text;
				}
				return result;
			}
		}
	}

	public class GardenPop {
		public string id;
		public string sound;
		/// <summary>
		/// These defaults match the ones GardenModel uses when a popup's XML leaves out width or
		/// height.
		/// </summary>
		public int width = 260;
		public int height = 400;
		public List<GardenPopContent> content = new List<GardenPopContent>();
	}
}
