// Stand-in for UnityEngine.Input, Touch and TouchPhase (Unity engine): touches and key presses the host feeds in
// (EngineHost.SetTouches, EngineHost.PressKey).
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		internal static Touch[] s_touches = new Touch[0];
		static readonly HashSet<KeyCode> s_next = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();

		public static Touch[] touches { get { return (Touch[])s_touches.Clone(); } }

		public static bool GetKeyDown(KeyCode key) { return s_down.Contains(key); }

		internal static void Press(KeyCode key) { s_next.Add(key); }

		internal static void BeginFrame()
		{
			s_down.Clear();
			s_down.UnionWith(s_next);
			s_next.Clear();
		}

		internal static void EndFrame() { s_down.Clear(); }
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	/// <summary>
	/// Unity's TouchPhase also has Canceled, which this stub lacks, so code that expects canceled
	/// touches cannot receive them here.
	/// </summary>
	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3
	}
}
