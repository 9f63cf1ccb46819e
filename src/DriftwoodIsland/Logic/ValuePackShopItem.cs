using DriftwoodIsland.Data;
using UnityEngine;

namespace DriftwoodIsland.Logic
{
	/// <summary>
	/// A value pack's entry in the shop: shows the pack and sends its buy / more-info clicks to ValuePackManager.
	/// </summary>
	public class ValuePackShopItem : MonoBehaviour
	{
		public ValuePackEvent onBuy = new ValuePackEvent();
		public ValuePackEvent onMore = new ValuePackEvent();

		private ValuePackData _data;

		public void UpdateContent(ValuePackData data)
		{
			_data = data;
		}

		public void OnBuyClick()
		{
			if (_data == null)
				return;

			_data.UseType = ValuePackUseType.BUY_FROM_SHOP_ITEM;
			onBuy.Invoke(_data);
		}

		public void OnMoreInfo()
		{
			if (_data == null)
				return;

			onMore.Invoke(_data);
		}

		public void StartBuyAnimation(Person person)
		{
			if (person != null)
			{
				Game.DialogNewCharacterUnlocked.Animate(person, transform as RectTransform);
			}
		}
	}
}
