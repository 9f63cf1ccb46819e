using DriftwoodIsland.Data;
using UnityEngine;
using UnityEngine.UI;

namespace DriftwoodIsland
{
	/// <summary>
	/// Adds only public rects to ShopCategoryView, one per shop section.
	/// </summary>
	public class PersonShopCategoryView : ShopCategoryView 
	{
		//rects that can be overiden in the ShopView itself and used as animation target (we can design the view completely flexible)
		public RectTransform valuePackContainer;
		public RectTransform rehabContainer;
		public RectTransform essenceContainer;
		public RectTransform peopleContainer;
		public RectTransform toyContainer;
	}
}
