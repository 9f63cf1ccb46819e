/*
 * Displays one pack entry's title, description and icon from PackItemData. It hides an empty title
 * or description, and hides the image when no icon is found. When the view resizes, it sizes a
 * star image and crops its texture to match. Setting Data runs Init, which clears the icon sprite,
 * and then Refresh.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DriftwoodIsland;
using DriftwoodIsland.Logic;
using DriftwoodIsland.Data;

public class PackItemView : DriftwoodIsland.BasicView
{
	private PackItemData _data;
	[SerializeField] TextMeshProUGUI _title;
	[SerializeField] TextMeshProUGUI _description;
	[SerializeField] Image _image;
	[SerializeField] RawImage _star;
	[SerializeField] RectTransform rectTransform;

	const int starSize = 59;

	public PackItemData Data
	{
		set
		{
			_data = value;

			Init();
			Refresh();
		}
	}

	protected override void Awake()
	{
		base.Awake();
		// Overwrites the serialized reference with this object's own RectTransform.
		rectTransform = transform as RectTransform;
	}

	public override void Init()
	{
		Clear();
	}

	public override void Clear()
	{
		_image.overrideSprite = null;
	}

	public override void Refresh()
	{
		bool hasTitle = !string.IsNullOrEmpty(_data.title);
		bool hasDescription = !string.IsNullOrEmpty(_data.description);

		_title.gameObject.SetActive(hasTitle);
		_description.gameObject.SetActive(hasDescription);

		Sprite icon = Collection.GetIcon<string>(_data.iconId, Collection.IconType.Id);

		_image.gameObject.SetActive(icon != null);
		_image.overrideSprite = icon;
		DisplayUtil.SetNativeSizeFromSprite(_image, icon);

		if (hasTitle)
		{
			_title.text = _data.title;
		}

		if (hasDescription)
		{
			_description.text = _data.description;
		}
	}

	protected override void OnRectTransformDimensionsChange()
	{
		if (rectTransform != null)
		{
			{
				// The star is 59 high and as wide as the view, capped at 59.
				_star.rectTransform.sizeDelta = new Vector2(rectTransform.rect.width < starSize ? rectTransform.rect.width : starSize, starSize);

				float x, y;
				float divX = 0f;
				float divY = 0f;

				// With a width of 40, divX is about 0.678 and x about 0.161, so the middle 68% of
				// the texture shows, centred; at 59 or wider the whole texture shows.
				divX = _star.rectTransform.rect.width / starSize;
				divY = _star.rectTransform.rect.height / starSize;

				x = (1f - divX) / 2;
				y = (1f - divY) / 2;

				divX = Mathf.Min(divX, 1f);
				divY = Mathf.Min(divY, 1f);

				_star.uvRect = new Rect(x, y, divX, divY);
			}
		}
	}
}
