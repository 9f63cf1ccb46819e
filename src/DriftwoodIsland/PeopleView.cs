/*
 * Shows people as a stack of cards: an interactive top card for the current person and an
 * optional, non-interactive bottom card for the next one. A filtered model group of people feeds a
 * navigable view group. On the first change after Load, the view group is filled directly. Later
 * changes start coroutines that animate each card in from, or out to, a work location's stat view
 * before the view group is updated. OnStateChange reuses or respawns the two cards from the view
 * group's current index, rewires pointer handlers and sets draw order; Refresh only sets a flag,
 * and LateUpdate does the work at most once per frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

using DG.Tweening;
using PathologicalGames;

namespace DriftwoodIsland
{
  public class PeopleView : SelectableGroupView<Person, PersonView>
  {
    /// <summary>
    /// Re-raised from the top card's pointer handlers so outside listeners can react to picks,
    /// drags and throws.
    /// </summary>
    public PersonInteractionEvent onDrag = new PersonInteractionEvent();
    public PersonInteractionEvent onUp = new PersonInteractionEvent();
    public PersonInteractionEvent onDown = new PersonInteractionEvent();
    public PersonInteractionEvent onPersonChange = new PersonInteractionEvent();
    /// <summary>
    /// Invoked by OnStateChange when the view group is empty, after both cards have been despawned.
    /// </summary>
    public UnityEvent OnPeopleCleared = new UnityEvent();

    /// <summary>
    /// Cards currently in flight, keyed by person. Coroutines add an entry when a card starts
    /// moving and remove it when it finishes; OnModelChange removes entries whose animation it
    /// cancels. OnStateChange raises these views above the stack, ordered by their order field.
    /// </summary>
    public Dictionary<Person, PersonAnimation> animations = new Dictionary<Person, PersonAnimation>();
    public PeopleIndicator groupControls;

    [SerializeField]
    public Canvas canvas;

    Dictionary<Person, PersonView> modelToView = new Dictionary<Person, PersonView>();
    /// <summary>
    /// People that pass Filter; its OnChange either seeds the view group or starts the add and
    /// remove animations.
    /// </summary>
    Group<Person> modelGroup = new Group<Person>();
    /// <summary>
    /// Ordered list behind the cards: the current index picks the top card and the index after it
    /// picks the bottom card.
    /// </summary>
    NavigatableGroup<Person> viewGroup = new NavigatableGroup<Person>();
    /// <summary>
    /// Total as seen by the previous and latest ShouldSend calls; -1 means no snapshot, and every
    /// model change resets both to -1.
    /// </summary>
    int prevPeopleCount = -1;
    int nextPeopleCount = -1;
    float prevUpdate = 0;
    /// <summary>
    /// True from pointer down to pointer up on the top card. It lifts the dragged card above
    /// in-flight cards and makes arriving people go in after the current one instead of at it.
    /// </summary>
    bool isDragging = false;
    public PersonView topView;
    PersonView bottomView;
    bool showBottomCard = false;

    /// <summary>
    /// Latched by ShouldSend once the count falls to zero, and held until ResetSend.
    /// </summary>
    bool shouldSend = false;

    public PeopleView() : base() { }
    public override PersonView CurrentView { get { return topView; } }
    public override Person CurrentModel { get { return viewGroup.CurrentModel; } }
    public NavigatableGroup<Person> Group
    {
      get { return viewGroup; }
    }
    public bool ShowBottomCard
    {
      // Changes the active state of an existing bottom card at once; a bottom card created later
      // gets this value in OnStateChange.
      set
      {
        showBottomCard = value;
        if (bottomView != null &&
            showBottomCard != bottomView.gameObject.activeSelf)
        {
          bottomView.gameObject.SetActive(showBottomCard);
        }
      }
      get
      {
        return showBottomCard;
      }
    }
    public int Current { get { return viewGroup.CurrentIndex; } }
    public int Total { get { return viewGroup.Count; } }

    /// <summary>
    /// Shifts the count snapshots and latches when the latest total is zero but the previous one
    /// was not. Example: totals 2 then 0 give prev=2 and next=0, so it latches. Right after a model
    /// change prev becomes -1, so a first call that sees 0 also latches.
    /// </summary>
    public bool ShouldSend()
    {
      prevPeopleCount = nextPeopleCount;
      nextPeopleCount = Total;
      if (!shouldSend) shouldSend = nextPeopleCount == 0 && prevPeopleCount != 0;
      return shouldSend;
    }

    public void ResetSend() { shouldSend = false; }

    bool init = false;
    protected override void Awake()
    {
      // Hooks the arrow controls to navigation, and clears the ShouldSend snapshots on every model
      // change.
      base.Awake();
      groupControls.OnNavigateLeft.AddListener(CycleLeft);
      groupControls.OnNavigateRight.AddListener(CycleRight);
      modelGroup.OnChange.AddListener(delegate (GroupChange<Person> p)
      {
        Game.Instance.HideCampViewReminder(modelGroup.Count);
        prevPeopleCount = -1;
        nextPeopleCount = -1;
      });
    }

    void OnPeopleChange(List<Person> people) { Refresh(); }

    /// <summary>
    /// Sets init so the next model change fills the view group without animation. Then it wires the
    /// people-list events, the model group's Reload and Filter, and the view-group events before
    /// loading.
    /// </summary>
    public override void Load()
    {
      init = true;
      Work.OnPeopleAdd.AddListener(OnPeopleChange);
      Work.OnPeopleRemove.AddListener(OnPeopleChange);

      modelGroup.OnChange.AddListener(OnModelChange);
      modelGroup.Reload = () => { return Collection.GetGroup<Person>("person", true); };
      modelGroup.Filter = Filter;

      viewGroup.OnChange.AddListener(OnViewChange);
      viewGroup.OnSelected.AddListener(OnViewSelected);

      modelGroup.Load();
    }

    bool Filter(Person person)
    {
      // A person is shown only when not sealed, locked, busy or dead; OnModelChange reuses this
      // test to cancel animations that have become stale.
      return !person.IsSealed() && !person.IsLocked() && !person.IsBusy() && !person.IsDead();
    }

    void OnModelChange(GroupChange<Person> change)
    {
      // Runs the initial fill at most once per Load, because init is cleared at the end of that
      // branch.
      Game.Instance.ToggleHandles(false);
      if (init)
      {
        // Swaps AfterUpdate for an empty action during the bulk add and remove, and restores it
        // before the explicit Select and Update below.
        System.Action temp = viewGroup.AfterUpdate;
        viewGroup.AfterUpdate = () => { };
        viewGroup.Add(change.Added);
        viewGroup.Remove(change.Removed);
        viewGroup.AfterUpdate = temp;

        // Restores the selection stored in the collection for "person", then redraws.
        viewGroup.Select(Collection.GetSelected<Person>("person"));
        viewGroup.Update();
        OnStateChange();
        init = false;
      }
      else
      {
        PersonAnimation animation;
        // Copies the keys first, because matching entries are removed from the dictionary inside
        // the loop.
        List<Person> animationModels = animations.Keys.ToList();
        foreach (Person model in animationModels)
        {
          if (animations.TryGetValue(model, out animation))
          {
            bool isPersonAvailable = Filter(model);
            // Cancels an animation whose direction no longer matches availability, such as a card
            // flying in for someone who is busy again. It kills the tween, stops the coroutine and
            // despawns the card.
            if ((!isPersonAvailable && animation.type == PersonAnimationType.Add) ||
                (isPersonAvailable && animation.type == PersonAnimationType.Remove))
            {
              DOTween.Kill(animation.view, false);
              StopCoroutine(animation.coroutine);
              DestroyView(animation.view);
              animation.destination = null;
              animation.type = PersonAnimationType.None;
              animations.Remove(model);
            }
          }
        }

        // Only the last added person flies in with a card. Example: with three added, the first
        // two wait 0.8 s and are inserted silently, and the third is animated.
        for (int i = 0; i < change.Added.Count; ++i)
        {
          Person model = change.Added[i];
          animation = new PersonAnimation();
          animation.type = PersonAnimationType.None;
          animation.coroutine = StartCoroutine(AddCoroutine(model, animation, i == change.Added.Count - 1));
        }

        foreach (Person model in change.Removed)
        {
          animation = new PersonAnimation();
          animation.type = PersonAnimationType.None;
          // Each removed person gets its own coroutine; the view group itself is updated inside
          // RemoveCoroutine.
          animation.coroutine = StartCoroutine(RemoveCoroutine(model, animation));
        }
      }
    }

    void OnViewSelected(Person person)
    {
      // Stores the selection in the collection even when it is null, but redraws only for a real
      // person.
      Collection.SetSelected("person", person);
      if (person != null) OnStateChange();
    }

    /// <summary>
    /// Brings the two cards, their handlers, the sibling order and the index indicator in line with
    /// the view group. It is called after every view change, pointer down/up, bird batch and
    /// deferred refresh.
    /// </summary>
    void OnStateChange()
    {
      // With no people, both cards are despawned and OnPeopleCleared fires; the indicator is set
      // before the early return.
      if (Total == 0)
      {
        groupControls.Set(viewGroup.CurrentIndex, viewGroup.Count);
        if (topView != null)
        {
          DestroyView(topView);
          topView.onUp = null;
          topView.onDown = null;
          topView.onDrag = null;
          topView = null;
        }
        if (bottomView != null)
        {
          DestroyView(bottomView);
          bottomView = null;
        }
        OnPeopleCleared.Invoke();
        return;
      }

      int topIndex = viewGroup.CurrentIndex;
      // The bottom index is used only when the group has more than one person.
      int bottomIndex = viewGroup.CurrentIndex + 1;
      Person topPerson = viewGroup.Get(topIndex);
      Person bottomPerson = viewGroup.Get(bottomIndex);

      // Create new bottom card
      if (viewGroup.Count > 1 && bottomView == null)
      {
        bottomView = CreateView(bottomPerson);
        if (bottomView != null)
        {
          bottomView.Interact = false;
        }
      }
      // Or swap out bottom card if necessary
      else if (viewGroup.Count > 1 && bottomView != null && bottomView.Model != bottomPerson)
      {
        DestroyView(bottomView);
        bottomView = CreateView(bottomPerson);
        if (bottomView != null)
        {
          bottomView.Interact = false;
        }
      }
      else if (viewGroup.Count < 2 && bottomView != null)
      {
        DestroyView(bottomView);
        bottomView = null;
      }

      // Create new top card
      if (viewGroup.Count > 0 && topView == null)
      {
        topView = CreateView(topPerson);
      }
      else if (viewGroup.Count > 0 && topView != null && topView.Model != topPerson)
      {
        topView.onUp = null;
        topView.onDown = null;
        topView.onDrag = null;
        DestroyView(topView);
        topView = CreateView(topPerson);
      }
      else if (viewGroup.Count == 0 && topView != null)
      {
        topView.onUp = null;
        topView.onDown = null;
        topView.onDrag = null;
        DestroyView(topView);
        topView = null;
      }

      // Handlers are cleared before being added, so repeated calls leave exactly one subscription
      // of each kind on the top card.
      if (topView != null)
      {
        topView.onUp = null;
        topView.onDown = null;
        topView.onDrag = null;
        topView.onUp += OnUpHandler;
        topView.onDown += OnDownHandler;
        topView.onDrag += OnDragHandler;
      }

      // Arrange card depths
      if (bottomView != null)
      {
        if (showBottomCard != bottomView.gameObject.activeSelf)
        {
          bottomView.gameObject.SetActive(showBottomCard);
        }
        // Each SetAsLastSibling call draws above the earlier ones. The order is: bottom card,
        // controls, top card (when not dragging), in-flight cards, top card (when dragging). So a
        // dragged card covers everything else.
        bottomView.transform.SetAsLastSibling();
      }
      groupControls.transform.SetAsLastSibling();

      if (topView != null && !isDragging)
      {
        topView.transform.SetAsLastSibling();
      }

      // Sorts by order, which is the dictionary count at the moment each card started, so newer
      // animations draw on top.
      List<PersonAnimation> animationValues = animations.Values.OrderBy(x => x.order).ToList();
      foreach (PersonAnimation animation in animationValues)
      {
        animation.view.transform.SetAsLastSibling();
      }

      if (topView != null && isDragging)
      {
        topView.transform.SetAsLastSibling();
      }

      groupControls.Set(viewGroup.CurrentIndex, viewGroup.Count);

      if (topView != null)
      {
        topView.Refresh();
      }
      if (bottomView != null)
      {
        bottomView.Refresh();
      }

      // Also refreshes the labor view's handle so its people display follows the new state.
      Game.LaborView.HandleView.Refresh();
    }

    void OnViewChange(GroupChange<Person> change)
    {
      OnStateChange();
    }

    public void OnDownHandler(PointerEventData data, PersonView VIEW)
    {
      // Lifts this canvas to sorting order 1000 while a card is held; OnUpHandler sets it back to
      // 100.
      canvas.sortingOrder = 1000;
      AudioController.Play("card_pickup");
      isDragging = true;

      // OnStateChange runs here so the held card is raised above in-flight cards as soon as
      // isDragging is set.
      if (onDown != null)
      {
        onDown.Invoke(data, VIEW);
        OnStateChange();
      }
    }

    public void OnUpHandler(PointerEventData data, PersonView VIEW)
    {
      canvas.sortingOrder = 100;
      AudioController.Play("card_throw");
      isDragging = false;

      if (onUp != null)
      {
        onUp.Invoke(data, VIEW);
        OnStateChange();
      }
    }

    public void OnDragHandler(PointerEventData data, PersonView VIEW)
    {
      if (onDrag != null) onDrag.Invoke(data, VIEW);
    }

    public void Kill()
    {
      // Adds an energy modifier with Current of -100000000 to the current person, then defers the
      // redraw through Refresh.
      if (viewGroup.CurrentModel != null)
      {
        EnergyModifier modifier = new EnergyModifier();
        modifier.Current = -100000000;
        viewGroup.CurrentModel.Add(modifier, false);
      }
      Refresh();
    }

    public void CycleTo(Person MODEL)
    {
      // Selection goes through the view group, whose OnSelected calls OnViewSelected and redraws.
      viewGroup.Select(MODEL);
    }

    public void CycleRight()
    {
      viewGroup.NavigateRight();
      AudioController.Play("card_swap");
    }

    public void CycleLeft()
    {
      viewGroup.NavigateLeft();
      AudioController.Play("card_swap");
    }


    /// <summary>
    /// Returns null for a null person. The bird prefab is used only for a "bird" person with no
    /// modelToView entry; otherwise the standard card is used. Pooled views are reactivated,
    /// re-initialised and reset to the origin at unit scale.
    /// </summary>
    PersonView CreateView(Person m)
    {
      if (m == null) return null;

      PersonView view = null;

      if (m.Generated == "bird" && !modelToView.ContainsKey(m))
      {
        view = PoolManager.Pools["views"].Spawn("PersonBirdView", containerTransform).GetComponent<PersonView>();
      }
      else
      {
        view = PoolManager.Pools["views"].Spawn("PersonView", containerTransform).GetComponent<PersonView>();
      }

      // Makes sure view is active.
      if (!view.gameObject.activeSelf) view.gameObject.SetActive(true);

      view.Init();
      view.Model = m;
      view.rectTransform.anchoredPosition = Vector3.zero;
      view.rectTransform.localScale = Vector3.one;
      return view;
    }

    void DestroyView(PersonView view)
    {
      // Despawns only views that the "views" pool reports as spawned, so passing the same view
      // twice does nothing the second time.
      if (view == null) return;

      Transform view_t = view.transform;
      SpawnPool views = PoolManager.Pools["views"];

      if (views.IsSpawned(view_t))
      {
        view.Clear();
        view.Model = null;
        views.Despawn(view_t);
      }
    }

    /// <summary>
    /// Removes each bird from the view group and schedules it to fly in from the garden button.
    /// Example with delay d: birds one to four are shown at d, d+0.2, d+0.4 and d+0.6. A fifth or
    /// later bird is not shown and is added after d+0.6 plus 1.3 s.
    /// </summary>
    public void AnimateBirds(List<Bird> birds, float delay)
    {
      int maxVisible = 4;

      foreach (Bird person in birds)
      {
        // Taken out now so the bird is not listed until its animation ends and it is reinserted.
        viewGroup.Remove((Person)person);

        PersonAnimation personAnimation = new PersonAnimation();
        personAnimation.type = PersonAnimationType.None;
        personAnimation.coroutine = StartCoroutine(AddBirdCoroutine(person, personAnimation, delay, maxVisible > 0));

        maxVisible--;
        if (maxVisible > 0)
        {
          delay += 0.2f;
        }
      }

      OnStateChange();
    }

    IEnumerator AddBirdCoroutine(Bird person, PersonAnimation personAnimation, float delay, bool display)
    {
      if (person == null) { yield break; }
      float moveDuration = 1.2f;
      float scaleDuration = 1.3f;

      // Shown birds start at the garden button at zero scale. After the delay they grow and move
      // to the origin together, and they are then replaced by their place in the view group.
      if (display)
      {
        personAnimation.type = PersonAnimationType.Add;
        personAnimation.view = CreateView(person);
        personAnimation.view.Interact = false;
        personAnimation.destination = GardenButton.instance.rectTransform;
        personAnimation.order = animations.Count;
        animations.Add(person, personAnimation);

        personAnimation.view.rectTransform.anchoredPosition =
          personAnimation.destination != null ?
          personAnimation.destination.position :
          Vector3.zero;
        personAnimation.view.rectTransform.localScale = Vector3.zero;

        yield return new WaitForSeconds(delay);

        Sequence sequence = DOTween.Sequence();
        sequence.Insert(0, personAnimation.view.rectTransform.DOAnchorPos(Vector2.zero, moveDuration).SetEase(Ease.OutBack));
        sequence.Insert(0, personAnimation.view.rectTransform.DOScale(Vector3.one, scaleDuration).SetEase(Ease.OutBack));
        yield return sequence.Play().WaitForCompletion();

        // The flying card is despawned before insertion, and the next Update and OnStateChange
        // call shows the bird as a normal card.
        DestroyView(personAnimation.view);
        animations.Remove(person);

        // While dragging with more than one person, the bird goes after the current card so the
        // held card is not replaced; otherwise it goes at the current index, or is appended to an
        // empty group.
        if (viewGroup.Count > 1 && isDragging)
        {
          if (isDragging) viewGroup.Insert(person, viewGroup.CalculateIndex(viewGroup.CurrentIndex + 1));
        }
        else if (viewGroup.Count > 0)
        {
          viewGroup.Insert(person, viewGroup.CalculateIndex(viewGroup.CurrentIndex));
        }
        else
        {
          viewGroup.Add((Person)person);
        }

        // Clears both locations so a later animation does not reuse this trip's origin or target.
        person.FromLocation = null;
        person.ToLocation = null;

        personAnimation.view = null;
        personAnimation.coroutine = null;
        personAnimation.destination = null;
      }
      else
      {
        // Hidden birds wait the same delay plus the 1.3 s scale time and are appended without a
        // card.
        yield return new WaitForSeconds(delay + scaleDuration);
        viewGroup.Add((Person)person);
      }

      viewGroup.Update();
    }

    /// <summary>
    /// Animates a person who became available from the stat view of the work type they came from,
    /// or from the origin if there is none. Afterwards the card is despawned and the person is
    /// inserted into the view group.
    /// </summary>
    IEnumerator AddCoroutine(Person person, PersonAnimation personAnimation, bool display = true)
    {
      if (person == null) { yield break; }
      float moveDuration = 0.7f;
      float scaleDuration = 0.8f;

      if (display)
      {
        personAnimation.type = PersonAnimationType.Add;
        personAnimation.view = CreateView(person);
        personAnimation.view.Interact = false;

        // The origin is chosen by the runtime type of FromLocation; a type not listed leaves
        // destination unset.
        if (person.FromLocation != null)
        {
          Explore explore = person.FromLocation as Explore;
          Forage forage = person.FromLocation as Forage;
          Labor labor = person.FromLocation as Labor;
          Build build = person.FromLocation as Build;
          if (explore != null) personAnimation.destination = Game.ExploreView.HandleView.PeopleStatView.transform as RectTransform;
          else if (forage != null) personAnimation.destination = Game.ForageView.HandleView.PeopleStatView.transform as RectTransform;
          else if (labor != null) personAnimation.destination = Game.LaborView.HandleView.PeopleStatView.transform as RectTransform;
          else if (build != null) personAnimation.destination = Game.BuildView.HandleView.PeopleStatView.transform as RectTransform;
        }
        else
        {
          personAnimation.destination = null;
        }

        personAnimation.order = animations.Count;
        animations.Add(person, personAnimation);

        personAnimation.view.rectTransform.anchoredPosition =
          personAnimation.destination != null ?
          personAnimation.destination.position :
            Vector3.zero;
        personAnimation.view.rectTransform.localScale = Vector3.zero;

        // Stops any tweens still running on the pooled transform before the new sequence starts.
        personAnimation.view.rectTransform.DOKill();
        Sequence sequence = DOTween.Sequence();
        sequence.Insert(0, personAnimation.view.rectTransform.DOAnchorPos(Vector2.zero, moveDuration).SetEase(Ease.OutBack));
        sequence.Insert(0, personAnimation.view.rectTransform.DOScale(Vector3.one, scaleDuration + 0.1f).SetEase(Ease.OutBack));
        sequence.Play();

        yield return sequence.WaitForKill();
        DestroyView(personAnimation.view);
        animations.Remove(person);

        // Same placement rule as for birds: after the current card while dragging, at the current
        // card otherwise, at index 0 when empty.
        if (viewGroup.Count > 0)
        {
          if (isDragging) viewGroup.Insert(person, viewGroup.CalculateIndex(viewGroup.CurrentIndex + 1));
          else viewGroup.Insert(person, viewGroup.CalculateIndex(viewGroup.CurrentIndex));
        }
        else
        {
          viewGroup.Insert(person, 0);
        }

        person.FromLocation = null;
        person.ToLocation = null;

        personAnimation.view = null;
        personAnimation.coroutine = null;
        personAnimation.destination = null;
      }
      else
      {
        // Silent adds wait 0.8 s, then go in at the current index.
        yield return new WaitForSeconds(scaleDuration);
        viewGroup.Insert(person, viewGroup.CurrentIndex);
      }
      viewGroup.Update();
    }

    /// <summary>
    /// Animates a person who left the list toward their new work location. If that person is the
    /// current card, the existing top card is taken over and topView is cleared, so the next
    /// OnStateChange spawns a fresh top card.
    /// </summary>
    IEnumerator RemoveCoroutine(Person person, PersonAnimation personAnimation)
    {
      if (person == null) { yield break; }

      personAnimation.type = PersonAnimationType.Remove;
      if (viewGroup.CurrentModel == person)
      {
        personAnimation.view = topView;
        topView = null;
      }
      else
      {
        personAnimation.view = CreateView(person);
      }
      personAnimation.view.Interact = false;
      // The person leaves the view group at once, before the effect plays, so navigation and
      // counts already exclude them.
      viewGroup.Remove(person);
      viewGroup.Update();

      if (person.ToLocation != null)
      {
        Explore explore = person.ToLocation as Explore;
        Forage forage = person.ToLocation as Forage;
        Labor labor = person.ToLocation as Labor;
        Build build = person.ToLocation as Build;
        // The target is the stat view of ToLocation's work type; no location or an unlisted type
        // leaves the origin as endPos.
        if (explore != null) personAnimation.destination = Game.ExploreView.HandleView.PeopleStatView.transform as RectTransform;
        else if (forage != null) personAnimation.destination = Game.ForageView.HandleView.PeopleStatView.transform as RectTransform;
        else if (labor != null) personAnimation.destination = Game.LaborView.HandleView.PeopleStatView.transform as RectTransform;
        else if (build != null) personAnimation.destination = Game.BuildView.HandleView.PeopleStatView.transform as RectTransform;
      }
      else
      {
        personAnimation.destination = null;
      }
      Vector3 endPos = personAnimation.destination != null ? personAnimation.destination.position : Vector3.zero;

      // Registered so that OnStateChange and OnModelChange can find and order or cancel this card
      // while it animates.
      animations.Add(person, personAnimation);

      GenieEffect genieEffect = null;
      Vector2 targetPoint = Vector2.zero;
      // Dead people get no genie effect. For living ones the card is hidden and the effect plays
      // on the canvas instead.
      if (!personAnimation.view.Model.IsDead())
      {
        genieEffect = EffectsView.GenieEffect(canvas, personAnimation.view.rectTransform);
        if (genieEffect != null) genieEffect.Visibility = false;
        if (personAnimation.view.gameObject.activeSelf)
        {
          personAnimation.view.gameObject.SetActive(false);
        }

        if (genieEffect != null)
        {
          genieEffect.Visibility = true;
          targetPoint = Camera.main.WorldToViewportPoint(endPos);
          // Maps viewport coordinates from 0..1 to -1..1, e.g. viewport (0.75, 0.5) becomes (0.5,
          // 0).
          targetPoint.x = targetPoint.x * 2f - 1;
          targetPoint.y = targetPoint.y * 2f - 1;
          genieEffect.Animate(targetPoint);

        }
      }

      // Wait for a bit to allow PoolManager to finish updating
      // views on pool despawn for person view. Not sure why but
      // it fixes a bug with the icons.
      yield return null;

      // Clears both locations and the animation entry, then despawns the card, which has stayed
      // inactive since the effect started.
      person.FromLocation = null;
      person.ToLocation = null;
      animations.Remove(person);
      DestroyView(personAnimation.view);

      personAnimation.coroutine = null;
      personAnimation.destination = null;
      personAnimation.view = null;
    }

    bool shouldRefresh = false;
    /// <summary>
    /// Only sets a flag, so many calls in one frame cause a single redraw in LateUpdate.
    /// </summary>
    public override void Refresh()
    {
      shouldRefresh = true;
    }

    public void LateUpdate()
    {
      // Redraws, reloads the model group, resets the indicator, then repairs each loaded person's
      // state.
      if (shouldRefresh)
      {
        shouldRefresh = false;
        OnStateChange();

        modelGroup.Load();
        groupControls.Set(viewGroup.CurrentIndex, viewGroup.Count);

        for (int i = modelGroup.AllModels.Count - 1; i >= 0; --i)
        {
          Person m = modelGroup.AllModels[i];

          // A person who is available and dead but not already healing is handed to RehabManager.
          if (m.IsAvailable() && m.IsDead() && !m.IsHealing())
          {
            RehabManager.Rehabilitate(m);
          }

          // A busy person whose assignment fails Work.Verify is removed from their assigned
          // location.
          if (m.IsBusy() && !Work.Verify(m))
          {
            Work.Remove(m.Assignment.Location, m);
          }
        }
      }
    }
  }
}
