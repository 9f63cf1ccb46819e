/*
 * Plays UI icon-flight animations and timed waits one after another through a single static queue
 * of coroutines. Callers use Add, AnimateIcon or Wait to queue enumerators. The first Add starts
 * AnimateQueue on the component instance, which runs each queued enumerator to the end before it
 * dequeues the next. When the queue is empty it clears activeCoroutine, so a later Add starts a
 * new runner. AnimateIconNoQueue skips the queue and spawns icon particles at once, bending each
 * path toward this component's rect. The static instance is set in Awake, so every static entry
 * point needs Awake to have run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using PathologicalGames;
using UnityEngine;
using UnityEngine.UI;
using Base = DriftwoodIsland.Data.Base;
using Collection = DriftwoodIsland.Data.Collection;

namespace DriftwoodIsland
{

    public class AnimationSequence : MonoBehaviour {
        private RectTransform rectTransfom;

        /// <summary>
        /// Non-null only while AnimateQueue is running, which lets Add ensure that a single queue
        /// runner exists at a time.
        /// </summary>
        private static Coroutine activeCoroutine = null;
        /// <summary>
        /// Static and shared by all callers, so queued enumerators from anywhere run strictly in
        /// insertion order.
        /// </summary>
        private static Queue<IEnumerator> queue = new Queue<IEnumerator>();

        private void Awake() {
            this.rectTransfom = this.transform as RectTransform;
            instance = this;
        }

        private static AnimationSequence instance;
        public static AnimationSequence Instance { get { return instance; } }

        public static void AnimateIconNoQueue(object obj, RectTransform from, RectTransform to, int amount, float duration = 1F, float delay = 0F, bool isResource = true)
        {
            int spawnIconAmount = amount;
            float spawnDelay = 0;

            // Midpoint
            Vector2 mid = Vector3.MoveTowards(@from.position, to.position, Vector2.Distance(@from.position, to.position) / 2);

            // Offset direction from the from–to midpoint toward this rect's position; after
            // normalizing it is scaled to half the rect height, so a rect 400 high gives an offset
            // 200 long.
            Vector2 parDir = (Vector2) instance.rectTransfom.position - mid;

            parDir = parDir.normalized;
            parDir *= instance.rectTransfom.rect.height / 2F;

            // Runs amount times, so zero or a negative amount spawns nothing.
            while (spawnIconAmount-- > 0)
            {
                // Delays accumulate, so icons leave staggered; for example, random steps of 0.05,
                // 0.07 and 0.03 start three icons at 0.05, 0.12 and 0.15 s after delay.
                spawnDelay += UnityEngine.Random.Range(0.001F, 0.1F);

                // Rotate parDir by random - amount
                Vector2 through = Quaternion.Euler(0, 0, UnityEngine.Random.Range(-60F, 60F)) * parDir * UnityEngine.Random.Range(1F, 1.5F);

                // Each icon gets its own control point, rotated up to ±60° and stretched 1 to 1.5
                // times; the last argument passes isResource inverted.
                IconParticle.Spawn(Instance.rectTransfom, Collection.GetIcon(obj), @from.position, to.position,
                    through,
                    delay + spawnDelay, !isResource);
            }

        }

        public static void AnimateIcon(object obj, RectTransform from, RectTransform to, int amount, float duration = 1F, float delay = 0F, bool isResource = true) {
            Add(AnimateIcons(obj, from, to, amount, duration, delay, isResource));
        }

        /// <summary>
        /// Waits for end of frame and then delay while holding the queue, so the spawn passes delay
        /// 0. The final wait of duration keeps the next queued item from starting until the icons
        /// have had time to fly.
        /// </summary>
        private static IEnumerator AnimateIcons(object obj, RectTransform from, RectTransform to, int amount, float duration, float delay, bool isResource) {
            yield return new WaitForEndOfFrame();
            yield return new WaitForSeconds(delay);

            AnimateIconNoQueue(obj, from, to, amount, duration, 0, isResource);
            yield return new WaitForSeconds(duration);
        }

        public static void Wait(float duration){
            Add(WaitEnumerator(duration));
        }

        private static IEnumerator WaitEnumerator(float duration){
            yield return new WaitForSeconds(duration);
        }

        /// <summary>
        /// Spawns a pooled IconView or IconBoxView, moves it along a CatmullRom path through a
        /// middle point over duration, plays the resource sound and despawns it to the "views"
        /// pool.
        /// </summary>
        private static IEnumerator AnimatePath(Base obj, Vector2 from, Vector2 to, float duration, float delay, bool isResource) {
            yield return new WaitForSeconds(delay);
            var iconView = PathologicalGames.PoolManager.Pools["views"].Spawn(isResource == true ? "IconView" : "IconBoxView", instance.rectTransfom).GetComponent<IconView>();
            iconView.Sprite = Collection.GetIcon(obj);
            iconView.transform.position = from;
            yield return null;
            Vector3 through = new Vector3(UnityEngine.Random.Range(-50, -50), UnityEngine.Random.Range(-50, 50));
            iconView.transform.DOPath(new[] { (Vector3)from, through, (Vector3)to }, duration, PathType.CatmullRom, PathMode.TopDown2D, 10, Color.red).SetEase(Ease.InOutQuad);
            yield return new WaitForSeconds(duration);
            AudioController.Play("resource_add");
            PathologicalGames.PoolManager.Pools["views"].Despawn(iconView.transform);
            yield return null;
        }

        public static void Add(List<IEnumerator> enumerators) {
            for (int i = 0; i < enumerators.Count; i++)
            {
                Add(enumerators[i]);
            }
        }

        /// <summary>
        /// The runner is started on Instance, so Instance must be set before the first Add.
        /// </summary>
        public static void Add(IEnumerator enumerator) {
            queue.Enqueue(enumerator);
            if (activeCoroutine == null) {
                activeCoroutine = AnimationSequence.Instance.StartCoroutine(AnimateQueue());
            }
        }

        /// <summary>
        /// Each dequeued enumerator is started as its own coroutine and yielded on, so the next
        /// begins only after it ends; items added meanwhile join this same loop.
        /// </summary>
        private static IEnumerator AnimateQueue() {
            while (queue.Count > 0)
            {
                yield return AnimationSequence.Instance.StartCoroutine(queue.Dequeue());
            }
            // Cleared before the last yield, so an Add from now on starts a fresh runner instead
            // of relying on this finishing one.
            activeCoroutine = null;
            yield return null;
        }
    }
}
