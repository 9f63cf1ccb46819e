/*
 * Tag kinds numbered 0 to 2; Normal is the default 0.
 */
namespace DriftwoodIsland.Data
{
	public enum TagType
	{
		Normal,
		Hunt,
		Pirates
	}
}
