/*
 * Mesh effect that replaces a Simple Image's quad with the sprite's own tight mesh, stretched to
 * fill the rect. Other image types, or a missing sprite, leave the default mesh unchanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.UI
{
	[AddComponentMenu("UI/Effects/PolygonImage", 16)]
	[RequireComponent(typeof(Image))]
	public class PolygonImage : BaseMeshEffect
	{
		protected PolygonImage() { }

		public override void ModifyMesh(VertexHelper vh)
		{
			var graphic = base.GetComponent<Image>();  

			if(graphic.type != Image.Type.Simple)
				return;

			var sprite = graphic.overrideSprite;
			if(sprite == null)
				return;

			//変更前のメッシュ情報を保存する  
			var graphicRect = graphic.rectTransform.rect;
			var leftBottom = graphicRect.min;
			var rightTop = graphicRect.max;  

			var baseVertCount = sprite.vertices.Length;
			var vertices = new List<UIVertex>(baseVertCount);

			var centerPos = (Vector2)sprite.bounds.center;
			var inverseSizeV = new Vector2(1f / sprite.bounds.size.x, 1f / sprite.bounds.size.y);

			for(int i = 0; i < baseVertCount; ++i)
			{
				var vert = new UIVertex();

				// Normalises each sprite vertex to 0..1 within the sprite bounds. With centre (0,
				// 0) and size (2, 1), vertex (0.5, -0.5) gives ux = 0.75 and ut = 0, three
				// quarters of the way along the rect's bottom edge.
				var ux = ((sprite.vertices[i].x - centerPos.x) * inverseSizeV.x) + 0.5f;
				var ut = ((sprite.vertices[i].y - centerPos.y) * inverseSizeV.y) + 0.5f;

				vert.position = new Vector2(
					Mathf.Lerp(leftBottom.x, rightTop.x, ux),
					Mathf.Lerp(leftBottom.y, rightTop.y, ut)
				);
				vert.color = graphic.color;
				vert.uv0 = sprite.uv[i];

				vertices.Add(vert);
			}

			var verticesCount = sprite.triangles.Length;

			var indices = new List<int>(verticesCount);

			for(int i = 0; i < verticesCount; ++i)
			{
				// The sprite's triangle list indexes the vertices in the order they were added
				// above.
				indices.Add(sprite.triangles[i]);
			}

			//変更前のメッシュ情報を削除  
			vh.Clear();

			//変更後のメッシュ情報を追加  
			vh.AddUIVertexStream(vertices, indices);
		}
	}
}
