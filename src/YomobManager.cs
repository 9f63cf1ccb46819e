/*
 * Wraps TGSDK ad playback: Start initializes and preloads ads, assigns the SDK callbacks and fills
 * a map from in-game placement names to TGSDK scene IDs. isAdReady turns true when a reward video
 * loads and false once an ad shows, and AdsManager checks it before calling ShowRewardVideo. A
 * closed ad that grants the award is forwarded to AdsManager.RewardedVideoAdEndedEvent.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using Together;

public class PurchaseEvent : UnityEvent<bool, BillingProduct>
{
    
}


public class YomobManager : MonoSingleton<YomobManager>
{
    public Dictionary<string, string> dic = new Dictionary<string, string>();

    public bool isAdReady = false;

    void Start()
    {
        TGSDK.Initialize("YOUR_TGSDK_APP_ID");
        TGSDK.PreloadAd();
        SDKStateListen();
        AddSceneID();
    }

    public void AddSceneID()
    {
        // Dictionary.Add throws on a repeated key, so this must run only once per instance.
        dic.Add("Pirate grind", "YOUR_TGSDK_SCENE_ID_1");
        dic.Add("Shop Screen - Survivors section", "YOUR_TGSDK_SCENE_ID_2");
        dic.Add("FedUp", "YOUR_TGSDK_SCENE_ID_3");
        dic.Add("Steam Engine", "YOUR_TGSDK_SCENE_ID_4");
        dic.Add("Offline resource gain", "YOUR_TGSDK_SCENE_ID_5");
        dic.Add("Bottle Screen", "YOUR_TGSDK_SCENE_ID_6");
    }

    /// <summary>
    /// 展示视频
    /// </summary>
    /// <param name="sceneId"></param>
    public void ShowRewardVideo(string sceneId)
    {
        // Matches the placement name by scanning all entries; an unknown name, or an ad TGSDK
        // reports it cannot show, plays nothing.
        foreach (var scene in dic)
        {
            if (scene.Key == sceneId)
            {
                if (scene.Value != null)
                {
                    // 判断能够展示广告
                    if (TGSDK.CouldShowAd(scene.Value))
                    {
                        TGSDK.ShowAd(scene.Value);
                    }
                }
            }
        }
    }

    public void SDKStateListen()
    {
        /*************** 订阅SDK初始化事件 ***************/
        TGSDK.PreloadAdSuccessCallback = (ret) =>
        {
        };

        TGSDK.PreloadAdFailedCallback = (error) =>
        {
            Debug.LogError("广告配置数据获取失败" + error);
        };

        /*************** 订阅激励广告事件 ***************/
        // 激励广告加载成功回调
        TGSDK.AwardVideoLoadedCallback = (ret) =>
        {
            // Only the reward-video load sets the ready flag; interstitial loads leave it
            // unchanged.
            isAdReady = true;
        };

        TGSDK.InterstitialVideoLoadedCallback = (ret) =>
        {
        };

        TGSDK.InterstitialLoadedCallback = (ret) =>
        {
        };

        // 激励广告播放成功回调
        TGSDK.AdShowSuccessCallback = (scene, name) =>
        {
            isAdReady = false;
        };
        // 激励广告播放失败回调
        TGSDK.AdShowFailedCallback = (scene, name, error) =>
        {
            Debug.LogError("广告播放失败回调" + error);
        };
        // 广告关闭回调
        TGSDK.AdCloseCallback = (scene, name, award) =>
        {
            // Only awarded closes are forwarded; this relies on AdsManager.instance having been
            // set in its Start.
            if (award)
            {
                AdsManager.instance.RewardedVideoAdEndedEvent();
            }
        };
        // 广告点击回调
        TGSDK.AdClickCallback = (scene, name) =>
        {
        };
    }
}
