/*
 * Makes a weighted random pick of a daily reward (a resource, gems or essence) and turns it into
 * an ItemModifier, using a chance and an amount set for each kind.
 */
using UnityEngine;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

[System.Serializable]
public class DailyRewardItem
{
	public int Chance;
	public int Amount;
}

[System.Serializable]
public class DailyRewardSet
{
	/// <summary>
	/// With chances 20, 20 and 60, total is 100 and the roll is 0 to 99: 0 to 20 gives a random
	/// resource, 21 to 40 gems, and 41 to 99 essence, or a random resource when the world has
	/// essence turned off.
	/// </summary>
	public ItemModifier Random()
	{
		int total = Resource.Chance + Gem.Chance + Essence.Chance;
		int random = UnityEngine.Random.Range(0, total);

		if (random <= Resource.Chance)
		{
			return GetResource(Resource);
		}

		else if (Resource.Chance <= random && random <= Resource.Chance + Gem.Chance)
		{
			return GetResource(Gem, "resource_gem");
		}

		if (Collection.World.UseEssence)
		{
			return GetResource(Essence, "resource_essence");
		}
		else
		{
			return GetResource(Resource);
		}
	}

	private ItemModifier GetResource(DailyRewardItem item, string id = null)
	{
		ItemModifier im = new ItemModifier();

		// no id: pick a random resource
		if (id == null)
		{
			var res = BuffHelper.GetRandomResource();
			im.Item = res;

			// Amount is a percentage of the resource's maximum, scaled by its shop weight: max
			// 200, Amount 10 and weight 1 give 20.
			im.Current = im.Item.Amount.Max *
				item.Amount / 100f *
				ShopManager.instance.GetResourceWeight(res);
		}

		// use special resource by id
		else
		{
			var res = Collection.GetObject<Resource>(id);
			im.Item = res;
			im.Current = item.Amount;
		}

		return im;
	}

	public DailyRewardItem Resource = new DailyRewardItem();
	public DailyRewardItem Gem = new DailyRewardItem();
	public DailyRewardItem Essence = new DailyRewardItem();
}
