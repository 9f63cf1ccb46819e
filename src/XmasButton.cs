/*
 * Shows the xmas live event button only while that event has started and not ended, and opens the
 * event's info dialog from the views pool.
 */
using UnityEngine;
using DriftwoodIsland.Data;
using DriftwoodIsland;
using PathologicalGames;

public class XmasButton : MonoBehaviour {
	public static XmasButton instance;
	XmasEvent liveEvent;
	public RectTransform AnimationTarget;
	string m_InfoContent = "XmasInfoView";

	void Awake () {
		instance = this;

		// When there is no dispatcher, or no xmas rewards, the button stays hidden.
		if (LiveEventDispatcher.instance == null) {
			gameObject.SetActive(false);
			return;
		}

		if ( LiveEventDispatcher.instance.GetXmasRewards() != null ) {
			LiveEventBase evt = LiveEventDispatcher.instance.LiveEvents.Find(x => x.Id == "xmas");
			SetLiveEvent(evt as XmasEvent);
		} else {
			gameObject.SetActive(false);
		}
	}

	public void SetLiveEvent(XmasEvent liveEvent) {
		
		this.liveEvent = liveEvent;

		// A null event hides the button; otherwise the started-and-not-ended check decides
		// visibility.
		if (liveEvent == null) {
			gameObject.SetActive(false);
			return;
		}

		if (liveEvent.SaveData != null && liveEvent.SaveData.IsStarted && !liveEvent.SaveData.IsEnded) {
			if (!gameObject.activeSelf) gameObject.SetActive(true);
		} else {
			if (gameObject.activeSelf) gameObject.SetActive(false);
		}
	}

	public void ShowInfo() {
		if (liveEvent != null && liveEvent.rewards != null && liveEvent.SaveData.IsStarted && !liveEvent.SaveData.IsEnded) {
			// The info view is spawned under the dialog canvas and shown with the event setting's
			// name.
			var ins = PoolManager.Pools["views"].Spawn(m_InfoContent, DriftwoodIsland.Game.Instance.DialogCanvas.transform);
			var infoController = ins.GetComponent<LiveEventInfoView>();
			infoController.Show(liveEvent.Setting.name);
		}
	}
}
