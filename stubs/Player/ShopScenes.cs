// Part of the player (the start): what the game scene holds for the shop, the card packs and the value packs: the
// shop's tab bar, the card packs' card images, and the value packs' inspector values that their code can't run without.
using System;
using System.Collections.Generic;
using System.Reflection;
using DriftwoodIsland;
using DriftwoodIsland.Logic;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

using static PlayerStandIn.SceneValues;

namespace PlayerStandIn
{
	internal static class ShopScenes
	{
		// The shop's button (it opens the gems' tab); the shop's category tabs sit in one tab bar (not inside the
		// categories that they open), in the shop's toggle group; the card packs' panels hold one image (and corner or
		// text) for each card; the value packs that ValuePackManager's inspector holds: each pack's save name, store
		// SKU, what it gives, its icons and the prefab of its content (the daily pack has none).
		internal static void Views(Game g, List<GameObject> roots)
		{
			GameObject shopButton = new GameObject(nameof(ShopButton));
			shopButton.SetActive(false);
			shopButton.AddComponent<ShopButton>();
			roots.Add(shopButton);

			Component shop = (Component)Get(g, "shopView");
			ToggleGroup tabs = (ToggleGroup)Get(shop, "toggleGroup");
			foreach (string category in new[] { "gemCategory", "resourceCategory", "personCategory" })
			{
				BasicTabView tab = ((ShopCategoryView)Get(shop, category)).Tab;
				tab.name = category.Replace("Category", "Tab");
				tab.transform.SetParent(tabs.transform, false);
				tab.Toggle.group = tabs;
			}

			Component cards = roots.Find(r => r.name == nameof(CardPackView)).GetComponent<CardPackView>().panel;
			Set(cards, "images", Children<Image>(cards, "card", GardenHelper.CARD_PACK_SIZE));
			Set(cards, "corners", Children<Image>(cards, "corner", GardenHelper.CARD_PACK_SIZE));
			Component socks = roots.Find(r => r.name == nameof(CardPackXmasView)).GetComponent<CardPackXmasView>().panel;
			Set(socks, "images", Children<Image>(socks, "card", 2));
			Set(socks, "texts", Children<TextMeshProUGUI>(socks, "amount", 2));

			ValuePackManager packs = roots.Find(r => r.name == nameof(ValuePackManager)).GetComponent<ValuePackManager>();
			Pack(packs, "valuePackOne", "valuepack.first", typeof(ValuePackOneContent), ("getCharacterId", "person_hank"), ("getGemsAmount", 200), ("getPotionAmount", 3), ("getPotionValue", 10));
			Pack(packs, "valuePackOneWeak", "valuepack.first.weak", typeof(ValuePackOneContent), ("getCharacterId", "person_hank"), ("getGemsAmount", 100), ("getPotionAmount", 2), ("getPotionValue", 10));
			Pack(packs, "valuePackTwo", "valuepack.second", typeof(ValuePackTwoContent), ("getCharacterId", "person_lucy"), ("getHatId", "forage_berries"), ("getToolId", "forage_stones"));
			Pack(packs, "valuePackThree", "valuepack.third", typeof(ValuePackThreeContent), ("getCharacterId", "person_teddy"), ("getHatId", "forage_berries"), ("getToolId", "forage_stones"));
			Pack(packs, "valuePackFour", "valuepack.fourth", typeof(ValuePackFourContent), ("getCharacterId", "person_hank"), ("getHatId", "forage_berries"), ("getToolId", "forage_stones"));
			Pack(packs, "valuePackFive", "valuepack.fifth", typeof(ValuePackFiveContent), ("getCharacterId", "person_lucy"), ("getWeaponId", "forage_stones"), ("getMechId", "labor_mech_2"), ("personPackIcon", new Sprite { name = "person_lucy" }), ("mechPackIcon", new Sprite { name = "mech_2" }));
			Pack(packs, "valuePackSix", "valuepack.sixth", typeof(ValuePackSixContent), ("getLaborId", "labor_mech_2"), ("getWigId", "forage_berries"), ("getWeaponId", "forage_stones"), ("getPersonId", "mech_2"));
			Pack(packs, "valuePackGemOne", "valuepack.seventh", typeof(ValuePackGemContent), ("gemAmount", 1000));
			Pack(packs, "valuePackEight", "valuepack.eighth", typeof(ValuePackEightContent), ("getCharacterId", "person_teddy"), ("getGemsAmount", 300), ("getPotionAmount", 3), ("getPotionValue", 10));
			Pack(packs, "valuePackNine", "valuepack.ninth", typeof(ValuePackNineContent), ("getCharacterId", "person_lucy"), ("getGemsAmount", 300), ("getPotionAmount", 3), ("getPotionValue", 10));
			Pack(packs, "valuePackNineWeak", "valuepack.ninth.weak", typeof(ValuePackNineContent), ("getCharacterId", "person_lucy"), ("getGemsAmount", 150), ("getPotionAmount", 2), ("getPotionValue", 10));
			Pack(packs, "valuePackSara", "valuepack.sara", typeof(ValuePackSaraContent), ("getCharacterId", "person_teddy"), ("getGemsAmount", 200), ("getPotionAmount", 3), ("getPotionValue", 10), ("hasDiscount", false));
			Pack(packs, "valuePackDaily", "valuepack.daily", null);
		}

		private static T[] Children<T>(Component parent, string name, int count) where T : Component
		{
			T[] children = new T[count];
			for (int i = 0; i < count; i++)
			{
				GameObject go = new GameObject(name + i);
				go.transform.SetParent(parent.transform, false);
				children[i] = go.AddComponent<T>();
			}
			return children;
		}

		private static void Pack(ValuePackManager packs, string field, string sku, Type content, params (string, object)[] values)
		{
			object pack = Value(packs, field);
			Set(pack, "name", field);
			Set(pack, "storeSKU", sku);
			Set(pack, "hasDiscount", true);
			Set(pack, "buttonSprite", new Sprite { name = field });
			if (pack.GetType().GetField("packIcon") != null) Set(pack, "packIcon", new Sprite { name = field + "_icon" });
			if (content != null) Set(pack, "contentPrefab", Engine.CreateAsset(content.Name).AddComponent(content));
			foreach ((string name, object value) in values) Set(pack, name, value);
		}
	}
}
