/*
 * Pooled image row that loads a texture from Resources by path and sizes its layout to the
 * texture, halved when value is "half", so a 300×200 texture asks for 150×100. Destroy unloads the
 * texture before pooling.
 */
using VelmeRel.Game.Utils;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace VelmeRel.Game.Garden {
	public class GardenPopupImage : Poolable {
		
		[SerializeField] private RawImage image;
		[SerializeField] private LayoutElement layoutElement;
		[SerializeField] private Image background;

		public void Init(string path, bool background, string value) {
			this.background.enabled = background;
			image.texture = Resources.Load<Texture>(path);
			float scale = value == "half" ? 0.5f : 1f;
			// With no texture found, the layout keeps whatever preferred size it already had.
			if(image.texture != null) {
				layoutElement.preferredWidth = Mathf.RoundToInt(image.texture.width * scale);
				layoutElement.preferredHeight = Mathf.RoundToInt(image.texture.height * scale);
			}
		}

		public override void Destroy() {
			if(image.texture != null) {
				Resources.UnloadAsset(image.texture);
				image.texture = null;
			}
			base.Destroy();
		}
	}
}
