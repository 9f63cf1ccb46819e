/*
 * Drives a staged castle reveal built from a base castle image and a list of CastleChunk pieces.
 * Stage 1 is the base image, and stage n of 2 or more is castleChunks[n - 2]. Callers set a target
 * with SetStage or JustShow and then call AnimateNext, which starts a timer read by Update and by
 * the AnimatePortal coroutine. After waitForPan seconds, Update starts the reveal on the pieces
 * between the current and target stage and adopts the target. AnimatePortal spawns portal effects
 * timed to the chunks' sprite swap. Init, OnStateChange and Reset rebuild the static look from
 * saved progress without animation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

using DriftwoodIsland.Data;

public class DamselIsleView : MonoBehaviour
{
    [HideInInspector]
    public RectTransform rectTransform
    {
        get { return transform as RectTransform; }
    }

    public bool restart1 = false;
    bool animatingDebug = false;

    [Header("chunk view settings")]
    [SerializeField]
    Image castleCover;
    [SerializeField]
    Image CastleImage;
    [SerializeField]
    List<CastleChunk> castleChunks;

    [HideInInspector]
    public bool markedForNew = false;
    bool justShow = false;

    public int currentStage = 0;
    int nextStage = 0;
    bool animating = false;

    float time;

    [Header("chunk animation")]
    [SerializeField]
    GameObject portalPrefab;
    [SerializeField]
    AudioSource audioSource;

    [SerializeField]
    Material castleMaterial;
    /// <summary>
    /// Portal positions and scales are indexed by the stage being left, so reaching stage s + 1
    /// uses entry s.
    /// </summary>
    List<Vector2> portalPositions = new List<Vector2> { new Vector2(16, 11), new Vector2(-32, -14), new Vector2(4.5f, -4), new Vector2(49, -9.5f), new Vector2(55.5f, 25f), new Vector2(-32, 36f), new Vector2(19, 46), new Vector2(19, 66)};
    List<float> portalScales = new List<float> { 2, 1, 1, 1, 1, 1, 1, 1 };
    Vector3 slotPosition = Vector3.zero;
    float size = 32;

    float wait1, wait2;
    float waitForPan = 1;

    [Range(0, 10)]
    [SerializeField]
    public float amplitude = 5;

    [Range(0, 5)]
    [SerializeField]
    public float rainbowDuration = 1;

    [Range(0, 5)]
    [SerializeField]
    public float glowDuration = 0.5f;

    [Range(0, 10)]
    [SerializeField]
    public float rainbowCycles = 2;

    // debug vars & methods
    int debugStage = -1;
    bool useDebugStage = false;

    #region init & update

    /// <summary>
    /// Restores the view from saved data: Reset hides every chunk, and if the event was shown on
    /// tease or is completed, the pieces for stages 2 through stage are shown finished. The portal
    /// hold time wait2 is set here.
    /// </summary>
    public void Init(int stage, LiveEventSaveData data)
    {
        Refresh();

        markedForNew = false;
        animating = false;
        currentStage = stage;
        restart1 = false;

        debugStage = -1;

        wait2 = 3;

        Reset(data.IsStarted);

        if (data.IsShownOnTease || data.IsCompleted)
        {
            if (castleCover.gameObject.activeSelf && currentStage > 0)
                castleCover.gameObject.SetActive(false);

            // currentStage 4 gives indices 0 to 2, the pieces for stages 2, 3 and 4.
            for(int i=0; i<currentStage-1; i++)
            {
                if (i >= castleChunks.Count || i<0)
                    break;

                if (!castleChunks[i].gameObject.activeSelf)
                {
                    castleChunks[i].gameObject.SetActive(true);
                    castleChunks[i].Switch();
                }                                
            }
        }        
    }    

    void Refresh()
    {
    }

    /// <summary>
    /// A target is recorded only when it is higher than the shown stage and below 9; it appears on
    /// the next AnimateNext.
    /// </summary>
    public void SetStage(int stage)
    {
        if (stage > currentStage && stage < 9)
        {
            nextStage = stage;
            markedForNew = true;
        }
    }

    /// <summary>
    /// if needed - just shows stage 
    /// and doesn't animate
    /// </summary>
    public void JustShow()
    {
        // If JustShow comes before any SetStage, the next AnimateNext skips the animation; if a
        // stage was already marked, the animation still runs.
        if (!markedForNew)
            justShow = true;

        markedForNew = true;
    }

    /// <summary>
    /// Consumes the mark. Unless justShow was set, it resets the shared timer and starts both the
    /// Update reveal and the portal coroutine.
    /// </summary>
    public void AnimateNext()
    {
        markedForNew = false;
        if (!justShow)
        {
            animating = true;
            time = 0;

            StartCoroutine(AnimatePortal());
        }

        justShow = false;
    }

    /// <summary>
    /// Inspector debug path, set off by restart1: replays a reveal for debugStage, which cycles
    /// through 0 to 7, with the cover shown and the base image hidden.
    /// </summary>
    void AnimateDebug()
    {
        castleCover.gameObject.SetActive(true);
        CastleImage.gameObject.SetActive(false);

        debugStage++;

        if (debugStage > 7)
            debugStage = 0;

        animatingDebug = true;
        useDebugStage = true;
        time = 0;
        StartCoroutine(AnimatePortal());        
    }

    void Update()
    {
        if(restart1)
        {
            restart1 = false;
            AnimateDebug();
        }
        if(animatingDebug)
        {
            if (time > waitForPan)
            {
                if (castleCover.gameObject.activeSelf)
                    castleCover.gameObject.SetActive(false);

                if (debugStage > 0 && debugStage<8)
                {
                    castleChunks[debugStage-2].OnShowStart(debugStage-2, rainbowDuration, glowDuration, amplitude, rainbowCycles, audioSource, castleMaterial);
                }                                   
                else
                    CastleImage.GetComponent<CastleChunk>().OnShowStart(0, rainbowDuration, glowDuration, amplitude, rainbowCycles, audioSource, castleMaterial);

                animatingDebug = false;   
            }

            time += Time.deltaTime;
        }
        if (animating)
        {
            if(time > waitForPan)
            {
                if(nextStage == 1)
                {
                    if (castleCover.gameObject.activeSelf && time > 0.3f)
                        castleCover.gameObject.SetActive(false);
                    CastleImage.GetComponent<CastleChunk>().OnShowStart(1, rainbowDuration, glowDuration, amplitude, rainbowCycles, audioSource, castleMaterial);
                }
                else
                {
                    // currentStage 2 and nextStage 4 start castleChunks[1] and [2], the pieces for
                    // stages 3 and 4.
                    int fullDeltaJ = nextStage - currentStage;                

                    for (int i=0; i< fullDeltaJ; i++)
                    {
                        int skinIdx = currentStage + i - 1;

                        if (skinIdx >= castleChunks.Count || skinIdx<0)
                        break;

                        castleChunks[skinIdx].OnShowStart(skinIdx, rainbowDuration, glowDuration, amplitude, rainbowCycles, audioSource, castleMaterial);
                    }
                }
                
                // This runs once per AnimateNext, because clearing animating stops the reveal from
                // being restarted on the next frame.
                currentStage = nextStage;
                animating = false;               
            }

            time += Time.deltaTime;
        }
    }

    /// <summary>
    /// Once started, the cover goes away if any stage is reached; Active shows finished pieces up
    /// to currentStage, and Waiting or None hides them all. Completion shows every piece finished.
    /// </summary>
    public void OnStateChange(DamselStateType state, bool isStarted, bool isCompleted)
    {        
        if (isStarted)
        {
            if (castleCover.gameObject.activeSelf && currentStage > 0)
                castleCover.gameObject.SetActive(false);

            if (state == DamselStateType.Active)
            {
                for (int i = 0; i < currentStage - 1; i++)
                {
                    if (i >= castleChunks.Count || i < 0)
                        break;

                    if (!castleChunks[i].gameObject.activeSelf)
                    {
                        castleChunks[i].gameObject.SetActive(true);
                        castleChunks[i].Switch();
                    }
                }
            }
            else if (state == DamselStateType.Waiting || state == DamselStateType.None)
                Reset(isStarted);            
        }        

        if(isCompleted)
        {
            foreach(CastleChunk chunk in castleChunks)
            {
                if (!chunk.gameObject.activeSelf)
                    chunk.gameObject.SetActive(true);

                chunk.Switch();
            }
        }

        Refresh();
    }

    #endregion

    /// <summary>
    /// Hides and resets every chunk and drops any pending target; the cover and base image change
    /// only when the event has not started.
    /// </summary>
    public void Reset(bool isStarted)
    {
        if(!isStarted)
        {
            castleCover.gameObject.SetActive(true);
            CastleImage.gameObject.SetActive(false);
        }

        foreach (CastleChunk chunk in castleChunks)
        {
            chunk.ResetChunk();
            chunk.gameObject.SetActive(false);
        }
            
        nextStage = 0;
        markedForNew = false;
    }

    public IEnumerator AnimatePortal()
    {
        int delta = nextStage - currentStage;
        // Copied because Update overwrites currentStage after waitForPan, before this coroutine
        // places the portals.
        int currentTmp = currentStage;

        GameObject cloudPrefab = Resources.Load<GameObject>("CloudAnimation");
        if (cloudPrefab == null) yield break;

        // Puts the portals 0.5 s before the sprite swap, which happens at waitForPan +
        // rainbowDuration + glowDuration / 2; the defaults give 1 + 1 + 0.25 - 0.5 = 1.75 s.
        wait1 = waitForPan + rainbowDuration + glowDuration / 2 - 0.5f;

        yield return new WaitForSeconds(wait1);

        List<GameObject> portal = new List<GameObject>();

        for (int k = 0; k < delta; k++)
        {
            portal.Add(Instantiate(portalPrefab, rectTransform));
        }

        if (portal == null)
            yield break;

        List<float> scaleFactor = new List<float>();

        if(useDebugStage)
        {
            (portal[0].transform as RectTransform).anchoredPosition = portalPositions[debugStage];
            scaleFactor.Add(portalScales[debugStage]);
            useDebugStage = false;
        }
        else
        {
            for (int i = 0; i < portal.Count; i++)
            {
                if (currentTmp + i >= portalScales.Count)
                    break;

                (portal[i].transform as RectTransform).anchoredPosition = portalPositions[currentTmp + i];
                scaleFactor.Add(portalScales[currentTmp + i]);
            }
        }
        

        for (int i = 0; i < portal.Count; i++)
        {
            (portal[i].transform as RectTransform).localScale = new Vector3(scaleFactor[i], scaleFactor[i], 0);
            // As the last sibling, each portal draws above the castle images.
            portal[i].transform.SetAsLastSibling();
        }

        yield return new WaitForSeconds(wait2);

        portal = null;

        yield return null;
    }
}
