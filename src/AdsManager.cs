using UnityEngine;
using System.Collections;
using UnityEngine.Events;

public class AdEvent : UnityEvent<AdInfo>
{
    
}

public class AdsManager : MonoBehaviour
{
    private static AdsManager _instance;
    protected GameObject _caller;
    public AdEvent OnVideoCompleted = new AdEvent();
    public AdEvent OnVideoAddReward = new AdEvent();
    private bool _videoInited;
    private string _context;
    private string _reward;

    private static bool initRequest = false;

    void Awake()
    {
        #if !UNITY_EDITOR && UNITY_IOS
        Debug.Log("<color=red>AdsManager Awake</color>");
        #endif
    }

    void Start()
    {
        if (_instance != null)
        {
            return;
        }

        _instance = this;

        DontDestroyOnLoad(gameObject);

        Init();
    }

    public static void Init()
    {
        #if !UNITY_EDITOR && UNITY_IOS
        Debug.Log("<color=red>AdsManager Init</color>");
        #endif

        initRequest = true;

        if(_instance == null)
        {
            return;
        }

        if(!Application.RequestAdvertisingIdentifierAsync((string advertisingId, bool trackingEnabled, string error) =>
        {
            #if !UNITY_EDITOR && UNITY_IOS 
            Debug.Log("<color=red>Advertising ID: "+ advertisingId +"\n"+ "limit Ad tracking: " + trackingEnabled +(string.IsNullOrEmpty(error) ? "" : ", "+ error) + "</color>"); 
            #endif
            
            _instance.InitInternal(advertisingId);
        } ))
        {
            _instance.InitInternal(SystemInfo.deviceUniqueIdentifier);
        }
    }

    public static AdsManager instance
    {
        get { return _instance; }
    }

    private void InitInternal(string uid)
    {
        #if !UNITY_EDITOR && UNITY_IOS
        Debug.Log("InitInternal");
        #endif

        if (_instance == null || !initRequest)
        {
            return;
        }

    } 

    void OnApplicationPause(bool isPaused)
    {
        #if !UNITY_EDITOR && UNITY_IOS
        Debug.Log ("AdsManager OnApplicationPause " + isPaused);
        #endif
    }

    void OnEnable()
    {
        #if !UNITY_EDITOR && UNITY_IOS
        Debug.Log ("AdsManager OnEnable");
        #endif
    }

    void OnDisable()
    {
        #if !UNITY_EDITOR && UNITY_IOS
        Debug.Log ("AdsManager OnDisable");
        #endif
    }

    public bool IsVideoAvailable
    {
        get
        {
            return true;
        }
    }

    private System.Action<bool> _callback = null;

    public void ShowVideo(string CONTEXT, string REWARD, System.Action<bool> callback)
    {
        Debug.Log("Show video with callback");
        _callback = callback;
        if (!YomobManager.Instance.isAdReady)
        {
            Debug.Log("Show video with callback undelivered");
            StartCoroutine(DelayedVideoCallback(false));
            return;
        }
        _context = null;
        _reward = REWARD;
        Debug.Log("Show video with callback call show");
        YomobManager.Instance.ShowRewardVideo(CONTEXT);
    }

    IEnumerator DelayedVideoCallback(bool success)
    {
        if (_callback == null)
            yield break;
        yield return null;
        _callback(success);
        _callback = null;
    }

    public void ShowVideo(string CONTEXT, string REWARD, GameObject caller)
    {
        _caller = caller;
        _callback = null;
        if (!YomobManager.Instance.isAdReady)
        {
            OnVideoAddReward.Invoke(new AdInfo
            {
                isReward = false,
                caller = _caller
            });
            return;
        }
        _context = CONTEXT;
        _reward = REWARD;
        YomobManager.Instance.ShowRewardVideo(CONTEXT);
    }

    // Call from YomobManager
    public void RewardedVideoAdEndedEvent()
    {
        Debug.Log("AdsManager RewardedVideoAdEndedEvent");
        if (_callback != null)
        {
            _callback(true);
            _callback = null;
            return;
        }
        if (_caller != null)
            OnVideoAddReward.Invoke(new AdInfo
            {
                isReward = true,
                caller = _caller
            });
        _caller = null;
    }

    public void ShowTestVideo()
    {
        if (!IsVideoAvailable)
        {       
            Debug.Log("no video available");
            OnVideoAddReward.Invoke(new AdInfo
                {
                    isReward = false,
                    caller = _caller
                });
            return;
        }

        _context = "Test button";
        _reward = "none";

        Debug.Log("Show test video");
    }
}
