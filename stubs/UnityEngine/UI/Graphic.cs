// Stands in for the Unity engine (part: UnityEngine.UI graphics: Graphic, MaskableGraphic, Image, RawImage, Text).
// Nothing is drawn: each graphic keeps its values (color, sprite, text, fill, raycast target ...).
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public enum CanvasUpdate { Prelayout = 0, Layout = 1, PostLayout = 2, PreRender = 3, LatePreRender = 4, MaxUpdateValue = 5 }

	public interface ICanvasElement
	{
		void Rebuild(CanvasUpdate executing);
		Transform transform { get; }
		void LayoutComplete();
		void GraphicUpdateComplete();
		bool IsDestroyed();
	}

	// What a graphic hands to the renderer: its colour after fades (CrossFadeAlpha/CrossFadeColor change this, not Graphic.color).
	public sealed class CanvasRenderer : Component
	{
		private Color m_Color = Color.white;

		public Color GetColor() => m_Color;
		public void SetAlpha(float alpha) => m_Color.a = alpha;
	}

	[RequireComponent(typeof(CanvasRenderer))]
	public abstract class Graphic : UIBehaviour
	{
		private Color m_Color = Color.white;
		private bool m_RaycastTarget = true;
		private Material m_Material;
		[NonSerialized] private Material defaultMaterial;

		public virtual Color color { get => m_Color; set => m_Color = value; }
		public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }

		// With no material set, a graphic uses its own default material.
		public virtual Material material
		{
			get
			{
				if (m_Material != null) return m_Material;
				if (defaultMaterial == null) defaultMaterial = new Material((Shader)null) { name = "Default UI Material" };
				return defaultMaterial;
			}
			set => m_Material = value;
		}

		public virtual Texture mainTexture => null;

		public RectTransform rectTransform => (RectTransform)transform;

		public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();

		// Fades reach their end at once (nothing is drawn in between).
		public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => canvasRenderer.SetAlpha(alpha);

		public virtual void SetNativeSize() { }

		protected virtual void OnPopulateMesh(VertexHelper vh) => vh.Clear();
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic
	{
		public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }

		private Sprite m_Sprite;
		private Sprite m_OverrideSprite;
		private Type m_Type = Type.Simple;
		private float m_FillAmount = 1f;

		public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
		public Sprite overrideSprite { get => m_OverrideSprite ?? m_Sprite; set => m_OverrideSprite = value; }
		public Type type { get => m_Type; set => m_Type = value; }
		public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
		public override Texture mainTexture => overrideSprite?.texture;

		// The layout size is the sprite's size (none without a sprite).
		public virtual float preferredWidth => overrideSprite == null ? 0f : overrideSprite.rect.width;
		public virtual float preferredHeight => overrideSprite == null ? 0f : overrideSprite.rect.height;

		// Sizes the rect to the sprite's size.
		public override void SetNativeSize()
		{
			Sprite s = overrideSprite;
			if (s != null) rectTransform.sizeDelta = s.rect.size;
		}
	}

	public class RawImage : MaskableGraphic
	{
		private Texture m_Texture;
		private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

		public Texture texture { get => m_Texture; set => m_Texture = value; }
		public Rect uvRect { get => m_UVRect; set => m_UVRect = value; }
		public override Texture mainTexture => m_Texture;

		public override void SetNativeSize()
		{
			if (m_Texture != null) rectTransform.sizeDelta = new Vector2(m_Texture.width * m_UVRect.width, m_Texture.height * m_UVRect.height);
		}
	}

	public class Text : MaskableGraphic
	{
		private string m_Text = string.Empty;
		private int m_FontSize = 14;

		public virtual string text { get => m_Text; set => m_Text = value ?? string.Empty; }
		public int fontSize { get => m_FontSize; set => m_FontSize = value; }

		// Without a font the text is measured as half an em wide per character, one line high per line.
		public float preferredWidth
		{
			get
			{
				int longest = 0;
				foreach (string line in m_Text.Split('\n')) longest = Math.Max(longest, line.Length);
				return longest * m_FontSize * 0.5f;
			}
		}

		public float preferredHeight => m_Text.Split('\n').Length * m_FontSize * 1.2f;
	}
}
