// Stand-in for UnityEngine.YieldInstruction, Coroutine, WaitForSeconds,
// CustomYieldInstruction and AsyncOperation (Unity engine): what a coroutine can yield on.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	/// <summary>A running coroutine; yielding it waits until it finishes.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_owner;
		internal IEnumerator m_routine;
		internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		internal object m_wait;
		internal double m_resumeAt;
		internal int m_lastFrame = -1;
		internal bool m_done;

		internal Coroutine() { }
	}

	/// <summary>Resumes the coroutine after that much scaled game time.</summary>
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_seconds;
		public WaitForSeconds(float seconds) { m_seconds = seconds; }
	}

	/// <summary>Resumes the coroutine once keepWaiting is false.</summary>
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}

	/// <summary>An engine operation that finishes on a later frame (scene load, web request).</summary>
	public class AsyncOperation : YieldInstruction
	{
		internal bool m_isDone;
		public bool isDone { get { return m_isDone; } }

		internal void Finish() { m_isDone = true; }
	}
}
