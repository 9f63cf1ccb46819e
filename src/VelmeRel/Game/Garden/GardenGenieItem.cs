using DG.Tweening;
using VelmeRel.Game.Utils;
using UnityEngine;

namespace VelmeRel.Game.Garden {
    /// <summary>
    /// Flies from a reward's place in the popup to its place in the header, shrinking, then goes back to the pool.
    /// </summary>
    public class GardenGenieItem : Poolable {
        private Sequence seq;

        public GardenGenieItem Init(GameGarden garden, RectTransform source, RectTransform target) {
            if (seq != null) {
                seq.Kill();
            }

            rectTransform.position = source.position;
            rectTransform.sizeDelta = source.rect.size;
            rectTransform.localScale = Vector3.one;

            seq = DOTween.Sequence();
            seq.Append(rectTransform.DOMove(target.position, 0.8f).SetEase(Ease.InBack));
            seq.Join(rectTransform.DOScale(Vector3.one * 0.2f, 0.8f).SetEase(Ease.InQuad));
            seq.OnComplete(Destroy);
            seq.Play();
            return this;
        }

        public override void Destroy() {
            if (seq != null) {
                seq.Kill();
            }
            seq = null;
            base.Destroy();
        }
    }
}
