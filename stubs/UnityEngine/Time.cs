// Stand-in for the Unity engine: Time, a game clock that advances 1/60 s (times timeScale) each frame, and the real time since the start.
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		internal const float FrameStep = 1f / 60f;
		internal static float fixedTime;
		internal static bool inFixedStep;
		static float dt = FrameStep;
		static readonly Stopwatch clock = Stopwatch.StartNew();

		public static float time { get; private set; }
		public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : dt; } }
		public static float timeScale = 1f;
		public static float fixedDeltaTime = 0.02f;
		public static int frameCount { get; private set; }
		public static float realtimeSinceStartup { get { return (float) clock.Elapsed.TotalSeconds; } }

		internal static void BeginFrame()
		{
			frameCount++;
			dt = FrameStep * timeScale;
			time += dt;
		}

		internal static void Reset()
		{
			time = fixedTime = 0f;
			clock.Restart();
			dt = FrameStep;
			timeScale = 1f;
			fixedDeltaTime = 0.02f;
			frameCount = 0;
			inFixedStep = false;
		}
	}
}
