/*
 * An empty ShopCategoryView subclass that adds no behaviour of its own.
 */
using UnityEngine;

namespace DriftwoodIsland {
	public class ResourceShopCategoryView : ShopCategoryView {

	}
}
