/*
 * Captures a share image. Snapshot enlarges targetFull by fixed margins around the requested
 * content size and forces its layout. It then takes a camera snapshot at that full size and hands
 * the texture and the content rectangle to the caller.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ShareSnapshot : MonoBehaviour {

	public CameraSnapshot cameraSnapshot;
	public RectTransform targetPreview;  // for preview
	public RectTransform targetFull;     // full
	Rect size;
	int top = 52;
	int bottom = 300;
	int left = 56;
	int right = 52;

	public void Snapshot(int width, int height, Action<ShareSnapshotData> callback)
	{
		// With width 600 and height 400, the full size is 600+56+52 = 708 by 400+52+300 = 752.
		int fullWidth = width + left + right;
		int fullHeight = height + top + bottom;
		targetFull.sizeDelta = new Vector2 (fullWidth, fullHeight);
		// update layout
		targetFull.ForceUpdateRectTransforms ();
		this.cameraSnapshot.TakeSnapshot(fullWidth,fullHeight, 1, delegate(Texture2D tex) {
			ShareSnapshotData data = new ShareSnapshotData ();
			data.texture = tex;
			// For the 600 by 400 example this gives Rect(52, 300, 600, 400), offset by the right
			// and bottom margins.
			data.preview = new Rect(right, bottom, width, height);
			callback(data);
		});
	}
}
/// <summary>
/// Holds the result of one Snapshot call, passed to its callback.
/// </summary>
public class ShareSnapshotData{
	// This image
	public Texture2D texture;
	// This rect is actual picture content
	public Rect preview;
}
