/*
 * Dialog that lists selectable languages as pooled LanguageItem buttons. Items are built in
 * OnShowStart and returned to the pool in OnHideEnd, so each opening reflects the current
 * language. Choosing one calls SetLanguage, which stores the choice, re-localizes game data,
 * refreshes the game and navigates back.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using PathologicalGames;
using DG.Tweening;

using DriftwoodIsland;
using DriftwoodIsland.Data;

using static DriftwoodIsland.Game;

/// <summary>View for changing the current Game language</summary>
public class LanguageView : DialogView
{
    /// <summary>Container for localized names</summary>
    [SerializeField]
    private ScrollRect scrollRect;

    [SerializeField]
    private TextMeshProUGUI textInfo;

    /// <summary>Language code buttons</summary>
    private List<LanguageItem> items = new List<LanguageItem>();


    /// <summary>
    /// Items are built at once, and the panel then grows from 62 to 430 height after DELAY seconds.
    /// </summary>
    public void ShowDelayed(float DELAY)
    {
        OnShowStart();

        DOTween.Kill(rectTransform, false);

        rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, 62.0f);

        rectTransform
            .DOSizeDelta(new Vector2(rectTransform.sizeDelta.x, 430), 0.5f, false)
            .SetDelay(DELAY)
            .SetEase(Ease.OutBack)
            .OnComplete(OnShowEnd);
    }

    protected override void OnShowStart()
    {
        AddItems();
        base.OnShowStart();
    }

    protected override void OnNavigation(GameObject view)
    {        
        // Back navigation aimed at this view closes it and removes it from Navigation.
        if (view == gameObject)
        {
            Hide();
            Navigation.Remove(view);
        }
    }

    protected override void OnHideEnd()
    {
        base.OnHideEnd();
        ClearItems();
    }


    /// <summary>Set game language by specified language code</summary>
    public void SetLanguage(string CODE)
    {
        // A code of XX in any case takes the device locale, or zh if there is none, and deletes
        // the saved preference.
        if (CODE.ToUpper() == "XX")
        {
            CODE = Localization.GetLocale() ?? "zh";
            PlayerPrefs.DeleteKey("language");
        }
        else PlayerPrefs.SetString("language", CODE);

        PlayerPrefs.Save();

        Localization.SetLanguage(CODE);

        // Перебиндить GameData
        Collection.Factory.Localize(Collection.GameData);
        // Сообщить в игру, что язык изменился
        DriftwoodIsland.Game.Instance.Refresh();

        PlayerPrefs.SetString("language", CODE);
        PlayerPrefs.Save();

        Navigation.Back(gameObject);
    }

    private void AddItems()
    {
        ClearItems();

        {
            // The first entry is always the special xx code.
            LanguageItem item = PoolManager.Pools["views"].Spawn("LanguageItem", scrollRect.content) .GetComponent<LanguageItem>();
            item.Init(this, "xx", 177);

            items.Add(item);
        }

        foreach (var key in Localization.languages.Keys)
        {
            // The language already in use is left out of the list.
            if (key == Localization.currentCode) continue;

            LanguageItem item = PoolManager.Pools["views"].Spawn("LanguageItem", scrollRect.content).GetComponent<LanguageItem>();
            item.Init(this, key, Localization.languages[key]);

            items.Add(item);
        }

        textInfo.transform.SetAsFirstSibling();
    }

    private void ClearItems()
    {
        foreach (var item in items)
        {
            // Each item is unbound and then despawned into the views pool; the list is emptied so
            // the next AddItems starts fresh.
            item.Destroy();
            PoolManager.Pools["views"].Despawn(item.transform);
        }

        items.Clear();
    }
}
