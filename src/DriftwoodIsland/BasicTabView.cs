/*
 * Switches a tab between an active and a passive look and animates its width. Show and Hide swap
 * which image is visible and which one the toggle tints. Shrink and Expand tween the layout
 * element's flexible width to 0 or 1 over 0.3 seconds.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;


namespace DriftwoodIsland
{
	public class BasicTabView : BasicView
    {
		[SerializeField]
		protected Image activeImage;
		[SerializeField]
		protected Image passiveImage;
        [SerializeField]
        protected LayoutElement layoutElement;
        [SerializeField]
        protected Toggle toggle;
        public Toggle Toggle { get { return toggle; } }

        public virtual void Show(){
            // Pointing the toggle's transitions at the image about to be shown keeps its tint
            // effects visible.
            toggle.targetGraphic = activeImage;

            // The activeSelf checks skip SetActive calls when the image is already in the wanted
            // state.
            if(passiveImage.gameObject.activeSelf){
                passiveImage.gameObject.SetActive(false);
            }

            if(!activeImage.gameObject.activeSelf){
                activeImage.gameObject.SetActive(true);
            }
        }

        public virtual void Hide(){
            toggle.targetGraphic = passiveImage;

            if(!passiveImage.gameObject.activeSelf){
                passiveImage.gameObject.SetActive(true);
            }
            
            if(activeImage.gameObject.activeSelf){
                activeImage.gameObject.SetActive(false);
            }
        }

        public virtual void Shrink()
        {
            // Completing any running tween first makes a quick Shrink-then-Expand start from a
            // finished size, so two tweens never fight. The -1 height leaves flexible height
            // unset.
            layoutElement.DOKill(complete: true);
            layoutElement
                .DOFlexibleSize(new Vector2(0, -1), 0.3f)
                .SetEase(Ease.InOutSine);
        }

        public virtual void Expand()
        {
            layoutElement.DOKill(complete: true);
            layoutElement
                .DOFlexibleSize(new Vector2(1, -1), 0.3f)
                .SetEase(Ease.InOutSine);
        }
    }
}
