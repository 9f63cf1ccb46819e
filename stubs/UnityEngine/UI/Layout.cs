// Stands in for the Unity engine (part: UnityEngine.UI layout, masks, scaler and mesh effects: they keep their values; no layout
// pass and no mesh building run).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class LayoutElement : UIBehaviour
	{
		private bool m_IgnoreLayout;
		private float m_MinWidth = -1f;
		private float m_MinHeight = -1f;
		private float m_PreferredWidth = -1f;
		private float m_PreferredHeight = -1f;
		private float m_FlexibleWidth = -1f;
		private float m_FlexibleHeight = -1f;

		public virtual bool ignoreLayout { get => m_IgnoreLayout; set => m_IgnoreLayout = value; }
		public virtual float minWidth { get => m_MinWidth; set => m_MinWidth = value; }
		public virtual float minHeight { get => m_MinHeight; set => m_MinHeight = value; }
		public virtual float preferredWidth { get => m_PreferredWidth; set => m_PreferredWidth = value; }
		public virtual float preferredHeight { get => m_PreferredHeight; set => m_PreferredHeight = value; }
		public virtual float flexibleWidth { get => m_FlexibleWidth; set => m_FlexibleWidth = value; }
		public virtual float flexibleHeight { get => m_FlexibleHeight; set => m_FlexibleHeight = value; }
	}

	public abstract class LayoutGroup : UIBehaviour
	{
		private RectOffset m_Padding = new RectOffset();

		public RectOffset padding { get => m_Padding; set => m_Padding = value; }
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		private float m_Spacing;

		public float spacing { get => m_Spacing; set => m_Spacing = value; }
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

	public class GridLayoutGroup : LayoutGroup
	{
		private Vector2 m_CellSize = new Vector2(100f, 100f);
		private Vector2 m_Spacing = Vector2.zero;

		public Vector2 cellSize { get => m_CellSize; set => m_CellSize = value; }
		public Vector2 spacing { get => m_Spacing; set => m_Spacing = value; }
	}

	// No layout pass runs here: rebuilding keeps the values the code set.
	public static class LayoutRebuilder
	{
		/// <summary>
		/// Unity's version computes and applies sizes and positions under the root at once; this
		/// one changes nothing.
		/// </summary>
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }

		public static void MarkLayoutForRebuild(RectTransform rect) { }
	}

	/// <summary>
	/// Nothing is clipped here, unlike Unity, where child graphics outside this rect are cut off.
	/// </summary>
	public class RectMask2D : UIBehaviour
	{
		public RectTransform rectTransform => (RectTransform)transform;
	}

	public class CanvasScaler : UIBehaviour { }

	public abstract class BaseMeshEffect : UIBehaviour
	{
		private Graphic m_Graphic;

		protected Graphic graphic => m_Graphic != null ? m_Graphic : (m_Graphic = GetComponent<Graphic>());

		public abstract void ModifyMesh(VertexHelper vh);
	}

	public class Shadow : BaseMeshEffect
	{
		/// <summary>
		/// Leaves the mesh unchanged, unlike Unity's Shadow, which adds an offset, coloured copy of
		/// the vertices.
		/// </summary>
		public override void ModifyMesh(VertexHelper vh) { }
	}

	public struct UIVertex
	{
		public Vector3 position;
		public Color32 color;
		public Vector4 uv0;
	}

	// The vertices and triangles a graphic would draw.
	public class VertexHelper
	{
		private readonly List<UIVertex> vertices = new List<UIVertex>();
		private readonly List<int> indices = new List<int>();

		public void Clear()
		{
			vertices.Clear();
			indices.Clear();
		}

		public void AddUIVertexStream(List<UIVertex> verts, List<int> indices)
		{
			int start = vertices.Count;
			vertices.AddRange(verts);
			foreach (int i in indices) this.indices.Add(start + i);
		}
	}
}
