using UnityEngine;

namespace DriftwoodIsland
{
	/// <summary>
	/// A blob distortion over what the map camera shows: started at a point of the screen, it runs its
	/// material's progress from 0 to 1 over the given time, then switches itself off.
	/// </summary>
	[RequireComponent(typeof(Camera))]
	public class ImageEffectDistort : MonoBehaviour
	{
		[SerializeField]
		private Material material;

		private float duration;
		private float time;

		public void StartIt(Vector2 screenPoint, float duration)
		{
			this.duration = duration;
			this.time = 0f;
			material.SetVector("_Center", new Vector4(screenPoint.x, screenPoint.y, 0f, 0f));
			material.SetFloat("_Progress", 0f);
			enabled = true;
		}

		private void Update()
		{
			time += Time.deltaTime;
			float progress = duration > 0f ? Mathf.Clamp01(time / duration) : 1f;
			material.SetFloat("_Progress", progress);
			if (progress >= 1f)
			{
				enabled = false;
			}
		}
	}
}
