/*
 * One frame piece: it keeps its offset in tile units for SetPosition and shows sprite 0 of its
 * set, or sprite 1 while red.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace VelmeRel.Game.GardenWinter {
		public class GardenBoardBorderItem : Game.Utils.Poolable {
 		
		public Vector2 pos;
		public Image image;
		private Sprite[] sprites;

    public GardenBoardBorderItem Init(Vector2 pos, Sprite[] image) {
      sprites = image;
      this.pos = pos;
      this.image.sprite = sprites[0];
      this.image.SetNativeSize();
      return this;
    }

    public bool SetRed {
      set {
        image.sprite = value ? sprites[1] : sprites[0];
      }
    }
  }
}
