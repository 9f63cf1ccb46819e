/*
 * A pooled row listing either the level's goals or its reward as pooled items under holder, with
 * the flag text naming which. Each Add method first releases the items from any earlier call and
 * spawns new ones. It then tweens the layout padding from an offset back to zero so the items
 * slide in. Init must set the garden before either Add call.
 */
using VelmeRel.Game.Utils;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace VelmeRel.Game.GardenWinter
{
  public class GardenPopupLevelStart : Poolable
  {
    [SerializeField] private RectTransform holder;
    [SerializeField] private GameObject flag;
    [SerializeField] private TextMeshProUGUI flagText;
    [SerializeField] private LayoutGroup layoutGroup;

    /// <summary>
    /// Held so Destroy can kill a slide that is still running; cleared when the tween completes.
    /// </summary>
    private Tweener showTween;
    private GameGarden garden;
    private List<Poolable> items = new List<Poolable>();

    public GardenPopupLevelStart Init(GameGarden garden)
    {
      this.garden = garden;
      return this;
    }

    public GardenPopupLevelStart AddReward()
    {
      flagText.text = Localization.Get(TextID.REWARD);

      foreach (Poolable item in items)
      {
        item.Destroy();
      }
      items.Clear();

      GardenReward reward = garden.model.level.reward;
      GardenRewardConfig rewardConfig = garden.GetRewardConfig(reward);
      // No item is added when the garden has no config for this reward, which leaves only the
      // flag.
      if (rewardConfig != null)
      {
        GardenPopupLevelStartItem foo2 = Pooler.Spawn<GardenPopupLevelStartItem>("GardenPopupLevelStartItem", holder).Init(garden, rewardConfig.iconHeader, rewardConfig.LevelText, rewardConfig.LevelTextSub);
        items.Add(foo2);
      }

      // A left padding of 300 and a right padding of -300 shift the items right. The tween brings
      // both to 0 over 0.6 s with overshoot after a 0.7 s delay, and plays a sound as it starts.
      layoutGroup.padding = new RectOffset(300, -300, 0, 5);
      showTween = DOTween.To(() => layoutGroup.padding, (R) => layoutGroup.padding = R, new RectOffset(0, 0, 0, 5), 0.6f).SetEase(Ease.OutBack).SetDelay(0.7f).OnComplete(() => showTween = null).OnStart(() => AudioController.Play("logbook_bubble_show"));

      return this;
    }

    public GardenPopupLevelStart AddGoals()
    {
      flagText.text = Localization.Get(TextID.TO_DO);

      foreach (Poolable item in items)
      {
        item.Destroy();
      }
      items.Clear();

      foreach (GardenLevelGoal goal in garden.model.level.goals)
      {
        // A spacer goes before every goal but the first, so three goals give goal, spacer, goal,
        // spacer, goal.
        if (items.Count > 0)
        {
          items.Add(Pooler.Spawn<Poolable>("GardenPopupLevelStartSpacer", holder));
        }

        GardenPopupLevelStartItem foo = Pooler.Spawn<GardenPopupLevelStartItem>("GardenPopupLevelStartItem", holder);
        GardenProduceConfig produce = garden.GetProduce(goal.produce);
        foo.Init(garden, produce.icon, goal.target.ToString(), produce.LevelText);
        items.Add(foo);
      }

      layoutGroup.padding = new RectOffset(300, -300, 0, 5);
      showTween = DOTween.To(() => layoutGroup.padding, (R) => layoutGroup.padding = R, new RectOffset(0, 0, 0, 5), 0.6f).SetEase(Ease.OutBack).SetDelay(0.5f).OnComplete(() => showTween = null).OnStart(() => AudioController.Play("logbook_bubble_show"));

      return this;
    }

    public override void Destroy()
    {
      if (showTween != null)
      {
        showTween.Kill();
        showTween = null;
      }

      foreach (Poolable item in items)
      {
        item.Destroy();
      }
      items.Clear();
      garden = null;
      base.Destroy();
    }
  }
}
