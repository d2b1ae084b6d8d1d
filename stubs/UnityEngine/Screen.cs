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

		// As Unity's player does, the resolution set is kept in the PlayerPrefs for the next start.
		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
			PlayerPrefs.SetInt("Screenmanager Resolution Width", width);
			PlayerPrefs.SetInt("Screenmanager Resolution Height", height);
			PlayerPrefs.SetInt("Screenmanager Is Fullscreen mode", fullscreen ? 1 : 0);
		}

		internal static void Restore()
		{
			width = PlayerPrefs.GetInt("Screenmanager Resolution Width", width);
			height = PlayerPrefs.GetInt("Screenmanager Resolution Height", height);
			fullScreen = PlayerPrefs.GetInt("Screenmanager Is Fullscreen mode", fullScreen ? 1 : 0) > 0;
		}

		internal static void Reset() { width = 1024; height = 768; fullScreen = lockCursor = false; }
	}
}
