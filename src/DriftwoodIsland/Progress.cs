/*
 * Shows an AsyncOperation's progress by scaling a RectTransform's width. Awake stores the bar's
 * full size and the static instance, Animate starts tracking an operation, and Update keeps the
 * width in step until the operation is done, then turns the camera off.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DriftwoodIsland
{
  public class Progress : MonoBehaviour
  {
    [SerializeField]
    protected Camera targetCamera;
    [SerializeField]
    protected Canvas targetCanvas;
    [SerializeField]
    protected RectTransform targetProgress;
    private static Progress instance;
    private Vector2 sizeDelta;
    private AsyncOperation asyncOperation;

    private void Awake()
    {
      Progress.instance = this;
      // The size from the editor is kept as the 100% reference. For example, with a full width of
      // 400, progress 0.5 gives a width of 200.
      this.sizeDelta = this.targetProgress.sizeDelta;
    }

    /// <summary>
    /// Requires Awake to have run, since the instance is used without a null check.
    /// </summary>
    public static void Animate(AsyncOperation operation)
    {
      Progress.instance.asyncOperation = operation;
      Progress.instance.targetCamera.enabled = true;
      Progress.instance.targetProgress.sizeDelta = new Vector2(operation.progress * Progress.instance.sizeDelta.x, Progress.instance.sizeDelta.y);
    }

    protected void Update()
    {
      if (this.asyncOperation != null && (double) this.asyncOperation.progress < 1.0)
        this.targetProgress.sizeDelta = new Vector2(this.sizeDelta.x * this.asyncOperation.progress, this.sizeDelta.y);
      else
      {
        // Progress of 1 alone isn't enough; tracking stops and the camera turns off only once
        // isDone is true.
        if (this.asyncOperation == null || !this.asyncOperation.isDone)
          return;
        this.asyncOperation = (AsyncOperation) null;
        this.targetCamera.enabled = false;
      }
    }
  }
}
