/*
 * Pooled floating particle: Init shifts it, tweens its local Y up by five units with an ease-out
 * over half a second, and despawns it into the "views" pool when the tween ends.
 */
using PathologicalGames;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace DriftwoodIsland.Logic
{
    public class TimeSkipParticle : MonoBehaviour
    {
        [SerializeField]
        private  RectTransform    rt;

        [SerializeField]
        private  TextMeshProUGUI text;

        public void Init()
        {
            // The horizontal jitter spans -20 to 20. For example, Random.value 0.75 gives 0.25 *
            // 80 / 2 = 10.
            var m = (Random.value-0.5f)*80/2;
            rt.Translate( new Vector3( 20, 4 ) );
            rt.DOKill();
            rt.DOLocalMoveY( rt.anchoredPosition.y + 5, 0.5f ).SetEase( Ease.OutCubic ).OnComplete( Despawn );

            // The tween drives only Y, so this X jitter, applied after the tween starts, stays in
            // place while the particle rises.
            rt.Translate( new Vector3( m, 0 ) );
            
        }

        public void Despawn()
        {
            PoolManager.Pools[ "views" ].Despawn( rt.transform );
        }
    }
}
