// Stand-in for the Unity engine: Screen, a 1024x768 window that remembers what it is told.
namespace UnityEngine
{
	public struct Resolution
	{
		public int width, height;
	}

	public static class Screen
	{
		public static int width = 1024, height = 768;
		public static bool fullScreen, lockCursor;

		public static Resolution[] resolutions
		{
			get
			{
				return new[] {
					new Resolution { width = 800, height = 600 },
					new Resolution { width = 1024, height = 768 },
					new Resolution { width = 1280, height = 720 },
					new Resolution { width = 1280, height = 1024 },
					new Resolution { width = 1920, height = 1080 },
				};
			}
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
		}

		internal static void Reset() { width = 1024; height = 768; fullScreen = lockCursor = false; }
	}
}
