/*
 * Global entry point for toast messages. The static instance, set in Awake, spawns a pooled
 * ToastItem from the "stats" pool under itself for each message. Each item then animates and
 * removes itself.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DriftwoodIsland {

    public class ToastView : DialogView {

        public static ToastView instance;

        protected override void Awake() {
            base.Awake();
            instance = this;
            this.gameObject.SetActive(true);
        }

        public static void AddToastMessage(string TEXT, float DURATION = 2.5F) {
            // A null text or a missing instance drops the message without error.
            if (instance != null && TEXT != null)
                instance.AddToast(TEXT, DURATION);
        }

        public static void AddToastMessageDelayed(string TEXT, float DELAY, float DURATION = 2.5F) {
            instance.StartCoroutine(DelayedMessage(TEXT, DELAY, DURATION));
        }

        /// <summary>
        /// After DELAY the message goes through AddToastMessage, so its null checks apply when it
        /// is shown.
        /// </summary>
        private static IEnumerator DelayedMessage(string TEXT, float DELAY, float DURATION = 2.5F) {
            yield return new WaitForSeconds(DELAY);
            AddToastMessage(TEXT, DURATION);
        }

        public void AddToast(string TEXT, float DURATION = 2.5f) {
            if (TEXT == null) {
                return;
            }

            var toastItem = PathologicalGames.PoolManager.Pools["stats"].Spawn("ToastItem", this.transform).GetComponent<ToastItem>();
            toastItem.Init(TEXT, DURATION);
        }
    }
}
