/*
 * Runs a countdown widget for a live event. SetData copies the event's start, end and status
 * flags, fills the description, shows or hides the bar and info image, and starts UpdateData.
 * UpdateData rewrites the time text and bar width once per second. Before the start the bar stays
 * full; while the event runs the bar shrinks with the share of time left. The object hides itself
 * once the event is completed or outside its window, and OnDisable stops the loop.
 */
using System;
using System.Collections;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class ChristmasTimer : UIBehaviour {

    [SerializeField] TextMeshProUGUI textDescription;
    [SerializeField] TextMeshProUGUI textTime;
    /// <summary>
    /// anchorMax.x serves as the fill level, and the bar's parent holds the whole bar.
    /// </summary>
    [SerializeField] Image bar;
    [SerializeField] Image info;

    DateTime eventStart;
    DateTime eventEnd;

    private bool eventActive;
    private bool eventCompleted;
    private bool eventUnavailable;

    private ChristmasLiveEvent liveEvent;

    /// <summary>
    /// A single cached yield instruction that every tick of UpdateData reuses.
    /// </summary>
    WaitForSeconds _wait = new WaitForSeconds(1f);

    public void SetData(ChristmasLiveEvent liveEvent)
	{
        this.liveEvent = liveEvent;
        eventEnd = liveEvent.LiveEvent.End;
        eventStart = liveEvent.LiveEvent.Start;
        // These flags are copies taken on this call, and UpdateData reads them without refreshing
        // them.
        eventActive = liveEvent.IsActive();
        eventCompleted = liveEvent.IsComplete();
        eventUnavailable = !liveEvent.HasConditions();

        if (eventUnavailable)
        {
            textDescription.text = liveEvent.GetConditionsText();

            bar.transform.parent.gameObject.SetActive(false);

            info.gameObject.SetActive(false);
        }

        else if (!eventUnavailable)
        {
            textDescription.text = !eventActive ? Localization.Get(577) : Localization.Get(578);

            bar.transform.parent.gameObject.SetActive(true);

            info.gameObject.SetActive(eventActive);
        }

        // The widget shows only while the event is not completed and its display condition holds.
        gameObject.SetActive(!eventCompleted && liveEvent.DisplayCondition());

        if (gameObject.activeSelf && gameObject.activeInHierarchy)
        {
            StartCoroutine(UpdateData());
        }
    }

    protected override void OnEnable()
    {
        if (!eventCompleted) StartCoroutine(UpdateData());
        base.OnEnable();
    }

    protected override void OnDisable()
    {
        // This also runs when UpdateData deactivates the object, so it stops the coroutine along
        // with the rest.
        StopAllCoroutines();
        base.OnDisable();
    }

    private IEnumerator UpdateData()
    {
        while (true)
        {
            
            if (eventCompleted)
            {
                gameObject.SetActive(false);
                yield break;
            }

            DateTime now = Hourglass.ProjectedNow;

            // Because eventActive is the value from SetData, passing eventStart while it is still
            // false skips both countdown branches and reaches the last one.
            if (!eventActive && now < eventStart)
            {
                TimeSpan timeRemaining = eventStart - now;
                bar.rectTransform.anchorMax = new Vector2( 1f, bar.rectTransform.anchorMax.y);
                textTime.text = DisplayUtil.ToString(timeRemaining, false, true, true);
            }
            else if (eventActive && now > eventStart && now < eventEnd)
            {
                TimeSpan timeRemaining = eventEnd - now;
                // Share of the event left. For example, a 10-day event with 2.5 days remaining
                // gives 0.25. This branch needs start < now < end, so the divisor is positive.
                bar.rectTransform.anchorMax = new Vector2( Mathf.Clamp01((float)(timeRemaining.TotalSeconds / (eventEnd - eventStart).TotalSeconds)), bar.rectTransform.anchorMax.y);
                textTime.text = DisplayUtil.ToString(timeRemaining, true, true, true);
			}
            else if (!eventUnavailable)
            {
                gameObject.SetActive(false);
                yield break;
            }

            yield return _wait;
        }
    }

    public void ShowInfo()
    {
        if (liveEvent != null && eventActive)
        {
        }
    }
}
