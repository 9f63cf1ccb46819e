/*
 * Dialog that lists production gains as stat rows and offers to boost them by watching a video or
 * paying gems. Show(gain, onAd, onComplete) stores the gain and callbacks and opens only when
 * there is uncollected production. Refresh matches the rows to CalculateGains, and the height
 * tween sizes the panel to them. Both boost paths end in OnReward, which reports through onAd.
 * Closing runs onComplete once and counts a boosted use toward the paid price.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using UnityEngine.EventSystems;
using UnityEngine.UI;

using PathologicalGames;
using TMPro;
using DG.Tweening;

using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland
{
public class LaborTrackerView : DialogView
{
const string LABOR_TRACKER_USAGE = "1stLT";

public static LaborTrackerView instance;

/// <summary>Rect Transform of Stat Items</summary>
public RectTransform itemsContainter;

[Header("OK button")]
public TextMeshProUGUI buttonText;
public Button okButton;

[Header("Ad button (iOS only)")]
public TextMeshProUGUI watchAdText;
public Button watchAdButton;

[Header("Pay button (Android Only)")]
public TextMeshProUGUI payText;
public Button payButton;

private LaborSettings laborSettings;

/// <summary>Stat View Controller</summary>
private Stats gains;

/// <summary>Production gains = added production + boost</summary>
private LaborGain _laborGain;
private Action<bool> _onAd;
private Action _onComplete;

//! content height, updated on batch change
private float contentHeight;

float defaultHeight = 226f;

Tweener tweener;

protected override void Awake()
{
base.Awake(); 
instance = this;

gains = new Stats(itemsContainter);
}

public void Show(LaborGain gain, Action<bool> onAd, Action onComplete)
{
DOTween.Kill(rectTransform, false);

_laborGain = gain;
_onAd = onAd;
_onComplete = onComplete;

if (_laborGain == null || !_laborGain.HasProduction || _laborGain.IsCollected)
{
if (state != DialogState.CLOSED) Hide();
return;
}

Show();
}

public override void Show()
{
Refresh();
OnShowStart();

DOTween.Kill(rectTransform, false);

rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, 62.0f);

// Grows from a collapsed 62 height with an overshoot; OnStart re-reads the rows' height once the
// tween begins and retargets the end value.
tweener = rectTransform
    .DOSizeDelta(new Vector2(rectTransform.sizeDelta.x, defaultHeight + contentHeight), 0.5f, false)
    .OnStart(RecalculateContentSize)
    .SetEase(Ease.OutBack)
    .OnComplete(OnShowEnd);
}

public void Refresh()
{        
var gain  = _laborGain?.CalculateGains();

var count = gain != null ? gain.Count : 0;
while (gains.Count > count) gains.Remove(0);

var _count = gains.Count;
for (int i = 0; i < count; i++)
{
ItemModifierStatView statView = null;

if (i >= _count)
statView = gains.Add<ItemModifierStatView>();
else
{
if (i < _count) statView = gains.Get<ItemModifierStatView>(i);
}

statView.Type = ChangeType.Gain;
statView.ItemModifier = gain[i];
}

OnVideoAvailable(AdsManager.instance.IsVideoAvailable);      

watchAdText.text = Mathf.FloorToInt(50).ToString() + "% " + Localization.Get(6719);
watchAdButton.gameObject.SetActive(_laborGain.IsBoosted == false);

// Rebuilt now so that the container's rect height is current when RecalculateContentSize reads it.
LayoutRebuilder.ForceRebuildLayoutImmediate(itemsContainter);
}

void RecalculateContentSize()
{
contentHeight = itemsContainter.rect.height;
tweener.ChangeEndValue(new Vector2(rectTransform.sizeDelta.x, defaultHeight + contentHeight), -1f, false);
}

private void OnVideoAvailable(bool available)
{
watchAdButton.interactable = available;
}

public void WatchAd()
{
if (AdsManager.instance.IsVideoAvailable)
{
// Re-runs Show with the stored gain and callbacks, which refreshes the rows or hides the dialog if
// nothing is left.
if (state != DialogState.CLOSED)
Show(_laborGain, _onAd, _onComplete);

AdsManager.instance.ShowVideo("Offline resource gain", "production boost", OnReward);
}
}

public void PayForReward()
{
string settings = GlobalSettings.GetString(GlobalSettings.LABOR_GAIN_COST);
// Empty settings or a null parse fall back to a default LaborSettings.
laborSettings = (string.IsNullOrEmpty(settings) ? null : JsonUtility.FromJson<LaborSettings>(settings)) ?? new LaborSettings();
int usage = 0;
Collection.TryGetInt(LABOR_TRACKER_USAGE, out usage);

// The boost costs nothing while the stored usage count is below FreeUses; after that it costs
// Price gems, given as a negative amount.
ItemModifier cost = new ItemModifier()
{
Item = Collection.GetObject<Resource>("resource_gem"),
Current = (usage >= laborSettings.FreeUses) ? -laborSettings.Price : 0.0f,
};

var can = ShopManager.instance.CanPay(cost);
if (can)
{
ShopManager.instance.TryToPay(cost);
OnReward(true);
}
else
{
var missing = MissingManager.instance.Buy(cost);
// If gems are short, the missing-resource flow calls PayForReward again, which repeats the whole
// check.
missing.callback = PayForReward;

MissingView.instance.Show(missing);
}
}

private void OnReward(bool success)
{
if(_onAd != null)
{
_onAd(success);
// a failed video gives no boost: the boost may still be paid for
if (success) _onAd = null;
}

Refresh();
}

protected override void OnHideEnd()
{
base.OnHideEnd();

if (_onComplete != null)
{
_onComplete();
_onComplete = null;
_onAd = null;

// A use is counted only when the gain was boosted and onComplete was still pending, so one dialog
// adds at most one.
if (_laborGain?.IsBoosted == true)
{
int usage = 0;
Collection.TryGetInt(LABOR_TRACKER_USAGE, out usage);
usage++;
Collection.TrySetInt(LABOR_TRACKER_USAGE, usage);
}
}

gains.Clear();
}
}
}
