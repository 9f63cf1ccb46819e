/*
 * Drives the settings button. Its CanvasGroup is visible and clickable only while the tutorial
 * allows opening settings, and this is rechecked on each tutorial update. While the button is
 * enabled, a coroutine counts, once per second, the achievements that are complete, whose display
 * condition is also complete, and that are not yet claimed, and pushes that count to every counter
 * view.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using TMPro;
using DriftwoodIsland.Data;
using System.Collections;

namespace DriftwoodIsland {

[RequireComponent(typeof(CanvasGroup))]
public class SettingsButton : UIBehaviour {

	[SerializeField]
	private CounterView[] counters;

	[SerializeField]
	private SettingsView settingsView;

	CanvasGroup canvasGroup;

	public static SettingsButton instance;
	protected override void Awake()
	{
		base.Awake();

		instance = this;
	}

	protected override void Start () {
		canvasGroup = GetComponent<CanvasGroup>();
		Game.Tutorial.OnTutorialUpdate.AddListener(OnTutorialUpdate);
		OnTutorialUpdate();
	}

	void OnTutorialUpdate()
	{
		canvasGroup.interactable = Game.Instance.TutorialCanOpen("settings");
		canvasGroup.alpha = canvasGroup.interactable ? 1f : 0f;
	}

	protected override void OnEnable()
	{
		if (_coroutine != null) {
			StopCoroutine(_coroutine);
			_coroutine = null;
		}

		// Stopping the previous coroutine first keeps a single tracked counting loop per enable.
		StartCoroutine(_coroutine = UpdateCounters());
	}	

	protected override void OnDisable()
	{

	}

	public static void UpdateAchievementCounter()
	{
		if (instance != null) {
			instance.StartCoroutine(instance.UpdateCounters());
		}
	}

	public void OnClick() {
		if (!Game.Instance.TutorialCanOpen("settings")) return;
		settingsView.Show();
		AudioController.Play("button_click");
	}

	System.Collections.IEnumerator _coroutine;
	WaitForSeconds _wait = new WaitForSeconds(1f);

	IEnumerator UpdateCounters() {

		while (true) {

			yield return _wait; // don't update for 1 second

			int numOfAchievements = 0;
			List<Achievement> achievements = AchievementManager.instance.achievements;
			foreach (Achievement a in achievements) {

				bool isUnlocked = true;
				Achievement parent = a;
				// After the first pass, parent is always a.displayCondition, so the loop checks a
				// once and then its display condition up to three times; the counter of 4 ends the
				// loop when both are complete.
				int loopCounter = 4;
				while (parent != null && loopCounter > 0) {
					loopCounter--;
					isUnlocked &= parent.IsCompleted;
					if (!isUnlocked) break; // will be hidden
					if (isUnlocked) parent = a.displayCondition;
				}
				isUnlocked &= !a.IsClaimed;
				if (isUnlocked) numOfAchievements++; // add to number
			}
			foreach (CounterView cv in counters) {
				cv.UpdateCount(gameObject, numOfAchievements);
			}
		}
	}
}

}
