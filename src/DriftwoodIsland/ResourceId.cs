/*
 * Defines the string ids of the game's resources as constants, so every piece of code refers to
 * each resource type by one shared key.
 */
namespace DriftwoodIsland 
{    
	public sealed class ResourceId
	{
		public const string GEM = "resource_gem";
		public const string FOOD = "resource_food";
		public const string WOOD = "resource_wood";
		public const string STONE = "resource_stone";
		public const string ROPE = "resource_rope";
		public const string METAL = "resource_metal";
		public const string COAL = "resource_coal";
		public const string ESSENCE = "resource_essence";
	}
}
