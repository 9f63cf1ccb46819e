/*
 * Owns the open popups, keyed by name in one dictionary, and spawns them from the "views" pool
 * into the container. Each Create method returns the registered popup for its key if it has the
 * right type. Otherwise it spawns, initializes and registers a new one, and in either case it
 * shows the manager dialog. Popups leave through DestroyPopup, which despawns them and hides the
 * dialog once none remain. Clicking the shade navigates back from every registered popup.
 */
namespace DriftwoodIsland
{
	using System.Collections.Generic;
	using System.Linq;

	using DriftwoodIsland.Data;
	using DriftwoodIsland.Logic;

	using UnityEngine;
	using UnityEngine.Events;

	using PathologicalGames;

	public class PopupManagerView : DialogView
	{
		[SerializeField]
		protected RectTransform container;

		/// <summary>
		/// Keys are popup names: the steam engine's or bottle's object name, or the part's Id.
		/// </summary>
		Dictionary<string, PopupView> dict = new Dictionary<string, PopupView>();

		protected override void OnShadeClick()
		{
			// Iterates a copy because navigating back can end in DestroyPopup, which removes
			// entries from dict.
			List<PopupView> list = this.dict.Values.ToList<PopupView>();

			foreach(PopupView pv in list)
			{
				Game.Navigation.Back(pv.gameObject);
			}
		}

		protected override void Awake()
		{
			base.Awake();
			// Stays active from Awake on; visibility is handled through Show and Hide instead.
			this.gameObject.SetActive(true);
		}

		public override void Show()
		{
			// Sets up the dialog camera before the base Show runs.
			this.dialogCanvas.SetDialogCamera(this.useDialogCamera, this.disableUICamera);

			base.Show();
		}

		public SteamEnginePopupView CreatePopupSteamEngine(TimeMashineView steamEngine)
		{
			// get out if there is one
			PopupView pView = null;
			SteamEnginePopupView dPopupView = null;
			if (this.dict.TryGetValue(steamEngine.name, out pView))
			{
				dPopupView = pView as SteamEnginePopupView;
			}

			// or create it
			if (dPopupView == null)
			{
				dPopupView = PoolManager.Pools["views"].Spawn("SteamEnginePopupView", this.container).GetComponent<SteamEnginePopupView>();
				dPopupView.name = steamEngine.name;
				// Init runs before SteamEngine is assigned; Init and its Refresh use only cost
				// data and world state, not the engine.
				dPopupView.Init();
				RectTransform rt = dPopupView.transform as RectTransform;
				rt.anchoredPosition = Vector2.zero;
				dPopupView.SteamEngine = steamEngine;
				this.dict.Add(dPopupView.name, dPopupView);
			}

			this.Show();

			return dPopupView;
		}

		public BottlePopupView CreatePopupBottle(RewardBottle rewardBottle)
		{
			// get out if there is one
			PopupView pView = null;
			BottlePopupView dPopupView = null;
			if (this.dict.TryGetValue(rewardBottle.name, out pView))
			{
				dPopupView = pView as BottlePopupView;
			}

			// or create it
			if (dPopupView == null)
			{
				dPopupView = PoolManager.Pools["views"].Spawn("BottlePopupView", this.container).GetComponent<BottlePopupView>();
				dPopupView.name = rewardBottle.name;
				// Bottle is assigned before Init because BottlePopupView.Init reads the bottle's
				// price.
				dPopupView.Bottle = rewardBottle;
				dPopupView.Init();
				RectTransform rt = dPopupView.transform as RectTransform;
				rt.anchoredPosition = Vector2.zero;
				this.dict.Add(dPopupView.name, dPopupView);
			}
			this.Show();

			return dPopupView;
		}

		public PartPopupView CreatePartPopup(Part part)
		{
			// get out if there is one
			PopupView pView = null;
			PartPopupView dPopupView = null;
			if (this.dict.TryGetValue(part.Id, out pView))
			{
				dPopupView = pView as PartPopupView;
			}

			// or create it
			if (dPopupView == null)
			{
				dPopupView = PoolManager.Pools["views"].Spawn("PartPopupView", this.container).GetComponent<PartPopupView>();
				dPopupView.name = part.Id;
				dPopupView.Init();
				RectTransform rt = dPopupView.transform as RectTransform;
				rt.anchoredPosition = Vector2.zero;
				// With stretched anchors, a negative x sizeDelta makes the popup 100 units
				// narrower than the container.
				rt.sizeDelta = new Vector2(-100.0f, 0.0f);
				// Target is set after Init; its setter runs Refresh, which fills the view.
				dPopupView.Target = part;
				this.dict.Add(dPopupView.name, dPopupView);
			}

			this.Show();

			return dPopupView;
		}

		public void DestroyPopup(PopupView popupView)
		{
			// Removal is by name, so it matches the registration key only while the popup's name
			// is unchanged.
			this.dict.Remove(popupView.name);
			popupView.Clear();
			PoolManager.Pools["views"].Despawn(popupView.transform);
			// With the last popup gone, the dialog itself hides.
			if(this.dict.Count == 0)
			{
				Hide();
			}
		}
	}
}
