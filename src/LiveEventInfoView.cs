/*
 * A modal dialog that shows one live event with a countdown bar. Show(id) finds the event through
 * LiveEventDispatcher, stores its start and end dates, lets subclasses prepare through
 * OnBeforeShow, plays a scale-in tween and starts a timer that updates once per second. The timer
 * hides itself outside the start-to-end window. Hide scales the dialog out, and on completion
 * coroutines stop, items are cleared and the view returns to the "views" pool.
 */
using DG.Tweening;
using PathologicalGames;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LiveEventInfoView : DialogView
{
    [SerializeField]
    protected Button okButton;
    [SerializeField]
    protected GameObject timerHolder;
    [SerializeField]
    protected TextMeshProUGUI timerTime;
    [SerializeField]
    protected RectTransform timerBar;

    protected DateTime timeStart;
    protected DateTime timeEnd;

    /// <summary>
    /// One cached instance reused on every tick instead of allocating a new wait each second.
    /// </summary>
    protected WaitForSeconds waitSecond = new WaitForSeconds(1f);

    protected override void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// Left empty, so clicking the shade does not close this dialog.
    /// </summary>
    protected override void OnShadeClick()
    {
    }

    public void OnOkClick()
    {
        AudioController.Play("button_click");
        this.Hide();
    }

    /// <summary>
    /// Earlier timers and items are cleared first so reopening does not stack coroutines. An
    /// unknown id returns before anything is shown.
    /// </summary>
    public virtual void Show(string liveEventId)
    {
        StopAllCoroutines();

        DestroyItems();

        LiveEventBase liveEvent = LiveEventDispatcher.instance.LiveEvents.Find(x => x.Id == liveEventId);

        if (liveEvent == null)
        {
            return;
        }

        timeStart = liveEvent.Setting.StartDate;
        timeEnd = liveEvent.Setting.EndDateNew;

        OnBeforeShow(liveEvent);

        this.Show();

        this.StartCoroutine(UpdateTimer());
    }

    /// <summary>
    /// Overrides should call this base, which sets dialogCanvas before Show runs.
    /// </summary>
    protected virtual void OnBeforeShow(LiveEventBase liveEvent)
    {
        // Prerequisite:
        this.dialogCanvas = DriftwoodIsland.Game.Instance.DialogCanvas;
    }

    public override void Show()
    {
        this.OnShowStart();

        RectTransform rt = this.transform as RectTransform;

        // Kills any running hide tween, so a reopen during hiding does not reach OnHideEnd and
        // despawn the view.
        rt.DOKill();
        rt.localScale = new Vector3(0.01f, 0.01f, 0.01f);
        rt.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack).OnComplete(this.OnShowEnd);
    }

    public override void Hide()
    {
        this.OnHideStart();

        RectTransform rt = this.transform as RectTransform;

        rt.DOScale(new Vector3(0.01f, 0.01f, 0.01f), 0.5f).SetDelay(0f).SetEase(Ease.InBack).OnComplete(this.OnHideEnd);
    }

    protected virtual IEnumerator UpdateTimer()
    {
        while (true)
        {
            DateTime now = DriftwoodIsland.Data.Hourglass.ProjectedNow;

            // Outside the event window, the timer is hidden and the loop ends.
            if (now < timeStart || now > timeEnd)
            {
                StopAllCoroutines();
                timerHolder.gameObject.SetActive(false);

                yield break;
            }

            timerHolder.gameObject.SetActive(true);
            timerTime.text = DriftwoodIsland.DisplayUtil.ToString(timeEnd - now, true, true, true);

            // Fraction of time remaining, clamped to 0..1. Example: a 10-hour window with 2.5
            // hours left gives 0.25, so the bar fills a quarter of its width.
            float percent = Mathf.Clamp01((float)((timeEnd - now).TotalSeconds / (timeEnd - timeStart).TotalSeconds));
            timerBar.anchorMax = new Vector2(percent, 1f);

            yield return waitSecond;
        }
    }

    protected virtual void DestroyItems()
    {
    }

    protected override void OnHideEnd()
    {
        this.StopAllCoroutines();

        this.DestroyItems();

        base.OnHideEnd();

        // Returned to the pool only after the base hide handling has finished.
        PoolManager.Pools["views"].Despawn(this.transform);
    }
}
