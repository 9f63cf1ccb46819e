/*
 * A pooled row that hosts a reward view GameObject passed in as data and sizes itself to it.
 * Animate hands the view to a spawned GardenGenieItem aimed at the header's reward target, hides
 * the original, and runs the callback one second later. With no view, it runs the callback at
 * once. Destroy hands the view back to the garden.
 */
using VelmeRel.Game.Utils;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace VelmeRel.Game.GardenWinter
{
  public class GardenPopupReward : Poolable
  {
    [SerializeField] private LayoutElement layoutElement;

    private GameObject go = null;
    private GameGarden garden;

    public GardenPopupReward Init(GameGarden garden, object data)
    {
      this.garden = garden;

      // -1 leaves the preferred size unset, and it stays so when data is not a GameObject.
      layoutElement.preferredWidth = -1;
      layoutElement.preferredHeight = -1;

      go = data as GameObject;

      if (go == null)
      {
        return this;
      }

      go.SetActive(true);
      // Passing false keeps the local values, so the next lines reset scale and position under
      // this row.
      go.transform.SetParent(this.transform, false);
      go.transform.localScale = Vector3.one;
      go.transform.localPosition = Vector3.zero;
      layoutElement.preferredWidth = (go.transform as RectTransform).rect.width;
      layoutElement.preferredHeight = (go.transform as RectTransform).rect.height;
      return this;
    }

    public void Animate(UnityAction callback)
    {
      if (go == null)
      {
        if (callback != null)
        {
          callback();
        }
        return;
      }

      StartCoroutine(DoAnimate(callback));
    }

    private IEnumerator DoAnimate(UnityAction callback)
    {
      Pooler.Spawn<GardenGenieItem>("GardenGenieItem", garden.particles.rectTransform).Init(garden, go.transform as RectTransform, garden.header.rewardGenieTarget);

      go.SetActive(false);

      yield return new WaitForSeconds(1);

      if (callback != null)
      {
        callback();
      }
    }

    public override void Destroy()
    {
      garden.DestroyRewardView(go);
      garden = null;
      go = null;
      base.Destroy();
    }
  }
}
