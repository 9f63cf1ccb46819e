/*
 * A pooled pack view that reshuffles its images every third frame while it is enabled and not
 * marked as rewarded. Each main image gets one of the four sprites listed in Init, and each corner
 * gets a rarity sprite. SetReward stops the shuffle and keeps it off on later enables, and Destroy
 * clears that flag for reuse.
 */
using VelmeRel.Game.Utils;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace VelmeRel.Game.GardenWinter
{
  public class GardenPopupPack : Poolable
  {
    [SerializeField] private Image[] images;
    [SerializeField] private Image[] corners;

    [SerializeField] private Sprite spriteEpic;
    [SerializeField] private Sprite spriteRare;
    [SerializeField] private Sprite spriteCommon;

    [SerializeField] private Sprite spriteWoodpecker;
    [SerializeField] private Sprite spriteRooster;
    [SerializeField] private Sprite spriteKiwi;
    [SerializeField] private Sprite spritePigeon;
    [SerializeField] private Sprite spriteEssence;

    bool hasReward = false;

    Sprite[] sprites;
    Sprite[] spritesCorner;
    public GardenPopupPack Init(GameGarden garden)
    {
      hasReward = false;
      sprites = new Sprite[] { spriteWoodpecker, spriteRooster, spriteKiwi, spritePigeon  };
      // Repeats weight the draw: of the ten entries, one is epic, three are rare and six are
      // common.
      spritesCorner = new Sprite[] { spriteEpic, spriteRare, spriteRare, spriteRare, spriteCommon, spriteCommon, spriteCommon, spriteCommon, spriteCommon, spriteCommon  };
      return this;
    }

    public void SetReward()
    {
      hasReward = true;
      StopAllCoroutines();
    }

    private IEnumerator Animate()
    {
      // Runs until SetReward, OnDisable or Destroy stops it; the three yields give one reshuffle
      // every third frame.
      while (true)
      {
        yield return null;
        yield return null;
        yield return null;
        foreach (Image image in images)
        {
          Sprite sprite;
          // Draws again until the pick differs from the current override, so each image visibly
          // changes on every pass.
          do
          {
            sprite = sprites[Random.Range(0, sprites.Length)];
          } while (sprite == image.overrideSprite);

          image.overrideSprite = sprite;
          image.SetNativeSize();
        }

        foreach (Image image in corners)
        {
          Sprite sprite;
          do
          {
            sprite = spritesCorner[Random.Range(0, spritesCorner.Length)];
          } while (sprite == image.overrideSprite);

          image.overrideSprite = sprite;
        }
      }
    }
    protected override void OnEnable()
    {
      // Init must have filled the sprite arrays before an enable with hasReward false starts the
      // shuffle.
      if (!hasReward)
      {
        StartCoroutine(Animate());
      }
      base.OnEnable();
    }

    protected override void OnDisable()
    {
      StopAllCoroutines();
      base.OnDisable();
    }

    public override void Destroy()
    {
      hasReward = false;
      StopAllCoroutines();
      base.Destroy();
    }
  }
}
