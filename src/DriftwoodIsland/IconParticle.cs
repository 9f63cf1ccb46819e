using PathologicalGames;
using UnityEngine;
using UnityEngine.UI;

namespace DriftwoodIsland
{
	/// <summary>
	/// An icon that flies from one point to another along a curve bent through a side point (an offset
	/// from the middle of the way), after a delay; on arrival it plays the gain sound and goes back to
	/// the pool. Boxed icons (items that are not resources) show their box behind the icon.
	/// </summary>
	public class IconParticle : MonoBehaviour
	{
		private const string PREFAB = "IconParticle";

		[SerializeField]
		private Image icon;

		[SerializeField]
		private GameObject box;

		[SerializeField]
		private float duration = 1f;

		private Vector3 from;
		private Vector3 through;
		private Vector3 to;
		private float delay;
		private float time;

		public static IconParticle Spawn(RectTransform parent, Sprite sprite, Vector3 from, Vector3 to, Vector2 through, float delay, bool boxed)
		{
			IconParticle particle = PoolManager.Pools["views"].Spawn(PREFAB, parent).GetComponent<IconParticle>();
			particle.Init(sprite, from, to, through, delay, boxed);
			return particle;
		}

		private void Init(Sprite sprite, Vector3 from, Vector3 to, Vector2 through, float delay, bool boxed)
		{
			icon.overrideSprite = sprite;
			DisplayUtil.SetNativeSizeFromSprite(icon, icon.overrideSprite);
			box.SetActive(boxed);

			this.from = from;
			this.to = to;
			this.through = (from + to) * 0.5f + (Vector3)through;
			this.delay = delay;
			this.time = 0f;

			transform.position = from;
			icon.enabled = delay <= 0f;
		}

		private void Update()
		{
			if (delay > 0f)
			{
				delay -= Time.deltaTime;
				if (delay > 0f)
				{
					return;
				}
				icon.enabled = true;
			}

			time += Time.deltaTime;
			float t = duration > 0f ? Mathf.Clamp01(time / duration) : 1f;
			float u = 1f - t;
			transform.position = u * u * from + 2f * u * t * through + t * t * to;

			if (t >= 1f)
			{
				AudioController.Play("resource_add");
				PoolManager.Pools["views"].Despawn(transform);
			}
		}
	}
}
