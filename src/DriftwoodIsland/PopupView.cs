/*
 * Base for popups managed by PopupManagerView. Init pushes the popup onto the navigation stack,
 * and the close button calls Navigation.Back. When the navigation's onBack event names this
 * popup's GameObject, Remove takes the popup off the stack and has the manager despawn it.
 */
namespace DriftwoodIsland
{
	using System.Collections.Generic;

	using UnityEngine;
	using UnityEngine.UI;
	using UnityEngine.Events;

	using TMPro;
	using DG.Tweening;

	using DriftwoodIsland.Data;
	using DriftwoodIsland.Logic;

	public class PopupView : BasicView
	{
		[SerializeField]
		protected Button closeButton;

		protected override void Awake()
		{
			// Clears listeners first so the close button has a single OnClose handler.
			this.closeButton.onClick.RemoveAllListeners();
			this.closeButton.onClick.AddListener(this.OnClose);
			// Every popup hears every onBack event, so OnNavigation filters by its own GameObject.
			Game.Navigation.onBack.AddListener(this.OnNavigation);
		}

		public override void Init()
		{
			base.Init();
			Game.Navigation.Add(this.gameObject);
		}

		protected void OnNavigation(GameObject view)
		{
			if(view == this.gameObject)
			{
				this.Remove();
			}
		}

		public virtual void OnClose()
		{
			Game.Navigation.Back(this.gameObject);
		}

		protected virtual void Remove()
		{
			Game.Navigation.Remove(this.gameObject);
			Game.PopupView.DestroyPopup(this);
		}

		public override void Refresh()
		{
			base.Refresh();
			this.Clear();
		}
	}
}
