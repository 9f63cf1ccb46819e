/*
 * Wraps an Image whose sprite assignment triggers Refresh. Refresh resets the scale and, when
 * useNativeSize is on, sizes the rect to the sprite's pixel size, doubled if doubleSize is set.
 */
using UnityEngine;
using DriftwoodIsland;
using PathologicalGames;

namespace DriftwoodIsland
{
public class ImageView : BasicView
{
	[SerializeField]
	protected UnityEngine.UI.Image image;
	[SerializeField]
	protected bool doubleSize;

	[SerializeField] protected bool useNativeSize = true;
	
	public UnityEngine.Sprite Sprite
	{
		get
		{
			return this.image.sprite;
		}
		set
		{
			this.image.sprite = value;
			this.Refresh();
		}
	}

	public UnityEngine.UI.Image Image
	{
		get { return image; }
	}

	public override void Init ()
	{
		base.Init ();
		
		this.image.sprite = null;
	}

	public override void Refresh ()
	{
		base.Refresh ();

		image.transform.localScale = Vector3.one;
		
		float mul = 1;
		if (doubleSize)
			mul = 2f;
		if (useNativeSize)
		{
			this.image.SetNativeSize();
			
			if (this.image.sprite != null)
			{
				// Replaces the size set by SetNativeSize with the sprite rect times mul, so a
				// 40×30 sprite with doubleSize becomes 80×60.
				image.rectTransform.sizeDelta =  new Vector2(image.sprite.rect.width * mul, image.sprite.rect.height * mul);
			}
		}
	}
}

}
