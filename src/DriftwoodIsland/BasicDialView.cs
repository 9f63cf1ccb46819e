/*
 * Drives a dial panel of location views, a handle that shows one model, and an optional
 * empty-state element, each run as its own open/close state machine. Each part keeps
 * isOpen/isClosed flags plus tryToOpen/tryToClose flags. UpdateState reads these flags and starts
 * one coroutine sequence (Start, Animation, End), and every sequence ends with a frame wait and
 * another UpdateState, so requests made mid-transition are picked up afterwards. Open and Close
 * only post dial requests, while the handle and empty element follow dialView's shown-view count
 * and Game.Instance.CampViewEnabled. Update throttles a Tick that refreshes occupied locations,
 * and Refresh pushes the current model to the handle through Focus.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine;
using UnityEngine.UI;

namespace DriftwoodIsland
{
    public class BasicDialView<T, U> : BasicGroupView<T, U> where T : Location where U : BasicLocationView<T>
    {
        /// <summary>
        /// Set in the Inspector and only exposed through the read-only properties below; this class
        /// itself never reads them.
        /// </summary>
        [SerializeField]
        protected Sprite iconSprite;
        [SerializeField]
        protected Sprite fullSprite;
        [SerializeField]
        protected Sprite difSprite;
        [SerializeField]
        protected ComplexFontColor complexColor;

        public ComplexFontColor ComplexColor
        {
            get
            {
                return this.complexColor;
            }
        }

        public Sprite IconSprite
        {
            get
            {
                return this.iconSprite;
            }
        }
        public Sprite FullSprite
        {
            get
            {
                return this.fullSprite;
            }
        }
        public Sprite DifSprite
        {
            get
            {
                return this.difSprite;
            }
        }

        /// <summary>
        /// Not read or written anywhere in this class; they stay 0 unless a derived class sets
        /// them.
        /// </summary>
        protected float handleStartDistance;
        protected float handleEndDistance;
        protected float handleHiddenDistance;

        protected float dialStartDistance;
        protected float dialEndDistance;
        protected float dialHiddenDistance;

        /// <summary>
        /// isDialClosed and isDialOpen are both false while a dial transition runs, so UpdateState
        /// starts nothing until the running sequence sets one of them. tryToOpenDial and
        /// tryToCloseDial are requests posted by Open and Close, not in-progress markers.
        /// </summary>
        protected bool isDialOpen;
        protected bool isDialClosed = true;
        protected bool isDialDraging;
        protected bool tryToCloseDial;
        protected bool tryToOpenDial;

        /// <summary>
        /// Unlike the dial's flags, tryToOpenHandle and tryToCloseHandle act as in-progress
        /// markers: UpdateState sets one when it starts a sequence, and the matching End step
        /// clears it.
        /// </summary>
        protected bool tryToCloseHandle;
        protected bool tryToOpenHandle;
        protected bool isHandleOpen;
        protected bool isHandleClosed = true;

        /// <summary>
        /// Same scheme as the handle flags: a try flag is set when UpdateState starts a sequence
        /// and cleared by its End step.
        /// </summary>
        protected bool tryToCloseEmpty;
        protected bool tryToOpenEmpty;
        protected bool isEmptyOpen;
        protected bool isEmptyClosed = true;

        /// <summary>
        /// The durations are not read in this class. Of the delays, only delayHandleShow,
        /// delayHandleHide, delayEmptyShow and delayEmptyHide are used, by the Start steps, and all
        /// of them default to 0.
        /// </summary>
        protected float durationDialShow = 0.4f;
        protected float durationDialHide = 0.3f;

        protected float durationHandleShow = 0.4f;
        protected float durationHandleHide = 0.3f;
        protected float delayHandleHide;
        protected float delayHandleShow;
        protected float delayDialHide;

        protected float delayDialShow;

        protected float delayEmptyHide;
        protected float delayEmptyShow;

        /// <summary>
        /// Minimum number of seconds between Tick calls from Update.
        /// </summary>
        public float tickDelay = 0.2f;
        /// <summary>
        /// Declared as BasicHandleView&lt;T&gt;. Init subscribes OnHandleDown to its onDown, Focus
        /// assigns its Model, and Awake caches its RectTransform.
        /// </summary>
        protected BasicHandleView<T> zt;
        /// <summary>
        /// Group whose viewList count decides whether the handle and empty element open; Awake also
        /// copies it into the base groupView field.
        /// </summary>
        protected BasicDialView<T, U> dialView;

        public BasicHandleView<T> HandleView
        {
            get
            {
                return this.zt;
            }
        }


        /// <summary>
        /// Optional; when it carries a ScrollRect, every scroll change calls UpdateTags.
        /// </summary>
        [SerializeField]
        protected RectTransform scrollTransform;

        protected RectTransform dialTransform;
        protected RectTransform handleTransform;
        protected ScrollRect scrollRect;


        /// <summary>
        /// Caches components only for references already set when Awake runs; a null zt, dialView
        /// or scrollTransform leaves the matching cached field null.
        /// </summary>
        protected override void Awake()
        {
            groupView = this.dialView;
            if (this.zt != null)
            {
                this.handleTransform = zt.GetComponent<RectTransform>();

            }
            if (this.dialView != null)
            {
                this.dialTransform = dialView.GetComponent<RectTransform>();
            }
            if (this.scrollTransform != null)
            {
                this.scrollRect = scrollTransform.GetComponent<ScrollRect>();
            }
            if (this.scrollRect != null)
            {
                this.scrollRect.onValueChanged.AddListener(this.OnScrollValueChange);
            }
        }

        /// <summary>
        /// Runs the base setup, initialises the handle, routes its pointer-down to OnHandleDown and
        /// registers OnNavigation for back navigation.
        /// </summary>
        public override void Init()
        {
            base.Init();
            if (this.zt != null)
            {
                this.zt.Init();
                this.zt.onDown += this.OnHandleDown;
            }
            Game.Navigation.onBack.AddListener(this.OnNavigation);

        }

        /// <summary>
        /// After the base rebuilds and auto-selects, the handle is pointed at the current
        /// selection; Focus dereferences zt, so zt must be set before Refresh.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            Focus(this.currentModel);
        }

        /// <summary>
        /// When false, UpdateState closes the empty element if it is open and idle; set it through
        /// UseEmpty so the change is applied at once.
        /// </summary>
        protected bool useEmpty;

        public bool IsEmptyOpen
        {
            get { return this.isEmptyOpen; }
        }

        public bool IsEmptyClosed
        {
            get { return this.isEmptyClosed; }
        }

        /// <summary>
        /// Becomes true as soon as OpenDialStart runs and stays true until CloseDialEnd finishes,
        /// so it also reads true while the dial is animating in either direction.
        /// </summary>
        public bool IsOpen
        {
            get { return !this.isDialClosed; }
        }

        float lastUpdate;

        /// <summary>
        /// Example with tickDelay 0.2 and lastUpdate 0.75: at Time.time 1.0, 0.8 &gt; 0.75, so Tick
        /// runs and lastUpdate becomes 1.0. At 1.15, 0.95 is not greater than 1.0, so the frame is
        /// skipped.
        /// </summary>
        protected virtual void Update()
        {
            if (Time.time - tickDelay > lastUpdate)
            {
                lastUpdate = Time.time;
            }
            else
            {
                return;
            }
            Tick();
        }

        /// <summary>
        /// Refreshes only the shown views whose location reports IsOccupied, so those views update
        /// on every tick without a full Refresh.
        /// </summary>
        protected virtual void Tick()
        {
            for (int i = 0; i < this.viewList.Count; i++)
            {
                if (this.viewList[i].Model.IsOccupied())
                {
                    this.Refresh(this.viewList[i]);
                }
            }
        }
        public void UpdateStatePublic()
        {
            this.UpdateState();
        }
        /// <summary>
        /// Evaluates the handle, then the empty element, then the dial, then the base. Each part
        /// starts at most one transition per call, and only from a settled state with no transition
        /// pending. hideHandle (camp view on) keeps both the handle and the empty element closed.
        /// </summary>
        protected override void UpdateState()
        {
            var hideHandle = Game.Instance.CampViewEnabled;

            // Example: dialView's viewList goes from 0 to 1 with the camp view off, so
            // tryToOpenHandle is set here. It stays set until OpenHandleEnd, which blocks a second
            // start.
            if (this.isHandleClosed && !this.tryToOpenHandle && !this.tryToCloseHandle && !this.isHandleOpen 
                && dialView.viewList.Count > 0 && !hideHandle)
            {
                this.tryToOpenHandle = true;
                this.StartCoroutine(this.OpenHandle());
            }
            else if (this.isHandleOpen && !this.tryToCloseHandle && !this.tryToOpenHandle && !this.isHandleClosed)
            {
                // Closes the open handle once dialView has no shown views or the camp view is on.
                if (this.dialView.viewList.Count == 0 || hideHandle)
                {
                    this.tryToCloseHandle = true;
                    this.StartCoroutine(this.CloseHandle());
                }
            }

            // The empty element is the inverse of the handle: with useEmpty on, it closes when
            // views exist (or the camp view is on) and opens when there are none.
            if (this.useEmpty && this.isEmptyOpen && !this.tryToCloseEmpty && !this.tryToOpenEmpty && !this.isEmptyClosed)
            {
                if (this.dialView.viewList.Count > 0 || hideHandle)
                {
                    this.tryToCloseEmpty = true;
                    this.StartCoroutine(this.CloseEmpty());
                }
            }
            else if (this.useEmpty && this.isEmptyClosed && !this.tryToOpenEmpty && !this.tryToCloseEmpty && !this.isEmptyOpen && this.dialView.viewList.Count == 0
                && !hideHandle)
            {
                this.tryToOpenEmpty = true;
                this.StartCoroutine(this.OpenEmpty());
            }
            else if (!this.useEmpty && !this.isEmptyClosed && !this.tryToOpenEmpty && !this.tryToCloseEmpty)
            {
                // Turning useEmpty off closes an element left open, but only when no empty
                // transition is running; otherwise the running sequence's final UpdateState comes
                // back here.
                this.tryToCloseEmpty = true;
                this.StartCoroutine(this.CloseEmpty());
            }

            // Dial requests are consumed here: the try flag is cleared before the coroutine
            // starts. A Close posted while the dial is opening waits, because neither isDialClosed
            // nor isDialOpen holds. Once OpenDialEnd sets isDialOpen, OpenDial's closing
            // UpdateState finds tryToCloseDial and starts CloseDial.
            if (this.isDialClosed && !this.isDialOpen && this.tryToOpenDial && !this.tryToCloseDial)
            {
                this.tryToOpenDial = false;
                this.StartCoroutine(this.OpenDial());
            }
            else if (this.isDialOpen && !this.isDialClosed && this.tryToCloseDial && !this.tryToOpenDial)
            {
                this.tryToCloseDial = false;
                this.StartCoroutine(this.CloseDial());
            }

            base.UpdateState();
        }


        /// <summary>
        /// Setting the value re-evaluates state immediately, even if the value is unchanged.
        /// </summary>
        public bool UseEmpty
        {
            set
            {
                this.useEmpty = value;
                this.UpdateState();
            }
            get
            {
                return this.useEmpty;
            }
        }

        /// <summary>
        /// HideHandle and ShowHandle run only the animation coroutine and leave the handle flags as
        /// they are, so UpdateState still sees the handle in its previous state.
        /// </summary>
        public void HideHandle()
        {
            this.StartCoroutine(this.CloseHandleAnimation());
        }
        public void ShowHandle()
        {
            this.StartCoroutine(this.OpenHandleAnimation());
        }
        /// <summary>
        /// Shows model on the handle only; the selection and the saved current model are left
        /// unchanged.
        /// </summary>
        public override void Focus(T model)
        {
            this.zt.Model = model;
        }

        /// <summary>
        /// The old view is deselected before base.Select, because afterwards CurrentView resolves
        /// to the new model's view. Re-selecting the current model skips the deselect and just
        /// re-marks and refreshes its view.
        /// </summary>
        public override void Select(T model)
        {
            if (this.CurrentView != null && this.currentModel != model)
            {
                this.CurrentView.Selected = false;
            }
            base.Select(model);
            if (this.CurrentView != null)
            {
                this.CurrentView.Selected = true;
                this.CurrentView.Refresh();
            }
        }

        /// <summary>
        /// Closes the dial only when the back event names this panel's GameObject.
        /// </summary>
        protected void OnNavigation(GameObject view)
        {
            if (view == this.gameObject)
            {
                this.Close();
            }
        }


        /// <summary>
        /// A press on the handle opens a closed dial and asks Navigation to go back from an open
        /// one. During a transition neither flag is set, so the press is ignored.
        /// </summary>
        protected override void OnHandleDown(UnityEngine.EventSystems.PointerEventData data)
        {
            if (this.isDialClosed)
            {
                this.Open();
            }
            else if (this.isDialOpen)
            {
                Game.Navigation.Back(this.gameObject);
            }
        }

        /// <summary>
        /// isDialDraging is only written by these drag hooks; nothing in this class reads it.
        /// </summary>
        protected override void OnContainerStartDrag(UnityEngine.EventSystems.PointerEventData data)
        {
            this.isDialDraging = true;
        }

        protected override void OnContainerEndDrag(UnityEngine.EventSystems.PointerEventData data)
        {
            this.isDialDraging = false;
        }

        protected virtual void OnScrollValueChange(Vector2 data)
        {
            this.UpdateTags();
        }

        /// <summary>
        /// Each phase is a nested coroutine that must finish before the next one starts. The final
        /// frame wait and UpdateState handle any request posted during the animation.
        /// </summary>
        protected virtual IEnumerator OpenDial()
        {
            yield return this.StartCoroutine(this.OpenDialStart());
            yield return this.StartCoroutine(this.OpenDialAnimation());
            yield return this.StartCoroutine(this.OpenDialEnd());
            yield return null;
            this.UpdateState();
        }

        /// <summary>
        /// Registers the panel with Navigation and clears isDialClosed before animating, so IsOpen
        /// turns true and UpdateState blocks other dial transitions meanwhile.
        /// </summary>
        protected virtual IEnumerator OpenDialStart()
        {
            Game.Navigation.Add(this.gameObject);
            this.isDialClosed = false;
            yield return null;
        }
        /// <summary>
        /// The base version only waits one frame.
        /// </summary>
        protected virtual IEnumerator OpenDialAnimation()
        {
            yield return null;
        }


        /// <summary>
        /// Marks the dial settled open; clearing tryToOpenDial here also drops an Open repeated
        /// during the animation.
        /// </summary>
        protected virtual IEnumerator OpenDialEnd()
        {
            this.isDialOpen = true;
            this.tryToOpenDial = false;
            yield return null;
        }


        /// <summary>
        /// Updates tags after each phase, then ClearTags marks every model as no longer new, so
        /// each close clears all new markers.
        /// </summary>
        protected virtual IEnumerator CloseDial()
        {
            yield return this.StartCoroutine(this.CloseDialStart());
            this.UpdateTags();
            yield return this.StartCoroutine(this.CloseDialAnimation());
            this.UpdateTags();
            yield return this.StartCoroutine(this.CloseDialEnd());
            this.UpdateTags();
            this.ClearTags();
            yield return null;
            this.UpdateState();
        }
        /// <summary>
        /// Unregisters from Navigation and clears isDialOpen first, so OnHandleDown ignores presses
        /// until CloseDialEnd.
        /// </summary>
        protected virtual IEnumerator CloseDialStart()
        {
            Game.Navigation.Remove(this.gameObject);
            this.isDialOpen = false;
            yield return null;
        }
        protected virtual IEnumerator CloseDialAnimation()
        {
            yield return null;
        }

        /// <summary>
        /// Marks the dial settled closed and drops any Close repeated during the animation.
        /// </summary>
        protected virtual IEnumerator CloseDialEnd()
        {
            this.isDialClosed = true;
            this.tryToCloseDial = false;
            yield return null;
        }


        /// <summary>
        /// Same three-phase pattern as OpenDial, without tag updates.
        /// </summary>
        protected virtual IEnumerator OpenEmpty()
        {
            yield return this.StartCoroutine(this.OpenEmptyStart());
            yield return this.StartCoroutine(this.OpenEmptyAnimation());
            yield return this.StartCoroutine(this.OpenEmptyEnd());
            yield return null;
            this.UpdateState();
        }

        /// <summary>
        /// isEmptyClosed is cleared before the delay, so the element counts as in transition during
        /// delayEmptyShow.
        /// </summary>
        protected virtual IEnumerator OpenEmptyStart()
        {
            this.isEmptyClosed = false;
            yield return new WaitForSeconds(this.delayEmptyShow);
        }
        protected virtual IEnumerator OpenEmptyAnimation()
        {
            yield return null;
        }


        protected virtual IEnumerator OpenEmptyEnd()
        {
            this.isEmptyOpen = true;
            this.tryToOpenEmpty = false;
            yield return null;
        }


        /// <summary>
        /// Same three-phase pattern as CloseDial, without tag updates.
        /// </summary>
        protected virtual IEnumerator CloseEmpty()
        {
            yield return this.StartCoroutine(this.CloseEmptyStart());
            yield return this.StartCoroutine(this.CloseEmptyAnimation());
            yield return this.StartCoroutine(this.CloseEmptyEnd());
            yield return null;
            this.UpdateState();
        }
        /// <summary>
        /// isEmptyOpen drops before delayEmptyHide starts.
        /// </summary>
        protected virtual IEnumerator CloseEmptyStart()
        {
            this.isEmptyOpen = false;
            yield return new WaitForSeconds(this.delayEmptyHide);
            yield return null;
        }
        protected virtual IEnumerator CloseEmptyAnimation()
        {
            yield return null;
        }

        protected virtual IEnumerator CloseEmptyEnd()
        {
            this.isEmptyClosed = true;
            this.tryToCloseEmpty = false;
            yield return null;
        }


        /// <summary>
        /// Like OpenDial, but refreshes tags after every phase.
        /// </summary>
        protected virtual IEnumerator OpenHandle()
        {
            yield return this.StartCoroutine(this.OpenHandleStart());
            this.UpdateTags();
            yield return this.StartCoroutine(this.OpenHandleAnimation());
            this.UpdateTags();
            yield return this.StartCoroutine(this.OpenHandleEnd());
            this.UpdateTags();
            yield return null;
            this.UpdateState();
        }
        /// <summary>
        /// isHandleClosed is cleared before waiting delayHandleShow.
        /// </summary>
        protected virtual IEnumerator OpenHandleStart()
        {
            this.isHandleClosed = false;
            yield return new WaitForSeconds(this.delayHandleShow);
        }
        protected virtual IEnumerator OpenHandleAnimation()
        {
            yield return null;
        }

        protected virtual IEnumerator OpenHandleEnd()
        {
            this.isHandleOpen = true;
            this.tryToOpenHandle = false;
            yield return null;
        }

        protected virtual IEnumerator CloseHandle()
        {
            yield return this.StartCoroutine(this.CloseHandleStart());
            this.UpdateTags();
            yield return this.StartCoroutine(this.CloseHandleAnimation());
            this.UpdateTags();
            yield return this.StartCoroutine(this.CloseHandleEnd());
            this.UpdateTags();
            yield return null;
            this.UpdateState();
        }

        /// <summary>
        /// Unlike the other Start steps, the delay comes before the flag change: isHandleOpen stays
        /// true during delayHandleHide. Meanwhile tryToCloseHandle, set by UpdateState, blocks a
        /// second close.
        /// </summary>
        protected virtual IEnumerator CloseHandleStart()
        {
            yield return new WaitForSeconds(this.delayHandleHide);
            this.isHandleOpen = false;
            yield return null;
        }
        protected virtual IEnumerator CloseHandleAnimation()
        {
            yield return null;
        }

        /// <summary>
        /// Settles the handle closed and clears the in-progress marker, which lets UpdateState
        /// reopen it later.
        /// </summary>
        protected virtual IEnumerator CloseHandleEnd()
        {
            this.isHandleClosed = true;
            this.tryToCloseHandle = false;
            yield return null;
        }


        /// <summary>
        /// Falls back to the first shown view when nothing is selected or the selected model has no
        /// view; with an empty viewList the selection is left as is.
        /// </summary>
        protected override void AutoSelect()
        {
            base.AutoSelect();
            if (this.CurrentView == null)
            {
                if (this.viewList.Count > 0)
                {
                    this.Select(this.viewList[0].Model);
                }
            }
        }

        /// <summary>
        /// Only posts a request: UpdateState starts CloseDial if the dial is settled open;
        /// otherwise the request waits for the running sequence's final UpdateState. On an already
        /// closed, idle dial it stays pending until a later Open overrides it.
        /// </summary>
        public override void Close()
        {
            this.tryToCloseDial = true;
            this.tryToOpenDial = false;
            this.UpdateState();
        }
        /// <summary>
        /// Mirror of Close; it also cancels any pending Close request.
        /// </summary>
        public override void Open()
        {
            this.tryToOpenDial = true;
            this.tryToCloseDial = false;
            this.UpdateState();
        }
        /// <summary>
        /// Must be run through StartCoroutine; waits delay seconds, then posts the request.
        /// </summary>
        public virtual IEnumerator CloseDelay(float delay)
        {
            yield return new WaitForSeconds(delay);
            this.Close();
            yield return null;
        }
        public virtual IEnumerator OpenDelay(float delay)
        {
            yield return new WaitForSeconds(delay);
            this.Open();
            yield return null;
        }

        /// <summary>
        /// SelectDelay and FocusDelay act at once and then yield one frame.
        /// </summary>
        public virtual IEnumerator SelectDelay(T model)
        {
            this.Select(model);
            yield return null;
        }
        public virtual IEnumerator FocusDelay(T model)
        {
            this.Focus(model);
            yield return null;
        }

        /// <summary>
        /// The base version ignores both delays and only waits one frame.
        /// </summary>
        public virtual IEnumerator CloseHandleForBurn(float preDelay, float postDelay)
        {
            yield return null;
        }

        /// <summary>
        /// Selects model on Game.BuildView, not on this group.
        /// </summary>
        public virtual IEnumerator UpgradeSwitchDelay(Build model)
        {
            Game.BuildView.Select(model);
            yield return null;
        }
    }


}
