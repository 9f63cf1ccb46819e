/*
 * A gem shop category that adds nothing to the base category view.
 */
using DriftwoodIsland.Data;
using UnityEngine;
using UnityEngine.UI;

namespace DriftwoodIsland
{
	public class GemShopCategoryView : ShopCategoryView 
	{
	}
}
