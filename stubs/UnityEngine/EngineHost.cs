// Host side of the Unity engine stand-in (no Unity counterpart): what the Unity player would do for the game,
// driven by tests and the example: run frames, register scenes and assets, press keys, read the log.
using System;

namespace UnityEngine
{
	public static class EngineHost
	{
		/// <summary>Time.deltaTime of each frame.</summary>
		internal const float frameTime = 1f / 60f;

		/// <summary>Set by Application.Quit().</summary>
		public static bool quitRequested;

		/// <summary>Debug.Log* lines (also written to standard output).</summary>
		public static event Action<string> log;

		/// <summary>Once per frame after Update, Invoke and coroutines: DOTween and Spine advance here.</summary>
		internal static event Action Tick;

		/// <summary>Runs N frames: async loads and web replies, Start of new behaviours, Update, Invoke,
		/// coroutines, Tick, then end-of-frame destroys.</summary>
		public static void Step(int frames = 1)
		{
			for (int i = 0; i < frames; ++i) Engine.Frame(Tick);
		}

		/// <summary>Steps frames until that much game time has passed.</summary>
		public static void Run(float seconds)
		{
			int frames = (int)Math.Ceiling(seconds / frameTime - 1e-4);
			Step(Math.Max(frames, 0));
		}

		/// <summary>Steps frames until done() answers true (true) or maxSeconds of game time pass (false).</summary>
		public static bool RunUntil(Func<bool> done, float maxSeconds)
		{
			double end = Engine.s_time + maxSeconds - 1e-6;
			while (!done())
			{
				if (Engine.s_time >= end) return false;
				Step();
			}
			return true;
		}

		/// <summary>What SceneManager.LoadScene(Async)(name) builds: the action creates the scene's objects.</summary>
		public static void RegisterScene(string name, Action build) { Engine.s_scenes[name] = build; }

		/// <summary>An asset Resources.Load finds at path; a GameObject becomes a prefab kept out of the scene.</summary>
		public static void RegisterAsset(string path, Object asset) { Resources.Register(path, asset); }

		/// <summary>Fills empty inspector references under root with blank objects of the fields' types (a field of a
		/// project component type takes the one such component already under root, if there is exactly one).</summary>
		public static void FillBlanks(GameObject root)
		{
			if (Object.IsNull(root)) return;
			bool was = Engine.s_building;
			Engine.s_building = true;
			try { Blanks.Fill(new System.Collections.Generic.List<GameObject> { root }); }
			finally { Engine.s_building = was; }
			if (!was) Engine.Activate(root);
		}

		/// <summary>Input.GetKeyDown(key) is true during the next frame.</summary>
		public static void PressKey(KeyCode key) { Input.Press(key); }

		/// <summary>What Input.touches answers until the next call (no arguments: no touches).</summary>
		public static void SetTouches(params Touch[] touches) { Input.s_touches = touches ?? new Touch[0]; }

		internal static void Emit(string line)
		{
			Console.WriteLine(line);
			Action<string> l = log;
			if (l != null) l(line);
		}
	}
}
