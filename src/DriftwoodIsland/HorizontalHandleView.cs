/*
 * Shows the handle's occupant count: a badge with the number of people assigned to the model's
 * location. Refresh hides the badge when there is no model or the work is done. When the location
 * is occupied, it shows the badge and updates the number and bounce only when the count changes.
 */
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace DriftwoodIsland
{
    public class HorizontalHandleView<T> : BasicHandleView<T> where T : Location
    {
        [SerializeField]
        protected Image icon;

        [SerializeField]
        protected Image iconShadow;

        /// <summary>
        /// Animations target the icon rather than the whole handle.
        /// </summary>
        public override RectTransform AnimationTarget
        {
            get
            {
                return icon.rectTransform;
            }
        }

        public override void Init()
        {
            base.Init();
            
            peopleView.Init();

            // Cleared so that the first occupied Refresh sees a changed count and shows it.
            numOfPeople = 0;
        }

        public override void Refresh()
        {
            base.Refresh();

            if (model == null || model.IsDoneWorking())
            {
                peopleView.gameObject.SetActive(false);
                
                return;
            }

            if (model.IsOccupied() && !model.IsDoneWorking())
            {
                peopleView.gameObject.SetActive(true);
                
                // numOfPeople caches the last count shown, so the text update and bounce run once
                // per change, not on every tick.
                if (model.Assignment.People != null && model.Assignment.People.Count != numOfPeople)
                {
                    numOfPeople = model.Assignment.People.Count;

                    if (numOfPeople > 0)
                    {
                        peopleView.SetText(numOfPeople, PeopleStatType.Person);

                        // Kills any running scale tween and resets the scale to 1, so repeated
                        // punches start from normal size instead of stacking.
                        if (DOTween.IsTweening(peopleView.transform, false))
                        {
                            DOTween.Kill(peopleView.transform, false);
                        }

                        peopleView.transform.localScale = Vector3.one;
                        
                        // The negative punch briefly shrinks the badge and springs back over 0.25
                        // s, starting 0.2 s later.
                        peopleView.transform.DOPunchScale(new Vector3(-0.4f, -0.4f, -0.4f), 0.25f, 10, 1).SetDelay(0.2f).SetEase(Ease.OutBack);
                    }
                    else
                    {
                        // A count that drops to zero hides the badge instead of showing 0.
                        peopleView.gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                peopleView.gameObject.SetActive(false);
            }
        }
    }
}
