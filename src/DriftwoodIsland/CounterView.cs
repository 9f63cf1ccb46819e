/*
 * Shows one number that is the sum of counts reported by several GameObjects, keyed by the
 * reporting object. Each UpdateCount call overwrites that object's entry and refreshes the view.
 * The view hides itself while the total is zero and shows itself again once the total is positive.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DriftwoodIsland.Data;

using PathologicalGames;


namespace DriftwoodIsland
{
    public class CounterView : BasicView
    {
        [SerializeField] protected TextMeshProUGUI countText;
        [SerializeField] protected int count;

        /// <summary>
        /// Latest value per reporting object; entries are never removed, so an object leaves the
        /// total only by reporting 0.
        /// </summary>
        private Dictionary<GameObject, int> counts = new Dictionary<GameObject, int>();

        public void UpdateCount(GameObject target, int value)
        {
            if (!counts.ContainsKey(target))
            {
                counts.Add(target, 0);
            }
            // Overwrites rather than adds: UpdateCount(a, 2) then UpdateCount(a, 3) leaves a at 3,
            // not 5.
            counts[target] = value;
            Refresh();
        }

        public int GetCount(GameObject target)
        {
            if (!counts.ContainsKey(target))
            {
                return 0;
            }
            return counts[target];
        }

        override public void Refresh()
        {
            base.Refresh();

            count = 0;

            // Example: a=2 and b=3 give count 5 and the text "5"; reporting 0 for both gives 0 and
            // hides the view.
            foreach (var item in counts)
            {
                count += item.Value;
            }


            if (count == 0 && gameObject.activeSelf)
            {
                gameObject.SetActive(false);
                // The text is not updated while hidden, so the last nonzero number stays in the
                // label until the total becomes positive again.
                return;
            }
            else if (count > 0 && !gameObject.activeSelf)
            {
                gameObject.SetActive(true);

            }

            // A negative total matches neither branch above, so the visibility stays as it is and
            // the negative number is shown.
            countText.text = count.ToString();
        }
    }
}
