// Stand-in for the Unity engine's value types: Random (seedable through Random.seed).
using System;

namespace UnityEngine
{
	public static class Random
	{
		static int s_Seed = Environment.TickCount;
		static System.Random s_Rng = new System.Random(s_Seed);

		/// <summary>Setting the seed restarts the sequence, so a seed repeats its numbers.</summary>
		public static int seed
		{
			get { return s_Seed; }
			set { s_Seed = value; s_Rng = new System.Random(value); }
		}

		/// <summary>A number in [0, 1], both ends included.</summary>
		public static float value { get { return (float)(s_Rng.Next() / (double)(int.MaxValue - 1)); } }

		/// <summary>min included, max included.</summary>
		public static float Range(float min, float max) { return min + (max - min) * value; }

		/// <summary>min included, max excluded; equal limits give min.</summary>
		public static int Range(int min, int max)
		{
			if (min == max) return min;
			if (min < max) return (int)(min + (long)(s_Rng.NextDouble() * ((long)max - min)));
			return (int)(min - (long)(s_Rng.NextDouble() * ((long)min - max)));
		}

		public static Vector3 insideUnitSphere
		{
			get
			{
				while (true)
				{
					Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
					if (v.sqrMagnitude <= 1f) return v;
				}
			}
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				while (true)
				{
					Vector3 v = insideUnitSphere;
					float m = v.sqrMagnitude;
					if (m > 1E-6f) return v / (float)Math.Sqrt(m);
				}
			}
		}
	}
}
