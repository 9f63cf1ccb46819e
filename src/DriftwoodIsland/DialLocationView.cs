/*
 * Generic location view base that adds serialized fields for an icon image, a people container and
 * a name label.
 */
using DriftwoodIsland.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DriftwoodIsland {
    public class DialLocationView<T> : BasicLocationView<T> where T : Location {

        [SerializeField]
        protected Image icon;

        [SerializeField]
        protected RectTransform people;

        [SerializeField]
        protected TextMeshProUGUI nameTxt;
    }
}
