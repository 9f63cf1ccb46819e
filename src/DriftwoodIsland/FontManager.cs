using System.Collections.Generic;
using UnityEngine;

namespace DriftwoodIsland
{
	/// <summary>
	/// The game's font styles: the text colour that each style (by id) gives.
	/// Loaded once from the "FontManager" resource; a style it doesn't know gives white.
	/// </summary>
	public class FontManager : ScriptableObject
	{
		private const string RESOURCE = "FontManager";

		private static FontManager data;

		[SerializeField]
		private List<string> styleIds = new List<string>();

		[SerializeField]
		private List<Color> styleColors = new List<Color>();

		public static FontManager Data
		{
			get
			{
				if (data == null)
				{
					data = Resources.Load<FontManager>(RESOURCE);
					if (data == null)
					{
						data = ScriptableObject.CreateInstance<FontManager>();
					}
				}
				return data;
			}
		}

		public Color GetShaderColor(ComplexFontColor color)
		{
			if (color != null && !string.IsNullOrEmpty(color.style_id))
			{
				int index = this.styleIds.IndexOf(color.style_id);
				if (index >= 0 && index < this.styleColors.Count)
				{
					return this.styleColors[index];
				}
			}
			return Color.white;
		}
	}
}
