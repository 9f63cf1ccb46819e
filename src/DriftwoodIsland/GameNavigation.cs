/*
 * Keeps one shared, ordered list of open views that a back action can close, and reports the
 * chosen view through the onBack event. Views register and unregister themselves with Add and
 * Remove. Back only picks a target and raises onBack; listeners do the actual closing. Instance
 * builds the single object lazily on first access.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using System.Linq;

namespace DriftwoodIsland
{
    public class NavigationEvent : UnityEvent<GameObject>
    {
    }

    public class GameNavigation
    {
        private static GameNavigation instance = null;

        public static GameNavigation Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new GameNavigation();
                }
                return instance;
            }
        }

        /// <summary>
        /// Views in the order they were added. Add skips duplicates, so the last entry is the most
        /// recently added view that is still registered.
        /// </summary>
        private List<GameObject> list = new List<GameObject>();

        public NavigationEvent onBack = new NavigationEvent();

        public void Back()
        {
            Back(null);
        }

        public int Count
        {
            get
            {
                return list.Count;
            }
        }

        /// <summary>
        /// Every path raises onBack at most once. With an empty list and no view, it raises null. A
        /// view that is not registered is still passed on unchanged. Otherwise the given view, or
        /// the newest one, is sent.
        /// </summary>
        public void Back(GameObject view)
        {
            if (list.Count == 0 && view == null)
            {
                Log();

                onBack.Invoke(null);

                return;
            }

            if (view != null && !list.Contains(view))
            {
                Log();

                onBack.Invoke(view);

                return;
            }

            if (view == null && list.Count > 0)
            {
                // With no view given, the newest entry is the target. For example, after Add(A)
                // and Add(B), a bare Back() sends B.
                view = list[list.Count - 1];
            }

            if (view != null && list.Contains(view))
            {
                Log();

                onBack.Invoke(view);
            }
        }

        public void Add(GameObject view)
        {
            if (!list.Contains(view))
            {
                list.Add(view);
            }
        }

        public void Remove(GameObject view)
        {
            if (list.Contains(view))
            {
                list.Remove(view);
            }
        }

        /// <summary>
        /// Shows localized message 643 as a toast for 2.5 seconds.
        /// </summary>
        public void Blocked()
        {
            ToastView.AddToastMessage(Localization.Get(643), 2.5f);
        }

        public void Log()
        {
            if (list.Count == 0)
            {
                return;
            }

            var blackList = list.ConvertAll(input => input.name);

            var result = string.Join(", ", blackList.ToArray());
        }
    }
}
