/*
 * A pooled score row; Init only returns the row and sets no text.
 */
using VelmeRel.Game.Utils;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace VelmeRel.Game.GardenWinter
{
  public class GardenPopupScore : Poolable
  {
    [SerializeField] private TextMeshProUGUI text;

    public GardenPopupScore Init(GameGarden garden)
    {
      return this;
    }

    public override void Destroy()
    {
      base.Destroy();
    }
  }
}
