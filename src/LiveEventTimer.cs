/*
 * Shows a live event's countdown as a shrinking bar, a remaining-time text and a description. Init
 * stores the ids, setting and flags, then hands the flow state to OnStateChange. OnStateChange
 * picks the time window and text for that state and sets what is visible through ToggleActive. A
 * coroutine redraws the bar and time once a second until the window ends. OnEnable and OnDisable
 * restart and stop that coroutine, and m_CountdownRoutine keeps it from running twice.
 */
using PathologicalGames;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class LiveEventTimer : MonoBehaviour {
	[SerializeField] protected TextMeshProUGUI textDescription;
	[SerializeField] protected TextMeshProUGUI textTime;
    [SerializeField] private Image bar;
    [SerializeField] protected Image fullBar;
    [SerializeField] private RectTransform track;

    Transform m_Parent;

    [SerializeField] private Image info;
    private string m_InfoContent;

    public bool IsShowing;
    /// <summary>
    /// When true, ToggleActive hides the bar, full bar and time text but keeps the track and
    /// description visible.
    /// </summary>
    protected bool m_ConditionOnly;
    protected bool m_HasTimerInfo;

    protected int m_TeaseId;
    protected int m_ActiveId;
    private string m_LocationToUnlock;

    protected DateTime m_CountdownStart;
    protected DateTime m_CountdownEnd;
    LiveEventSetting m_Setting;

    /// <summary>
    /// Handle of the running Countdown coroutine, or null when none runs; StartCountdown starts
    /// nothing while it is set.
    /// </summary>
    Coroutine m_CountdownRoutine;

    public RectTransform rectTransform
    {
        get
        {
            return transform as RectTransform;
        }
    }

    private void OnEnable() {
		// The countdown resumes on enable only when Hourglass.IsEnforced is true and Init has
		// already supplied a setting.
		if (!Hourglass.IsEnforced)
			return;

		if (m_Setting != null)
            StartCountdown();
    }

    private void OnDisable() {
        StopCountdown();
    }

    public void Init(
        int teaseId,
        int activeId,
        string locationId,
        LiveEventSetting setting,
        LiveEventFlowState state,
        bool hasTimerInfo,
        string timerContent,
        bool conditionOnly)
    {
        m_TeaseId = teaseId;
        m_ActiveId = activeId;
        m_Setting = setting;
        m_LocationToUnlock = locationId;
        m_ConditionOnly = conditionOnly;
        m_HasTimerInfo = hasTimerInfo;
        m_InfoContent = timerContent;

        // OnStateChange reads m_Setting and m_LocationToUnlock, so these fields must be set before
        // it runs.
        OnStateChange(state);
    }

    public virtual void OnStateChange(LiveEventFlowState state) {
        Explore exploreToUnlock = null;

        if (!string.IsNullOrEmpty(m_LocationToUnlock)) {
            exploreToUnlock = Collection.GetObject<Explore>(m_LocationToUnlock);
        }

        switch (state) {
            case LiveEventFlowState.NONE:
            case LiveEventFlowState.ENDED:
                ToggleActive(false);
                info.gameObject.SetActive(false);
                StopCountdown();
                break;
            case LiveEventFlowState.TEASING:
                ToggleActive(true);
                info.gameObject.SetActive(false);
                m_CountdownStart = m_Setting.TeaseDate;
                m_CountdownEnd = m_Setting.StartDate;
                // Stopping first clears the handle, so StartCountdown can begin a fresh routine
                // that uses the new start and end dates.
                StopCountdown();
                StartCountdown();

                textDescription.text = Localization.Get(m_TeaseId);
                break;
            case LiveEventFlowState.ACTIVE:
                m_CountdownStart = m_Setting.StartDate;
                m_CountdownEnd = m_Setting.EndDateNew;
                StopCountdown();
                StartCountdown();

                ToggleActive(true);

                // The plain active text is used when no location is required or that location's
                // discover amount is full.
                if (string.IsNullOrEmpty(m_LocationToUnlock) || exploreToUnlock.Discover.Amount.IsFull()) {
                    textDescription.text = Localization.Get(m_ActiveId);
                    info.gameObject.SetActive(m_HasTimerInfo && !string.IsNullOrEmpty(m_InfoContent) && true);
                } else {
                     // Otherwise text 644 is formatted with the title of the location still to be
                     // discovered.
                     textDescription.text = string.Format(Localization.Get(644), Localization.Get(exploreToUnlock.DescriptionInfo.TitleId));
                     info.gameObject.SetActive(false && m_HasTimerInfo && !string.IsNullOrEmpty(m_InfoContent));

                }
                break;
            case LiveEventFlowState.OFFLINE:
                // Passing offline hides the bar, full bar and time even when not condition-only,
                // leaving only the track and description.
                ToggleActive(true, true);
                info.gameObject.SetActive(false);
                StopCountdown();
                textDescription.text = Localization.Get(677);

                break;
        }
    }

    void ToggleActive(bool toggle, bool offline = false)
    {
        IsShowing = toggle;
        // Example: toggle true with m_ConditionOnly true gives isActivated false, so only the
        // track and description appear.
        bool isActivated = toggle && !m_ConditionOnly;
        bar.gameObject.SetActive(isActivated);
        track.gameObject.SetActive(toggle);
        textDescription.gameObject.SetActive(toggle);
        textTime.gameObject.SetActive(isActivated);
        fullBar.gameObject.SetActive(isActivated);
        if (offline)
            HideBarsOnOffline();
    }

    void HideBarsOnOffline()
    {
        bar.gameObject.SetActive(false);
        textTime.gameObject.SetActive(false);
        fullBar.gameObject.SetActive(false);
    }

    public void SetCondition(bool condition)
    {
        if (m_ConditionOnly != condition) {
            m_ConditionOnly = condition;
            // Applies the changed condition flag again to the current showing state.
            ToggleActive(IsShowing);
        }
    }

    void StartCountdown() {
        // A routine also needs Game.ExploreView open and this object active itself; if either
        // fails, a later OnEnable or state change must start it.
        if (m_CountdownRoutine == null && Game.ExploreView.IsOpen && this.gameObject.activeSelf)
            m_CountdownRoutine = StartCoroutine(Countdown());
    }

    void StopCountdown() {
        if (m_CountdownRoutine != null) {
            StopCoroutine(m_CountdownRoutine);
            m_CountdownRoutine = null;
        }
    }

    protected virtual IEnumerator Countdown() {
        while (true) {
            TimeSpan duration = m_CountdownEnd - m_CountdownStart;
            TimeSpan timeLeft = m_CountdownEnd - Hourglass.ProjectedNow;

            // After the end date passes, the routine exits and the last bar width and time text
            // stay on screen.
            if (timeLeft.TotalSeconds < 0)
            {
                yield break;
            }

            // Example: a 10-hour window with 2.5 hours left gives anchorMax.x 0.25; a time before
            // the start is clamped to 1.
            fullBar.rectTransform.anchorMax = new Vector2(Mathf.Clamp01((float)(timeLeft.TotalSeconds / duration.TotalSeconds)), fullBar.rectTransform.anchorMax.y);
            textTime.text = DisplayUtil.ToString(timeLeft, true, true, true);

            yield return new WaitForSeconds(1.0f);
        }
    }

    public void ShowInfo() {
        // Nothing opens when there is no content or the info icon is hidden.
        if (string.IsNullOrEmpty(m_InfoContent) || !info.gameObject.activeSelf)
            return;

        // m_InfoContent names the prefab spawned from the "views" pool under the dialog canvas.
        LiveEventInfoView v = PoolManager.Pools["views"].Spawn(m_InfoContent, Game.Instance.DialogCanvas.transform).GetComponent<LiveEventInfoView>();
        v.Show(m_Setting.name);
    }
}
