/*
 * Runs a scrolling dial of location views that opens by sliding a canvas camera sideways and
 * closes back, and snaps its scroll list onto the nearest view when scrolling slows. Scroll
 * changes and Refresh both feed UpdateState, which moves through the flags tryToSnap, isSnapping
 * and isDialSnaped and starts the WaitForSnap coroutine. Starting a drag clears the snap flags and
 * arms tryToAutoSelect, so while the list settles the view nearest the content position keeps
 * being selected. AproximateIndex and AproximatePosition both walk viewList in layout order using
 * the same centre arithmetic, so one converts a scroll position to an index and the other converts
 * back. The open, close, empty-handle and handle coroutines each start their own tweens, then wait
 * and hand off to the base coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using DriftwoodIsland.Data;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace DriftwoodIsland
{
    /// <summary>
    /// T is the location model and U is its view. The two drag interfaces only forward pointer
    /// events to the container drag hooks, so a drag on this object counts as a drag on the list.
    /// </summary>
    public class HorizontalDialView<T, U> : BasicDialView<T, U>, IBeginDragHandler, IEndDragHandler where T : Location where U : BasicLocationView<T>
    {
        [SerializeField]
        protected RectTransform backgroundTransform;
        [SerializeField]
        protected CanvasGroup backgroundCanvasGroup;
        [SerializeField]
        protected Canvas backgroundCanvas;
        [SerializeField]
        protected DarkInteractive darkInteractive;

        [SerializeField]
        protected VerticalLayoutGroup scrollLayout; 

        protected float durationSnap = 0.5f;

        /// <summary>
        /// tryToSnap asks for a snap on the next UpdateState, and isSnapping marks a snap coroutine
        /// as started. Both are cleared whenever a drag is in progress.
        /// </summary>
        protected bool tryToSnap;

        protected bool isSnapping;

        /// <summary>
        /// Set when a drag starts and cleared only once the dial is snapped. While it is set, every
        /// UpdateState re-selects the view nearest the scroll position.
        /// </summary>
        protected bool tryToAutoSelect;

        /// <summary>
        /// True after WaitForSnap has run. It stops further snap attempts until the next drag
        /// clears it.
        /// </summary>
        protected bool isDialSnaped;

        /// <summary>
        /// Only one focus scroll may run at a time. Focus(U) stops the coroutine stored here before
        /// it starts a new one.
        /// </summary>
        private Coroutine focusCoroutine;

        [SerializeField]
        protected Canvas canvas;
        [SerializeField]
        protected CanvasScaler canvasScaler;
        [SerializeField]
        protected Canvas handleCanvas;

        public void OnBeginDrag(PointerEventData eventData)
        {
            OnContainerStartDrag(eventData);
        }
        
        public void OnEndDrag(PointerEventData eventData)
        {
            OnContainerEndDrag(eventData);
        }
        
        /// <summary>
        /// Puts every open, close, snap and auto-select flag back to its resting state and sets the
        /// tween timings. The snap duration set here overrides the field initialiser of 0.5.
        /// </summary>
        public override void Init()
        {
            base.Init();
            
            isDialOpen = false;
            isDialClosed = true;
            isDialSnaped = false;
            isDialDraging = false;
            
            tryToCloseDial = false;
            tryToOpenDial = false;
            tryToCloseHandle = false;
            tryToOpenHandle = false;
            
            isHandleOpen = false;
            isHandleClosed = true;
            
            durationDialShow = 0.4f;
            durationDialHide = 0.3f;
            
            durationHandleShow = 0.4f;
            durationHandleHide = 0.3f;

            delayHandleShow = 0.1f;
            delayHandleHide = 0.3f;
            
            // The empty handle waits until the handle has finished hiding: 0.3 s delay + 0.3 s
            // hide = 0.6 s.
            delayEmptyShow = delayHandleHide + durationHandleHide;
            delayEmptyHide = 0;
            
            delayDialHide = 0;

            tryToSnap = false;

            isSnapping = false;

            tryToAutoSelect = false;
            
            durationSnap = 0.1f;
        }

        protected override void Awake()
        {
            base.Awake();

            // The dimmed background lets touches through until OpenDialAnimation turns raycast
            // blocking on.
            backgroundCanvasGroup.blocksRaycasts = false;
        }

        protected override void ProcessViews()
        {
            base.ProcessViews();

            // Sorts views by ascending sibling index so that viewList order matches the order in
            // the layout, which the index and position walks below depend on.
            viewList.Sort((x, y) => {
                if (x.transform.GetSiblingIndex() == y.transform.GetSiblingIndex())
                {
                    return 0;
                }
                else
                {
                    return x.transform.GetSiblingIndex() > y.transform.GetSiblingIndex() ? 1 : -1;
                }
            });
        }

        public override void Refresh()
        {
            base.Refresh();

            UpdateState();
        }

        public override void UpdateTags()
        {
            base.UpdateTags();

            // The handle gets a tag only while the dial is closed and at least one model is new.
            // Otherwise that tag is removed.
            bool hasNew = false;

            for (int i = 0; i < viewList.Count; i++)
            {
                if (viewList[i].Model.IsNew)
                {
                    hasNew = true;
                    break;
                }
            }

            if (hasNew && !isDialOpen)
            {
                // The handle tag is keyed by a null view, which keeps it apart from the per-view
                // tags in groupTagManager.
                Tag tag = handleTagManager.AddTag(TagType.Normal, (U)null, zt.transform);
                if (tag != null)
                {
                    tag.Orientation = GroupOrientation.Bottom;
                    tag.SetPadding(12, 22);
                    tag.Animate = true;
                }
            }
            else
            {
                handleTagManager.RemoveTag((U)null);
            }
            
            //Group Tags
            if (!containerTransform.gameObject.activeSelf)
            {
                return;
            }
            
            for (int i = 0; i < viewList.Count; i++)
            {
                RectTransform rect = viewList[i].GetComponent<RectTransform>();

                Tag tag = null;
                
                // A view is tagged only when its model is new and the dial is open. Every other
                // view has its tag removed, so closing the dial clears them all on the next
                // update.
                if (viewList[i].Model.IsNew && isDialOpen)
                {
                    tag = groupTagManager.AddTag(TagType.Normal, viewList[i], rect);
                    if (tag != null)
                    {
                        tag.Orientation = this.Type;
                        tag.SetOffset(new Vector2(0, 0));
                        tag.SetPadding(12, 17);
                        tag.Animate = true;
                    }
                }
                else
                {
                    groupTagManager.RemoveTag(viewList[i]);
                }
            }
        }

        protected override void UpdateState()
        {
            base.UpdateState();

            // Any drag cancels snapping and kills tweens running on the container, so the list
            // follows the finger instead of a snap animation.
            if (isDialDraging)
            {
                isDialSnaped = false;
                isSnapping = false;
                tryToSnap = false;

                containerTransform.DOKill(false);
            }
            else if (!isDialDraging && !isDialSnaped && !isSnapping && !tryToSnap)
            {
                if (scrollRect != null)
                {
                    // A snap is only requested once vertical scroll speed falls below 75 units per
                    // second. A fling keeps coasting until then.
                    if (Mathf.Abs(scrollRect.velocity.y) < 75f)
                    {
                        tryToSnap = true;
                        isSnapping = false;
                    }
                }
            }

            // Once snapped, velocity is held at zero every update, so inertia cannot move the list
            // away from the snapped view.
            if (isDialSnaped)
            {
                tryToSnap = false;
                tryToAutoSelect = false;
                isSnapping = false;

                scrollRect.velocity = Vector2.zero;
            }
            else if (tryToSnap && !isSnapping)
            {
                isSnapping = true;
                tryToSnap = false;

                // StartCoroutine runs WaitForSnap up to its first yield before it returns. By the
                // next line, isSnapping is therefore already false again and isDialSnaped is true.
                StartCoroutine(WaitForSnap());
            }

            if (isSnapping)
            {
                scrollRect.velocity = Vector2.zero;
            }

            // Runs on every UpdateState while armed, so the selection follows the nearest view
            // throughout the drag and the settle.
            if (tryToAutoSelect)
            {
                AutoSelect(AproximateIndex());
            }
        }

        protected override void OnScrollValueChange(Vector2 data)
        {
            UpdateState();
        }

        public override void Focus(T model)
        {
            base.Focus(model);
        }

        public override void Focus(U view)
        {
            base.Focus(view);
            
            if (focusCoroutine != null)
            {
                StopCoroutine(focusCoroutine);
            }

            focusCoroutine = StartCoroutine(WaitForFocus(view));
        }

        /// <summary>
        /// Returns the index of the view whose centre is closest to the content's anchored y.
        /// Centres are laid out from -height/2. Example: content 300 high, two 100-high views,
        /// spacing 10: centres are -100 and 10, so an anchored y of -20 (deltas 80 and 30) gives
        /// index 1. An empty list gives 0.
        /// </summary>
        private int AproximateIndex()
        {
            int index = 0;
            
            RectTransform rect = null;
            
            float curDelta = scrollRect.content.anchoredPosition.y;

            float position = -scrollRect.content.rect.height / 2f;

            float spacing = scrollLayout.spacing;

            float min = float.MaxValue;

            for (int i = 0; i < viewList.Count; i++)
            {
                rect = viewList[i].transform as RectTransform;
                
                position += rect.rect.height / 2f;

                float delta = Mathf.Abs(position - curDelta);

                if (delta < min)
                {
                    index = i;
                    
                    min = delta;
                }
                    
                position += spacing + rect.rect.height / 2f;
            }

            return index;
        }

        /// <summary>
        /// Uses the same walk as AproximateIndex but returns the centre y of the view at index. It
        /// returns 0 for an empty list or a negative index, for example -1 from IndexOf when the
        /// view is not in the list.
        /// </summary>
        private float AproximatePosition(int index)
        {
            if (viewList.Count == 0)
            {
                return 0;
            }

            float position = -scrollRect.content.rect.height / 2f;

            float spacing = scrollLayout.spacing;

            RectTransform rect = null;

            for (int i = 0; i <= index; i++)
            {
                rect = viewList[i].transform as RectTransform;

                position += rect.rect.height / 2f;

                if (i == index)
                {
                    return position;
                }

                position += spacing + rect.rect.height / 2f;
            }

            return 0;
        }

        private void ResizeViewport()
        {
            
        }
        
        protected IEnumerator WaitForFocus(U view)
        {
            // A view not in the list gives -1, and the scroll target then becomes y 0.
            int index = viewList.IndexOf(view);

            if (scrollRect == null)
            {
                yield break;
            }

            scrollRect.velocity = Vector2.zero;
            
            scrollRect.content.DOKill(false);

            // Slides the content to the view's centre over 0.25 s. The coroutine ends after one
            // frame, but the tween carries on and can be cancelled by the DOKill calls in a later
            // drag or snap.
            scrollRect.content.DOAnchorPos(new Vector2(scrollRect.content.anchoredPosition.x, AproximatePosition(index)), 0.25f, false).SetEase(Ease.InOutSine); 

            yield return null;
        }

        /// <summary>
        /// Sets the flags before anything else, so the snap counts as done even when scrollRect is
        /// missing. The slide then targets the centre of the nearest view.
        /// </summary>
        protected IEnumerator WaitForSnap()
        {
            tryToSnap = false;

            isSnapping = false;

            isDialSnaped = true;

            if (scrollRect == null)
            {
                yield break;
            }

            scrollRect.velocity = Vector2.zero;

            scrollRect.content.DOKill(false);

            scrollRect.content.DOAnchorPos(new Vector2(scrollRect.content.anchoredPosition.x, AproximatePosition(AproximateIndex())), 0.25f, false).SetEase(Ease.InOutSine); 

            yield return null;
        }

        /// <summary>
        /// The flag is armed before the base handles the drag, so that UpdateState calls made
        /// during the drag already auto-select.
        /// </summary>
        protected override void OnContainerStartDrag(PointerEventData data)
        {
            tryToAutoSelect = true;             

            base.OnContainerStartDrag(data);
        }

        /// <summary>
        /// After one frame, jumps the list with no tween to the current view, then raises both
        /// canvases to the "Selected" sorting layer before the base open sequence runs.
        /// </summary>
        protected override IEnumerator OpenDialStart()
        {
            AudioController.Play ("dial_open_horizontal");
            
            yield return null;
            
            if (dialView.CurrentView != null)
            {
                if (scrollRect != null)
                {
                    int index = dialView.viewList.IndexOf(dialView.CurrentView);

                    scrollRect.velocity = Vector2.zero;
                    scrollRect.content.anchoredPosition = new Vector2(scrollRect.content.anchoredPosition.x, AproximatePosition(index));
                }
            }
            
            handleCanvas.sortingLayerName = "Selected";
            canvas.sortingLayerName = "Selected";

            yield return StartCoroutine(base.OpenDialStart());
        }

        protected override IEnumerator OpenDialAnimation()
        {
            Transform targetTransform = canvas.worldCamera.transform;

            targetTransform.DOKill(false);
            
            // The camera moves by the negated distance. With LaborDialView's -130, the camera goes
            // to local x 130, which shifts the dial into view.
            targetTransform.DOLocalMoveX(-dialEndDistance, durationDialShow, false).SetEase(Ease.OutQuart);

            handleTransform.DOKill(false);
            
            // The handle slides in half the dial time. With LaborDialView's -8, it ends at x 8.
            handleTransform.DOAnchorPosX(-handleEndDistance, durationDialShow / 2f, true).SetEase(Ease.OutQuart);

            backgroundCanvasGroup.blocksRaycasts = true;

            // While the dial is open, a press on the dark background is handled like a handle
            // press. CloseDialAnimation removes the same handler.
            darkInteractive.onDown = darkInteractive.onDown + this.OnHandleDown;

            // The background fades to half opacity. CloseDialAnimation fades it back to 0.
            backgroundCanvasGroup.DOFade(0.5f, durationDialShow).SetEase(Ease.OutQuart);
            
            yield return new WaitForSeconds(durationDialShow);
            
            yield return StartCoroutine(base.OpenDialAnimation());
        }

        /// <summary>
        /// Reverses OpenDialAnimation: the camera returns to x 0, the handle goes to its start
        /// position, the background stops catching presses and fades out, and then the base close
        /// runs.
        /// </summary>
        protected override IEnumerator CloseDialAnimation()
        {
            Transform targetTransform = canvas.worldCamera.transform;
            
            targetTransform.DOKill(false);

            targetTransform.DOLocalMoveX(0f, durationDialHide, false).SetEase(Ease.OutQuart);

            handleTransform.DOKill(false);

            handleTransform.DOAnchorPosX(-handleStartDistance, durationHandleHide, false).SetEase(Ease.OutQuart);

            darkInteractive.onDown = darkInteractive.onDown - this.OnHandleDown;

            backgroundCanvasGroup.blocksRaycasts = false;

            backgroundCanvasGroup.DOFade(0f, durationDialHide).SetEase(Ease.OutQuart);

            yield return new WaitForSeconds(durationDialHide);

            yield return StartCoroutine(base.CloseDialAnimation());
        }

        /// <summary>
        /// Plays the close sound, then returns the base coroutine directly instead of running it as
        /// a nested coroutine.
        /// </summary>
        protected override IEnumerator CloseDialStart()
        {
            AudioController.Play("dial_close_horizontal");
            
            return base.CloseDialStart();
        }

        /// <summary>
        /// Puts both canvases back on the "NotSelected" layer once the close has finished.
        /// </summary>
        protected override IEnumerator CloseDialEnd()
        {
            handleCanvas.sortingLayerName = "NotSelected";
            canvas.sortingLayerName = "NotSelected";

            yield return StartCoroutine(base.CloseDialEnd());
        }

        /// <summary>
        /// Activates the empty handle if it is inactive, then slides it to the start position with
        /// an overshooting ease.
        /// </summary>
        protected override IEnumerator OpenEmptyAnimation()
        {
            if (HandleView.EmptyHandle != null)
            {
                if (!HandleView.EmptyHandle.gameObject.activeSelf)
                {
                    HandleView.EmptyHandle.gameObject.SetActive(true);
                }

                HandleView.EmptyHandle.rectTransform.DOKill(false);

                HandleView.EmptyHandle.rectTransform.DOAnchorPosX(-handleStartDistance, durationHandleShow, true).SetEase(Ease.OutBack);
            }

            yield return StartCoroutine(base.OpenEmptyAnimation());
        }

        /// <summary>
        /// Slides the empty handle out to the hidden distance, waits, then deactivates it before
        /// the base close runs.
        /// </summary>
        protected override IEnumerator CloseEmptyAnimation()
        {
            if (HandleView.EmptyHandle != null)
            {
                HandleView.EmptyHandle.rectTransform.DOKill(false);

                HandleView.EmptyHandle.rectTransform.DOAnchorPosX(-handleHiddenDistance, durationHandleHide, true).SetEase(Ease.OutQuart);
            }

            yield return new WaitForSeconds(durationHandleShow);

            if (HandleView.EmptyHandle != null && HandleView.EmptyHandle.gameObject.activeSelf)
            {
                HandleView.EmptyHandle.gameObject.SetActive(false);
            }

            yield return StartCoroutine(base.CloseEmptyAnimation());
        }

        /// <summary>
        /// Slides the real handle to its start position with an overshooting ease, without waiting,
        /// then runs the base open.
        /// </summary>
        protected override IEnumerator OpenHandleAnimation()
        {
            handleTransform.DOKill(false);

            handleTransform.DOAnchorPosX(-handleStartDistance, durationHandleShow, true).SetEase(Ease.OutBack);

            yield return StartCoroutine(base.OpenHandleAnimation());
        }

        protected override IEnumerator CloseHandleAnimation()
        {

            handleTransform.DOKill(false);

            // The wait covers the tween itself and then a further durationHandleHide before the
            // base close runs.
            Tween tween = handleTransform.DOAnchorPosX(-handleHiddenDistance, durationHandleHide, true).SetEase(Ease.OutQuart);

            yield return tween.WaitForCompletion();

            yield return new WaitForSeconds(durationHandleHide);

            yield return StartCoroutine(base.CloseHandleAnimation());
        }

        /// <summary>
        /// With no views, falls back to the parameterless Select. If the view at index holds a
        /// different model from the current one, that model is selected. Otherwise the restore
        /// logic in AutoSelect() runs.
        /// </summary>
        protected virtual void AutoSelect(int index)
        {
            if (viewList.Count == 0)
            {
                Select();
                return;
            }

            if (viewList[index] != null)
            {
                if (CurrentModel != viewList[index].Model)
                {
                    Select(viewList[index].Model);

                    return;
                }
            }

            AutoSelect();
        }

        /// <summary>
        /// Restores the saved selection. A saved model is dropped, and the cleared value saved,
        /// when there are no views or it fails CreationChecker. With no saved model, the first view
        /// is selected and focused. A saved model that is already current is only focused; one that
        /// is not current is selected and focused. With no saved model and no views, nothing
        /// happens.
        /// </summary>
        protected override void AutoSelect()
        {            
            T lastModel = LoadCurrent();

            U view = null;

            if (lastModel != null)
            {
                if (viewList.Count == 0 || !CreationChecker(lastModel))
                {
                    lastModel = null;
                    currentModel = null;
                    SaveCurrent(lastModel);
                }
            }

            if (lastModel == null && viewList.Count > 0)
            {
                view = viewList[0];

                Select(view.Model);

                Focus(view.Model);

                return;
            }
            
            if (lastModel != null && lastModel == currentModel)
            {
                Focus(lastModel);

                return;
            }

            if (lastModel != null && lastModel != currentModel && viewList.Count > 0)
            {
                Select(lastModel);

                Focus(lastModel);

                return;
            }
        }

        public override void Select(T model)
        {
            base.Select(model);
        }

        /// <summary>
        /// Choosing a view directly also closes the dial. Selecting by model does not.
        /// </summary>
        public override void Select(U view)
        {
            base.Select(view);

            Close();
        }
    }
}
