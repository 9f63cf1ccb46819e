// Stands in for the PoolManager plug-in (PathologicalGames.PoolManager): the named spawn pools that
// the game uses, made (once, kept across scenes) the first time they are asked for.
namespace PathologicalGames
{
    public static class PoolManager
    {
        public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();
    }
}
