/*
 * Shows a sliding popup whose body is built from a GardenPop's list of typed entries. Each entry
 * becomes pooled row prefabs under the scroll view, or sets the header and bottom buttons.
 * AddContent walks the entries from an index until it reaches a page or buy entry, which stops the
 * walk and makes OK resume at the next entry, so one GardenPop can span several pages. Show and
 * Hide slide the panel and fade a shade. When the hide slide ends, the rows are released and the
 * one-shot close callback runs. Init must run first to give the popup its garden.
 */
using System.Collections.Generic;
using DG.Tweening;
using VelmeRel.Game.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace VelmeRel.Game.GardenWinter
{
  public class GardenPopup : BaseBehaviour
  {
    [Header("Head")]
    [SerializeField] private GameObject popupHead;
    [SerializeField] private TextMeshProUGUI popupHeadText;

    [Space]
    [Header("Content References")]
    [SerializeField] private GameObject popupContent;
    [SerializeField] private ScrollRect popupScrollRect;
    [SerializeField] private Image shade;
    [SerializeField] private Button buttonOk;
    [SerializeField] private TextMeshProUGUI buttonOkText;
    [SerializeField] private Button buttonBuyMoves;
    [SerializeField] private TextMeshProUGUI buttonBuyMovesPriceText;
    [SerializeField] private Button buttonBuyBomb;
    [SerializeField] private TextMeshProUGUI buttonBuyBombPriceText;

    private GameGarden garden;
    private GardenPop content;
    /// <summary>
    /// Pooled rows spawned under the scroll content; ClearItems releases them, and HasContent
    /// counts them.
    /// </summary>
    private List<Poolable> items = new List<Poolable>();

    /// <summary>
    /// Action for the OK button on the current page; null means OK just hides. Every
    /// AddContent(index) call resets it.
    /// </summary>
    private UnityAction callback;
    /// <summary>
    /// Runs once after the hide slide finishes, then is cleared; set through AddContent(pop, data,
    /// callback).
    /// </summary>
    private UnityAction callbackClose;
    /// <summary>
    /// Passed to a reward entry's GardenPopupReward.Init, which uses it only when it is a
    /// GameObject.
    /// </summary>
    private object data;

    private CanvasGroup _canvasGroup;
    private CanvasGroup canvasGroup
    {
      get
      {
        if (_canvasGroup == null)
        {
          _canvasGroup = GetComponent<CanvasGroup>();
        }
        return _canvasGroup;
      }
    }

    /// <summary>
    /// Leaves the popup hidden with a transparent, inactive shade, so the first ShowShade fades in
    /// from zero alpha.
    /// </summary>
    public void Init(GameGarden garden)
    {
      this.garden = garden;
      gameObject.SetActive(false);
      shade.color = Color.clear;
      shade.gameObject.SetActive(false);
      callback = null;
      callbackClose = null;
    }

    private void ClearItems()
    {
      foreach (Poolable item in items)
      {
        item.Destroy();
      }
      items.Clear();

      // Rebuilt at once so the scroll content shrinks before new rows are measured.
      LayoutRebuilder.ForceRebuildLayoutImmediate(popupScrollRect.content);
    }

    private Poolable AddPrefab(string prefab)
    {
      // Tracked in items so that ClearItems releases every row on the next page or on hide.
      Poolable foo = Pooler.Spawn<Poolable>(prefab, popupScrollRect.content);
      items.Add(foo);
      return foo;
    }

    public bool HasContent
    {
      get
      {
        return items.Count > 0;
      }

    }

    /// <summary>
    /// The callback given here becomes the close callback, not the OK action; the walk starts at
    /// the first entry.
    /// </summary>
    public void AddContent(GardenPop pop, object data, UnityAction callback)
    {
      this.data = data;
      callbackClose = callback;
      content = pop;
      AddContent();
    }

    /// <summary>
    /// Resets the OK action, the buttons and the header before each page, so a page shows a header
    /// or buy button only if one of its own entries turns it on. A page entry's OK action calls
    /// this with the next index.
    /// </summary>
    public void AddContent(int index = 0)
    {
      canvasGroup.interactable = true;
      callback = null;
      ClearItems();
      buttonOk.gameObject.SetActive(true);
      buttonBuyMoves.gameObject.SetActive(false);
      buttonBuyBomb.gameObject.SetActive(false);
      popupHead.gameObject.SetActive(false);
      AddContentInternal(index);
    }

    private void AddContentInternal(int index = 0)
    {
      try
      {
        // Walks to the end unless a page or buy entry returns early. Example: the entries title,
        // text, page, text show the title and the first text. OK then calls AddContent(3), which
        // shows the last text with no header, and OK on that page hides, since no action is left.
        for (int i = index, l = content.content.Count; i < l; i++)
        {
          GardenPopContent c = content.content[i];
          switch (c.type)
          {
            case "score":
              AddPrefab("GardenPopupScore").GetComponent<GardenPopupScore>().Init(garden);
              break;

            // Adds a line and a tile strip for each chain whose unlock level is strictly below the
            // current level and whose first state id does not start with 'C'. c.Text is a format
            // string that gets the chain name as {0}.
            case "recipes":
              for (int m = 0; m < garden.chains.Length; m++)
              {
                if (garden.chains[m].addition.unlockLevel >= garden.model.level.level)
                {
                  continue;
                }
                if (garden.chains[m].states[0].id[0] == 'C')
                {
                  continue;
                }
                AddPrefab("GardenPopupText").GetComponent<GardenPopupText>().Init(string.Format(c.Text, garden.chains[m].Name));
                AddPrefab("GardenPopupTileIcons").GetComponent<GardenPopupTileIcons>().Init(garden, garden.chains[m]);
              }
              break;

            case "levelstart":
              popupHead.gameObject.SetActive(true);
              // Grouped levels show the localized label, then the level within the group and the
              // group total; ungrouped ones omit the total.
              if (garden.model.level.groupId != null)
              {
                popupHeadText.text = string.Format("{2} {0} / {1}", garden.model.level.LevelInGroup(), garden.model.level.TotalLevelsInGroup(), Localization.Get(TextID.LEVEL));
              }
              else
              {
                popupHeadText.text = string.Format("{1} {0}", garden.model.level.LevelInGroup(), Localization.Get(TextID.LEVEL));
              }
              // Two separate level start rows are spawned, one filled with the goals and one with
              // the reward.
              AddPrefab("GardenPopupLevelStart").GetComponent<GardenPopupLevelStart>().Init(garden).AddGoals();
              AddPrefab("GardenPopupLevelStart").GetComponent<GardenPopupLevelStart>().Init(garden).AddReward();
              break;

            case "reward":
              GardenPopupReward reward = AddPrefab("GardenPopupReward").GetComponent<GardenPopupReward>().Init(garden, data);
              buttonOkText.text = c.Text;
              // OK then flies the reward view out and hides when its animation ends, or at once
              // when data held no GameObject.
              callback = delegate ()
              {
                AudioController.Play("button_click");
                reward.Animate(Hide);
              };
              break;

            case "title":
              popupHead.gameObject.SetActive(true);
              popupHeadText.text = c.Text;
              break;

            case "text":
              AddPrefab("GardenPopupText").GetComponent<GardenPopupText>().Init(c.Text);
              break;

            case "chainAnimate":
              // c.Text is upper-cased and parsed as a GardenAdditionType; no row is added when the
              // garden has no matching chain.
              GardenChain chainAnim = garden.GetChain((GardenAdditionType)System.Enum.Parse(typeof(GardenAdditionType), c.Text.ToUpper()));
              if (chainAnim != null)
              {
                AddPrefab("GardenPopupTileIcon").GetComponent<GardenPopupTileIcon>().Init(chainAnim);
              }
              break;

            case "chain":
              GardenChain chain = garden.GetChain((GardenAdditionType)System.Enum.Parse(typeof(GardenAdditionType), c.Text.ToUpper()));
              if (chain != null)
              {
                AddPrefab("GardenPopupTileIcons").GetComponent<GardenPopupTileIcons>().Init(garden, chain);
              }
              break;

            case "image":
              // c.Text is the resource path; a c.value of "half" halves the shown size.
              AddPrefab("GardenPopupImage").GetComponent<GardenPopupImage>().Init(c.Text, c.background, c.value);
              break;

            case "buttonOk":
              // Adds a button inside the scroll content that hides the popup, separate from the
              // fixed OK button.
              AddPrefab("GardenPopupButton").GetComponent<GardenPopupButton>().Init(garden, c.Text, Hide);
              break;

            // These entries end the current page: they choose which bottom button shows, then
            // return without reaching the layout pass after the loop.
            case "buttonBuyBomb":
            case "buttonBuyMoves":
            case "page":
              if (c.type == "buttonBuyMoves")
              {
                buttonOk.gameObject.SetActive(false);
                buttonBuyMoves.gameObject.SetActive(true);
                // The price comes from the global settings; the buy buttons call OnBuyMovesClick
                // or OnBuyBombClick, not the OK action.
                buttonBuyMovesPriceText.text = GlobalSettings.GetValue(GlobalSettings.Category.GARDEN_WINTER_MOVES_COST).ToString();
              }
              else if (c.type == "buttonBuyBomb")
              {
                buttonOk.gameObject.SetActive(false);
                buttonBuyBomb.gameObject.SetActive(true);
                buttonBuyBombPriceText.text = GlobalSettings.GetValue(GlobalSettings.Category.GARDEN_WINTER_BOMB_COST).ToString();
              }
              else
              {
                buttonOkText.text = c.Text;
              }

              popupScrollRect.verticalNormalizedPosition = 1;

              // Copied into a local so the closure keeps this next position rather than the shared
              // loop variable.
              int index3 = i + 1;
              callback = delegate ()
              {
                AddContent(index3);
              };

              // The forced rebuild and the second scroll reset keep the view at the top after the
              // content size changes; 1 is the top.
              LayoutRebuilder.ForceRebuildLayoutImmediate(popupScrollRect.content);
              LayoutRebuilder.MarkLayoutForRebuild(popupHeadText.rectTransform);
              LayoutRebuilder.MarkLayoutForRebuild(popupScrollRect.content);
              popupScrollRect.verticalNormalizedPosition = 1;
              return;

            case "button":
              // Only relabels and shows OK; any OK action already set stays.
              buttonOkText.text = c.Text;
              buttonOk.gameObject.SetActive(true);
              buttonBuyMoves.gameObject.SetActive(false);
              break;

            case "buttonStory":
              buttonOkText.text = c.Text;
              buttonOk.gameObject.SetActive(true);
              buttonBuyMoves.gameObject.SetActive(false);

              // Copied so the closure triggers this entry's story after the loop has moved on.
              string value = c.value;
              callback = delegate ()
              {
                garden.TriggerStory(value);
                Hide();
              };
              break;
          }
        }

        LayoutRebuilder.ForceRebuildLayoutImmediate(popupScrollRect.content);
        LayoutRebuilder.MarkLayoutForRebuild(popupHeadText.rectTransform);
        LayoutRebuilder.MarkLayoutForRebuild(popupScrollRect.content);

        popupScrollRect.verticalNormalizedPosition = 1;
      }
      catch (System.Exception)
      {
      }
    }


    /// <summary>
    /// Lets a caller stop the next hide from running the stored close callback.
    /// </summary>
    public void ClearCloseCallback()
    {
      callbackClose = null;
    }

    public void OnBuyBombClick()
    {
      garden.SpecialBuyBombEnd();
    }
    public void OnBuyMovesClick()
    {
      garden.SpecialBuyMovesEnd();
    }

    /// <summary>
    /// Runs the page's OK action when one is set, otherwise hides.
    /// </summary>
    public void OnOkClick()
    {
      AudioController.Play("button_click");

      if (callback != null)
      {
        callback();
      }
      else
      {
        Hide();
      }
    }

    public void OnCloseClick()
    {
      AudioController.Play("button_click");
      Hide();
    }

    public void ShowShade()
    {
      shade.gameObject.SetActive(true);
      // Killing the running fade stops a pending HideShade completion from turning off a shade
      // that was just shown again.
      DOTween.Kill(shade);
      shade.DOFade(0.7f, 0.2f);
    }
    public void HideShade()
    {
      DOTween.Kill(shade);
      shade.DOFade(0, 0.2f).OnComplete(() => shade.gameObject.SetActive(false));
    }

    public void Show()
    {
      ShowShade();
      gameObject.SetActive(true);
      // Killing a running hide slide stops its OnHideEnd from clearing rows and closing the popup
      // that is being shown.
      DOTween.Kill(rectTransform);
      // Starts 300 units to the right and slides to 0 over 0.5 s after a 0.3 s delay, while the
      // shade fades in.
      rectTransform.anchoredPosition = new Vector2(300, 0);
      rectTransform.DOAnchorPosX(0f, 0.5f).SetEase(Ease.OutBack).SetDelay(0.3f).OnComplete(OnShowEnd);
    }
    private void OnShowEnd()
    {
    }

    public void Hide()
    {
      StopAllCoroutines();
      DOTween.Kill(rectTransform);
      // Slides 300 units left; rows are released and the close callback runs only when this slide
      // completes.
      rectTransform.DOAnchorPosX(-300, 0.5f).SetEase(Ease.InBack).OnComplete(OnHideEnd);
    }
    private void OnHideEnd()
    {
      HideShade();
      ClearItems();
      gameObject.SetActive(false);

      if (callbackClose != null)
      {
        // Cleared before the call, so a callback that reopens the popup with a new close callback
        // keeps the new one.
        UnityAction f = callbackClose;
        callbackClose = null;
        f();
      }
    }

    /// <summary>
    /// Immediate teardown with no slide: OnHideEnd does not run, so the close callback is dropped
    /// rather than run.
    /// </summary>
    public void Destroy()
    {
      StopAllCoroutines();
      ClearItems();
      DOTween.Kill(shade);
      callbackClose = null;
      content = null;
      callback = null;
      DOTween.Kill(rectTransform);
      garden = null;
    }
  }
}
