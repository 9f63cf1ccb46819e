/*
 * Teaches dragging a person onto a location: a hand travels back and forth between the people view
 * and the chosen location. Begin selects a fixed person, builds the drag loop, and shows the hint
 * once the forage panel displays the target forage, checking every 0.5 seconds. The person's
 * FORAGE and EXPLORE skills decide the target in both CanDeploy and LateUpdate, so the allowed
 * drop and the animation agree. The hint hides once both the target forage and the current explore
 * entry are busy working. The part ends when the target forage's Amount is no longer empty.
 */
using DG.Tweening;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using System.Collections;
using UnityEngine;

namespace DriftwoodIsland.Tutorial
{
    public class SpreadWorkforceTutorialPart : TutorialPart
    {
        public Forage _modelForage;
        /// <summary>
        /// The forage is fetched lazily by tutorialActionId and cached in _modelForage after the
        /// first lookup.
        /// </summary>
        protected Forage modelForage
        {
            get
            {
                if(_modelForage == null)
                {
                    _modelForage = Collection.GetObject<Forage>(tutorialActionId);
                }
                return _modelForage;
            }
        }

        protected override bool CheckEndCondition() => !modelForage.Amount.IsEmpty();

        public override bool CanDeploy(Location location, Person person)
        {
            // A null location is always allowed.
            if(location == null)
                return true;

            var skillMorale = Game.PeopleView.CurrentModel.FindSkill(SkillType.FORAGE);
            var skillFood = Game.PeopleView.CurrentModel.FindSkill(SkillType.EXPLORE);
            // A tie goes to Explore. For example, FORAGE 3 and EXPLORE 3 allow only an Explore
            // location. Forage also needs a current forage model.
            if(skillMorale.Current > skillFood.Current && Game.ForageView.CurrentModel != null)
            {
                return location is Forage;
            }
            else
            {
                return location is Explore;
            }
        }
        

        public override void Begin()
        {
            base.Begin();
            Game.PeopleView.CycleTo(Collection.GetObject<Person>("person_robert"));
            BuildDragSequence();
            if(Game.ForageView.CurrentModel != modelForage)
            {
                StartCoroutine(WaitForShow());
            }
            else
                Show();
        }

        private IEnumerator WaitForShow()
        {
            while(Game.ForageView.CurrentModel != modelForage)
            {
                yield return new WaitForSeconds(0.5f);
            }
            StopAllCoroutines();
            Show();
        }

        public override void Show()
        {
            base.Show();

            handTransform.gameObject.SetActive(true);

            handTransform.DOScale(1f, 0.4f)
                .SetEase(Ease.OutBack)
                .SetDelay(0.5f)
                .OnComplete(() =>
                {
                    sequence.Play();
                });
        }

        void LateUpdate()
        {
            if (hidden) return;

            RectTransform destiny = null;
            if (Game.PeopleView.CurrentModel == null)
            {
                // With no person selected, the hand is not moved; the step can only try to hide.
                TryToHide();
                return;
            }
            var skillMorale = Game.PeopleView.CurrentModel.FindSkill(SkillType.FORAGE);
            var skillFood = Game.PeopleView.CurrentModel.FindSkill(SkillType.EXPLORE);
            if(skillMorale.Current > skillFood.Current && Game.ForageView.CurrentModel != null)
            {
                destiny = Game.ForageView.HandleView.AnimationTarget;
            }
            else if(Game.ExploreView.CurrentModel != null)
            {
                destiny = Game.ExploreView.HandleView.AnimationTarget;
            }
            if (destiny != null)
                handTransform.position = Vector3.Lerp(Game.PeopleView.transform.position + new Vector3(30, -15), destiny.position +  new Vector3(30, -20), lerp);

            TryToHide();
        }

        private void TryToHide()
        {
            // Both locations must be working before the hint hides. One busy location alone keeps
            // it visible.
            if (modelForage != null && modelForage.IsBusyWorking() && Game.ExploreView.CurrentModel != null && Game.ExploreView.CurrentModel.IsBusyWorking())
            {
                Hide();
            }
        }

        public override void End()
        {
            StopAllCoroutines();
            base.End();
        }
    }
}
