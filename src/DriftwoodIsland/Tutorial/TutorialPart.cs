/*
 * Serves as the base for one tutorial step. It decides which player actions are allowed, drives a
 * pointing-hand animation, and shows a pooled message bubble. The game asks the Can* queries to
 * filter input and polls Check for completion. The expected order is: OnEnable resets the step to
 * hidden, Begin sets it up (subclasses build a tap or drag sequence there), and Show unhides it
 * and shows the message. Hide calls End and then marks the step hidden. End removes the message,
 * kills the tweens and the sequence, and deactivates the animator.
 */
using DG.Tweening;
using UnityEngine;

namespace DriftwoodIsland.Tutorial
{
    [System.Serializable]
    public abstract class TutorialPart : MonoBehaviour
    {
        [Header("Allowed Actions")]
        [SerializeField]
        public TutorialAction tutorialAction;
        [SerializeField]
        public string tutorialActionId;

        [Header("Analitics")]
        [SerializeField]
        protected string analyticsType;
        [SerializeField]
        protected string analyticsDescription;
        [SerializeField]
        protected int analyticsStep;
        [SerializeField]
        protected bool analyticsFinal;

        [Header("HandAnimation")]
        [SerializeField]
        protected RectTransform handTransform;
        [SerializeField]
        protected Animator handAnimator;

        /// <summary>
        /// This looping sequence stays paused until a subclass plays it after the hand pops in.
        /// OnEnable and End kill it.
        /// </summary>
        protected Sequence sequence;

        /// <summary>
        /// Progress from 0 to 1, written only by the drag sequence, that subclasses use to place
        /// the hand between start and target.
        /// </summary>
        protected float lerp;
        /// <summary>
        /// True from OnEnable until Show, and again after Hide. Subclasses' LateUpdate does nothing
        /// while it is set.
        /// </summary>
        protected bool hidden;

        protected TutorialMessageItem message;

        [HideInInspector]
        public int tutorialListId;

        protected abstract bool CheckEndCondition();

        [Header("Message")]
        [SerializeField]
        protected int messageTranslationId = -1;
        protected int pressHash = Animator.StringToHash("Press");

        protected virtual void OnEnable()
        {
            // The previous run's sequence is killed before it is dropped, so its callbacks stop
            // driving the animator after re-enabling.
            if(sequence != null)
                sequence.Kill(false);
            sequence = null;

            if (handTransform != null)
                handTransform.localScale = Vector3.zero;
            if (handAnimator != null)
                handAnimator.gameObject.SetActive(false);
            hidden = true;

            ClearMessage();
        }

        protected virtual void OnDisable()
        {
        }



        public virtual bool MustSelectInGroup(string GROUP) => false;




        public virtual bool CanSelect(string ID) => tutorialAction == TutorialAction.SELECT && tutorialActionId == ID;

        public virtual bool CanOpen(string ID) => tutorialAction == TutorialAction.OPEN && tutorialActionId == ID;


        /// <summary>
        /// With action DEPLOY, a null location always passes. Otherwise the location's Id must
        /// equal tutorialActionId.
        /// </summary>
        public virtual bool CanDeploy(DriftwoodIsland.Data.Location location, DriftwoodIsland.Data.Person person) => tutorialAction == TutorialAction.DEPLOY && (location == null || tutorialActionId == location.Id);

        public virtual bool CanUse(string ID) => false;




        public void ClearMessage()
        {
            if (message == null) return;
            message.transform.DOKill(false);
            message.Remove();
            message = null;
        }

        public void SetMessage(string TEXT)
        {           
            if(message == null)
            {
                // The first call spawns the bubble from the "views" pool under this object, at
                // zero scale and 20 units up, and pops it to full size in 0.4 seconds. Later calls
                // only change the text.
                message = PathologicalGames.PoolManager.Pools["views"].Spawn("TutorialMessageItem", transform).GetComponent<TutorialMessageItem>();
                message.transform.localScale = Vector3.zero;
                message.transform.localPosition = new Vector3(0, 20, 0);

                message.transform.DOScale(Vector3.one, 0.4f)
                    .SetEase(Ease.OutBack);
            }
            message.SetText(TEXT);
        }

        public void SetMessageOffset(float Y, float X = 0)
        {
            if (message == null) return;
            var rect = message.transform as RectTransform;

            // Passing true completes any running tween, such as the pop-in, so the bubble reaches
            // full scale before it slides to its new anchor in 0.4 seconds.
            message.transform.DOKill(true);
            rect.DOAnchorPos(new Vector2(X, Y), 0.4f);
        }



        protected void BuildTapSequence()
        {
            // One cycle is press, 0.5 seconds, release, 1.5 seconds, which makes 2 seconds per
            // cycle. SetLoops(-1) repeats it until killed.
            sequence = DOTween.Sequence();

            sequence.AppendCallback(() =>
            {
                // Skips setting the parameter while the animator is not initialized.
                if (handAnimator.isInitialized)
                    handAnimator.SetBool(pressHash, true);
            });
            sequence.AppendInterval(0.5f);
            sequence.AppendCallback(() =>
            {
                if (handAnimator.isInitialized)
                    handAnimator.SetBool(pressHash, false);
            });
            sequence.AppendInterval(1.5f);

            sequence.SetLoops(-1);
            sequence.Pause();
        }

        protected void BuildDragSequence()
        {
            // One cycle is press with lerp reset to 0, then 0.5 seconds wait, lerp to 0.5 in 0.5
            // seconds, lerp to 1 in 0.4 seconds, release, 0.3 seconds wait, and lerp back to 0 in
            // 0.8 seconds. That totals 2.5 seconds per cycle.
            sequence = DOTween.Sequence();

            sequence.AppendCallback(() =>
            {
                if (handAnimator.isInitialized)
                    handAnimator.SetBool(pressHash, true);
                lerp = 0;
            });
            sequence.AppendInterval(0.5f);

            sequence.Append(DOTween.To(() => lerp, (x) => lerp = x, 0.5f, 0.5f).SetEase(Ease.InOutSine));
            sequence.Append(DOTween.To(() => lerp, (x) => lerp = x, 1f, 0.4f).SetEase(Ease.InBack));

            sequence.AppendCallback(() =>
            {
                if (handAnimator.isInitialized)
                    handAnimator.SetBool(pressHash, false);
            });
            sequence.AppendInterval(0.3f);

            sequence.Append(DOTween.To(() => lerp, (x) => lerp = x, 0f, 0.8f).SetEase(Ease.InOutBack));

            sequence.SetLoops(-1);
            sequence.Pause();
        }





        public bool Check() => CheckEndCondition();

        public virtual void Begin()
        {
        }

        public virtual void Show()
        {
            // Showing an already visible step does nothing, so the message is not respawned.
            if (!hidden) return;

            hidden = false;
            // Only positive ids show a message. The default -1 shows none.
            if (messageTranslationId > 0)
                SetMessage(Localization.Get(messageTranslationId));

        }


        public virtual void Hide()
        {
            Debug.LogFormat("Hide: {0} and is {1}", name, hidden);
            if (hidden) 
                return;

            // End runs before hidden is set, so End overrides still see the step as visible.
            End();
            hidden = true;
            
        }
        public virtual void End()
        {
            ClearMessage();
            if (handTransform != null)
                handTransform.DOKill(false);

            if (sequence != null)
            {
                sequence.Kill(false);
                sequence = null;

                // The hand scale is reset only when a sequence existed.
                handTransform.localScale = Vector3.zero;
            }

            if (handAnimator != null)
            {
                if (handAnimator.isActiveAndEnabled)
                {
                    // The press flag is cleared only on an active animator, before its object is
                    // switched off.
                    handAnimator.SetBool(pressHash, false);
                }
                handAnimator.gameObject.SetActive(false);
            }
        }

        public void SendAnalytics()
        {
            // Steps with an empty analyticsType report nothing.
            if (string.IsNullOrEmpty(analyticsType))
                return;

            AnalyticsManager.TutorialStep(analyticsType, analyticsDescription, analyticsStep, analyticsFinal);
        }
    }
}
