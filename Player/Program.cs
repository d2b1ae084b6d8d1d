// The engine's host part: registers the game's scenes, starts the first one and reads the scripted input.
using System;
using UnityEngine;

namespace Player
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			Scenes.Register();
			EngineHost.LoadFirstScene(args.Length > 0 ? args[0] : Scenes.First);
			EngineHost.Run(Console.In);
		}
	}
}
