// Stand-in for the Unity engine: Time, a game clock that advances 1/60 s (times timeScale) each frame.
namespace UnityEngine
{
	public static class Time
	{
		internal const float FrameStep = 1f / 60f;
		internal static float fixedTime, unscaled;
		internal static bool inFixedStep;
		static float dt = FrameStep;

		public static float time { get; private set; }
		public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : dt; } }
		public static float timeScale = 1f;
		public static float fixedDeltaTime = 0.02f;
		public static int frameCount { get; private set; }
		// The unscaled clock of the frames: the Player paces them in real time, tests step them.
		public static float realtimeSinceStartup { get { return unscaled; } }

		internal static void BeginFrame()
		{
			frameCount++;
			unscaled += FrameStep;
			dt = FrameStep * timeScale;
			time += dt;
		}

		internal static void Reset()
		{
			time = fixedTime = unscaled = 0f;
			dt = FrameStep;
			timeScale = 1f;
			fixedDeltaTime = 0.02f;
			frameCount = 0;
			inFixedStep = false;
		}
	}
}
