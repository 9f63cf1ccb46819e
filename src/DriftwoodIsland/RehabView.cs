/*
 * Runs the screen for survivors who are being healed. A NavigatableGroup of Rehab models, reloaded
 * from the "rehab" collection group and filtered by Filter, drives a pager indicator, a rush
 * button and a person panel for the selected model. Tap handlers and a rewarded ad shift every
 * working assignment's Start and End earlier, and then the view refreshes. While the view is
 * enabled, a coroutine refreshes it once per second whenever the game is ready and not saving.
 * Refresh also hides or shows the container and switches Input.multiTouchEnabled, depending on
 * whether any rehab remains.
 */
using DG.Tweening;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DriftwoodIsland {
	using EventTrigger = UnityEngine.EventSystems.EventTrigger;
	public class RehabView : GroupView<Rehab> {
		[SerializeField] protected RectTransform scrollTarget;
		[SerializeField] protected RectTransform openRehabButton;
		[SerializeField] protected CounterView counterView;
		[HeaderAttribute ("Interaction")] [SerializeField] TimeStatView timeStatView;
		[SerializeField] public RushStatView rushButton;
		[SerializeField] Button watchAdButton;
		[SerializeField] TMPro.TextMeshProUGUI watchAdText;
		[SerializeField] PeopleIndicator indicator;
		[HeaderAttribute ("Person")] [SerializeField] Image back;
		[SerializeField] TMPro.TextMeshProUGUI personName;
		[SerializeField] RectTransform characterContainer;
		[SerializeField] EnergyView energyView;
		[SerializeField] SkillListView skillListView;
		[HeaderAttribute ("Tap to watch")] [SerializeField] Button tapButton;
		[SerializeField] Button personTapButton;
		[SerializeField] TMPro.TextMeshProUGUI tapText;
		[SerializeField] TMPro.TextMeshProUGUI timeText;
		[SerializeField] protected Camera guiCamera;
		/// <summary>
		/// Holds the rehabs that pass Filter. Its CurrentModel feeds the person panel, and
		/// VisibleModels is the set that the rush, ad and tap actions act on.
		/// </summary>
		NavigatableGroup<Rehab> modelGroup = new NavigatableGroup<Rehab> ();
		CharacterView characterView;

		public RectTransform AnimationTarget => openRehabButton;

		RectTransform touchRect;
		ScrollRect scrollRect;
		/// <summary>
		/// Set when more than one touch arrives together. Update clears it 0.3 seconds later and
		/// turns scrolling back on.
		/// </summary>
		[HideInInspector] public  bool tapping;
		float timeFromTap;
		/// <summary>
		/// One cached wait object that every ScheduleRefresh iteration reuses, so no new one is
		/// allocated each second.
		/// </summary>
		WaitForSeconds _waitForSeconds = new WaitForSeconds (1);
		/// <summary>
		/// Handle to the running refresh loop, so that OnEnable can stop an earlier loop before it
		/// starts another.
		/// </summary>
		IEnumerator _coroutine;

		protected override void Awake () {
			base.Awake ();

			watchAdButton.gameObject.SetActive (true);
			tapButton.gameObject.SetActive (false);
			personTapButton.gameObject.SetActive (false);
			// Cached for the hit test in the touch version of OnTapClick.
			touchRect = personTapButton.GetComponent<RectTransform> ();
			scrollRect = gameObject.GetComponent<ScrollRect> ();

			tapping = false;
		}

		public override void Init () {
			// AD_HEAL_TIME is in seconds (HealAll feeds it to TimeSpan.FromSeconds), so 7200 shows
			// as "-2H".
			watchAdText.text = string.Format ("-{0}H", GlobalSettings.GetValue (GlobalSettings.Category.AD_HEAL_TIME) / 3600);
			tapText.text = "TAP TO HEAL FASTER";

			// Load calls Init on every load, so old listeners are removed here to keep
			// OnWatchClick from being attached several times.
			watchAdButton.onClick.RemoveAllListeners ();
			watchAdButton.onClick.AddListener (OnWatchClick);

			indicator.OnNavigateLeft.AddListener (modelGroup.NavigateLeft);
			indicator.OnNavigateRight.AddListener (modelGroup.NavigateRight);

			rushButton.Init ();
			rushButton.SetRushSettings ();
			// The rush type comes from the CookBook version override only when a tag is set and
			// the override exists; otherwise it falls back to VANILA.
			if (!string.IsNullOrEmpty (Collection.CookBook.Tag) && Collection.CookBook.VersionOverride != null) {
				rushButton.rushType = Collection.CookBook.VersionOverride.RushType;
			} else {
				rushButton.rushType = RushType.VANILA;
			}
			// OnCalculateRush supplies the summed gem price and OnRush spends it.
			rushButton.Rush = OnRush;
			rushButton.Calculate = OnCalculateRush;

			timeStatView.Init ();
			timeStatView.SetTap ();
			

			modelGroup.OnSelected.AddListener (OnSelected);
			modelGroup.OnChange.AddListener (OnModelChange);
			modelGroup.Filter = Filter;
			modelGroup.Reload = () => { return Collection.GetGroup<Rehab> ("rehab"); };
			// The group's own AfterUpdate is saved before it is replaced, so the replacement can
			// still run it.
			defaultAfterUpdate = modelGroup.AfterUpdate;
			modelGroup.AfterUpdate = AfterUpdate;

		}

		void OnWatchClick () {
			AdsManager.instance.ShowVideo ("Shop Screen - Survivors section",
				string.Format ("Reduce heal timer by {0}h", GlobalSettings.GetValue (GlobalSettings.Category.AD_HEAL_TIME) / 3600).ToString (),
				OnWatchReward);
		}

		void OnVideoAvailable (bool available) {
			watchAdButton.interactable = available;
		}

		/// <summary>
		/// Only a successful reward shortens the timers.
		/// </summary>
		void OnWatchReward (bool success) {
			if (success) {
				HealAll ();
			}
		}

		void AddOnPointerDownListener (Button button) {
			EventTrigger trigger = button.gameObject.AddComponent<EventTrigger> ();
			EventTrigger.Entry entry = new EventTrigger.Entry () { eventID = EventTriggerType.PointerDown };

			trigger.triggers.Add (entry);
		}

		void OnTapClick (Vector3 mousePos) {
			SpawnTapStain (guiCamera.ScreenToWorldPoint (mousePos));
			TapEffects ();
		}

		/// <summary>
		/// Two or more touches disable the ScrollRect, so a multi-finger tap does not scroll the
		/// list. Only touches in the Began phase that land inside touchRect's world corners spawn a
		/// stain. TapEffects runs once per call whether or not any touch hit the rect.
		/// </summary>
		void OnTapClick (Touch[] touches) {
			Vector3[] corners = new Vector3[4];
			touchRect.GetWorldCorners (corners);
			if (touches.Length > 1) {
				tapping = true;
				timeFromTap = 0f;
				scrollRect.enabled = false;
			}
			foreach (Touch touch in touches) {
				if (touch.phase == TouchPhase.Began) {
					Vector3 touchVector = guiCamera.ScreenToWorldPoint (new Vector3 (touch.position.x, touch.position.y, 0)); ;
					if (CheckCorners (corners, touchVector)) {
						SpawnTapStain (touchVector);
					}
				}
			}
			TapEffects ();
		}


		void SpawnTapStain (Vector3 position) {
			PathologicalGames.PoolManager.Pools["views"].Spawn ("TapStain", transform).GetComponent<TapStainView> ().Init (position);
		}

		/// <summary>
		/// GetWorldCorners gives bottom-left, top-left, top-right, bottom-right, so the point must
		/// lie right of and above corner 0, below corner 1, and so on. Edges count as inside, and
		/// the test assumes an axis-aligned rect.
		/// </summary>
		bool CheckCorners (Vector3[] corners, Vector3 point) {
			float x = point.x;
			float y = point.y;
			if (corners[0].x <= x && corners[0].y <= y &&
				corners[1].x <= x && corners[1].y >= y &&
				corners[2].x >= x && corners[2].y >= y &&
				corners[3].x >= x && corners[3].y <= y) {
				return true;
			}
			return false;
		}

		void Update () {
			if (tapping)
				timeFromTap += Time.deltaTime;

			if (timeFromTap > 0.3f && tapping) {
				scrollRect.enabled = true;
				tapping = false;
			}

			// Shrinks the font in proportion until the text fits. For example, a 120-wide rect
			// with 150-wide text scales the font by 0.8.
			if (watchAdText.textBounds.size.x > watchAdText.rectTransform.rect.size.x) {
				watchAdText.fontSize = watchAdText.fontSize * (watchAdText.rectTransform.rect.size.x / watchAdText.textBounds.size.x);
			}
		}

		void TapEffects () {
			// Each tap takes 9 seconds off every working assignment that is visible.
			ReduceHealTime (System.TimeSpan.FromSeconds (9));
			PathologicalGames.PoolManager.Pools["views"].Spawn ("timeSkipPart", timeStatView.transform).GetComponent<TimeSkipParticle> ().Init ();
			AudioController.Play ("garden_generic");

			// Kills any running punch and resets the scale first, so rapid taps restart the tween
			// from 1 instead of compounding. The punch then works out to (0.3, 0.3, 0).
			timeText.rectTransform.DOKill ();
			
			timeText.rectTransform.localScale = new Vector3 (1f, 1f, 1f);
			Vector3 punch = new Vector3 (1.3f, 1.3f, 1.0f) - timeText.rectTransform.localScale;
			timeText.rectTransform.DOPunchScale (punch, 0.4f, 0, 0.0f).OnComplete (ReturnToNormal);
		}

		void ReturnToNormal () {
			timeText.rectTransform.DOKill ();
			timeText.rectTransform.DOScale (new Vector3 (1f, 1f, 1f), 0.2f);
		}

		/// <summary>
		/// Moving both Start and End back by the same span keeps each assignment's duration while
		/// bringing its end closer. Only assignments in the WORK state are changed.
		/// </summary>
		void HealAll () {
			List<Rehab> rehabsList = modelGroup.VisibleModels;
			foreach (Rehab rehab in rehabsList) {
				if (rehab != null && rehab.Assignment != null && rehab.Assignment.State == AssignmentState.WORK) {
					System.TimeSpan sub = System.TimeSpan.FromSeconds (GlobalSettings.GetValue (GlobalSettings.Category.AD_HEAL_TIME));
					rehab.Assignment.Start = rehab.Assignment.Start.Subtract (sub);
					rehab.Assignment.End = rehab.Assignment.End.Subtract (sub);
				}
			}
			Game.RehabView.Refresh ();
		}

		void ReduceHealTime (System.TimeSpan timespan) {
			List<Rehab> rehabsList = modelGroup.VisibleModels;
			foreach (Rehab rehab in rehabsList) {
				if (rehab != null && rehab.Assignment != null && rehab.Assignment.State == AssignmentState.WORK) {
					System.TimeSpan sub = timespan;
					rehab.Assignment.Start = rehab.Assignment.Start.Subtract (sub);
					rehab.Assignment.End = rehab.Assignment.End.Subtract (sub);
				}
			}
			Game.RehabView.Refresh ();
		}

		/// <summary>
		/// Multi-touch is enabled only while the container is active, which is when there are
		/// rehabs to tap.
		/// </summary>
		protected override void OnEnable () {
			base.OnEnable ();
			if (containerTransform.gameObject.activeSelf) {
				if (!Input.multiTouchEnabled) {
					Input.multiTouchEnabled = true;
				}
				rushButton.SetRushSettings ();
			}

			// Stops a previous loop so that only one ScheduleRefresh runs at a time.
			if (_coroutine != null) {
				StopCoroutine (_coroutine);
				_coroutine = null;

			}
			StartCoroutine (_coroutine = ScheduleRefresh ());
		}

		void OnDisable () {
			base.OnDisable ();
			// Turns multi-touch off only when this view enabled it, that is, when the container
			// was active, and drops any pending tap state.
			if (containerTransform.gameObject.activeSelf && Input.multiTouchEnabled) {
				Input.multiTouchEnabled = false;
				tapping = false;
			}
		}

		public override void Load () {
			Init ();
			modelGroup.Load ();
			Refresh ();
		}

		bool CheckWait () {
			return Game.IsReady && Game.IsSaving == false;
		}

		IEnumerator ScheduleRefresh () {
			while (true) {
				// Waits out loading and saving before each refresh. It also updates the ad
				// button's interactable state from video availability.
				yield return new WaitUntil (CheckWait);
				OnVideoAvailable (AdsManager.instance.IsVideoAvailable);
				Refresh ();
				yield return _waitForSeconds;
			}
		}

		/// <summary>
		/// Decides which rehabs appear, and has side effects. A model with no assignment or no
		/// people is excluded. If Work.Find returns a different assignment, the stale one is rushed
		/// and the model is excluded. If the first person is healing, the model is included. If the
		/// model is occupied and its first person is neither healing nor dead, the assignment is
		/// cancelled and the model is excluded. Everything else is included.
		/// </summary>
		bool Filter (Rehab model) {
			if (model == null)
				return false;
			if (model.Assignment == null)
				return false;
			if (model.Assignment.People == null || model.Assignment.People.Count == 0)
				return false;
			if (Work.Find (model) != model.Assignment) {
				Work.Rush (model.Assignment);
				return false;
			}
			if (model.IsOccupied () && model.Assignment.People[0].IsHealing ()) {
				return true;
			}
			if (model.IsOccupied () && !model.Assignment.People[0].IsDead ()) {
				Work.Cancel (model.Assignment);
				return false;
			}
			return true;
		}


		void OnModelChange (GroupChange<Rehab> change) {
			OnStateChanged ();
		}

		void OnSelected (Rehab model) {
			OnStateChanged ();
		}

		System.Action defaultAfterUpdate;

		void AfterUpdate () {
			defaultAfterUpdate ();
		}

		void OnStateChanged () {
			Refresh ();
		}

		/// <summary>
		/// Charges the computed cost once, then rushes every visible rehab, not just the selected
		/// one. The selected rehab's Id is used only for the analytics entry, and the floored gem
		/// amount is logged as an absolute value.
		/// </summary>
		void OnRush (ItemModifier itemModifier) {
			if (modelGroup.CurrentModel == null)
				return;

			var rehab = modelGroup.CurrentModel;

			itemModifier.Item.Change (itemModifier.Add (), ResourceChangeType.Cost);
			List<Rehab> rehabsList = modelGroup.VisibleModels;

			foreach (Rehab rehab2 in rehabsList) {
				Work.Rush (rehab2);
			}
			var amount = Mathf.FloorToInt (itemModifier.Add ().current);
			AnalyticsManager.GemsSpent ("rush", rehab.Id, Mathf.Abs (amount));
			AnalyticsManager.EconomyTransaction ("Heal All Button", $"{amount} resource_gem, + heal all survivors", amount, "Heal All Button");

			rushButton.Refresh ();

			Refresh ();
		}

		/// <summary>
		/// Sums the per-rehab gem cost, starting from 0, so an empty list prices at 0; for example,
		/// rehabs costing 5 and 8 give 13. With a version override, VANILA and ORIGINAL use the
		/// heal cost and RELOADED uses the half cost; without one, the rush cost is used.
		/// </summary>
		ItemModifier OnCalculateRush () {
			List<Rehab> rehabsList = modelGroup.VisibleModels;
			ItemModifier itemModifier = new ItemModifier ();
			itemModifier.Item = Collection.GetObject<Resource> ("resource_gem");
			itemModifier.Current = 0;
			foreach (var rehabTime in rehabsList) {
				ItemModifier temp = null;
				if (!string.IsNullOrEmpty (Collection.CookBook.Tag) && Collection.CookBook.VersionOverride != null) {
					switch (Collection.CookBook.VersionOverride.RushType) {
						case RushType.VANILA:
							temp = ShopManager.instance.CalculateHealCost (rehabTime);
							break;
						case RushType.ORIGINAL:
							temp = ShopManager.instance.CalculateHealCost (rehabTime);
							break;
						case RushType.RELOADED:
							temp = ShopManager.instance.CalculateHalfCost (rehabTime);
							break;
					}
				} else {
					temp = ShopManager.instance.CalculateRushCost (rehabTime);
				}
				itemModifier.Current += temp.Current;
			}
			return itemModifier;
		}

		void Trace () {
		}

		public void Close () {
			gameObject.SetActive (false);
		}

		public void Open () {
			gameObject.SetActive (true);
			// Also refreshes the shop view, so its contents update when this panel opens.
			Game.ShopView.Refresh ();
			Refresh ();
		}

		public override void Refresh () {
			string fmt = string.Empty;
			// "en" gets the "H" hour suffix, and every other language code gets the other hour
			// suffix.
			switch (Localization.currentCode) {
				case "en":
					fmt = "-{0}H";
					break;
				default:
					fmt = "-{0}小时";
					break;
			}
			watchAdText.text = string.Format (fmt, GlobalSettings.GetValue (GlobalSettings.Category.AD_HEAL_TIME) / 3600);
			// When no rehab remains, the view turns multi-touch off, hides the container and stops
			// here. The next branch undoes this once rehabs reappear.
			if (containerTransform.gameObject.activeSelf && modelGroup.Count == 0) {
				if (UnityEngine.Input.multiTouchEnabled) {
					UnityEngine.Input.multiTouchEnabled = false;
					tapping = false;
				}
				containerTransform.gameObject.SetActive (false);
				return;
			}
			if (!containerTransform.gameObject.activeSelf && modelGroup.Count > 0) {
				if (!UnityEngine.Input.multiTouchEnabled) {
					UnityEngine.Input.multiTouchEnabled = true;
				}
				rushButton.SetRushSettings ();
				containerTransform.gameObject.SetActive (true);
			}
			modelGroup.Load ();

			counterView.UpdateCount (gameObject, modelGroup.Count);

			// Puts scrollTarget first among its siblings, so later siblings draw over it.
			scrollTarget.SetAsFirstSibling ();

			rushButton.Refresh ();
			rushButton.Show ();
			indicator.Set (modelGroup.CurrentIndex, modelGroup.Count);

			Rehab model = modelGroup.CurrentModel;
			if (model == null)
				return;

			Person person = model.Assignment.People[0];
			if (person != null && containerTransform.gameObject.activeInHierarchy) {
				// The character view is spawned from the pool once, anchored bottom-centre, and
				// then reused. It is despawned below when there is no person or the container is
				// hidden.
				if (characterView == null) {
					characterView = PathologicalGames.PoolManager.Pools["views"].Spawn ("CharacterView", characterContainer.transform).GetComponent<CharacterView> ();
					characterView.transform.localScale = Vector2.one;
					
					RectTransform rectTransformChar = characterView.transform as RectTransform;
					rectTransformChar.anchorMax = rectTransformChar.anchorMin = new Vector2 (0.5f, 0f);
					rectTransformChar.anchoredPosition = Vector2.zero;
					characterView.Init ();
				}
				// A positive id means the name comes from Localization; otherwise the raw Title or
				// Description text is shown.
				string forename = person.DescriptionInfo.TitleId > 0 ? Localization.Get (person.DescriptionInfo.TitleId) : person.DescriptionInfo.Title;
				string surename = person.DescriptionInfo.DescriptionId > 0 ? Localization.Get (person.DescriptionInfo.DescriptionId) : person.DescriptionInfo.Description;
				personName.text = string.Format ("{0}\n<font=\"title_10\"><size=10><color=#7C1B34FF>{1}</color></size></font>", forename, surename);
				energyView.SetEnergy (person.Energy, true);
				skillListView.Person = person;
				if (characterView != null) {
					characterView.Person = person;
				}
			} else if (characterView != null) {
				PathologicalGames.PoolManager.Pools["views"].Despawn (characterView.transform);
				characterView.Clear ();
				characterView = null;
			}
			// The timer shows the model's projected countdown against its projected duration.
			timeStatView.SetTime (model.ProjectedCountdown (), model.ProjectedDuration ());
		}

		public override void Clear () {
			base.Clear ();
		}

		public void PlaySoundComplete () {
			AudioController.Play ("heal");
		}
	}
}
