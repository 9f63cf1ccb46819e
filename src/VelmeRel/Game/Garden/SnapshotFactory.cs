using UnityEngine;

namespace VelmeRel.Game.Garden
{
	/// <summary>
	/// The garden's snapshot cameras (under this object), which render parts of the board into textures;
	/// destroying it with the garden lets those textures go.
	/// </summary>
	public class SnapshotFactory : MonoBehaviour
	{
		public void Destroy()
		{
			for (int i = 0; i < transform.childCount; i++)
			{
				Camera snapshotCamera = transform.GetChild(i).GetComponent<Camera>();
				if (snapshotCamera != null && snapshotCamera.targetTexture != null)
				{
					RenderTexture texture = snapshotCamera.targetTexture;
					snapshotCamera.targetTexture = null;
					texture.Release();
				}
			}
		}
	}
}
