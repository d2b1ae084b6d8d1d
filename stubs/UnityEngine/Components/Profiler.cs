// Stand-in for the Unity engine: Profiler. Nothing is measured or logged: it holds the values set on it.
namespace UnityEngine
{
	public static class Profiler
	{
		public static bool enabled;
		public static string logFile;
		public static void BeginSample(string name) { }
		public static void EndSample() { }
	}
}
