/*
 * Shows an Amount as a progress bar and text. Setting Charge to null hides the object, and any
 * other value shows and refreshes it. Refresh reads charge directly, so it expects Charge to be
 * non-null.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland
{
    public class ChargeView : StatView
    {

        protected Amount charge;

        public Amount Charge
        {
            get { return charge; }
            set
            {
                charge = value;
                var active = charge != null;
                if (gameObject.activeSelf != active)
                    gameObject.SetActive(active);

                if (active)
                {
                    Refresh();
                }
            }
        }

        public override void Refresh()
        {
            base.Refresh();
            // A Filled image uses fillAmount. Simple and Sliced images stretch anchorMax.x so the
            // bar's width is the progress fraction of its parent. Any other type leaves the bar
            // unchanged.
            switch (fullImage.type)
            {
                case Image.Type.Filled:
                    fullImage.fillAmount = (float)charge.Progress();
                    break;
                case Image.Type.Simple:
                case Image.Type.Sliced:
                    fullImage.rectTransform.anchorMax = new Vector2((float)charge.Progress(), fullImage.rectTransform.anchorMax.y);
                    break;
                default:
                    break;
            }
            statText.text = DisplayUtil.ToString(charge.Current, charge.Max, true,false,false,true);
        }
    }
}
