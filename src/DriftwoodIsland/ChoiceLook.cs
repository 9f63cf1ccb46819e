using System.Collections.Generic;

namespace DriftwoodIsland
{
	/// <summary>
	/// How a story choice is shown: its text, the text with icons, the texts of each language,
	/// and the kind of button.
	/// </summary>
	public struct ChoiceLook
	{
		public string Text { get; set; }

		public string RefinedText { get; set; }

		public List<string> Localization { get; set; }

		public ChoiceType Type { get; set; }
	}
}
