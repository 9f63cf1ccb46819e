// Stands in for the Unity engine (part: Texture, Texture2D, RenderTexture: sizes kept, nothing drawn).
using System;

namespace UnityEngine
{
	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, Default = 7 }

	public class Texture : Object
	{
		[SerializeField] private int m_Width = 1;
		[SerializeField] private int m_Height = 1;

		public virtual int width { get => m_Width; set => m_Width = value; }
		public virtual int height { get => m_Height; set => m_Height = value; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
	}

	public class Texture2D : Texture
	{
		public Texture2D() : this(1, 1) { }

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }

		// Nothing is ever drawn: reading the active render texture copies no pixels.
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }

		public void Apply() { }
		public void Apply(bool updateMipmaps) { }

		public bool Resize(int width, int height)
		{
			this.width = width;
			this.height = height;
			return true;
		}
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }

		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { }

		/// <summary>
		/// Each call makes a new texture and ReleaseTemporary keeps none, where Unity reuses
		/// released ones that match.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) => new RenderTexture(width, height, depthBuffer, format);
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => new RenderTexture(width, height, depthBuffer);
		public static void ReleaseTemporary(RenderTexture temp) { }

		public int anisoLevel { get; set; }
		public bool autoGenerateMips { get; set; } = true;

		public bool Create() => true;
		/// <summary>
		/// True even before Create, unlike Unity, where it stays false until the texture is created
		/// or first used.
		/// </summary>
		public bool IsCreated() => true;
		public void Release() { }
		public void DiscardContents() { }
	}
}
