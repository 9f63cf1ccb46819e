/*
 * Displays one achievement row and keeps it in sync with its Achievement. Init stores the
 * achievement, fills the title and description once and subscribes OnUpdate to the achievement's
 * update event, so every later change redraws the row. OnUpdate picks which of the reward, claim
 * and complete holders and the progress bar are visible, fills their texts and sets the star
 * images. OnComplete fires when an update reports both completed and claimed, and AchievementsView
 * rebuilds its list on that signal. Destroy must run before the row is reused so the achievement
 * stops calling into it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

public class AchievementItem : UIBehaviour
{
    [Header("Description")]
    [SerializeField]
    TextMeshProUGUI textTitle;
    [SerializeField]
    TextMeshProUGUI textDescription;
    [SerializeField]
    TextMeshProUGUI textBar;
    [SerializeField]
    RectTransform barFull;
    [SerializeField]
    RectTransform barEmpty;
    [Header("Status")]
    [SerializeField]
    Image[] stars;
    [SerializeField]
    TextMeshProUGUI textReward;
    [SerializeField]
    TextMeshProUGUI textClaim;
    [Header("Holders")]
    [SerializeField]
    RectTransform holderReward;
    [SerializeField]
    RectTransform holderClaim;
    [SerializeField]
    RectTransform holderComplete;
    [SerializeField]
    RectTransform holderBar;
    /// <summary>
    /// Set by Init and cleared by Destroy; OnUpdate reads it without a null check, so it must not
    /// run before Init.
    /// </summary>
    Achievement achievement;

    public UnityEvent OnComplete = new UnityEvent();

    public void Init(Achievement ACHIEVEMENT)
    {
        achievement = ACHIEVEMENT;
        // The listener stays until Destroy removes it; calling Init again without Destroy
        // subscribes a second time.
        achievement.OnUpdate.AddListener(OnUpdate);

        textTitle.text = Localization.Get(achievement.titleTranslationId);
        // The localized description is used as a format string with counterTarget as its {0}
        // argument.
        textDescription.text = string.Format(Localization.Get(achievement.descriptionTranslationId), achievement.counterTarget);

        // Draws the initial state with both flags false, so OnComplete is not raised here.
        OnUpdate(false, false);
    }

    void OnUpdate(bool COMPLETED, bool CLAIMED)
    {
        // Exactly one of isIncomplete, isClaimable and isDone is true; for example, completed but
        // not claimed gives isClaimable.
        bool isIncomplete = !achievement.IsCompleted;
        bool isClaimable = !isIncomplete && !achievement.IsClaimed;
        bool isDone = !isIncomplete && !isClaimable;
        // The bar appears only while incomplete and when counterTarget is above 1, so single-step
        // achievements show no bar.
        bool hasProgress = !isDone && achievement.counterTarget > 1 && !isClaimable;

        holderComplete.gameObject.SetActive(isDone);
        holderClaim.gameObject.SetActive(isClaimable);
        holderReward.gameObject.SetActive(isIncomplete);
        holderBar.gameObject.SetActive(hasProgress);
        
        if (isIncomplete)
        {
            textReward.text = string.Format("{0}", achievement.reward);
        }
        if (hasProgress)
        {
            textBar.text = string.Format("{0}/{1}", Mathf.FloorToInt(achievement.counter), Mathf.FloorToInt(achievement.counterTarget));
            // Flushes pending canvas layout before the fill's anchor is changed.
            Canvas.ForceUpdateCanvases();
            // Moves the fill's right anchor to the clamped progress; Progress 0.4 puts it at 40%
            // of the parent, and values above 1 stop at 100%.
            barFull.anchorMax = new Vector2(Mathf.Clamp01(achievement.Progress), barFull.anchorMax.y);
        }
        if (isClaimable)
        {
            textClaim.text = string.Format("{0}", achievement.reward);
        }

        // This local shadows the stars field; with a value of 2 and three images, only the first
        // two are shown.
        int stars = achievement.IsCompleted ? achievement.starsCompleted : achievement.stars;

        for (int i = 0; i < this.stars.Length; i++)
        {
            this.stars[i].gameObject.SetActive(stars > i);
        }

        if (COMPLETED && CLAIMED)
        {
            OnComplete.Invoke();
        }
    }

    /// <summary>
    /// Adds the reward as gems first, then marks the achievement claimed and plays the reward
    /// sound.
    /// </summary>
    public void OnClaimReward()
    {
        ((Resource)Collection.GetObject<Resource>("resource_gem")).Change(new DriftwoodIsland.Data.Change()
        {
            current = achievement.reward
        }, ResourceChangeType.Gain);

        achievement.ClaimReward();
        AudioController.Play("reward_collect"); 
    }

    public void OnClick()
    {

    }

    /// <summary>
    /// Does nothing when already cleared, so repeated calls are harmless.
    /// </summary>
    public void Destroy()
    {
        if (achievement != null)
        {
            achievement.OnUpdate.RemoveListener(OnUpdate);
            achievement = null;
        }
    }
}
