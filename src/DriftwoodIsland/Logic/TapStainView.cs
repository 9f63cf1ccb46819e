/*
 * Pooled UI marker that is placed at a given position, gets a random light tint, fades out over
 * half a second and then returns itself to the "views" pool.
 */
using PathologicalGames;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace DriftwoodIsland.Logic
{
    public class TapStainView : MonoBehaviour
    {
        [SerializeField]
        private  RectTransform    rt;
        [SerializeField]
        private  Image image;

        public void Init( Vector3 pos )
        {
            rt.anchoredPosition = new Vector2( pos.x, pos.y );
            StartAnimation();
        }

        public void StartAnimation()
        {
            var color = image.color;
            // Each channel lands between 0.5 and 1, so the tint is always pale. For example,
            // Random.value 0.2 gives 0.6. The old color is overwritten, and alpha is reset to
            // fully opaque so the fade starts from full.
            color = new Color( Random.value * 0.5f + 0.5f, Random.value * 0.5f + 0.5f, Random.value * 0.5f + 0.5f );
            color.a = 1f;
            image.color = color;

            rt.DOKill();
            image.DOFade( 0f, 0.5f ).SetEase( Ease.InCubic ).OnComplete( Despawn );
        }

        public void Despawn()
        {
            PoolManager.Pools[ "views" ].Despawn( rt.transform );
        }
    }
}
