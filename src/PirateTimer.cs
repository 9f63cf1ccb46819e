/*
 * Shows the pirate visit countdown and defines the reward item structs. The timer hides itself on
 * Start. On each later state change it hides for None, or for Active and Waiting shows the time
 * left until End or Return, as text and as the bar's width relative to Duration or Delay. State
 * changes are ignored while pirates are off in the world settings.
 */
using System;
using DriftwoodIsland;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Image = UnityEngine.UI.Image;

public class PirateTimer : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI textDescription;
    [SerializeField] private TextMeshProUGUI textTime;
    [SerializeField] private Image bar;

    void Start()
    {
        PirateManager.onStateChange.AddListener(OnStateChange);
        // The listener stays registered while the object is inactive, so a later state change can
        // show it again.
        gameObject.SetActive(false);
    }

    private void OnStateChange(PirateState state)
    {
        if (!DriftwoodIsland.Data.Collection.World.UsePirates) { return; }

        if (state.Type == PirateStateType.None && gameObject.activeSelf)
        {
            gameObject.SetActive(false);
            return;
        }

        if (state.Type != PirateStateType.None && !gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        if (state.Type == PirateStateType.Active)
        {
            var time = state.Settings.Visit.End - state.Settings.Visit.Current;
            var duration = state.Settings.Visit.Duration;
            // Example: 30 minutes left of a 2 hour visit sets the bar's right anchor to 0.25;
            // Clamp01 keeps overdue values at 0.
            bar.rectTransform.anchorMax = new Vector2(Mathf.Clamp01((float)(time.TotalSeconds / duration.TotalSeconds)), bar.rectTransform.anchorMax.y);
            textTime.text = DisplayUtil.ToString(time, true, true, true);

            textDescription.text = Localization.Get(578);
        }
        else if (state.Type == PirateStateType.Waiting)
        {
            var time = state.Settings.Visit.Return - state.Settings.Visit.Current;
            var duration = state.Settings.Visit.Delay;
            bar.rectTransform.anchorMax = new Vector2(Mathf.Clamp01((float)(time.TotalSeconds / duration.TotalSeconds)), bar.rectTransform.anchorMax.y);
            textTime.text = DisplayUtil.ToString(time, true, true, true);

            textDescription.text = Localization.Get(577);
        }

        transform.SetAsLastSibling();
    }
}

[System.Serializable]
public struct StoryRewardItem
{
    public StoryRewardType Type;
    public int Chance;
    public int Amount;

    /// <summary>
    /// Not serialized, so Id is filled at runtime by GenerateReward or from story meta.
    /// </summary>
    [NonSerialized]
    public string Id;

    public override string ToString()
    {
        return string.Format("[HuntRewardItem] Type: {0}, Chance: {1}, Amount: {2}, Id:{3}", Type, Chance, Amount, Id);
    }
}

[System.Serializable]
public struct StoryRangedRewardItem
{
    public StoryRewardType Type;
    public int Chance;
    public int Min;
    public int Max;
    /// <summary>
    /// Scales and truncates both bounds; integer Random.Range excludes max, so Min 10, Max 20 and
    /// factor 1.5 yield 15 to 29. Id is left unset.
    /// </summary>
    public StoryRewardItem Get(double factor)
    {
        var min = (int)(factor * Min);
        var max = (int)(factor * Max);
        var amount = UnityEngine.Random.Range(min, max);
        return new StoryRewardItem { Type = Type, Amount = amount, Chance = Chance };
    }
}
