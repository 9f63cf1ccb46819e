/*
 * A pooled row showing one string; Destroy blanks the text so a reused row starts empty.
 */
using VelmeRel.Game.Utils;
using TMPro;
using UnityEngine;

namespace VelmeRel.Game.GardenWinter
{
  public class GardenPopupText : Poolable
  {
    [SerializeField] private TextMeshProUGUI textfield;

    public void Init(string text)
    {
      textfield.text = text;
    }

    public override void Destroy()
    {
      textfield.text = string.Empty;
      base.Destroy();
    }
  }
}
