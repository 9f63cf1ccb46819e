using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Takes a picture of what its camera sees: renders the camera into a texture of the asked size
/// (times the scale) at the end of the frame, and hands the picture to the callback.
/// </summary>
[RequireComponent(typeof(Camera))]
public class CameraSnapshot : MonoBehaviour
{
	private Camera snapshotCamera;

	private void Awake()
	{
		snapshotCamera = GetComponent<Camera>();
	}

	public void TakeSnapshot(int width, int height, int scale, Action<Texture2D> callback)
	{
		scale = Mathf.Max(1, scale);
		StartCoroutine(Take(width * scale, height * scale, callback));
	}

	private IEnumerator Take(int width, int height, Action<Texture2D> callback)
	{
		yield return new WaitForEndOfFrame();

		width = Mathf.Max(1, width);
		height = Mathf.Max(1, height);

		RenderTexture target = new RenderTexture(width, height, 24);
		RenderTexture previousTarget = snapshotCamera.targetTexture;
		RenderTexture previousActive = RenderTexture.active;

		snapshotCamera.targetTexture = target;
		snapshotCamera.Render();
		RenderTexture.active = target;

		Texture2D picture = new Texture2D(width, height, TextureFormat.ARGB32, false);
		picture.ReadPixels(new Rect(0, 0, width, height), 0, 0, false);
		picture.Apply(false);

		snapshotCamera.targetTexture = previousTarget;
		RenderTexture.active = previousActive;
		target.Release();

		if (callback != null)
		{
			callback(picture);
		}
	}
}
