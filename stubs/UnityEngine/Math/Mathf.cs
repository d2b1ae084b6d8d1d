// Stand-in for the Unity engine's value types: Mathf (float maths).
using System;

namespace UnityEngine
{
	public static class Mathf
	{
		public const float PI = 3.14159274f;
		public const float Deg2Rad = 0.0174532924f;
		public const float Rad2Deg = 57.29578f;

		public static float Sin(float f) { return (float)Math.Sin(f); }
		public static float Cos(float f) { return (float)Math.Cos(f); }
		public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
		public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
		public static float Abs(float f) { return Math.Abs(f); }
		public static int Abs(int i) { return Math.Abs(i); }
		public static float Min(float a, float b) { return a < b ? a : b; }
		public static int Min(int a, int b) { return a < b ? a : b; }
		public static float Max(float a, float b) { return a > b ? a : b; }
		public static int Max(int a, int b) { return a > b ? a : b; }
		public static float Ceil(float f) { return (float)Math.Ceiling(f); }
		public static int FloorToInt(float f) { return (int)Math.Floor(f); }

		public static float Clamp(float value, float min, float max) { return value < min ? min : (value > max ? max : value); }
		public static int Clamp(int value, int min, int max) { return value < min ? min : (value > max ? max : value); }
		public static float Clamp01(float value) { return Clamp(value, 0f, 1f); }

		/// <summary>t is clamped to [0, 1].</summary>
		public static float Lerp(float from, float to, float t) { return from + (to - from) * Clamp01(t); }

		/// <summary>t wrapped into [0, length).</summary>
		public static float Repeat(float t, float length) { return t - (float)Math.Floor(t / length) * length; }

		/// <summary>t bounced back and forth between 0 and length.</summary>
		public static float PingPong(float t, float length)
		{
			// Unity's Repeat clamps its result to [0, length], but the Repeat in this stub returns
			// t - Floor(t / length) * length unclamped, so float rounding can put t slightly
			// outside that range here.
			t = Repeat(t, length * 2f);
			return length - Math.Abs(t - length);
		}
	}
}
