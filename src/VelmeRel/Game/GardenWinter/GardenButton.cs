/*
 * Sets up a priced button that stays locked until a given level: when unlocked it shows the price
 * and reward icon, otherwise a localized locked text with the unlock level.
 */
using UnityEngine;
using VelmeRel.Game.Utils;
using DG.Tweening;
using UnityEngine.UI;

namespace VelmeRel.Game.GardenWinter
{
    public class GardenButton : BaseBehaviour
    {
        [SerializeField]
        private Sprite disabledButton;
        [SerializeField]
        private Button button;
        [SerializeField]
        private Image buttonImage;
        [SerializeField]
        private TMPro.TextMeshProUGUI text;
        [SerializeField]
        private TMPro.TextMeshProUGUI textPrice;
        [SerializeField]
        private TMPro.TextMeshProUGUI textLocked;
        [SerializeField]
        private Image iconReward;

        /// <summary>
        /// The button is clickable only when it is both unlocked and active; in every other case
        /// the disabled sprite is laid over the image, and a null override brings back the image's
        /// own sprite.
        /// </summary>
        public void SetData(int price, int unlockLevel, bool unlocked, bool active)
        {
            iconReward.gameObject.SetActive(unlocked);
            textPrice.gameObject.SetActive(unlocked);
            textLocked.gameObject.SetActive(!unlocked);

            textPrice.text = price.ToString();
            // TextMeshPro SetText fills the number placeholder of the localized format string with
            // unlockLevel.
            textLocked.SetText(Localization.Get(570), unlockLevel);
            
            buttonImage.overrideSprite = (!unlocked || ! active) ? disabledButton : null;
            button.interactable = unlocked && active;
        }
    }
}
