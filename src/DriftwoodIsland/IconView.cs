/*
 * Sets an Image's overrideSprite, which is shown in place of its base sprite, and resizes the
 * image to match that sprite.
 */
using UnityEngine;

namespace DriftwoodIsland
{
public class IconView : BasicView
{
	[SerializeField]
	protected UnityEngine.UI.Image image;
	
	private UnityEngine.Sprite sprite;

	public Sprite Sprite
	{
		get { return sprite; }
		set
		{
			sprite = value;
			image.overrideSprite = sprite;
			
			DisplayUtil.SetNativeSizeFromSprite(image,image.overrideSprite);
		}
	}
}
}
