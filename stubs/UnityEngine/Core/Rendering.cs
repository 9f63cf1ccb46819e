// Stands in for the Unity engine (part: Camera, Canvas, CanvasGroup, GL, Graphics: values kept, nothing drawn).
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
	// A camera maps world units one to one onto screen pixels when orthographicSize is half the screen height (the
	// default here), the camera's position landing on the screen's centre.
	public class Camera : Behaviour
	{
		/// <summary>
		/// Unity starts this at 5, not at half the screen height.
		/// </summary>
		private float m_OrthographicSize = Screen.height / 2f;

		public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }
		public float fieldOfView { get; set; } = 60f;
		public RenderTexture targetTexture { get; set; }

		// The first enabled camera tagged "MainCamera".
		public static Camera main
		{
			get
			{
				foreach (Camera c in allCameras)
					if (c.tag == "MainCamera") return c;
				return null;
			}
		}

		public static Camera[] allCameras
		{
			get
			{
				List<Camera> cameras = new List<Camera>();
				foreach (Component c in Engine.FindLive(typeof(Camera)))
					if (((Camera)c).enabled) cameras.Add((Camera)c);
				return cameras.ToArray();
			}
		}

		private float UnitsPerPixel => m_OrthographicSize * 2f / Screen.height;

		/// <summary>
		/// Orthographic only, ignoring rotation and fieldOfView, with z the plain z offset, where
		/// Unity projects through the camera's view, perspective by default, with z the distance
		/// from the camera.
		/// </summary>
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 d = position - transform.position;
			return new Vector3(d.x / UnitsPerPixel + Screen.width / 2f, d.y / UnitsPerPixel + Screen.height / 2f, d.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Vector3 p = transform.position;
			return new Vector3(p.x + (position.x - Screen.width / 2f) * UnitsPerPixel, p.y + (position.y - Screen.height / 2f) * UnitsPerPixel, p.z + position.z);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 s = WorldToScreenPoint(position);
			return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z);
		}

		public void Render() { }
	}

	public class Canvas : Behaviour
	{
		public Camera worldCamera { get; set; }
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";

		public static void ForceUpdateCanvases() { }
	}

	public class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
	}

	public static class GL
	{
		public const int TRIANGLES = 4;

		public static void PushMatrix() { }
		public static void PopMatrix() { }
		public static void LoadPixelMatrix(float left, float right, float bottom, float top) { }
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
		public static void Begin(int mode) { }
		public static void Vertex3(float x, float y, float z) { }
		public static void End() { }
	}

	public static class Graphics
	{
		public static void DrawTexture(Rect screenRect, Texture texture) { }
		public static void SetRenderTarget(RenderTexture rt) => RenderTexture.active = rt;
	}
}
