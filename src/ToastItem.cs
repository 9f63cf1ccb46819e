/*
 * Shows one pooled toast. Init starts a coroutine that sets the text and may scale in from 0.1 to
 * 1 with OutBack over 0.4 s. It then waits DELAY seconds and may scale out with InBack before
 * calling Remove. Remove stops coroutines, kills tweens and despawns to the "stats" pool.
 */
using System.Collections;
using DG.Tweening;
using PathologicalGames;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class ToastItem : UIBehaviour {

    [SerializeField] private TextMeshProUGUI text;

    private RectTransform rectTransform;

    [SerializeField] private bool animateIntro = true;
    [SerializeField] private bool animateOutro = true;

    private static Vector2 minScale = new Vector2(0.1f, 0.1f);
    private static Vector2 maxScale = Vector2.one;

    protected override void Awake() {
        base.Awake();

        this.rectTransform = this.transform as RectTransform;
    }

    public void Init(string TEXT, float DELAY) {
        this.StartCoroutine(this.Animate(TEXT, DELAY));
    }

    private IEnumerator Animate(string TEXT, float DELAY) {
        // Kills tweens left from an earlier use of this pooled object before starting.
        this.rectTransform.DOKill();

        this.text.text = TEXT;

        // Rebuilds the text mesh now, so the new text is laid out before scaling starts.
        this.text.ForceMeshUpdate();

        if (this.animateIntro) {
            this.rectTransform.localScale = minScale;
            var preTween = this.rectTransform.DOScale(maxScale, 0.4F).SetEase(Ease.OutBack);
            yield return preTween.WaitForCompletion();
        }
        else {
            this.rectTransform.localScale = maxScale;
        }

        // DELAY is the time fully shown, after the intro; with both animations the default 2.5 s
        // gives about 0.4 + 2.5 + 0.4 = 3.3 s.
        yield return new WaitForSeconds(DELAY);

        if (this.animateOutro) {

            // Stops any remaining scale tween so the outro starts cleanly.
            this.rectTransform.DOKill();

            this.rectTransform.DOScale(minScale, 0.4F).SetEase(Ease.InBack).OnComplete(() => this.Remove());
        }
        else {
            this.Remove();
        }
    }

    public void Remove() {
        Debug.Log("Removing Toast");
        this.StopAllCoroutines();

        this.rectTransform.DOKill();

        PathologicalGames.PoolManager.Pools["stats"].Despawn(this.rectTransform);
    }
}
