/*
 * Drives a temple island screen and its timed reward buttons. TempleIsleView reveals temple chunks
 * one stage at a time through delayed tweens, spawns portal objects at fixed positions, moves a
 * target marker and shows or hides a looping tap-hand hint; SetStage records the goal and
 * AnimateStart plays every stage up to it, while Init and Reset restore a state without animation.
 * TempleRewardButton accrues coral from a saved last-collected time, refreshes its bar and label
 * once per second and pays out on click while the hourglass is enforced. LogbookAddon and
 * LogbookButton hold data whose setter triggers a refresh; the button picks a sprite from the
 * choice type and raises its event unless disabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using UnityEngine.Events;
using DriftwoodIsland.Logic;

public class TempleIsleView : MonoBehaviour
{
    [HeaderAttribute("HandAnimation")]
    [SerializeField]
    protected RectTransform handTransform;
    [SerializeField]
    protected Animator handAnimator;
    /// <summary>
    /// Built by BuildTapSequence, left paused until the hand has scaled in, and killed and set to
    /// null in Hide.
    /// </summary>
    protected Sequence sequence;

    /// <summary>
    /// Hashed once here so each SetBool call avoids hashing the parameter name again.
    /// </summary>
    protected int pressHash = Animator.StringToHash("Press");
    
    /// <summary>
    /// Show and Hide return early when this already matches the request, so repeated calls don't
    /// rebuild or kill tweens.
    /// </summary>
    public bool hidden;

    /// <summary>
    /// Created on demand when a portal spawns and set back to null wait2 seconds after a reveal's
    /// portal tween completes.
    /// </summary>
    private List<GameObject> portals;
    [HeaderAttribute("chunk animation")]
    [SerializeField]
    private GameObject portalPrefab;
    /// <summary>
    /// Anchored positions inside this RectTransform, indexed by stage in StartAnimate and paired by
    /// index with portalScales.
    /// </summary>
    List<Vector2> portalPositions = new List<Vector2>()
    {
        new Vector2(11.4f, -7.8f),
        new Vector2(-37.2f, 14.5f),
        new Vector2(37.7f, 52.6f),
        new Vector2(-26.2f, 58.7f),
        new Vector2(39.5f, 80.2f)
    };
    /// <summary>
    /// StartAnimate moves target to the entry for the revealed stage; Init uses the entry after the
    /// restored stage, e.g. stage 2 puts it at (31.6, 3.2).
    /// </summary>
    List<Vector2> targetPositions = new List<Vector2>() {
        new Vector2(2.3f, -34.6f),
        new Vector2(-36.3f, -18.4f),
        new Vector2(-30.9f, 24.8f),
        new Vector2(31.6f, 3.2f),
        new Vector2(34.7f, 37.2f)
    };
    [SerializeField]
    private List<TempleRewardButton> rewardButtons;

    /// <summary>
    /// Entry i matches rewardButtons[i] and bit i of the flag in ActivateProduction; id is the save
    /// key. Filling takes MaxAmount / AmountPerSecond: 30 × 30 = 900 s, 180 × 60 = 10800 s, 240 ×
    /// 120 = 28800 s.
    /// </summary>
    List<TempleRewardSettings> m_RewardSettings = new List<TempleRewardSettings>()
    {
        new TempleRewardSettings(){MaxAmount = 30f, AmountPerSecond = 1f / (30f), id = "temple_reward_0"},
        new TempleRewardSettings(){MaxAmount = 180f, AmountPerSecond = 1f / (60f), id = "temple_reward_1"},
        new TempleRewardSettings(){MaxAmount = 240f, AmountPerSecond = 1f / (120f), id = "temple_reward_2"}
    };

    /// <summary>
    /// Scale for the portal of each stage; stage 3 spawns at 1.5.
    /// </summary>
    List<float> portalScales = new List<float>()
    {
        1,
        1,
        1,
        1.5f,
        1
    };
    [SerializeField]
    private AudioSource audioSource;
    [SerializeField]
    private Material castleMaterial;
    
    [HeaderAttribute("chunk view settings")]
    [SerializeField]
    Image templeWaterCover;

    [SerializeField]
    TempleChunk Overgrown;
    [SerializeField]
    List<TempleChunk> templeChunks;

    /// <summary>
    /// Position and scale for the portal of the first (overgrown) reveal, used by
    /// AnimatePortalFirst.
    /// </summary>
    Vector2 firstPortalPosition = new Vector2(2.8f, 55.2f);
    float firstPortalScale = 2f;

    /// <summary>
    /// Upper bound for StartAnimate and the debug loops; it equals the five entries in each
    /// position list.
    /// </summary>
    int maxStage = 5;


    public UnityEvent onClick;
    [SerializeField]
    public RectTransform target;

    [HideInInspector] public bool markedForNew;
    private bool justShow = false;

    /// <summary>
    /// -1 means only the water cover is showing; 0 and above is the index of the last chunk shown.
    /// </summary>
    public int currentStage = -1;
    /// <summary>
    /// Written by SetStage and consumed by AnimateStart, which moves currentStage up to it.
    /// </summary>
    private int nextStage = -1;

    /// <summary>
    /// Inspector value that SetStageDebug compares with debugStage to step the reveal up or back.
    /// </summary>
    [SerializeField][Range(-1, 6)]
    private int customStage = -1;
    private float time = 0;

    private float wait1 = 0f;
    /// <summary>
    /// Set to 3 in Start; the delay before the portal list is dropped after a reveal.
    /// </summary>
    private float wait2;

    /// <summary>
    /// Delay before every reveal begins, applied by AnimateFirst, Animate and AnimateDebug.
    /// </summary>
    private float waitForPan = 0.5f;

    Vector3 slotPosition = Vector3.zero;
    float size = 32;

    Tween m_PortalTween;
    public bool useDebugStage = true;

    #region Exposed settings

    [Range(0, 10)]
    [SerializeField]
    public float amplitude = 5;

    [Range(0, 5)]
    [SerializeField]
    public float rainbowDuration = 1f;

    [Range(0, 5)]
    [SerializeField]
    public float glowDuration = 0.5f;

    [Range(0, 10)]
    [SerializeField]
    public float rainbowCycles = 2f;

    #endregion

    /// <summary>
    /// Portals are instantiated under this transform, so their anchored positions are relative to
    /// it.
    /// </summary>
    [HideInInspector]
    public RectTransform rectTransform
    {
        get
        {
            return this.transform as RectTransform;
        }
    }

    /// <summary>
    /// Starting hidden lets the first Show, usually reached through RefreshHand in OnEnable, build
    /// and play the tap sequence.
    /// </summary>
    public void Awake()
    {
        hidden = true;
    }
    public int debugStage = -1;
    public void Start()
    {
        useDebugStage = true;


        wait2 = 3;
    }

    public bool showHand;
    /// <summary>
    /// Syncs the hand hint with showHand every time the object is enabled.
    /// </summary>
    protected virtual void OnEnable()
    {
        RefreshHand();
    }

    /// <summary>
    /// Hides every button, then turns on those whose bit is set. Example: flag 5 (binary 101)
    /// activates buttons 0 and 2 with settings 0 and 2; button 1 stays hidden.
    /// </summary>
    public void ActivateProduction(int flag, UnityEvent onCoralsChanged)
    {
        foreach (var item in rewardButtons)
        {
            item.gameObject.SetActive(false);
        }
        for (int i = 0; i < rewardButtons.Count; i++)
        {
            if((flag & (1 << i)) != 0)
            {
                if(!rewardButtons[i].gameObject.activeSelf)
                {
                    rewardButtons[i].gameObject.SetActive(true);
                }
                // Init must come before Activate: the button's WaitForReady waits for both a
                // settings id and the active flag.
                rewardButtons[i].Init(m_RewardSettings[i], onCoralsChanged);
                rewardButtons[i].Activate();
            }
        }

    }

    /// <summary>
    /// Deleting the saved timestamps makes each button start accruing from the current time on its
    /// next activation.
    /// </summary>
    public void HardReset()
    {
        foreach (TempleRewardButton reward in rewardButtons)
        {
            reward.DeleteSave();
            reward.gameObject.SetActive(false);
        }
        Reset();
    }

    /// <summary>
    /// Restores a stage statically with no tweens. Example: Init(2) shows the overgrown layer and
    /// chunks 0, 1 and 2 and puts target at targetPositions[3]; Init(-1, true) shows only the
    /// overgrown layer with target at index 0.
    /// </summary>
    public void Init(int stage, bool isStarted = false)
    {
        markedForNew = false;
        currentStage = stage;

        debugStage = -1;
        Reset();

        if (stage > -1 || isStarted)
        {
            templeWaterCover.gameObject.SetActive(false);
            Overgrown.ShowStatic();
            
            // After the last stage there is no next target, so the marker stays where it is.
            if(stage + 1 < targetPositions.Count)
            {
                target.anchoredPosition = targetPositions[stage + 1];
            }
            
            for (int i = 0; i <= currentStage; i++)
            {
                templeChunks[i].ShowStatic();
            }
        }
    }

    /// <summary>
    /// Stepping down resets and statically shows the chunks below customStage; stepping up animates
    /// each step from debugStage to min(customStage, maxStage). Example: debugStage -1, customStage
    /// 2 runs i = -1 (first reveal), 0 and 1, leaving debugStage at 2.
    /// </summary>
    public void SetStageDebug(int stage)
    {
        if (customStage < debugStage)
        {
            Reset();

            if (customStage > -1)
            {
                templeWaterCover.gameObject.SetActive(false);
                Overgrown.ShowStatic();
                for (int i = 0; i < customStage; i++)
                {
                    templeChunks[i].ShowStatic();
                }
            }

            // Mathf.Max keeps the stored value from going below -1, the value that means nothing
            // is revealed.
            debugStage = Mathf.Max(-1, customStage);
        }
        else if (customStage > debugStage)
        {
           
                int loopTo = Mathf.Min(customStage, maxStage);
                for (int i = debugStage; i < loopTo; i++)
                {
                    if (i == -1)
                    {
                        AnimateFirst();
                    }
                    else
                    {
                        AnimateDebug(i);
                    }
                }

                debugStage = loopTo;
            
        }

        // Whichever branch ran, a non-negative stage must not leave the water cover over the
        // overgrown layer.
        if (customStage > -1)
        {
            if (templeWaterCover.gameObject.activeSelf)
            {
                templeWaterCover.gameObject.SetActive(false);
            }
            Overgrown.ShowStatic();
        }
    }

    /// <summary>
    /// Marks the island as new; justShow is recorded only when it wasn't already marked, so the
    /// following AnimateNext clears the mark without zeroing time.
    /// </summary>
    public void JustShow()
    {
        if (!markedForNew)
        {
            justShow = true;
        }
        markedForNew = true;
    }

    public void AnimateNext()
    {
        markedForNew = false;

        if (!justShow)
        {
            time = 0f;
        }

        justShow = false;
    }

    /// <summary>
    /// Advances the debug reveal by one step, playing the first reveal when nothing is shown yet.
    /// </summary>
    public void UpDebug()
    {
        if(debugStage == -1)
        {
            AnimateFirst();
            debugStage++;
            return;
        }
        else
        {
            useDebugStage = true;

            AnimateDebug(debugStage);
            debugStage++;
        }

    }

    /// <summary>
    /// Only records the goal; nothing animates until AnimateStart. A stage of -1 marks the island
    /// new only when forced.
    /// </summary>
    public void SetStage(int stage, bool force = false)
    {
        nextStage = stage;
        Debug.Log("force island?: " + force);
        if (force || stage != -1)
        {
            markedForNew = true;
        }
    }

    /// <summary>
    /// From -1 it plays the first reveal (unless the overgrown chunk is disabled) and becomes 0;
    /// otherwise it steps past the stage already shown, then animates every stage up to nextStage.
    /// Example: -1 with nextStage 2 reveals chunks 0, 1 and 2; 1 with nextStage 3 reveals 2 and 3.
    /// </summary>
    public void AnimateStart()
    {
        if(currentStage == -1)
        {
            if (!Overgrown.isDisabled)
            {
                AnimateFirst();
            }
            currentStage++;

            markedForNew = false;
            if (nextStage == -1)
            {
                return;
            }
        }
        else if (currentStage != 0 || nextStage > 0)
        {
            currentStage++;
        }

        for (int i = currentStage; i <= nextStage; i++)
        {
            Animate(i);
        }

        currentStage = nextStage;
        markedForNew = false;
    }

    public void ResetDebug()
    {
        Reset();
    }

    /// <summary>
    /// Puts the island at stage 0 with the water gone and leaves each chunk's endgame reset, with
    /// the force flag, to the chunk itself.
    /// </summary>
    public void ResetEndgame(bool force = false)
    {
        currentStage = 0;
        templeWaterCover.gameObject.SetActive(false);
        Overgrown.ShowStatic();
        foreach (var item in templeChunks)
        {
            Debug.Log("reset chunk: " + item.ToString());
            item.ResetEndgame(force);
        }
    }

    void AnimateFirst()
    {
        DOVirtual.DelayedCall(waitForPan, StartAnimateFirst);
    }

    /// <summary>
    /// Each call captures its own stage value, so a loop of calls queues one delayed reveal per
    /// stage; StartAnimate then limits the index to below maxStage.
    /// </summary>
    private void Animate(int stage)
    {
        if (stage > 6)
        {
            return;
        }

        if(portals == null)
        {
            portals = new List<GameObject>();
        }

        DOVirtual.DelayedCall(waitForPan, () => {
            StartAnimate(stage);
        });
        
    }

    private bool animatingDebug;

    /// <summary>
    /// The guard checks debugStage, not the stage passed in.
    /// </summary>
    private void AnimateDebug(int stage)
    {
        if (debugStage > maxStage)
        {
            return;
        }

        animatingDebug = true;
        if (portals == null)
        {
            portals = new List<GameObject>();
        }

        DOVirtual.DelayedCall(waitForPan, () => {
            StartAnimate(stage);
        });
    }

    /// <summary>
    /// Fades the water cover alpha from 1 to 0 over a quarter of rainbowDuration (0.25 s at the
    /// default) and then deactivates it, while the overgrown chunk plays its reveal. The portal
    /// spawns rainbowDuration - 0.5 s in (0.5 s by default) and the list is dropped wait2 seconds
    /// after that.
    /// </summary>
    void StartAnimateFirst()
    {
        DOVirtual.Float(1, 0, rainbowDuration * 0.25f, HideWater).OnComplete(() =>
        {
            templeWaterCover.gameObject.SetActive(false);
        });
        
        Overgrown.OnShowStartFirst(debugStage, rainbowDuration, glowDuration, amplitude, rainbowCycles, audioSource, castleMaterial);
        DOVirtual.DelayedCall(rainbowDuration - 0.5f, AnimatePortalFirst).OnComplete(() =>
        {
            DOVirtual.DelayedCall(wait2, () =>
            {
                portals = null;
            });
        });
    }

    /// <summary>
    /// Tween callback: only alpha changes, so the cover keeps its RGB tint while fading.
    /// </summary>
    private void HideWater(float value)
    {
        Color newColor = templeWaterCover.color;
        newColor.a = value;
        templeWaterCover.color = newColor;
    }

    /// <summary>
    /// Indices outside 0 to maxStage - 1 do nothing. The portal appears rainbowDuration +
    /// glowDuration - 1 seconds in, 0.5 s with the defaults. The completion handler is cleared and
    /// set so that, when the delayed call finishes, only the list reset runs, wait2 seconds later.
    /// </summary>
    void StartAnimate(int stage)
    {
        if (stage >= 0 && stage < maxStage) 
        {
            templeChunks[stage].OnShowStart(stage,rainbowDuration, glowDuration, amplitude, rainbowCycles, audioSource, castleMaterial);
            target.anchoredPosition = targetPositions[stage];

            m_PortalTween = DOVirtual.DelayedCall(rainbowDuration + glowDuration - 1, () =>
            {
                AnimatePortal(portalPositions[stage], portalScales[stage]);
            });
            m_PortalTween.onComplete = null;
            m_PortalTween.onComplete += () =>
            {
                DOVirtual.DelayedCall(wait2, () =>
                {
                    portals = null;
                });
            };
        }
    }

    /// <summary>
    /// Makes the water cover opaque white again and resets every chunk; currentStage is left
    /// unchanged, so callers such as Init set it themselves.
    /// </summary>
    public void Reset()
    {
        templeWaterCover.gameObject.SetActive(true);
        templeWaterCover.color = Color.white;
        foreach (TempleChunk item in templeChunks)
        {
            item.ResetChunk();
        }
        Overgrown.ResetChunk();
        debugStage = -1;

        useDebugStage = true;
    }

    public void AnimatePortalFirst()
    {
        AnimatePortal(firstPortalPosition, firstPortalScale);
    }

    /// <summary>
    /// The z scale is 0 because the portal is flat UI; SetAsLastSibling draws it above the chunks.
    /// </summary>
    public void AnimatePortal(Vector2 position,float scale)
    {
        GameObject newPortal = GameObject.Instantiate(portalPrefab, rectTransform);
        (newPortal.transform as RectTransform).anchoredPosition = position;
        (newPortal.transform as RectTransform).localScale = new Vector3(scale,scale,0f);
        newPortal.transform.SetAsLastSibling();
        if (portals == null)
        {
            portals = new List<GameObject>();
        }
        portals.Add(newPortal);
    }

    public void OnClick()
    {
        onClick.Invoke();
    }

    /// <summary>
    /// Builds the paused tap loop, grows the hand to full size over 0.4 s with an OutBack ease
    /// after a 0.5 s delay, and only then starts the loop.
    /// </summary>
    public void Show()
    {
        if (!hidden)
        {
            return;
        }
        BuildTapSequence();
        hidden = false;
        handTransform.gameObject.SetActive(true);
        handTransform.DOScale(1,0.4f).SetEase(Ease.OutBack).SetDelay(0.5f).OnComplete(() =>{        
            sequence.Play();
        });
    }

    /// <summary>
    /// One loop lasts 2 s: press, hold 0.5 s, release, rest 1.5 s. SetLoops(-1) repeats it without
    /// end, and the isInitialized check keeps SetBool off an Animator that isn't ready.
    /// </summary>
    protected void BuildTapSequence()
    {
        sequence = DOTween.Sequence();
        sequence.AppendCallback(() =>
        {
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

    /// <summary>
    /// Kills the scale tween and the loop and sets the hand's scale to zero so the next Show grows
    /// it from nothing; the press is released before the animator object is hidden.
    /// </summary>
    public virtual void Hide()
    {
        if (hidden)
        {
            return;
        }

        hidden = true;
        if (handTransform != null)
        {
            handTransform.DOKill();
        }

        if(sequence != null)
        {
            sequence.Kill();
            sequence = null;
            handTransform.localScale = Vector3.zero;
        }

        if (handAnimator != null)
        {
            handAnimator.SetBool(pressHash, false);
            handAnimator.gameObject.SetActive(false);
        }

    }

    public void RefreshHand()
    {
        if (showHand)
        {
            Show();
        }
        else
        {
            Hide();
        }
    }
}

public class TempleRewardButton : UIBehaviour
{
    [SerializeField]
    Button CollectButton;
    [SerializeField]
    TMPro.TextMeshProUGUI CollectText;
    [SerializeField]
    Image CollectImage;
    [SerializeField]
    RectTransform Bar;
    [SerializeField]
    RectTransform BarBack;
    [SerializeField]
    TMPro.TextMeshProUGUI GoOnlineText;
    [SerializeField]
    TMPro.TextMeshProUGUI amountText;

    string timeLeft;
    /// <summary>
    /// Coral accrued since the last collection, clamped to 0 to MaxAmount by CalculateAmount.
    /// </summary>
    float CurrentAmount = 0;
    const string CORAL_ID = "part_temple_sharp_coral";
    UnityEvent m_OnCoralsChanged;
    bool m_Active = false;
    /// <summary>
    /// Stored as a string under m_Settings.id; elapsed time since this drives the accrual.
    /// </summary>
    System.DateTime lastCollected;
    TempleRewardSettings m_Settings;
    /// <summary>
    /// Cached so the once-per-second tick doesn't allocate a new wait each loop.
    /// </summary>
    WaitForSeconds m_Wait = new WaitForSeconds(1f);

    /// <summary>
    /// While the bar empties after a collection, CalculateAmount is skipped so the emptying tween
    /// owns the bar and text.
    /// </summary>
    private bool m_AnimatingEmpty = false;

    /// <summary>
    /// The button stays non-interactable until the first tick finds more than one coral.
    /// </summary>
    protected override void Awake()
    {
        m_AnimatingEmpty = false;
        base.Awake();

        DriftwoodIsland.Game.OnGameChanged.AddListener(OnGameChanged);
        CollectImage = CollectButton.GetComponent<Image>();
        CollectButton.interactable = false;
    }

    IEnumerator tickCoroutine;
    IEnumerator waitForReady;
    /// <summary>
    /// Ticking starts only once WaitForReady sees the game ready and the button initialized and
    /// activated.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        StartCoroutine(waitForReady = WaitForReady());
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        if (waitForReady == null)
        {
            StartCoroutine(waitForReady = WaitForReady());
        }
    }

    /// <summary>
    /// Clearing the handle lets OnEnable start a fresh wait the next time the object is enabled.
    /// </summary>
    protected override void OnDisable()
    {
        waitForReady = null;
        base.OnDisable();
    }

    protected override void OnDestroy()
    {
        DriftwoodIsland.Game.OnGameChanged.RemoveListener(OnGameChanged);
        base.OnDestroy();
    }

    public void Init(TempleRewardSettings settings, UnityEvent onCoralsChanged)
    {
        m_Settings = settings;
        m_OnCoralsChanged = onCoralsChanged;
    }

    public void Activate()
    {
        m_Active = true;
    }

    /// <summary>
    /// Applies the online or offline layout, loads the saved time and keeps a single tick coroutine
    /// by stopping any earlier one.
    /// </summary>
    void Begin()
    {
        OnGameChanged(false);
        LoadLastTime();
        if (tickCoroutine != null)
        {
            StopCoroutine(tickCoroutine);
        }
        StartCoroutine(tickCoroutine = CollectItems());
    }


    IEnumerator WaitForReady()
    {
        yield return new WaitUntil(() => DriftwoodIsland.Game.IsReady && !string.IsNullOrEmpty(m_Settings.id) && m_Active);

        Begin();
        waitForReady = null;
    }

    /// <summary>
    /// A missing or unparsable saved value is replaced with the current projected time and saved,
    /// so accrual starts from zero.
    /// </summary>
    void LoadLastTime()
    {
        string timestring;

        if (!DriftwoodIsland.Data.Collection.TryGetString(m_Settings.id, out timestring))
        {
            lastCollected = DriftwoodIsland.Data.Hourglass.ProjectedNow;
            Save();
            return;
        }

        if (!System.DateTime.TryParse(timestring, out lastCollected))
        {
            lastCollected = DriftwoodIsland.Data.Hourglass.ProjectedNow;
            Save();
        }

    }

    public void DeleteSave()
    {
        DriftwoodIsland.Data.Collection.TryRemoveString(m_Settings.id);
    }

    /// <summary>
    /// Ignored unless the hourglass is enforced. The new timestamp is set before paying out so the
    /// restarted tick counts from zero, and Save runs last.
    /// </summary>
    public void OnClick()
    {
        if (!DriftwoodIsland.Data.Hourglass.IsEnforced)
        {
            return;
        }

        AudioController.Play("button_click");
        CollectButton.interactable = false;
        lastCollected = DriftwoodIsland.Data.Hourglass.ProjectedNow;
        CollectReward();
        Save();
    }

    /// <summary>
    /// Rounds up, so 12.3 accrued coral pays 13; a locked coral item is unlocked before it is
    /// changed.
    /// </summary>
    public void GainCoral()
    {
        DriftwoodIsland.Data.Item coralItem = DriftwoodIsland.Data.Collection.GetObject<DriftwoodIsland.Data.Item>(CORAL_ID);
        if (coralItem.IsLocked())
        {
            coralItem.Unlock();
        }
        coralItem.Change(new DriftwoodIsland.Data.Change() { current = Mathf.CeilToInt(CurrentAmount) }, DriftwoodIsland.Logic.ResourceChangeType.Gain, "Collect Coral");
        m_OnCoralsChanged?.Invoke();
    }

    /// <summary>
    /// startAmount is captured before CurrentAmount is zeroed so the 1 s emptying tween can count
    /// down from the collected value.
    /// </summary>
    void CollectReward()
    {
        m_AnimatingEmpty = true;
        float startAmount = CurrentAmount;
        DOVirtual.Float(1, 0, 1, (x) => EmptyBar(x, startAmount)).OnComplete(() => { m_AnimatingEmpty = false; });
        GainCoral();
        CurrentAmount = 0;
        if (tickCoroutine != null)
        {
            StopCoroutine(tickCoroutine);
        }
        StartCoroutine(tickCoroutine = CollectItems());
    }

    /// <summary>
    /// Offline, the timestamp stays in memory only.
    /// </summary>
    void Save()
    {
        if (DriftwoodIsland.Data.Hourglass.IsEnforced)
        {
            DriftwoodIsland.Data.Collection.TrySetString(m_Settings.id, lastCollected.ToString());
        }
    }

    /// <summary>
    /// Example: startAmount 30, MaxAmount 30, value 0.5 shows "15 / 30" and a half-width bar.
    /// </summary>
    void EmptyBar(float value, float startAmount)
    {
        amountText.text = string.Format("{0} / {1}", Mathf.Floor(startAmount * value), m_Settings.MaxAmount);
        Bar.anchorMax = new Vector2(Mathf.Floor(startAmount * value * 100f / m_Settings.MaxAmount) / 100f, Bar.anchorMax.y);
    }

    /// <summary>
    /// Returns early until the game is ready. Without an enforced hourglass it hides the bar and
    /// button, shows a localized go-online text and stops ticking; otherwise it restores the bar
    /// and button and restarts ticking, but only on an object active in the hierarchy, where a
    /// coroutine can start.
    /// </summary>
    void OnGameChanged(bool change)
    {
        if (!DriftwoodIsland.Game.IsReady)
        {
            return;
        }

        if (!DriftwoodIsland.Data.Hourglass.IsEnforced)
        {
            if (BarBack.gameObject.activeSelf)
            {
                BarBack.gameObject.SetActive(false);
            }
            CollectButton.interactable = false;
            if (CollectButton.gameObject.activeSelf)
            {
                CollectButton.gameObject.SetActive(false);
            }
            if (!GoOnlineText.gameObject.activeSelf)
            {
                GoOnlineText.gameObject.SetActive(true);
            }
            GoOnlineText.text = Localization.Get(677);
            if (tickCoroutine != null)
            {
                StopCoroutine(tickCoroutine);
            }
            return;
        }
        if (!BarBack.gameObject.activeSelf)
        {
            BarBack.gameObject.SetActive(true);
        }
        if (!CollectButton.gameObject.activeSelf)
        {
            CollectButton.gameObject.SetActive(true);
        }
        if (GoOnlineText.gameObject.activeSelf)
        {
            GoOnlineText.gameObject.SetActive(false);
        }
        CollectButton.interactable = true;
        if (tickCoroutine != null)
        {
            StopCoroutine(tickCoroutine);
        }
        if (gameObject.activeInHierarchy)
            StartCoroutine(tickCoroutine = CollectItems());
    }

    /// <summary>
    /// Runs once per second; collecting is allowed only when more than one coral has accrued.
    /// </summary>
    IEnumerator CollectItems()
    {
        while (true)
        {
            if (!m_AnimatingEmpty)
            {
                CalculateAmount();
            }
            CollectButton.interactable = CurrentAmount > 1;
            yield return m_Wait;
        }
    }

    /// <summary>
    /// Example: MaxAmount 30 at 1/30 per second after 450 s gives 15, a time left of (30 - 15) × 30
    /// = 450 s and a bar width of floor(15 × 100 / 30) / 100 = 0.5.
    /// </summary>
    private void CalculateAmount()
    {
        double span = (DriftwoodIsland.Data.Hourglass.ProjectedNow - lastCollected).TotalSeconds;
        CurrentAmount = Mathf.Max(0, Mathf.Min(m_Settings.MaxAmount, (float)span * (m_Settings.AmountPerSecond)));
        System.TimeSpan timeLeftInSeconds = new System.TimeSpan(0, 0, (int)((m_Settings.MaxAmount - CurrentAmount) / m_Settings.AmountPerSecond));
        timeLeft = DriftwoodIsland.DisplayUtil.ToString(timeLeftInSeconds, false, true, true);
        Bar.anchorMax = new Vector2(Mathf.Floor(CurrentAmount * 100f / m_Settings.MaxAmount) / 100f, Bar.anchorMax.y);
        // The label alternates in 10 s halves of each 20 s cycle, counted on the seconds component
        // of the elapsed time: amount when the remainder is 10 to 19, time left otherwise, and
        // always the amount once full.
        if (Mathf.Abs((lastCollected - DriftwoodIsland.Data.Hourglass.ProjectedNow).Seconds) % 20 > 9 &&
                CurrentAmount < m_Settings.MaxAmount)
        {
            amountText.text = string.Format(
                   "{0} / {1}",
                   Mathf.FloorToInt(CurrentAmount),
                   Mathf.Floor(m_Settings.MaxAmount));
        }
        else if (CurrentAmount >= m_Settings.MaxAmount)
        {
            amountText.text = string.Format(
                  "{0} / {1}",
                  Mathf.FloorToInt(CurrentAmount),
                  Mathf.Floor(m_Settings.MaxAmount));
        }
        else
        {
            amountText.text = timeLeft;
        }
        // Because the amount is clamped to MaxAmount, equality holds once full and ticking stops
        // until the next collection or game change restarts it.
        if (tickCoroutine != null && CurrentAmount == m_Settings.MaxAmount)
        {
            StopCoroutine(tickCoroutine);
        }
        CollectText.text = Localization.Get(343);
    }
}

public class LogbookAddon<T> : UIBehaviour, ILogbookAddon
{
    private T data;

    //Called when this new addon has been activated
    public T Data
    {
        get
        {
            return data;
        }
        set
        {
            data = value;
            UpdateAddon();
        }
    }

    //Called when there has been change, when it should update
    public virtual void UpdateAddon()
    {

    }

    //Called when all data is being removed
    public virtual void Cleanup()
    {

    }
}

namespace DriftwoodIsland
{
    /// <summary>
    /// Gives the event a concrete type that passes the clicked button to its listeners.
    /// </summary>
    public class LogbookButtonEvent : UnityEvent<LogbookButton>
    {

    }

    public class LogbookButton : UIBehaviour
    {
        [HeaderAttribute("References")]
        [SerializeField]
        private TMPro.TextMeshProUGUI textField;
        [SerializeField]
        private Image buttonImage;

        [HeaderAttribute("Button skins")]
        [SerializeField]
        private Sprite spriteDefault;
        [SerializeField]
        private Sprite spriteFight;
        [SerializeField]
        private Sprite spriteEscape;
        [SerializeField]
        private Sprite spriteClose;
        [SerializeField]
        private Sprite spriteDisabled;
        [SerializeField]
        private Sprite spriteCost;

        private StoryChoice data;
        public LogbookButtonEvent OnClick = new LogbookButtonEvent();

        public StoryChoice Data
        {
            get
            {
                return data;
            }
            set
            {
                data = value;
                UpdateLook();
            }
        }

        /// <summary>
        /// Null data is ignored. The sprite goes into overrideSprite so the image's own sprite
        /// stays untouched, types without a case fall back to the default skin, and the layout is
        /// rebuilt at once so the button fits its new text this frame.
        /// </summary>
        private void UpdateLook()
        {
            if (data == null)
            {
                return;
            }
            switch (data.look.Type)
            {
                case ChoiceType.End:
                    buttonImage.overrideSprite = spriteClose;
                    break;
                case ChoiceType.Fight:
                    buttonImage.overrideSprite = spriteFight;
                    break;
                case ChoiceType.Escape:
                    buttonImage.overrideSprite= spriteEscape;
                           break;
                case ChoiceType.Disabled:
                    buttonImage.overrideSprite = spriteDisabled;
                    break;
                case ChoiceType.Default:
                    buttonImage.overrideSprite = spriteDefault;
                    break;
                default:
                    buttonImage.overrideSprite = spriteDefault;

                    break;
            }
            textField.text = data.look.RefinedText;

            LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
        }

        /// <summary>
        /// The look is refreshed before the disabled check; a disabled choice plays no sound and
        /// raises no event, and other clicks pass this button to the listeners.
        /// </summary>
        public void OnButtonClick()
        {
            UpdateLook();
            if (data.HasFlag(ChoiceType.Disabled))
            {
                return;
            }
            AudioController.Play("button_click");
            OnClick.Invoke(this);
           

        }
    }

}
