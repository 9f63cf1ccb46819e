// Stands in for the Unity engine (part: Random).
namespace UnityEngine
{
	public static class Random
	{
		private static System.Random generator = new System.Random();

		/// <summary>
		/// A seed gives other numbers than in Unity.
		/// </summary>
		public static void InitState(int seed) { generator = new System.Random(seed); }

		// Inclusive of both ends for floats, exclusive of max for ints (as the engine does).
		public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)generator.NextDouble() * (maxInclusive - minInclusive);

		public static int Range(int minInclusive, int maxExclusive)
		{
			if (maxExclusive <= minInclusive) return minInclusive;
			return generator.Next(minInclusive, maxExclusive);
		}

		public static float value => (float)generator.NextDouble();
	}
}
