using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine;
using UnityEngine.UI;

namespace DriftwoodIsland
{
	/// <summary>
	/// Turns the game's numbers, times, prices and icons into the texts that the views show.
	/// </summary>
	public static class DisplayUtil
	{
		/// <summary>
		/// A number, shortened to thousands (K) and millions (M) at and above 1000, with at most the given decimals.
		/// </summary>
		public static string Format(float value, int decimals)
		{
			float abs = Mathf.Abs(value);
			string suffix = string.Empty;

			if (abs >= 1000000f)
			{
				value /= 1000000f;
				suffix = "M";
			}
			else if (abs >= 1000f)
			{
				value /= 1000f;
				suffix = "K";
			}

			return Round(value, decimals) + suffix;
		}

		private static string Round(float value, int decimals)
		{
			decimals = Mathf.Clamp(decimals, 0, 6);
			double rounded = Math.Round(value, decimals, MidpointRounding.AwayFromZero);
			string format = decimals > 0 ? "0." + new string('#', decimals) : "0";
			return rounded.ToString(format, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// An amount as "current", "current/max" or "/max", with a sign ("+" for gains) when showSign is set,
		/// shortened (1.5K) when shorten is set.
		/// </summary>
		public static string ToString(float current, float max = 0f, bool showCurrent = true, bool showMax = false, bool showSign = false, bool shorten = false, int decimals = 0)
		{
			string result = string.Empty;

			if (showCurrent)
			{
				if (showSign && current > 0f)
				{
					result += "+";
				}
				result += shorten ? Format(current, decimals) : Round(current, decimals);
			}

			if (showMax)
			{
				result += "/" + (shorten ? Format(max, decimals) : Round(max, decimals));
			}

			return result;
		}

		/// <summary>The current part of a change, signed; "/max" after it when showMax is set.</summary>
		public static string ToString(Change change, bool showSign = true, bool showMax = false)
		{
			if (change == null)
			{
				return string.Empty;
			}
			return ToString(change.current, change.max, true, showMax, showSign, true, 2);
		}

		/// <summary>What an item modifier adds or takes, signed.</summary>
		public static string ToString(ItemModifier modifier)
		{
			if (modifier == null)
			{
				return string.Empty;
			}
			return ToString(modifier.Current, 0f, true, false, true, true, 2);
		}

		/// <summary>
		/// A duration in its two largest units ("2d 5h", "5h 12m", "12m 30s", "30s"); without showSeconds the
		/// seconds are left out unless the duration is under a minute. Without shortUnits the duration is
		/// written as a clock (hh:mm:ss, days in front).
		/// </summary>
		public static string ToString(this TimeSpan span, bool showSeconds = true, bool shortUnits = true, bool twoUnits = true)
		{
			if (span < TimeSpan.Zero)
			{
				span = TimeSpan.Zero;
			}

			if (!shortUnits)
			{
				string clock = string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}:{2:00}", span.Hours, span.Minutes, span.Seconds);
				return span.Days > 0 ? string.Format(CultureInfo.InvariantCulture, "{0}:{1}", span.Days, clock) : clock;
			}

			List<string> parts = new List<string>();
			int[] values = { span.Days, span.Hours, span.Minutes, span.Seconds };
			string[] units = { "d", "h", "m", "s" };

			for (int i = 0; i < values.Length; i++)
			{
				bool isSeconds = i == values.Length - 1;
				if (isSeconds && !showSeconds && span.TotalSeconds >= 60d)
				{
					break;
				}
				if (parts.Count == 0 && values[i] == 0 && !isSeconds)
				{
					continue;
				}

				parts.Add(values[i].ToString(CultureInfo.InvariantCulture) + units[i]);

				if (twoUnits && parts.Count == 2)
				{
					break;
				}
			}

			return string.Join(" ", parts.ToArray());
		}

		/// <summary>An icon of the text's sprite font.</summary>
		public static string ToString(Sprite icon, bool italic = true, bool bold = true, bool noBreak = false)
		{
			if (icon == null)
			{
				return string.Empty;
			}

			string result = string.Format("<sprite name=\"{0}\">", icon.name);
			if (bold)
			{
				result = "<b>" + result + "</b>";
			}
			if (italic)
			{
				result = "<i>" + result + "</i>";
			}
			if (noBreak)
			{
				result = "<nobr>" + result + "</nobr>";
			}
			return result;
		}

		/// <summary>A price: its value (without sign unless showSign) followed by the icon of what is paid.</summary>
		public static string ToString(ShopManager.PriceTag tag, bool showIcon = true, bool showValue = true, bool showSign = false, bool italic = true, bool bold = true)
		{
			if (tag == null)
			{
				return string.Empty;
			}

			string result = string.Empty;
			if (showValue)
			{
				float value = showSign ? -tag.value : Mathf.Abs(tag.value);
				result += ToString(value, 0f, true, false, showSign, false, 0);
			}
			if (showIcon)
			{
				result += ToString(tag.icon, italic, bold, false);
			}
			return result;
		}

		/// <summary>A price in an item that the sprite font has no icon for: its value followed by the item's name.</summary>
		public static string ToStringFit(ShopManager.PriceTag tag, bool showTitle = true, bool showValue = true, bool showSign = false)
		{
			if (tag == null)
			{
				return string.Empty;
			}

			string result = string.Empty;
			if (showValue)
			{
				float value = showSign ? -tag.value : Mathf.Abs(tag.value);
				result += ToString(value, 0f, true, false, showSign, false, 0);
			}

			ItemModifier itemModifier = tag.mod as ItemModifier;
			if (showTitle && itemModifier != null && itemModifier.Item != null && itemModifier.Item.DescriptionInfo != null)
			{
				result += " " + itemModifier.Item.DescriptionInfo.Title;
			}
			return result;
		}

		/// <summary>A count of people or birds with the type's icon.</summary>
		public static string ToString(PeopleStatType type, int count)
		{
			string icon = type == PeopleStatType.Bird ? "icons_bird" : "icons_person";
			return string.Format("{0}<i><b><sprite name=\"{1}\"></b></i>", count, icon);
		}

		private static readonly Regex iconToken = new Regex(@"\{([a-z]{2}[A-Z](_[0-9]+)?)\}");

		/// <summary>Turns the icon codes of a text ({enT}, {geS}, {soS_2}, …) into icons of the sprite font.</summary>
		public static string ReplaceWithIcons(this string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return text;
			}
			return iconToken.Replace(text, "<i><b><sprite name=$1></b></i>");
		}

		/// <summary>Sizes an image to its sprite's own size.</summary>
		public static void SetNativeSizeFromSprite(Image image, Sprite sprite)
		{
			if (image == null || sprite == null)
			{
				return;
			}
			image.rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
		}
	}
}
