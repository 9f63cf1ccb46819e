using System;

namespace DriftwoodIsland
{
	/// <summary>
	/// A text colour given by the name of a font style; <see cref="FontManager"/> knows the colour of each style.
	/// </summary>
	[Serializable]
	public class ComplexFontColor
	{
		public string style_id;
	}
}
