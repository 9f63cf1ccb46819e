// Stands in for the Unity engine (part: Sprite: a named blank image with its rect).
namespace UnityEngine
{
	public sealed class Sprite : Object
	{
		[SerializeField] private Texture2D m_Texture;
		[SerializeField] private Rect m_Rect = new Rect(0f, 0f, 100f, 100f);
		[SerializeField] private Vector2 m_Pivot = new Vector2(50f, 50f);

		// Blank sprites share one blank atlas texture.
		private static readonly Texture2D blankAtlas = new Texture2D(1024, 1024) { name = "blank atlas" };

		public Sprite() { }

		public Texture2D texture => m_Texture != null ? m_Texture : blankAtlas;
		public Rect rect => m_Rect;
		public Vector2 pivot => m_Pivot;
		public Rect textureRect => m_Rect;

		// A blank sprite is one quad: its corners in units (100 pixels a unit) around the pivot, and their UVs.
		public Vector2[] vertices
		{
			get
			{
				float x0 = -m_Pivot.x / 100f, y0 = -m_Pivot.y / 100f, x1 = (m_Rect.width - m_Pivot.x) / 100f, y1 = (m_Rect.height - m_Pivot.y) / 100f;
				return new[] { new Vector2(x0, y0), new Vector2(x0, y1), new Vector2(x1, y1), new Vector2(x1, y0) };
			}
		}

		public Vector2[] uv => new[] { new Vector2(0f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(1f, 0f) };
		public ushort[] triangles => new ushort[] { 0, 1, 2, 2, 3, 0 };

		public Bounds bounds => new Bounds(new Vector3((m_Rect.width / 2f - m_Pivot.x) / 100f, (m_Rect.height / 2f - m_Pivot.y) / 100f, 0f), new Vector3(m_Rect.width / 100f, m_Rect.height / 100f, 0f));
	}
}
