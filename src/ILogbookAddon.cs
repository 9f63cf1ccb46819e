/// <summary>
/// A piece of content added to a logbook item (a share button, a part shop, ...), told to clean up
/// when the item lets it go.
/// </summary>
public interface ILogbookAddon
{
	/// <summary>
	/// Called when the owning item lets the addon go; release whatever the addon holds.
	/// </summary>
	void Cleanup();
}
