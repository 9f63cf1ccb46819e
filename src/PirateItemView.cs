using DriftwoodIsland;
using UnityEngine;
using DriftwoodIsland.Logic;

/// <summary>
/// A pirate map marker. It refreshes on every PirateManager state change. It shows the ship, or a
/// shield when LockExtension reports the model as blacklisted. Init subscribes and Clear
/// unsubscribes.
/// </summary>
public class PirateItemView : ExploreView
{
    public GameObject ship;
    public GameObject shield;

    public override void Init()
    {
        PirateManager.onStateChange.AddListener(SetState);
    }

    public override void Refresh()
    {
        if (Slot == null)
        {
            slot = model.GetSlotBySlotId();
        }

        if (Slot != null)
        {
            rectTransform.anchoredPosition = new Vector2(Mathf.Round(Slot.PosX), Mathf.Round(Slot.PosY));
            // Position and size come from the slot, rounded to whole units.
            rectTransform.sizeDelta = new Vector2(Mathf.Round(Slot.SizeX), Mathf.Round(Slot.SizeY));
        }

        // Checked even when no slot was found, so the ship or shield is still updated.
        var blocked = LockExtension.IsBlacklisted(model);

        if (blocked)
        {
            if (ship.activeSelf)
            {
                ship.SetActive(false);
            }

            if (!shield.activeSelf)
            {
                shield.SetActive(true);
            }
        }
        else
        {
            if (!ship.activeSelf)
            {
                ship.SetActive(true);
            }

            if (shield.activeSelf)
            {
                shield.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Empty on purpose to skip the base model handling. All visuals come from Refresh.
    /// </summary>
    public override void OnModelChange()
    {
    }

    private void SetState(PirateState state)
    {
        Refresh();
    }

    public override void Clear()
    {
        PirateManager.onStateChange.RemoveListener(SetState);

        base.Clear();
    }

    public void OnShieldClick()
    {
        // Shows localized message 685 as a toast for 2.5 seconds.
        ToastView.AddToastMessage(Localization.Get(685), 2.5f);
    }
}
