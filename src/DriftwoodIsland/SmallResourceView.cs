/*
 * Reuses ResourceView unchanged under a separate type name.
 */
using DriftwoodIsland.Data;

namespace DriftwoodIsland {
	public class SmallResourceView : ResourceView {}
}
