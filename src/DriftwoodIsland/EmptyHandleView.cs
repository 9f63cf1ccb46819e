/*
 * A UI behaviour exposing a text field that caches its own transform as a RectTransform in Awake;
 * the cast yields null for a plain Transform.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using TMPro;

using DriftwoodIsland.Data;

namespace DriftwoodIsland
{
    public class EmptyHandleView : UIBehaviour
    {
        public RectTransform rectTransform;
        public TextMeshProUGUI textfield;

        protected override void Awake()
		{
			base.Awake();

			rectTransform = transform as RectTransform;
		}
	}
}
