// Part of the player (the start): what the game scene holds for the tutorial, the settings, the language choice, the
// share views and the debug tools: the tutorial's steps under its view, the scene's objects of the others, and the
// inspector values and wired events that their code can't run without.
using System;
using System.Collections.Generic;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Tutorial;
using UnityEngine;
using UnityEngine.UI;

using static PlayerStandIn.SceneValues;

namespace PlayerStandIn
{
	internal static class MiscScenes
	{
		/// <summary>The tutorial's steps, children of its view in order: pick the driftwood in the forage dial, pick the
		/// beach on the explore map, send each castaway where his best skill lies until the driftwood is worked; rush
		/// the beach's exploration while it runs, search the beach, build the shelter, forage the driftwood until it is
		/// full; a popup whose button (as the scene wires it) wears out Eve, brought on top, who goes to the rehab;
		/// buy Oliver, the one castaway that the shop's people tab offers during the tutorial; see the rehab in that
		/// tab and close it. The rehab's step lets the purchase happen, so it follows the purchase's, which would not end
		/// once Oliver had joined. The message ids name the shipped texts: the one shown while the step's dial (or the
		/// shop) is open, and the one before.</summary>
		internal static void Tutorial(Transform tutorialView)
		{
			Step<SelectForageTutorialPart>(tutorialView, TutorialAction.SELECT, "forage_driftwood", 343, 141);
			Step<SelectExploreTutorialPart>(tutorialView, TutorialAction.SELECT, "explore_beach", 161, 139);
			Step<SpreadWorkforceTutorialPart>(tutorialView, TutorialAction.DEPLOY, "forage_driftwood", 160, -1);
			Step<RushTutorialPart>(tutorialView, TutorialAction.NONE, "explore_beach", 169, -1);
			Set(Step<ExploreTutorialPart>(tutorialView, TutorialAction.DEPLOY, "explore_beach", 171, -1), "completeOnStartExplore", true);
			Step<BuildTutorialPart>(tutorialView, TutorialAction.DEPLOY, "build_shelter_1", 163, -1);
			Step<ForageTutorialPart>(tutorialView, TutorialAction.DEPLOY, "forage_driftwood", 343, -1);

			TutorialPopup popup = Step<TutorialPopup>(tutorialView, TutorialAction.NONE, null, -1, -1);
			popup.textTranslationId = 160;
			Button ok = new GameObject("button").AddComponent<Button>();
			ok.transform.SetParent(popup.transform, false);
			ok.onClick.AddListener(popup.OnClick);
			// the castaway that the next step waits for is brought on top (the cards may have been cycled), then worn out
			const string worn = "person_eve";
			PeopleView people = (PeopleView)Get(tutorialView.parent.GetComponent<Game>(), "peopleView");
			ok.onClick.AddListener(() => people.CycleTo(Collection.GetObject<Person>(worn)));
			ok.onClick.AddListener(people.Kill);
			Set(Step<KillPersonPart>(tutorialView, TutorialAction.NONE, null, -1, -1), "id", worn);

			BuyPersonPart buy = Step<BuyPersonPart>(tutorialView, TutorialAction.OPEN, "people", -1, 659);
			Set(buy, "personId", "person_oliver");
			Set(buy, "shopItemId", "person_shop_item_oliver");
			Set(buy, "buyPersonMessageId", 541);
			Step<OpenRehabTutorialPart>(tutorialView, TutorialAction.OPEN, "people", 162, 162);
		}

		private static T Step<T>(Transform tutorialView, TutorialAction action, string actionId, int message, int stepMessage) where T : TutorialPart
		{
			GameObject go = new GameObject(typeof(T).Name);
			go.transform.SetParent(tutorialView, false);
			T part = go.AddComponent<T>();
			part.tutorialAction = action;
			part.tutorialActionId = actionId;
			Set(part, "messageTranslationId", message);
			if (stepMessage >= 0) Set(part, "messageStepId", stepMessage);
			return part;
		}

		/// <summary>Adds the scene's language dialog, share views and debug tools to the roots, and wires the settings'
		/// toggles, the share view's button, the "are you sure" dialog's yes button and the garden's button to what they
		/// call.</summary>
		internal static void Views(List<GameObject> roots)
		{
			foreach (Type t in new[]
			{
				typeof(LanguageView), typeof(ShareView), typeof(SharePreview), typeof(ShareSnapshot),
				typeof(Sandbox), typeof(TimeSkip), typeof(ResourceTester), typeof(StoryTester), typeof(EventDebug),
			})
			{
				GameObject go = new GameObject(t.Name);
				go.SetActive(false);
				go.AddComponent(t);
				roots.Add(go);
			}

			// The enemy generator, which lists an enemy of each level and tier when it starts, is off until switched on.
			GameObject enemies = new GameObject(nameof(GenerateEnemy));
			enemies.SetActive(false);
			enemies.AddComponent<GenerateEnemy>();

			SettingsView settings = (SettingsView)Get(Find<SettingsButton>(roots), "settingsView");
			((ButtonToggle)Get(settings, "soundToggle")).onValueChanged.AddListener(settings.OnSoundToggle);
			((ButtonToggle)Get(settings, "notificationToggle")).onValueChanged.AddListener(settings.OnNotificationToggle);

			// The language dialog's title: a label that the scene translates by its id.
			GameObject title = new GameObject("title");
			title.transform.SetParent(Find<LanguageView>(roots).transform, false);
			Set(title.AddComponent<Localize>(), "translationId", 177);

			// The share button is a toggle with its picture; the share providers' buttons: none in this build.
			ShareView share = Find<ShareView>(roots);
			Toggle nav = (Toggle)Get(share, "navButton");
			nav.gameObject.AddComponent<Image>();
			nav.onValueChanged.AddListener(on => share.NavigationToggle = on);
			Set(share, "shareItems", new List<ShareItemView>());

			// The "are you sure" dialog's yes button runs its callback and hides it.
			TwiceCheckView twiceCheck = Find<TwiceCheckView>(roots);
			Button yes = twiceCheck.ButtonDoBuy.AddComponent<Button>();
			yes.onClick.AddListener(twiceCheck.DoCallback);
			yes.onClick.AddListener(twiceCheck.Hide);

			// The garden's button on the screen opens the garden.
			GardenButton garden = Find<GardenButton>(roots);
			((Button)Get(garden, "button")).onClick.AddListener(garden.OnClick);
		}
	}
}
