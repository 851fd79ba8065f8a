// Stand-in for UnityEngine.Events.UnityAction, UnityEventBase, UnityEvent and UnityEvent<T0> (Unity engine):
// listener lists invoked in the order they were added.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	public abstract class UnityEventBase
	{
		public abstract void RemoveAllListeners();
	}

	public class UnityEvent : UnityEventBase
	{
		readonly List<UnityAction> m_listeners = new List<UnityAction>();

		public void AddListener(UnityAction call) { if (call != null) m_listeners.Add(call); }
		public void RemoveListener(UnityAction call) { m_listeners.Remove(call); }
		public override void RemoveAllListeners() { m_listeners.Clear(); }

		/// <summary>Calls the listeners in order; one that throws is logged and the rest still run.</summary>
		public void Invoke()
		{
			foreach (UnityAction a in m_listeners.ToArray())
			{
				try { a(); }
				catch (System.Exception e) { Debug.LogException(e); }
			}
		}
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		readonly List<UnityAction<T0>> m_listeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call) { if (call != null) m_listeners.Add(call); }
		public void RemoveListener(UnityAction<T0> call) { m_listeners.Remove(call); }
		public override void RemoveAllListeners() { m_listeners.Clear(); }

		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> a in m_listeners.ToArray())
			{
				try { a(arg0); }
				catch (System.Exception e) { Debug.LogException(e); }
			}
		}
	}
}
