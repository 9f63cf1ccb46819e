using UnityEngine;
using UnityEngine.EventSystems;

namespace VelmeRel.Game.Utils {
    /// <summary>
    /// Base of the mini-game views: a UI behaviour that knows its RectTransform.
    /// </summary>
    public class BaseBehaviour : UIBehaviour {
        private RectTransform m_RectTransform;

        public RectTransform rectTransform {
            get {
                if (m_RectTransform == null) {
                    m_RectTransform = transform as RectTransform;
                }
                return m_RectTransform;
            }
        }
    }
}
