/*
 * Runs the startup sequence. Awake sets up notifications, language, save settings, audio and
 * shader materials, and registers the static instance. Start fades the splash in, then either
 * loads the "Intro" scene additively or calls ContinueLoading. ContinueLoading starts the game
 * scene's async load with activation held back, and Update drives the loading bar and later lets
 * the scene activate. Show and Hide are static toggles for the loading camera and canvases, and
 * they do nothing until Awake has set the instance.
 */
using DriftwoodIsland.Data;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

namespace DriftwoodIsland
{
    using static DriftwoodIsland.Data.Collection;
  public class Loader : MonoBehaviour
  {
    /// <summary>
    /// Set at the end of Awake. Show and Hide check it for null; SetText and ContinueLoading use it
    /// without a check.
    /// </summary>
    private static Loader instance;
    [SerializeField]
    protected Camera loadingCamera;
    [SerializeField]
    protected RectTransform loadingView;
    [SerializeField]
    protected Canvas canvasBack;
    [SerializeField]
    protected Canvas canvasFront;
    [SerializeField]
    protected Canvas canvasSplash;
    [SerializeField]
    protected Image splashImage;
    [SerializeField]
    protected Image splashContainer;
    [SerializeField]
    protected RectTransform loadingBarRectTransform;
    [SerializeField]
    private TextMeshProUGUI tipsText;
    [SerializeField]
    private Shader complexShader;
    [SerializeField]
    private Shader complexShaderTex;
    [SerializeField]
    private Material complexMaterial;
    [SerializeField]
    private Shader sdfComplexShader;
    [SerializeField]
    private Shader sdfComplexShaderTex;
    [SerializeField]
    private Material sdfComplexMaterial;
    [SerializeField]
    private Texture2D complexShaderLookup;
    [Header("Level")]
    public string levelName;
    [SerializeField]
    protected string scene = string.Empty;
    /// <summary>
    /// Shared between ContinueLoading, which starts it, and Update, which polls it and sets it back
    /// to null once the load is done.
    /// </summary>
    private AsyncOperation asyncOperation;
    [Header("Settings")]
    public bool useIntro = true;
    /// <summary>
    /// Counts frames spent at the 0.9 progress plateau before Update allows activation.
    /// </summary>
    private int delay;

    public static Loader Instance => Loader.instance;

    public void InitTencentBugly()
    {
    }

    private void Awake()
    {
      Notifications.Init();
      Notifications.CancelAllLocalNotifications();
      Notifications.ClearAllNotifications();
      if (Application.platform == RuntimePlatform.IPhonePlayer)
        System.Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");
      Localization.Init();
      // A stored "language" preference wins, then the device locale, then "zh" when both are
      // empty.
      string str = PlayerPrefs.GetString("language", (string) null);
      if (string.IsNullOrEmpty(str))
      {
        str = Localization.GetLocale();
        Debug.Log((object) ("Locale language: " + str));
      }
      if (string.IsNullOrEmpty(str))
        str = "zh";
      Localization.SetLanguage(str, false);
      Application.backgroundLoadingPriority = ThreadPriority.Normal;
      SaveLoadConfig config = new SaveLoadConfig();
      config.UseAutoSave = true;
      config.UseAutoDelete = true;
      config.KeepMax = 5;
      config.Prefix = this.levelName;
      // A non-empty user id replaces the level name as the save prefix, so saves are grouped per
      // user rather than per level.
      if (!string.IsNullOrEmpty(SaveLoad.UserID))
        config.Prefix = SaveLoad.UserID;
      config.Folder = "autosave";
      SaveLoad.Init(config);
      // Only the splash canvas starts visible; ContinueLoading or Show turn the other two canvases
      // on later.
      this.canvasSplash.gameObject.SetActive(true);
      this.canvasBack.gameObject.SetActive(false);
      this.canvasFront.gameObject.SetActive(false);
      // The "sound_toggle" preference defaults to 1, so sound is on unless it was stored as
      // anything other than 1.
      AudioListener.volume = PlayerPrefs.GetInt("sound_toggle", 1) == 1 ? 1f : 0f;
      // Random.Range with ints excludes the upper bound, so one of the 17 entries from 160 to 176
      // is shown.
      this.tipsText.text = Localization.Get(Random.Range(160, 177));
      Debug.Log((object) SystemInfo.graphicsDeviceID);
      Debug.Log((object) SystemInfo.graphicsDeviceName);
      Debug.Log((object) SystemInfo.graphicsDeviceType);
      Debug.Log((object) SystemInfo.graphicsDeviceVendor);
      Debug.Log((object) SystemInfo.graphicsDeviceVendorID);
      Debug.Log((object) SystemInfo.graphicsDeviceVersion);
      bool flag = false;
      if (!string.IsNullOrEmpty(SystemInfo.graphicsDeviceName))
      {
        flag |= SystemInfo.graphicsDeviceName.StartsWith("VideoCore IV");
        flag |= SystemInfo.graphicsDeviceName.StartsWith("GC1000 core");
      }
      // Both materials switch to their textured shader variants and get the same lookup texture,
      // under different property names.
      this.complexMaterial.shader = this.complexShaderTex;
      this.complexMaterial.SetTexture("_LookupTex", (Texture) this.complexShaderLookup);
      this.sdfComplexMaterial.shader = this.sdfComplexShaderTex;
      this.sdfComplexMaterial.SetTexture("_OutlineTex", (Texture) this.complexShaderLookup);
      Loader.instance = this;
    }

    private IEnumerator Start()
    {
      // The splash fades in over 0.5 s, then 1 s more passes, so loading starts about 1.5 s after
      // Start.
      this.splashImage.DOColor(new Color(1f, 1f, 1f, 1f), 0.5f).SetEase<Tweener>(Ease.OutSine);
      yield return (object) new WaitForSeconds(0.5f);
      yield return (object) new WaitForSeconds(1f);
      Scene gameScene = SceneManager.GetSceneByName(this.scene);
      bool showIntro = !SaveLoad.HasSaveGames;
      // The intro plays only when the game scene isn't already loaded, no save exists and useIntro
      // is set; otherwise the loading path runs directly.
      if (!gameScene.isLoaded && showIntro && this.useIntro)
      {
        yield return (object) SceneManager.LoadSceneAsync("Intro", LoadSceneMode.Additive);
        this.loadingCamera.enabled = false;
      }
      else
        yield return (object) this.ContinueLoading();
      this.splashImage.DOColor(new Color(1f, 1f, 1f, 0.0f), 0.5f).SetEase<Tweener>(Ease.OutSine);
      yield return (object) new WaitForSeconds(0.5f);
      this.splashContainer.DOColor(new Color(1f, 1f, 1f, 0.0f), 0.5f).SetEase<Tweener>(Ease.OutSine);
    }

    public IEnumerator ContinueLoading()
    {
      this.loadingCamera.enabled = true;
      this.loadingView.gameObject.SetActive(true);
      this.canvasFront.gameObject.SetActive(true);
      this.canvasBack.gameObject.SetActive(true);
      this.loadingBarRectTransform.anchorMax = new Vector2(0.0f, 1f);
      Scene gameScene = SceneManager.GetSceneByName(this.scene);
      if (!gameScene.isLoaded)
      {
        Loader.Show();
        this.splashImage.DOColor(new Color(1f, 1f, 1f, 0.0f), 0.5f).SetEase<Tweener>(Ease.OutSine);
        yield return (object) new WaitForSeconds(0.5f);
        this.splashContainer.DOColor(new Color(1f, 1f, 1f, 0.0f), 0.5f).SetEase<Tweener>(Ease.OutSine);
        yield return (object) new WaitForSeconds(0.5f);
        this.delay = 0;
        // Activation is held back, so this yield can't finish until Update sets
        // allowSceneActivation. The coroutine depends on Update running alongside it.
        this.asyncOperation = SceneManager.LoadSceneAsync(Loader.instance.scene, LoadSceneMode.Additive);
        this.asyncOperation.allowSceneActivation = false;
        yield return (object) this.asyncOperation;
      }
      else
      {
        this.splashImage.DOColor(new Color(1f, 1f, 1f, 0.0f), 0.5f).SetEase<Tweener>(Ease.OutSine);
        yield return (object) new WaitForSeconds(0.5f);
        this.splashContainer.DOColor(new Color(1f, 1f, 1f, 0.0f), 0.5f).SetEase<Tweener>(Ease.OutSine);
        yield return (object) new WaitForSeconds(0.5f);
        Loader.Hide();
      }
      // Waits one extra frame so the caller's next step runs on the frame after the load or the
      // Hide.
      yield return (object) null;
    }

    private void Update()
    {
      if (this.asyncOperation == null)
        return;
      if (!this.asyncOperation.isDone)
      {
        // With activation held back, Unity stops progress at 0.9. The 0.89 check catches that
        // plateau despite float rounding.
        if ((double) this.asyncOperation.progress >= 0.889999985694885)
        {
          // The pre-increment makes activation happen on the sixth frame at the plateau, after
          // which the counter resets.
          if (++this.delay > 5)
          {
            this.delay = 0;
            this.asyncOperation.allowSceneActivation = true;
          }
        }
        // Progress is rescaled so 0.9 fills the bar. The bar moves at most 0.1 per frame: for
        // example, at progress 0.45 the target is 0.5, and a bar starting at 0 reaches it in 5
        // frames.
        this.loadingBarRectTransform.anchorMax = Vector2.MoveTowards(this.loadingBarRectTransform.anchorMax, new Vector2(Mathf.Clamp01(this.asyncOperation.progress / 0.9f), 1f), 0.1f);
      }
      else
        this.asyncOperation = (AsyncOperation) null;
    }

    public static void SetText(string text) => Loader.instance.tipsText.text = text;

    /// <summary>
    /// Resets the bar to zero width and shows the camera and both canvases. The loading view itself
    /// isn't activated here.
    /// </summary>
    public static void Show()
    {
      if ((Object) Loader.instance == (Object) null)
        return;
      Loader.instance.loadingBarRectTransform.anchorMax = new Vector2(0.0f, 1f);
      Loader.instance.loadingCamera.enabled = true;
      Loader.instance.canvasFront.gameObject.SetActive(true);
      Loader.instance.canvasBack.gameObject.SetActive(true);
    }

    /// <summary>
    /// Hides the camera and the loading view but leaves both canvases active.
    /// </summary>
    public static void Hide()
    {
      if ((Object) Loader.instance == (Object) null)
        return;
      Loader.instance.loadingCamera.enabled = false;
      Loader.instance.loadingView.gameObject.SetActive(false);
    }
  }
}
