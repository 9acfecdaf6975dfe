// Stands in for Unity: UnityEngine.Random, backed by System.Random.
namespace UnityEngine
{
	public static class Random
	{
		static System.Random rng = new System.Random();

		public static void InitState(int seed) { rng = new System.Random(seed); }

		// max exclusive, as Unity (returns min when max <= min)
		public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);
		// max inclusive
		public static float Range(float min, float max) => min + (max - min) * value;
		public static float value => (float)(rng.Next(0, 16777217) / 16777216.0);

		public static Vector2 insideUnitCircle
		{
			get
			{
				double a = rng.NextDouble() * System.Math.PI * 2, r = System.Math.Sqrt(rng.NextDouble());
				return new Vector2((float)(System.Math.Cos(a) * r), (float)(System.Math.Sin(a) * r));
			}
		}
	}
}
