namespace DriftwoodIsland
{
	/// <summary>
	/// The flags of a story choice: what choosing it does and how its button looks.
	/// </summary>
	[System.Flags]
	public enum ChoiceType
	{
		None = 0,
		Default = 1 << 0,
		End = 1 << 1,
		Cost = 1 << 2,
		Gain = 1 << 3,
		Story = 1 << 4,
		Fight = 1 << 5,
		Garden = 1 << 6,
		NoIcon = 1 << 7,
		Continue = 1 << 8,
		Shortcut = 1 << 9,
		Escape = 1 << 10,
		HuntEnd = 1 << 11,
		Ad = 1 << 12,
		Disabled = 1 << 13
	}
}
